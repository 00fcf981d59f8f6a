// Stand-in for the ParnasCharts library: a band marker of ChartSpectrum.
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasCharts
{
    /// <summary>
    /// A band Position ± Span/2 (in the chart's x units) shaded on the chart, with a text
    /// readout <see cref="Value"/> set by code.
    /// </summary>
    public partial class SpanMarkerSpectrumViewModel : ObservableObject
    {
        [ObservableProperty]
        private Color color = Colors.DarkOrange;

        [ObservableProperty]
        private double position;

        [ObservableProperty]
        private double span;

        [ObservableProperty]
        private string value = "";
    }
}

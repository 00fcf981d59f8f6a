// Stand-in for the ParnasCharts library: a frequency marker of ChartSpectrum.
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasCharts
{
    /// <summary>
    /// A vertical marker at <see cref="Position"/> (in the chart's x units, Hz for spectra) with a
    /// text readout <see cref="Value"/>. When <see cref="IsAutoUpdateValue"/> is set, the chart
    /// writes Value from its trace at Position (the level, or the noise density for a
    /// <see cref="IsNoise"/> marker). A NaN Position asks the chart to place the marker on the
    /// trace peak. A static marker is set by code only and cannot be edited or removed in
    /// <see cref="MarkersSpectrum"/>.
    /// </summary>
    public partial class MarkerSpectrumViewModel : ObservableObject
    {
        [ObservableProperty]
        private Color color = Colors.Red;

        [ObservableProperty]
        private bool isStatic;

        [ObservableProperty]
        private bool isAutoUpdateValue = true;

        /// <summary>Noise marker: its value is the noise density from ChartSpectrum.GetValueNoiseMarker.</summary>
        [ObservableProperty]
        private bool isNoise;

        [ObservableProperty]
        private double position;

        [ObservableProperty]
        private string value = "";
    }
}

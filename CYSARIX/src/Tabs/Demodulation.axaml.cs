/*
 * Builds the demodulation tab and keeps the signal color of its oscillogram and spectrum charts
 * matched to the application theme, white on dark and blue on light.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Avalonia.Controls;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Avalonia;
using Avalonia.Data;
using Avalonia.Collections;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Styling;
using Eremex.AvaloniaUI.Controls.Editors;

namespace CYSARIX.Tabs;

public partial class Demodulation : UserControl
{
    public Demodulation()
    {
        // Must run first, because it creates the chart panels whose brushes are changed below.
        InitializeComponent();
        // White is set up front so the charts have a color even when the current application is
        // not an App and no theme subscription is made.
        panelChartOscillogramm.SignalColorBrush.Color = Colors.White;
        panelChartSpectrum.SignalColorBrush.Color = Colors.White;
        if (Avalonia.Application.Current is App app)
            app.GetObservable(Avalonia.Application.ActualThemeVariantProperty)
                .Subscribe(value =>
                {
                    // Any other theme variant, such as Default, leaves the current color as it is.
                    if (value == Avalonia.Styling.ThemeVariant.Dark)
                    {
                        panelChartOscillogramm.SignalColorBrush.Color = Colors.White;
                        panelChartSpectrum.SignalColorBrush.Color = Colors.White;
                    }
                    else if (value == Avalonia.Styling.ThemeVariant.Light)
                    {
                        panelChartOscillogramm.SignalColorBrush.Color = Colors.Blue;
                        panelChartSpectrum.SignalColorBrush.Color = Colors.Blue;
                    }
                });
    }
}

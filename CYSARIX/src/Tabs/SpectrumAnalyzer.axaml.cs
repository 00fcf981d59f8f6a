/*
 * Code-behind for a tab control that tracks its own visibility and switches the spectrum chart's
 * signal color with the app theme.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;

namespace CYSARIX.Tabs;

public partial class SpectrumAnalyzer : UserControl
{
    /// <summary>
    /// Kept in step with IsVisible by the constructor's subscription.
    /// </summary>
    bool tabIsVisible;
    public SpectrumAnalyzer()
    {
        InitializeComponent();

        this.GetObservable(IsVisibleProperty).Subscribe(value => tabIsVisible = value);
        // Starting color, matching the dark variant, used until a theme value arrives.
        panelChartSpectrum.SignalColorBrush.Color = Colors.White;
        
        if (Application.Current is App app)
        {
            // Theme variants other than Dark or Light leave the current color unchanged.
            app.GetObservable(Avalonia.Application.ActualThemeVariantProperty).Subscribe(value =>
            {
                if (value == ThemeVariant.Dark)
                {
                    panelChartSpectrum.SignalColorBrush.Color = Colors.White;
                }
                else if (value == ThemeVariant.Light)
                {
                    panelChartSpectrum.SignalColorBrush.Color = Colors.Blue;
                }
            });
        }

    }
}

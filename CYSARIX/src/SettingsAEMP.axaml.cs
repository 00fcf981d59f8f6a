/*
 * Avalonia user control that loads its markup and exposes two styled double widths, defaulting to
 * 65 and 200, for hosts to set or bind.
 */
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Controls;

namespace CYSARIX;

public partial class SettingsAEMP : UserControl
{
    public SettingsAEMP()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Registered as styled so styles and bindings can supply it; the wrapper only forwards to
    /// GetValue and SetValue.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<SettingsAEMP, double>(nameof(WidthLabel), defaultValue: 65);
    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }
    
    public static readonly StyledProperty<double> WidthSetValueProperty =
        AvaloniaProperty.Register<SettingsAEMP, double>(nameof(WidthSetValue), defaultValue: 200);
    public double WidthSetValue
    {
        get => GetValue(WidthSetValueProperty);
        set => SetValue(WidthSetValueProperty, value);
    }
}

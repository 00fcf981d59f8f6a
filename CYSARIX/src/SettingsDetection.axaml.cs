/*
 * Avalonia user control that loads its markup and exposes one styleable double, WidthLabel.
 */
using Avalonia;
using Avalonia.Controls;

namespace CYSARIX;

public partial class SettingsDetection : UserControl
{
    /// <summary>
    /// A styled property lets styles and bindings set it, and it reads 65 when nothing does.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<SettingsDetection, double>(nameof(WidthLabel), 65);
    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }
    public SettingsDetection()
    {
        InitializeComponent();
    }
}

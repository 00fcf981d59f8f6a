/*
 * Avalonia user control that exposes a bindable double for label column width, defaulting to 65,
 * and loads its markup on construction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;




namespace CYSARIX;

/// <summary>
/// my UserControl.
/// </summary>
public partial class SettingsDetectionFSB : UserControl
{
    /// <summary>
    /// Registered as a styled property so XAML styles and bindings can set it; it reads 65 until a
    /// value is given.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty = AvaloniaProperty.Register<SettingsDetectionFSB, double>(nameof(WidthLabel), 65);

    /// <summary>
    ///  Ширина колонок меток PropertyGridControl.
    /// </summary>
    public double WidthLabel
    {
        get { return GetValue(WidthLabelProperty); }
        set { SetValue(WidthLabelProperty, value); }
    }

    public SettingsDetectionFSB()
    {
        InitializeComponent();
    }
}

/*
 * Avalonia user control with two double styled properties, defaulting to 65 and 200, that a parent
 * can set, style or bind; its content comes from the XAML loaded at construction.
 */
using Avalonia;
using Avalonia.Controls;

namespace CYSARIX;

public partial class SettingsAttenuationPemin : UserControl
{
    #region Fields

    /// <summary>
    /// Each registered default applies until a style, binding or local value overrides it.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<SettingsAttenuationPemin, double>(nameof(WidthLabel), 65);

    public static readonly StyledProperty<double> WidthSetValueProperty =
        AvaloniaProperty.Register<SettingsAttenuationPemin, double>(nameof(WidthSetValue), 200);


    #endregion


    #region Constructors

    public SettingsAttenuationPemin()
    {
        // Loads the XAML content; children it defines are not available before this runs.
        InitializeComponent();
    }

    #endregion

    #region Properties

    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }

    public double WidthSetValue
    {
        get => GetValue(WidthSetValueProperty);
        set => SetValue(WidthSetValueProperty, value);
    }

    #endregion
}

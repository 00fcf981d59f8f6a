/*
 * Avalonia user control that loads its markup and exposes one styled double width that hosts can
 * set or bind.
 */
using Avalonia;
using Avalonia.Controls;
using System.Runtime.CompilerServices;
using Avalonia.Media;
using Avalonia.Styling;

namespace CYSARIX;

public partial class SettingsAttenuationAemp : UserControl
{
    public SettingsAttenuationAemp()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Owned by this type, so it is distinct from SettingsAEMP.WidthLabel despite sharing its name
    /// and default.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<SettingsAttenuationAemp, double>(nameof(WidthLabel), defaultValue: 65);
    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }
}

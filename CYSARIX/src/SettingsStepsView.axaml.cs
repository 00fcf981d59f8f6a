/*
 * Code-behind for an Avalonia user control that loads its paired XAML and adds a styled WidthLabel
 * property, defaulting to 65.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using editors = ParnasBaseControls.Editors;

namespace CYSARIX;

public partial class SettingsStepsView : UserControl
{

    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<SettingsStepsView, double>(nameof(WidthLabel), 65);

    public double WidthLabel
    {
        get { return GetValue(WidthLabelProperty); }
        set { SetValue(WidthLabelProperty, value); }
    }


    public SettingsStepsView()
    {
        // Loads the paired XAML markup into this control.
        InitializeComponent();
    }
}

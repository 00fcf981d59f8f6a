/*
 * Code-behind for a user control: the constructor loads its markup, and the class exposes a styled
 * double, WidthLabel, which defaults to 65.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using ParnasBaseControls;
using System.Diagnostics.CodeAnalysis;

namespace AlmeRa
{
    public partial class SettingsRefView : UserControl
    {
        public SettingsRefView()
        {
            InitializeComponent();
        }

        public static readonly StyledProperty<double> WidthLabelProperty =
            AvaloniaProperty.Register<AmplitudeView, double>(nameof(WidthLabel), 65);

        public double WidthLabel
        {
            // The value goes through the Avalonia property system, so styles and bindings can set
            // it as well as code.
            get => GetValue(WidthLabelProperty);
            set => SetValue(WidthLabelProperty, value);
        }
    }
}

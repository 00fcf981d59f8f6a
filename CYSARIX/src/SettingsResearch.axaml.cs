/*
 * A user control whose markup is loaded on construction and which exposes a double styled
 * property, WidthLabel, defaulting to 65.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace CYSARIX
{
    public partial class SettingsResearch : UserControl
    {
        /// <summary>
        /// Child controls do not inherit this value, and bindings to it default to one-way.
        /// </summary>
        public static readonly StyledProperty<double> WidthLabelProperty =
            AvaloniaProperty.Register<SettingsResearch, double>(nameof(WidthLabel), 65d, false, BindingMode.OneWay);

        public double WidthLabel
        {
            get => GetValue(WidthLabelProperty);
            set => SetValue(WidthLabelProperty, value);
        }

        public SettingsResearch()
        {
            InitializeComponent(true);
        }
    }
}

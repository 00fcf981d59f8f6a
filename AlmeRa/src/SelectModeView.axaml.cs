/*
 * Avalonia user control whose code-behind loads its markup and exposes a styleable double
 * property, WidthLabel.
 */
using Avalonia;
using Avalonia.Controls;

namespace AlmeRa
{
    public partial class SelectModeView : UserControl
    {
        /// <summary>
        /// Default 65 applies until a style, binding or setter assigns a value.
        /// </summary>
        public static readonly StyledProperty<double> WidthLabelProperty =
    AvaloniaProperty.Register<SelectModeView, double>(nameof(WidthLabel), 65);

        public double WidthLabel
        {
            get => GetValue(WidthLabelProperty);
            set => SetValue(WidthLabelProperty, value);
        }
        public SelectModeView()
        {
            InitializeComponent();
        }
    }
}

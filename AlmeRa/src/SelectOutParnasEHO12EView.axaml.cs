/*
 * Avalonia user control code-behind that loads its markup and exposes WidthLabel, a styled double
 * property defaulting to 65.
 */
using Avalonia;
using Avalonia.Controls;

namespace AlmeRa
{
    public partial class SelectOutParnasEHO12EView : UserControl
    {

        public static readonly StyledProperty<double> WidthLabelProperty =
    AvaloniaProperty.Register<SelectOutParnasEHO12EView, double>(nameof(WidthLabel), 65);

        public double WidthLabel
        {
            get => GetValue(WidthLabelProperty);
            set => SetValue(WidthLabelProperty, value);
        }
        public SelectOutParnasEHO12EView()
        {
            // Builds the control's markup-defined content; without it the view stays empty.
            InitializeComponent();
        }
    }
}

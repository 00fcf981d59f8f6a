/*
 * Avalonia user control with two styled double properties, a label width defaulting to 65 and a
 * limit defaulting to 0, which styles, bindings or markup can set.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace CYSARIX;

public partial class MessageLimitDetection : UserControl
{
      // Ширина подписи параметра
		public double WidthLabel
		{
			// The getter reads the effective value from the property system, so it reflects styles
			// and bindings as well as this setter.
			get { return GetValue(WidthLabelProperty); }
			set { SetValue(WidthLabelProperty, value); }
		}
		// Уставка порога
		public double Limit
		{
			get { return GetValue(LimitProperty); }
			set { SetValue(LimitProperty, value); }
		}
    // Ширина подписи параметра
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<MessageLimitDetection, double>(nameof(WidthLabel), 65d);
    // Значение порога
    public static readonly StyledProperty<double> LimitProperty =
        AvaloniaProperty.Register<MessageLimitDetection, double>(nameof(Limit), 0d);
    public MessageLimitDetection()
    {
        // Loads the paired XAML into this control. Without it, the control shows nothing.
        InitializeComponent();
    }

  
}

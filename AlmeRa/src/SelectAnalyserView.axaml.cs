/*
 * Avalonia user-control code-behind with the same styled WidthLabel property, which defaults to
 * 65, backed by its own registration.
 */
using Avalonia;
using Avalonia.Controls;

namespace AlmeRa;

public partial class SelectAnalyserView : UserControl
{
    public static readonly StyledProperty<double> WidthLabelProperty  = AvaloniaProperty.Register<SelectAnalyserView, double>(nameof(WidthLabel), 65);

    public double WidthLabel
    {
        get { return GetValue(WidthLabelProperty); }
        set { SetValue(WidthLabelProperty, value); }
    }
    
    public SelectAnalyserView()
    {
        // This loads the paired XAML markup into the control.
        InitializeComponent();
    }
}

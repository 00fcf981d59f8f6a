/*
 * An Avalonia user control that declares styled properties which styles, bindings or its markup
 * can set: three boolean flags for the start, stop and step frequencies, a label width and a step
 * value. Each property is stored in Avalonia's property system, so its CLR wrapper only forwards
 * to GetValue and SetValue.
 */
using Avalonia;
using Avalonia.Controls;

namespace AlmeRa;

public partial class CentralSpanView : UserControl
{
    /// <summary>
    /// Registered without a default, so this flag and the other two start false until set.
    /// </summary>
    public static readonly StyledProperty<bool> IsVisibleStepFrequencyProperty =
        AvaloniaProperty.Register<CentralSpanView, bool>(nameof(IsVisibleStepFrequency));
    
    public bool IsVisibleStepFrequency
    {
        get => GetValue(IsVisibleStepFrequencyProperty);
        set => SetValue(IsVisibleStepFrequencyProperty, value);
    }
    
    public static readonly StyledProperty<bool> IsVisibleStopFrequencyProperty =
        AvaloniaProperty.Register<CentralSpanView, bool>(nameof(IsVisibleStopFrequency));
    
    public bool IsVisibleStopFrequency
    {
        get => GetValue(IsVisibleStopFrequencyProperty);
        set => SetValue(IsVisibleStopFrequencyProperty, value);
    }
    
    public static readonly StyledProperty<bool> IsVisibleStartFrequencyProperty =
        AvaloniaProperty.Register<CentralSpanView, bool>(nameof(IsVisibleStartFrequency));
    
    public bool IsVisibleStartFrequency
    {
        get => GetValue(IsVisibleStartFrequencyProperty);
        set => SetValue(IsVisibleStartFrequencyProperty, value);
    } 
    
    /// <summary>
    /// Holds 65 whenever no style, binding or code has set a value.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty =
        AvaloniaProperty.Register<CentralSpanView, double>(nameof(WidthLabel), 65d);
    
    public double WidthLabel
    {
        get => GetValue(WidthLabelProperty);
        set => SetValue(WidthLabelProperty, value);
    }
    
    /// <summary>
    /// Defaults to 1000000 when nothing else sets it.
    /// </summary>
    public static readonly StyledProperty<double> StepProperty =
        AvaloniaProperty.Register<CentralSpanView, double>(nameof(Step), 1000000d);
    
    public double Step
    {
        get => GetValue(StepProperty);
        set => SetValue(StepProperty, value);
    }

    public CentralSpanView()
    {
        // Loads the control's XAML.
        InitializeComponent();
    }
}

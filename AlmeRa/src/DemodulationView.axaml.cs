/*
 * Avalonia user-control code-behind that exposes one styled double property, WidthLabel (default
 * 65), and loads its XAML layout when constructed.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup;
using Avalonia.Markup.Xaml;
using System.Reactive.Linq;
using Avalonia.Data;

namespace AlmeRa;

public partial class DemodulationView : UserControl
{
    /// <summary>
    /// Because it is a styled property, styles, bindings and XAML can set the value, and the
    /// wrapper below only forwards to GetValue and SetValue.
    /// </summary>
    public static readonly StyledProperty<double> WidthLabelProperty  = AvaloniaProperty.Register<DemodulationView, double>(nameof(WidthLabel), 65);
  
    public double WidthLabel
    {
        get { return GetValue(WidthLabelProperty); }
        set { SetValue(WidthLabelProperty, value); }
    }

    public DemodulationView()
    {
        InitializeComponent();
    }
}

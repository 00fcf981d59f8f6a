/*
 * Code-behind for an Avalonia user control that exposes two styleable properties, a label width
 * defaulting to 65 and a units-visibility flag defaulting to true, for markup to bind or style.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System;


namespace AlmeRa
{
    public partial class AmplitudeView : UserControl
    {
        /// <summary>
        /// Registered as a styled property, so values can come from styles, bindings or local sets,
        /// and the CLR wrappers below read and write through it.
        /// </summary>
        public static readonly StyledProperty<double> WidthLabelProperty =
            AvaloniaProperty.Register<AmplitudeView, double>(nameof(WidthLabel), defaultValue: 65);

        public static readonly StyledProperty<bool> IsVisibleUnitsProperty =
            AvaloniaProperty.Register<CentralSpanView, bool>(nameof(IsVisibleUnits), defaultValue: true);

        public double WidthLabel
        {
            get { return GetValue(WidthLabelProperty); }

            set { SetValue(WidthLabelProperty, value); }
        }
        public bool IsVisibleUnits
        {
            get { return GetValue(IsVisibleUnitsProperty); }

            set { SetValue(IsVisibleUnitsProperty, value); }
        }

        public AmplitudeView():base()
        {
            // Loads the control's XAML content; it must run before anything in the constructor
            // touches child elements.
            this.InitializeComponent();
            this.GetObservable(WidthLabelProperty).Subscribe(x =>
            {
                
            });
        }

        
    }
}

// Stand-in for the ParnasCharts library: ScaleAxisOscillogram, the length of the time window
// an oscillogram shows.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasCharts
{
    /// <summary>
    /// A slider from 0 to <see cref="Maximum"/> (the record length) and a number editor for
    /// <see cref="Value"/>, the right end of the oscillogram's time axis. Bind Value TwoWay.
    /// </summary>
    public class ScaleAxisOscillogram : UserControl
    {
        public static readonly StyledProperty<double> ValueProperty =
            AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(Value), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> MaximumProperty =
            AvaloniaProperty.Register<ScaleAxisOscillogram, double>(nameof(Maximum), 0);

        public double Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
        public double Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }

        private readonly Slider slider = new Slider { Minimum = 0, Maximum = 1, Margin = new Thickness(0, 0, 6, 0) };
        private bool syncing;

        public ScaleAxisOscillogram()
        {
            var editor = new NumericUpDown { FormatString = "0.###", Increment = 1, Minimum = 0, MinWidth = 90, VerticalAlignment = VerticalAlignment.Center };
            editor.Bind(NumericUpDown.MaximumProperty, new Binding(nameof(Maximum)) { Source = this, Converter = ScaleAxisX.MaximumConverter });
            editor.Bind(NumericUpDown.ValueProperty, new Binding(nameof(Value))
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                Converter = ChartTools.DoubleToDecimalConverter.Instance
            });
            // The slider is set from code, so that its own clamping never rewrites Value; only
            // the user's moves do.
            slider.PropertyChanged += (_, e) =>
            {
                if (e.Property == RangeBase.ValueProperty && !syncing)
                    SetCurrentValue(ValueProperty, Math.Round(slider.Value, 3));
            };
            var panel = new DockPanel();
            DockPanel.SetDock(editor, Dock.Right);
            panel.Children.Add(editor);
            panel.Children.Add(slider);
            Content = panel;
            SyncSlider();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property != ValueProperty && change.Property != MaximumProperty) return;
            // A window longer than the record is brought down to it, and so is the bound axis.
            if (HasMaximum && Value > Maximum) SetCurrentValue(ValueProperty, Maximum);
            else SyncSlider();
        }

        /// <summary>The record length is known once it arrives as a positive number.</summary>
        private bool HasMaximum => Maximum > 0 && ChartTools.IsFinite(Maximum);

        private void SyncSlider()
        {
            syncing = true;
            try
            {
                slider.Maximum = HasMaximum ? Maximum : 1;
                slider.IsEnabled = HasMaximum;
                slider.Value = ChartTools.IsFinite(Value) ? Math.Clamp(Value, 0, slider.Maximum) : 0;
            }
            finally
            {
                syncing = false;
            }
        }
    }
}

// Stand-in for the ParnasCharts library: ValueStaticMarker, a marker's colour square and value text.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace ParnasCharts
{
    /// <summary>Shows a square of <see cref="Color"/> followed by <see cref="Value"/>.</summary>
    public class ValueStaticMarker : UserControl
    {
        public static readonly StyledProperty<Color> ColorProperty =
            AvaloniaProperty.Register<ValueStaticMarker, Color>(nameof(Color), Colors.Red);

        public static readonly StyledProperty<string> ValueProperty =
            AvaloniaProperty.Register<ValueStaticMarker, string>(nameof(Value), "");

        public Color Color { get => GetValue(ColorProperty); set => SetValue(ColorProperty, value); }
        public string Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        private readonly Border square = new Border { Width = 10, Height = 10, Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
        private readonly TextBlock text = new TextBlock { VerticalAlignment = VerticalAlignment.Center };

        public ValueStaticMarker()
        {
            square.Background = new SolidColorBrush(Color);
            var panel = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(4, 0) };
            panel.Children.Add(square);
            panel.Children.Add(text);
            Content = panel;
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ColorProperty) square.Background = new SolidColorBrush(Color);
            else if (change.Property == ValueProperty) text.Text = Value;
        }
    }
}

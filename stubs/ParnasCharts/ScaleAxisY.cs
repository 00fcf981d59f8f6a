// Stand-in for the ParnasCharts library: ScaleAxisY, editors of a chart's y range and auto scale.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace ParnasCharts
{
    /// <summary>
    /// A caption (<see cref="Label"/>), an "auto" check box and the top and bottom of the range,
    /// editable when auto scaling is off. Bind the three values TwoWay to a chart.
    /// </summary>
    public class ScaleAxisY : UserControl
    {
        public static readonly StyledProperty<double> TopRangeProperty =
            AvaloniaProperty.Register<ScaleAxisY, double>(nameof(TopRange), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> BottomRangeProperty =
            AvaloniaProperty.Register<ScaleAxisY, double>(nameof(BottomRange), -100, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> IsAutoScaleYProperty =
            AvaloniaProperty.Register<ScaleAxisY, bool>(nameof(IsAutoScaleY), true, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<string> LabelProperty =
            AvaloniaProperty.Register<ScaleAxisY, string>(nameof(Label), "");

        public static readonly StyledProperty<string> SuffixProperty =
            AvaloniaProperty.Register<ScaleAxisY, string>(nameof(Suffix), "");

        public double TopRange { get => GetValue(TopRangeProperty); set => SetValue(TopRangeProperty, value); }
        public double BottomRange { get => GetValue(BottomRangeProperty); set => SetValue(BottomRangeProperty, value); }
        public bool IsAutoScaleY { get => GetValue(IsAutoScaleYProperty); set => SetValue(IsAutoScaleYProperty, value); }
        public string Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public string Suffix { get => GetValue(SuffixProperty); set => SetValue(SuffixProperty, value); }

        public ScaleAxisY()
        {
            var label = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            label.Bind(TextBlock.TextProperty, new Binding(nameof(Label)) { Source = this });
            var auto = new CheckBox { Content = "Авто", HorizontalAlignment = HorizontalAlignment.Right };
            auto.Bind(CheckBox.IsCheckedProperty, new Binding(nameof(IsAutoScaleY)) { Source = this, Mode = BindingMode.TwoWay });
            var header = new DockPanel { Margin = new Thickness(0, 0, 0, 3) };
            DockPanel.SetDock(auto, Dock.Right);
            header.Children.Add(auto);
            header.Children.Add(label);

            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), RowDefinitions = new RowDefinitions("Auto,Auto") };
            AddRow(grid, 0, "Верх", nameof(TopRange));
            AddRow(grid, 1, "Низ", nameof(BottomRange));

            var panel = new StackPanel();
            panel.Children.Add(header);
            panel.Children.Add(grid);
            Content = panel;
        }

        private void AddRow(Grid grid, int row, string caption, string property)
        {
            var editor = new NumericUpDown { FormatString = "0.###", Increment = 1, Margin = new Thickness(0, 1) };
            editor.Bind(IsEnabledProperty, new Binding(nameof(IsAutoScaleY)) { Source = this, Converter = BoolConverters.Not });
            ChartTools.AddRangeRow(grid, row, caption, editor, this, property);
        }
    }
}

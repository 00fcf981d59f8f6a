// Stand-in for the ParnasCharts library: ScaleAxisX, editors of a chart's x range.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace ParnasCharts
{
    /// <summary>
    /// The left and right ends of a chart's x range, from 0 up to <see cref="Maximum"/> (no upper
    /// limit while Maximum is 0), each followed by <see cref="Suffix"/>. Bind the ends TwoWay to a chart.
    /// </summary>
    public class ScaleAxisX : UserControl
    {
        public static readonly StyledProperty<double> LeftRangeProperty =
            AvaloniaProperty.Register<ScaleAxisX, double>(nameof(LeftRange), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> RightRangeProperty =
            AvaloniaProperty.Register<ScaleAxisX, double>(nameof(RightRange), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> MaximumProperty =
            AvaloniaProperty.Register<ScaleAxisX, double>(nameof(Maximum), 0);

        public static readonly StyledProperty<string> SuffixProperty =
            AvaloniaProperty.Register<ScaleAxisX, string>(nameof(Suffix), "");

        public double LeftRange { get => GetValue(LeftRangeProperty); set => SetValue(LeftRangeProperty, value); }
        public double RightRange { get => GetValue(RightRangeProperty); set => SetValue(RightRangeProperty, value); }
        public double Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public string Suffix { get => GetValue(SuffixProperty); set => SetValue(SuffixProperty, value); }

        /// <summary>Maximum for the editors: the value itself, or no limit when it is not above 0.</summary>
        internal static readonly IValueConverter MaximumConverter =
            new FuncValueConverter<double, decimal>(m => m > 0 ? ChartTools.ToDecimal(m) ?? decimal.MaxValue : decimal.MaxValue);

        public ScaleAxisX()
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"), RowDefinitions = new RowDefinitions("Auto,Auto") };
            AddRow(grid, 0, "От", nameof(LeftRange));
            AddRow(grid, 1, "До", nameof(RightRange));
            Content = grid;
        }

        private void AddRow(Grid grid, int row, string caption, string property)
        {
            var editor = new NumericUpDown { FormatString = "0.###", Increment = 1, Minimum = 0, Margin = new Thickness(0, 1) };
            editor.Bind(NumericUpDown.MaximumProperty, new Binding(nameof(Maximum)) { Source = this, Converter = MaximumConverter });
            ChartTools.AddRangeRow(grid, row, caption, editor, this, property);
        }
    }
}

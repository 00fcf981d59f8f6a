// Stand-in for the ParnasCharts library: shared helpers of the chart controls (axis ticks,
// number formatting, text drawing, double <-> decimal for NumericUpDown).
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;

namespace ParnasCharts
{
    internal static class ChartTools
    {
        public const double FontSize = 11;

        /// <summary>A 1-2-5 step that gives about <paramref name="count"/> ticks over the range.</summary>
        public static double NiceStep(double range, int count)
        {
            if (!(range > 0) || double.IsInfinity(range)) return 1;
            double raw = range / Math.Max(1, count);
            double mag = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double norm = raw / mag;
            double nice = norm <= 1 ? 1 : norm <= 2 ? 2 : norm <= 5 ? 5 : 10;
            return nice * mag;
        }

        /// <summary>Tick values on a linear axis from min to max.</summary>
        public static List<double> LinearTicks(double min, double max, int count, out double step)
        {
            var ticks = new List<double>();
            step = NiceStep(max - min, count);
            if (!(max > min)) return ticks;
            double first = Math.Ceiling(min / step) * step;
            for (int i = 0; i < 1000; i++)
            {
                double v = first + i * step;
                if (v > max + step * 1e-9) break;
                // Avoid "-0" and rounding noise such as 0.30000000000000004.
                ticks.Add(Math.Abs(v) < step * 1e-9 ? 0 : v);
            }
            return ticks;
        }

        /// <summary>
        /// Tick values on a logarithmic axis: the powers of the base inside the range, plus
        /// 2× and 5× of each decade when the range spans few decades.
        /// </summary>
        public static List<double> LogTicks(double min, double max, double logBase)
        {
            var ticks = new List<double>();
            if (!(min > 0) || !(max > min)) return ticks;
            int k0 = (int)Math.Floor(Math.Log(min, logBase));
            int k1 = (int)Math.Ceiling(Math.Log(max, logBase));
            bool fine = k1 - k0 <= 3;
            for (int k = k0; k <= k1 && ticks.Count < 200; k++)
            {
                double p = Math.Pow(logBase, k);
                foreach (double m in fine ? new[] { 1.0, 2.0, 5.0 } : new[] { 1.0 })
                {
                    double v = p * m;
                    if (v >= min * (1 - 1e-9) && v <= max * (1 + 1e-9)) ticks.Add(v);
                }
            }
            return ticks;
        }

        /// <summary>Text of a tick value, with as many decimals as the step needs.</summary>
        public static string FormatTick(double value, double step)
        {
            // Steps finer than the fixed format can tell apart (e.g. a trace of nanovolts) are
            // written with an exponent.
            if (step > 0 && step < 1e-6)
                return Math.Abs(value) < step * 1e-9 ? "0" : value.ToString("0.##E+0", CultureInfo.CurrentCulture);
            int decimals = step > 0 && step < 1 ? (int)Math.Ceiling(-Math.Log10(step) - 1e-9) : 0;
            decimals = Math.Clamp(decimals, 0, 9);
            return value.ToString("F" + decimals, CultureInfo.CurrentCulture);
        }

        /// <summary>Extends min/max outward to whole steps, so the axis ends on ticks.</summary>
        public static void RoundOutward(ref double min, ref double max, int count)
        {
            if (double.IsNaN(min) || double.IsNaN(max) || double.IsInfinity(min) || double.IsInfinity(max))
            {
                min = 0; max = 1; return;
            }
            if (max - min < 1e-12 * Math.Max(1, Math.Abs(max)))
            {
                double d = Math.Abs(max) > 0 ? Math.Abs(max) * 0.1 : 1;
                min -= d; max += d;
            }
            double step = NiceStep(max - min, count);
            min = Math.Floor(min / step) * step;
            max = Math.Ceiling(max / step) * step;
        }

        public static FormattedText Text(string text, IBrush brush, double size = FontSize)
        {
            return new FormattedText(text ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                Typeface.Default, size, brush);
        }

        /// <summary>Horizontal grid lines with their labels left of the plot; y maps a value to its pixel.</summary>
        public static void DrawYTicks(DrawingContext context, List<double> ticks, double step, Func<double, double> y,
            Rect plot, IPen gridPen, IBrush fg)
        {
            foreach (var v in ticks)
            {
                double py = y(v);
                context.DrawLine(gridPen, new Point(plot.Left, py), new Point(plot.Right, py));
                var t = Text(FormatTick(v, step), fg);
                context.DrawText(t, new Point(plot.Left - 4 - t.Width, py - t.Height / 2));
            }
        }

        /// <summary>The plot frame, the X caption under the tick labels and the left Y caption, turned upright.</summary>
        public static void DrawFrame(DrawingContext context, Rect plot, IPen axisPen, IBrush fg, double lineHeight,
            string labelX, string labelY)
        {
            context.DrawRectangle(null, axisPen, plot);
            if (!string.IsNullOrEmpty(labelX))
            {
                var t = Text(labelX, fg);
                context.DrawText(t, new Point(plot.Left + (plot.Width - t.Width) / 2, plot.Bottom + lineHeight + 6));
            }
            if (!string.IsNullOrEmpty(labelY))
            {
                var t = Text(labelY, fg);
                using (context.PushTransform(Matrix.CreateRotation(-Math.PI / 2) *
                                             Matrix.CreateTranslation(2, plot.Top + (plot.Height + t.Width) / 2)))
                    context.DrawText(t, new Point(0, 0));
            }
        }

        /// <summary>
        /// One row of a range editor: the caption, the editor bound TwoWay to <paramref name="property"/>
        /// of <paramref name="source"/>, and the source's Suffix after it.
        /// </summary>
        public static void AddRangeRow(Grid grid, int row, string caption, NumericUpDown editor, Control source, string property)
        {
            var text = new TextBlock { Text = caption, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) };
            editor.Bind(NumericUpDown.ValueProperty, new Binding(property)
            {
                Source = source,
                Mode = BindingMode.TwoWay,
                Converter = DoubleToDecimalConverter.Instance
            });
            var suffix = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) };
            suffix.Bind(TextBlock.TextProperty, new Binding("Suffix") { Source = source });
            Grid.SetRow(text, row);
            Grid.SetRow(editor, row);
            Grid.SetRow(suffix, row);
            Grid.SetColumn(editor, 1);
            Grid.SetColumn(suffix, 2);
            grid.Children.Add(text);
            grid.Children.Add(editor);
            grid.Children.Add(suffix);
        }

        public static IBrush WithOpacity(IBrush brush, double opacity)
        {
            var c = brush is ISolidColorBrush s ? s.Color : Colors.Gray;
            return new SolidColorBrush(c, opacity);
        }

        public static bool IsFinite(double v) => !double.IsNaN(v) && !double.IsInfinity(v);

        /// <summary>double to NumericUpDown's decimal? (NaN/±∞ to null, clamped to the decimal range).</summary>
        public static decimal? ToDecimal(double v)
        {
            if (!IsFinite(v)) return null;
            if (v > 7.9e27) return 7.9e27m;
            if (v < -7.9e27) return -7.9e27m;
            return (decimal)v;
        }

        /// <summary>Converts between a double property and NumericUpDown.Value (decimal?), times a scale.</summary>
        public sealed class DoubleToDecimalConverter : IValueConverter
        {
            public static readonly DoubleToDecimalConverter Instance = new DoubleToDecimalConverter(1);

            private readonly double scale;

            public DoubleToDecimalConverter(double scale)
            {
                this.scale = scale;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value is double d ? ToDecimal(d / scale) : null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value is decimal m) return (double)m * scale;
                return BindingOperations.DoNothing;
            }
        }
    }
}

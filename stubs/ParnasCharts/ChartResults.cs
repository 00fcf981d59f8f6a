// Stand-in for the ParnasCharts library: ChartResults, a chart of measurement result series
// (x = frequency in Hz, shown in MHz) on a left and a right axis, with a draggable frequency
// marker and a draggable limit line on the right axis.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;

namespace ParnasCharts
{
    /// <summary>
    /// Draws each visible series of <see cref="Results"/> as a line against the left or right
    /// axis (see <see cref="SeriesResultsViewModel.TypeVerticalAxis"/>). The x range is
    /// LeftRange..RightRange, or the data's extent when IsAutoScaleX; the x axis is logarithmic
    /// when AxisXLogarithmicBase is above 1. The y axes scale to their series. Pressing in the
    /// plot moves the vertical marker (PositionMarker) there, and dragging moves it; dragging the
    /// limit line (PositionMarkerLimitRight) moves it when IsEnabledMarkerLimitRight.
    /// </summary>
    public class ChartResults : Control
    {
        public static readonly StyledProperty<ObservableCollection<SeriesResultsViewModel>> ResultsProperty =
            AvaloniaProperty.Register<ChartResults, ObservableCollection<SeriesResultsViewModel>>(nameof(Results),
                defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> PositionMarkerProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(PositionMarker), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> PositionMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(PositionMarkerLimitRight), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> LeftRangeProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(LeftRange), 0);

        public static readonly StyledProperty<double> RightRangeProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(RightRange), 0);

        public static readonly StyledProperty<double> AxisXLogarithmicBaseProperty =
            AvaloniaProperty.Register<ChartResults, double>(nameof(AxisXLogarithmicBase), 0);

        public static readonly StyledProperty<string> LabelLeftProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(LabelLeft), "");

        public static readonly StyledProperty<string> LabelRightProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(LabelRight), "");

        public static readonly StyledProperty<string> LabelXProperty =
            AvaloniaProperty.Register<ChartResults, string>(nameof(LabelX), "");

        public static readonly StyledProperty<bool> IsAutoScaleXProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsAutoScaleX), true, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> IsVisibleMarkerProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsVisibleMarker), false);

        public static readonly StyledProperty<bool> IsEnabledMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsEnabledMarkerLimitRight), true);

        public static readonly StyledProperty<bool> IsVisibleMarkerLimitRightProperty =
            AvaloniaProperty.Register<ChartResults, bool>(nameof(IsVisibleMarkerLimitRight), false);

        public static readonly StyledProperty<IBrush> ForegroundProperty =
            TextElement.ForegroundProperty.AddOwner<ChartResults>();

        public ObservableCollection<SeriesResultsViewModel> Results { get => GetValue(ResultsProperty); set => SetValue(ResultsProperty, value); }
        /// <summary>x of the vertical marker (Hz).</summary>
        public double PositionMarker { get => GetValue(PositionMarkerProperty); set => SetValue(PositionMarkerProperty, value); }
        /// <summary>Value of the horizontal limit line, on the right axis.</summary>
        public double PositionMarkerLimitRight { get => GetValue(PositionMarkerLimitRightProperty); set => SetValue(PositionMarkerLimitRightProperty, value); }
        public double LeftRange { get => GetValue(LeftRangeProperty); set => SetValue(LeftRangeProperty, value); }
        public double RightRange { get => GetValue(RightRangeProperty); set => SetValue(RightRangeProperty, value); }
        /// <summary>Base of a logarithmic x axis; 0 (or anything up to 1) keeps it linear.</summary>
        public double AxisXLogarithmicBase { get => GetValue(AxisXLogarithmicBaseProperty); set => SetValue(AxisXLogarithmicBaseProperty, value); }
        public string LabelLeft { get => GetValue(LabelLeftProperty); set => SetValue(LabelLeftProperty, value); }
        public string LabelRight { get => GetValue(LabelRightProperty); set => SetValue(LabelRightProperty, value); }
        public string LabelX { get => GetValue(LabelXProperty); set => SetValue(LabelXProperty, value); }
        public bool IsAutoScaleX { get => GetValue(IsAutoScaleXProperty); set => SetValue(IsAutoScaleXProperty, value); }
        public bool IsVisibleMarker { get => GetValue(IsVisibleMarkerProperty); set => SetValue(IsVisibleMarkerProperty, value); }
        public bool IsEnabledMarkerLimitRight { get => GetValue(IsEnabledMarkerLimitRightProperty); set => SetValue(IsEnabledMarkerLimitRightProperty, value); }
        public bool IsVisibleMarkerLimitRight { get => GetValue(IsVisibleMarkerLimitRightProperty); set => SetValue(IsVisibleMarkerLimitRightProperty, value); }
        public IBrush Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

        private enum Drag { None, Marker, Limit }

        private INotifyCollectionChanged resultsNotifier;
        private readonly List<SeriesResultsViewModel> subscribed = new List<SeriesResultsViewModel>();
        private readonly ContextMenu menu = new ContextMenu();
        private Drag drag;
        // Geometry of the last drawing, used to turn pointer positions into values.
        private Rect plot;
        private double xmin = 0, xmax = 1, leftMin = 0, leftMax = 1, rightMin = 0, rightMax = 1;
        private bool isLog;

        static ChartResults()
        {
            AffectsRender<ChartResults>(PositionMarkerProperty, PositionMarkerLimitRightProperty, LeftRangeProperty,
                RightRangeProperty, AxisXLogarithmicBaseProperty, LabelLeftProperty, LabelRightProperty, LabelXProperty,
                IsAutoScaleXProperty, IsVisibleMarkerProperty, IsEnabledMarkerLimitRightProperty,
                IsVisibleMarkerLimitRightProperty, ForegroundProperty);
        }

        public ChartResults()
        {
            ClipToBounds = true;
            // The context menu switches x auto scaling and shows or hides each series.
            menu.Opening += (_, _) => BuildMenu();
            menu.Items.Add(new MenuItem());
            ContextMenu = menu;
        }

        private void BuildMenu()
        {
            menu.Items.Clear();
            var autoX = new MenuItem { Header = "Автомасштаб X", ToggleType = MenuItemToggleType.CheckBox, IsChecked = IsAutoScaleX };
            autoX.Click += (_, _) => SetCurrentValue(IsAutoScaleXProperty, !IsAutoScaleX);
            menu.Items.Add(autoX);
            if (Results == null || Results.Count == 0) return;
            menu.Items.Add(new Separator());
            foreach (var series in Results.Where(s => s != null))
            {
                var item = new MenuItem { Header = series.NameResult, ToggleType = MenuItemToggleType.CheckBox, IsChecked = series.IsVisible };
                item.Click += (_, _) => series.IsVisible = !series.IsVisible;
                menu.Items.Add(item);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Min(300, availableSize.Width), Math.Min(200, availableSize.Height));
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == ResultsProperty)
            {
                if (resultsNotifier != null) resultsNotifier.CollectionChanged -= OnResultsCollectionChanged;
                resultsNotifier = change.NewValue as INotifyCollectionChanged;
                if (resultsNotifier != null) resultsNotifier.CollectionChanged += OnResultsCollectionChanged;
                SubscribeSeries();
                InvalidateVisual();
            }
        }

        private void OnResultsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnUiThread(() =>
            {
                SubscribeSeries();
                InvalidateVisual();
            });
        }

        private void SubscribeSeries()
        {
            foreach (var s in subscribed)
            {
                s.DataChanged -= OnSeriesChanged;
                s.PropertyChanged -= OnSeriesPropertyChanged;
            }
            subscribed.Clear();
            if (Results != null) subscribed.AddRange(Results.Where(s => s != null));
            foreach (var s in subscribed)
            {
                s.DataChanged += OnSeriesChanged;
                s.PropertyChanged += OnSeriesPropertyChanged;
            }
        }

        private void OnSeriesChanged(object sender, EventArgs e) => OnUiThread(InvalidateVisual);

        private void OnSeriesPropertyChanged(object sender, PropertyChangedEventArgs e) => OnUiThread(InvalidateVisual);

        private static void OnUiThread(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess()) action();
            else Dispatcher.UIThread.Post(action);
        }

        private double LogBase => AxisXLogarithmicBase > 1 ? AxisXLogarithmicBase : 0;

        // Pixel <-> value on the axes of the last drawing.
        private double Tx(double x) => isLog ? Math.Log(x) : x;
        private double XToPixel(double x) => plot.Left + (Tx(x) - Tx(xmin)) / (Tx(xmax) - Tx(xmin)) * plot.Width;
        private double PixelToX(double px)
        {
            double t = Tx(xmin) + (px - plot.Left) / plot.Width * (Tx(xmax) - Tx(xmin));
            return isLog ? Math.Exp(t) : t;
        }
        private static double YToPixel(double y, double min, double max, Rect plot) =>
            Math.Clamp(plot.Bottom - (y - min) / (max - min) * plot.Height, -1e5, 1e5);
        private double PixelToRight(double py) => rightMin + (plot.Bottom - py) / plot.Height * (rightMax - rightMin);

        /// <summary>Works out the x and y ranges from the series (left as they are while dragging).</summary>
        private void UpdateRanges(List<(SeriesResultsViewModel Series, (double X, double Y)[] Points)> series, bool hasRight)
        {
            isLog = LogBase > 0;
            double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
            if (IsAutoScaleX)
            {
                foreach (var (_, points) in series)
                    foreach (var p in points)
                        if (ChartTools.IsFinite(p.X) && (!isLog || p.X > 0))
                        {
                            lo = Math.Min(lo, p.X);
                            hi = Math.Max(hi, p.X);
                        }
            }
            if (!(lo <= hi))
            {
                lo = LeftRange;
                hi = RightRange;
            }
            if (isLog)
            {
                if (!(lo > 0)) lo = hi > 0 ? hi / 10 : 1;
                if (!(hi > lo)) hi = lo * 10;
            }
            else if (!(ChartTools.IsFinite(lo) && ChartTools.IsFinite(hi) && hi > lo))
            {
                double c = ChartTools.IsFinite(lo) ? lo : 0;
                double d = Math.Abs(c) > 0 ? Math.Abs(c) * 0.1 : 1;
                lo = c - d; hi = c + d;
            }
            xmin = lo; xmax = hi;

            YRange(series, TypeVerticalAxis.Left, double.NaN, out leftMin, out leftMax);
            if (hasRight)
                YRange(series, TypeVerticalAxis.Right, IsVisibleMarkerLimitRight ? PositionMarkerLimitRight : double.NaN,
                    out rightMin, out rightMax);
        }

        private void YRange(List<(SeriesResultsViewModel Series, (double X, double Y)[] Points)> series,
            TypeVerticalAxis axis, double extra, out double min, out double max)
        {
            min = double.PositiveInfinity;
            max = double.NegativeInfinity;
            foreach (var (s, points) in series)
            {
                if (s.TypeVerticalAxis != axis) continue;
                foreach (var p in points)
                {
                    if (!ChartTools.IsFinite(p.Y) || p.X < xmin || p.X > xmax) continue;
                    min = Math.Min(min, p.Y);
                    max = Math.Max(max, p.Y);
                }
            }
            if (ChartTools.IsFinite(extra))
            {
                min = Math.Min(min, extra);
                max = Math.Max(max, extra);
            }
            if (!(min <= max)) { min = 0; max = 1; }
            ChartTools.RoundOutward(ref min, ref max, 6);
        }

        public override void Render(DrawingContext context)
        {
            var size = Bounds.Size;
            if (size.Width < 20 || size.Height < 20) return;
            IBrush fg = Foreground ?? Brushes.Gray;
            var gridPen = new Pen(ChartTools.WithOpacity(fg, 0.15), 1);
            var axisPen = new Pen(ChartTools.WithOpacity(fg, 0.6), 1);
            // Transparent fill, so the whole area takes the pointer (dragging, context menu).
            context.DrawRectangle(Brushes.Transparent, null, new Rect(size));

            var results = Results;
            var all = results == null ? new List<SeriesResultsViewModel>() : results.Where(s => s != null).ToList();
            var series = all.Where(s => s.IsVisible).Select(s => (Series: s, Points: s.GetPoints())).ToList();
            bool hasRight = IsVisibleMarkerLimitRight || all.Any(s => s.TypeVerticalAxis == TypeVerticalAxis.Right);
            if (drag == Drag.None) UpdateRanges(series, hasRight);

            double lineHeight = ChartTools.Text("0", fg).Height;
            var leftTicks = ChartTools.LinearTicks(leftMin, leftMax, Math.Max(2, (int)(size.Height / 40)), out double leftStep);
            double rightStep = 1;
            var rightTicks = hasRight
                ? ChartTools.LinearTicks(rightMin, rightMax, Math.Max(2, (int)(size.Height / 40)), out rightStep)
                : new List<double>();
            double leftWidth = leftTicks.Select(v => ChartTools.Text(ChartTools.FormatTick(v, leftStep), fg).Width).DefaultIfEmpty(0).Max();
            double rightWidth = rightTicks.Select(v => ChartTools.Text(ChartTools.FormatTick(v, rightStep), fg).Width).DefaultIfEmpty(0).Max();
            double left = leftWidth + 8 + (string.IsNullOrEmpty(LabelLeft) ? 0 : lineHeight + 4);
            double right = hasRight ? rightWidth + 8 + (string.IsNullOrEmpty(LabelRight) ? 0 : lineHeight + 4) : 12;
            double top = lineHeight + 6;
            double bottom = size.Height - lineHeight - 6 - (string.IsNullOrEmpty(LabelX) ? 0 : lineHeight + 2);
            if (drag == Drag.None)
                plot = new Rect(left, top, Math.Max(1, size.Width - left - right), Math.Max(1, bottom - top));

            // Left axis with grid, right axis ticks, x axis in MHz.
            ChartTools.DrawYTicks(context, leftTicks, leftStep, v => YToPixel(v, leftMin, leftMax, plot), plot, gridPen, fg);
            foreach (var v in rightTicks)
            {
                double py = YToPixel(v, rightMin, rightMax, plot);
                context.DrawLine(axisPen, new Point(plot.Right, py), new Point(plot.Right + 4, py));
                var t = ChartTools.Text(ChartTools.FormatTick(v, rightStep), fg);
                context.DrawText(t, new Point(plot.Right + 6, py - t.Height / 2));
            }
            if (isLog)
            {
                foreach (var v in ChartTools.LogTicks(xmin, xmax, LogBase))
                {
                    double px = XToPixel(v);
                    context.DrawLine(gridPen, new Point(px, plot.Top), new Point(px, plot.Bottom));
                    var t = ChartTools.Text((v / 1e6).ToString("G4", CultureInfo.CurrentCulture), fg);
                    context.DrawText(t, new Point(px - t.Width / 2, plot.Bottom + 3));
                }
            }
            else
            {
                var ticks = ChartTools.LinearTicks(xmin / 1e6, xmax / 1e6, Math.Max(2, (int)(plot.Width / 90)), out double step);
                foreach (var v in ticks)
                {
                    double px = XToPixel(v * 1e6);
                    context.DrawLine(gridPen, new Point(px, plot.Top), new Point(px, plot.Bottom));
                    var t = ChartTools.Text(ChartTools.FormatTick(v, step), fg);
                    context.DrawText(t, new Point(px - t.Width / 2, plot.Bottom + 3));
                }
            }
            ChartTools.DrawFrame(context, plot, axisPen, fg, lineHeight, LabelX, LabelLeft);
            if (hasRight && !string.IsNullOrEmpty(LabelRight))
            {
                var t = ChartTools.Text(LabelRight, fg);
                using (context.PushTransform(Matrix.CreateRotation(Math.PI / 2) *
                                             Matrix.CreateTranslation(size.Width - 2, plot.Top + (plot.Height - t.Width) / 2)))
                    context.DrawText(t, new Point(0, 0));
            }

            using (context.PushClip(plot))
            {
                foreach (var (s, points) in series)
                {
                    bool onRight = s.TypeVerticalAxis == TypeVerticalAxis.Right;
                    if (onRight && !hasRight) continue;
                    double min = onRight ? rightMin : leftMin, max = onRight ? rightMax : leftMax;
                    var brush = new SolidColorBrush(s.Color);
                    var geometry = new StreamGeometry();
                    using (var g = geometry.Open())
                    {
                        bool open = false;
                        foreach (var p in points)
                        {
                            if (!ChartTools.IsFinite(p.X) || !ChartTools.IsFinite(p.Y) || (isLog && p.X <= 0))
                            {
                                if (open) g.EndFigure(false);
                                open = false;
                                continue;
                            }
                            var pt = new Point(Math.Clamp(XToPixel(p.X), -1e5, 1e5), YToPixel(p.Y, min, max, plot));
                            if (!open) { g.BeginFigure(pt, false); open = true; }
                            else g.LineTo(pt);
                        }
                        if (open) g.EndFigure(false);
                    }
                    context.DrawGeometry(null, new Pen(brush, 1.5), geometry);
                    if (points.Length < 300)
                    {
                        foreach (var p in points)
                        {
                            if (!ChartTools.IsFinite(p.X) || !ChartTools.IsFinite(p.Y) || (isLog && p.X <= 0)) continue;
                            context.DrawEllipse(brush, null, new Point(XToPixel(p.X), YToPixel(p.Y, min, max, plot)), 2.5, 2.5);
                        }
                    }
                }

                if (IsVisibleMarkerLimitRight && ChartTools.IsFinite(PositionMarkerLimitRight))
                {
                    var brush = new SolidColorBrush(Colors.OrangeRed);
                    double py = YToPixel(PositionMarkerLimitRight, rightMin, rightMax, plot);
                    context.DrawLine(new Pen(brush, drag == Drag.Limit ? 2 : 1.5, DashStyle.Dash), new Point(plot.Left, py), new Point(plot.Right, py));
                    var t = ChartTools.Text("Порог " + PositionMarkerLimitRight.ToString("0.##", CultureInfo.CurrentCulture), brush);
                    context.DrawText(t, new Point(plot.Right - t.Width - 4, py - t.Height - 1));
                }
            }

            if (IsVisibleMarker && ChartTools.IsFinite(PositionMarker) && (!isLog || PositionMarker > 0))
            {
                double px = XToPixel(PositionMarker);
                if (px >= plot.Left - 1 && px <= plot.Right + 1)
                {
                    var brush = new SolidColorBrush(Colors.Red);
                    context.DrawLine(new Pen(brush, drag == Drag.Marker ? 2 : 1.5), new Point(px, plot.Top), new Point(px, plot.Bottom));
                    var t = ChartTools.Text((PositionMarker / 1e6).ToString("0.000###", CultureInfo.CurrentCulture) + " МГц", brush);
                    context.DrawText(t, new Point(Math.Clamp(px - t.Width / 2, 0, Math.Max(0, size.Width - t.Width)), 2));
                }
            }
        }

        private bool NearLimit(Point p)
        {
            if (!IsVisibleMarkerLimitRight || !IsEnabledMarkerLimitRight || !ChartTools.IsFinite(PositionMarkerLimitRight)) return false;
            return Math.Abs(p.Y - YToPixel(PositionMarkerLimitRight, rightMin, rightMax, plot)) <= 6 &&
                   p.X >= plot.Left && p.X <= plot.Right;
        }

        private bool NearMarker(Point p)
        {
            return IsVisibleMarker && ChartTools.IsFinite(PositionMarker) && (!isLog || PositionMarker > 0) &&
                   Math.Abs(p.X - XToPixel(PositionMarker)) <= 6;
        }

        protected override void OnPointerPressed(PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);
            if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) return;
            var p = e.GetPosition(this);
            if (!plot.Contains(p)) return;
            if (NearLimit(p)) drag = Drag.Limit;
            else if (IsVisibleMarker) drag = Drag.Marker;
            else return;
            e.Pointer.Capture(this);
            e.Handled = true;
            MoveTo(p);
        }

        protected override void OnPointerMoved(PointerEventArgs e)
        {
            base.OnPointerMoved(e);
            var p = e.GetPosition(this);
            if (drag != Drag.None)
            {
                MoveTo(p);
                return;
            }
            Cursor = NearLimit(p) ? new Cursor(StandardCursorType.SizeNorthSouth)
                : NearMarker(p) ? new Cursor(StandardCursorType.SizeWestEast)
                : Cursor.Default;
        }

        protected override void OnPointerReleased(PointerReleasedEventArgs e)
        {
            base.OnPointerReleased(e);
            if (drag == Drag.None) return;
            drag = Drag.None;
            e.Pointer.Capture(null);
            InvalidateVisual();
        }

        protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
        {
            base.OnPointerCaptureLost(e);
            if (drag == Drag.None) return;
            drag = Drag.None;
            InvalidateVisual();
        }

        private static double RoundTo(double v, double step)
        {
            if (!(step > 0) || !ChartTools.IsFinite(v)) return v;
            double r = Math.Round(v / step) * step;
            // Drops the binary noise of the product (3.4000000000000004 becomes 3.4).
            return step < 1 ? Math.Round(r, Math.Clamp((int)Math.Ceiling(-Math.Log10(step) - 1e-9), 0, 15)) : r;
        }

        /// <summary>Moves the dragged marker to the pointer; the bound value follows.</summary>
        private void MoveTo(Point p)
        {
            if (drag == Drag.Marker)
            {
                double x = PixelToX(Math.Clamp(p.X, plot.Left, plot.Right));
                // Rounded to a 1-2-5 step about one pixel wide (4 significant digits on a log axis).
                x = isLog ? double.Parse(x.ToString("G4", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture)
                    : RoundTo(x, ChartTools.NiceStep((xmax - xmin) / plot.Width, 1));
                SetCurrentValue(PositionMarkerProperty, x);
            }
            else if (drag == Drag.Limit)
            {
                double y = PixelToRight(Math.Clamp(p.Y, plot.Top, plot.Bottom));
                SetCurrentValue(PositionMarkerLimitRightProperty, RoundTo(y, ChartTools.NiceStep((rightMax - rightMin) / plot.Height, 1)));
            }
        }
    }
}

// Stand-in for the ParnasCharts library: ChartSpectrum, a trace chart (spectrum or oscillogram)
// with frequency markers and band markers, drawn in a custom Render.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Data;
using Avalonia.Media;
using Avalonia.Threading;

namespace ParnasCharts
{
    /// <summary>What <see cref="ChartSpectrum.GetValueNoiseMarker"/> gets for a noise marker.</summary>
    public class NoiseMarkerArgs
    {
        /// <summary>Marker frequency (chart x units, Hz).</summary>
        public double Frequency { get; init; }

        /// <summary>Visible span of the chart (RightRange − LeftRange).</summary>
        public double Span { get; init; }

        /// <summary>Bin width of the trace.</summary>
        public double Period { get; init; }

        /// <summary>x of the first bin of the trace.</summary>
        public double OffsetX { get; init; }
    }

    /// <summary>
    /// Draws <see cref="Data"/> at x = OffsetX + i·Period between LeftRange and RightRange (the
    /// data's extent when IsAutoScaleX) and BottomRange..TopRange (the visible data's extent when
    /// IsAutoScaleY), with its markers and band markers. In auto mode the chart writes the ranges
    /// it uses back into those properties.
    /// </summary>
    public class ChartSpectrum : Control
    {
        public static readonly StyledProperty<IList<double>> DataProperty =
            AvaloniaProperty.Register<ChartSpectrum, IList<double>>(nameof(Data));

        public static readonly StyledProperty<double> OffsetXProperty =
            AvaloniaProperty.Register<ChartSpectrum, double>(nameof(OffsetX), 0);

        public static readonly StyledProperty<double> PeriodProperty =
            AvaloniaProperty.Register<ChartSpectrum, double>(nameof(Period), 1);

        public static readonly StyledProperty<double> LeftRangeProperty =
            AvaloniaProperty.Register<ChartSpectrum, double>(nameof(LeftRange), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> RightRangeProperty =
            AvaloniaProperty.Register<ChartSpectrum, double>(nameof(RightRange), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> TopRangeProperty =
            AvaloniaProperty.Register<ChartSpectrum, double>(nameof(TopRange), 0, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<double> BottomRangeProperty =
            AvaloniaProperty.Register<ChartSpectrum, double>(nameof(BottomRange), -100, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> IsAutoScaleXProperty =
            AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsAutoScaleX), true, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<bool> IsAutoScaleYProperty =
            AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsAutoScaleY), true, defaultBindingMode: BindingMode.TwoWay);

        public static readonly StyledProperty<ObservableCollection<MarkerSpectrumViewModel>> MarkersProperty =
            AvaloniaProperty.Register<ChartSpectrum, ObservableCollection<MarkerSpectrumViewModel>>(nameof(Markers));

        public static readonly StyledProperty<ObservableCollection<SpanMarkerSpectrumViewModel>> SpanMarkersProperty =
            AvaloniaProperty.Register<ChartSpectrum, ObservableCollection<SpanMarkerSpectrumViewModel>>(nameof(SpanMarkers));

        public static readonly StyledProperty<string> MarkersUnitsProperty =
            AvaloniaProperty.Register<ChartSpectrum, string>(nameof(MarkersUnits), "");

        public static readonly StyledProperty<string> TitleProperty =
            AvaloniaProperty.Register<ChartSpectrum, string>(nameof(Title), "");

        public static readonly StyledProperty<string> LabelXProperty =
            AvaloniaProperty.Register<ChartSpectrum, string>(nameof(LabelX));

        public static readonly StyledProperty<string> LabelYProperty =
            AvaloniaProperty.Register<ChartSpectrum, string>(nameof(LabelY), "");

        public static readonly StyledProperty<bool> IsMHzProperty =
            AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsMHz), true);

        public static readonly StyledProperty<bool> IsVisiblePanelCountPointsProperty =
            AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsVisiblePanelCountPoints), true);

        public static readonly StyledProperty<bool> IsVisiblePanelMarkersProperty =
            AvaloniaProperty.Register<ChartSpectrum, bool>(nameof(IsVisiblePanelMarkers), true);

        public static readonly StyledProperty<IBrush> ForegroundProperty =
            TextElement.ForegroundProperty.AddOwner<ChartSpectrum>();

        /// <summary>
        /// Level of a noise marker (the application sets it once): gets the marker frequency and
        /// the trace geometry, returns the noise density in dBm/Hz (the application works it out
        /// from the analyser's dBm trace, whatever unit the chart shows).
        /// </summary>
        public static Func<NoiseMarkerArgs, double> GetValueNoiseMarker { get; set; }

        /// <summary>Trace colour; set its Color to recolour the trace.</summary>
        public SolidColorBrush SignalColorBrush { get; } = new SolidColorBrush(Colors.DodgerBlue);

        /// <summary>The trace (one value per bin).</summary>
        public IList<double> Data { get => GetValue(DataProperty); set => SetValue(DataProperty, value); }
        public double OffsetX { get => GetValue(OffsetXProperty); set => SetValue(OffsetXProperty, value); }
        public double Period { get => GetValue(PeriodProperty); set => SetValue(PeriodProperty, value); }
        public double LeftRange { get => GetValue(LeftRangeProperty); set => SetValue(LeftRangeProperty, value); }
        public double RightRange { get => GetValue(RightRangeProperty); set => SetValue(RightRangeProperty, value); }
        public double TopRange { get => GetValue(TopRangeProperty); set => SetValue(TopRangeProperty, value); }
        public double BottomRange { get => GetValue(BottomRangeProperty); set => SetValue(BottomRangeProperty, value); }
        public bool IsAutoScaleX { get => GetValue(IsAutoScaleXProperty); set => SetValue(IsAutoScaleXProperty, value); }
        public bool IsAutoScaleY { get => GetValue(IsAutoScaleYProperty); set => SetValue(IsAutoScaleYProperty, value); }
        public ObservableCollection<MarkerSpectrumViewModel> Markers { get => GetValue(MarkersProperty); set => SetValue(MarkersProperty, value); }
        public ObservableCollection<SpanMarkerSpectrumViewModel> SpanMarkers { get => GetValue(SpanMarkersProperty); set => SetValue(SpanMarkersProperty, value); }
        /// <summary>Unit text appended to the values the chart writes into its markers.</summary>
        public string MarkersUnits { get => GetValue(MarkersUnitsProperty); set => SetValue(MarkersUnitsProperty, value); }
        public string Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        /// <summary>X axis caption; when unset, a frequency caption in MHz or Hz (see IsMHz).</summary>
        public string LabelX { get => GetValue(LabelXProperty); set => SetValue(LabelXProperty, value); }
        public string LabelY { get => GetValue(LabelYProperty); set => SetValue(LabelYProperty, value); }
        /// <summary>
        /// x values are Hz and the axis shows them in MHz. A chart whose caller names the x axis
        /// (LabelX, e.g. "Время, мс") shows x as it is, in the unit of that caption.
        /// </summary>
        public bool IsMHz { get => GetValue(IsMHzProperty); set => SetValue(IsMHzProperty, value); }
        public bool IsVisiblePanelCountPoints { get => GetValue(IsVisiblePanelCountPointsProperty); set => SetValue(IsVisiblePanelCountPointsProperty, value); }
        /// <summary>Shows a line above the plot with every marker's frequency and value.</summary>
        public bool IsVisiblePanelMarkers { get => GetValue(IsVisiblePanelMarkersProperty); set => SetValue(IsVisiblePanelMarkersProperty, value); }
        public IBrush Foreground { get => GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }

        private INotifyCollectionChanged dataNotifier;
        private INotifyCollectionChanged markersNotifier;
        private INotifyCollectionChanged spanMarkersNotifier;
        private readonly List<INotifyPropertyChanged> itemSubscriptions = new List<INotifyPropertyChanged>();
        private readonly MenuItem menuAutoX;
        private readonly MenuItem menuAutoY;
        private bool refreshing;

        static ChartSpectrum()
        {
            AffectsRender<ChartSpectrum>(TitleProperty, LabelXProperty, LabelYProperty,
                IsVisiblePanelCountPointsProperty, IsVisiblePanelMarkersProperty, ForegroundProperty);
        }

        public ChartSpectrum()
        {
            ClipToBounds = true;
            // Each chart owns its marker lists until a binding supplies others.
            SetCurrentValue(MarkersProperty, new ObservableCollection<MarkerSpectrumViewModel>());
            SetCurrentValue(SpanMarkersProperty, new ObservableCollection<SpanMarkerSpectrumViewModel>());
            SignalColorBrush.PropertyChanged += (_, _) => InvalidateVisual();

            menuAutoX = new MenuItem { Header = "Автомасштаб X", ToggleType = MenuItemToggleType.CheckBox };
            menuAutoX.Click += (_, _) => SetCurrentValue(IsAutoScaleXProperty, !IsAutoScaleX);
            menuAutoY = new MenuItem { Header = "Автомасштаб Y", ToggleType = MenuItemToggleType.CheckBox };
            menuAutoY.Click += (_, _) => SetCurrentValue(IsAutoScaleYProperty, !IsAutoScaleY);
            var menu = new ContextMenu();
            menu.Items.Add(menuAutoX);
            menu.Items.Add(menuAutoY);
            menu.Opening += (_, _) =>
            {
                menuAutoX.IsChecked = IsAutoScaleX;
                menuAutoY.IsChecked = IsAutoScaleY;
            };
            ContextMenu = menu;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(Math.Min(300, availableSize.Width), Math.Min(200, availableSize.Height));
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            var p = change.Property;
            if (p == DataProperty)
            {
                Subscribe(ref dataNotifier, change.NewValue as INotifyCollectionChanged, OnDataCollectionChanged);
                Refresh();
            }
            else if (p == MarkersProperty)
            {
                Subscribe(ref markersNotifier, change.NewValue as INotifyCollectionChanged, OnMarkersCollectionChanged);
                SubscribeItems();
                Refresh();
            }
            else if (p == SpanMarkersProperty)
            {
                Subscribe(ref spanMarkersNotifier, change.NewValue as INotifyCollectionChanged, OnMarkersCollectionChanged);
                SubscribeItems();
                InvalidateVisual();
            }
            else if (p == OffsetXProperty || p == PeriodProperty || p == LeftRangeProperty || p == RightRangeProperty ||
                     p == TopRangeProperty || p == BottomRangeProperty || p == IsAutoScaleXProperty ||
                     p == IsAutoScaleYProperty || p == MarkersUnitsProperty || p == IsMHzProperty)
            {
                Refresh();
            }
        }

        private static void Subscribe(ref INotifyCollectionChanged field, INotifyCollectionChanged value, NotifyCollectionChangedEventHandler handler)
        {
            if (field != null) field.CollectionChanged -= handler;
            field = value;
            if (field != null) field.CollectionChanged += handler;
        }

        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => OnUiThread(Refresh);

        private void OnMarkersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnUiThread(() =>
            {
                SubscribeItems();
                Refresh();
            });
        }

        /// <summary>Listens to every marker and band marker, so their changes redraw the chart.</summary>
        private void SubscribeItems()
        {
            foreach (var item in itemSubscriptions) item.PropertyChanged -= OnItemPropertyChanged;
            itemSubscriptions.Clear();
            if (Markers != null) itemSubscriptions.AddRange(Markers);
            if (SpanMarkers != null) itemSubscriptions.AddRange(SpanMarkers);
            foreach (var item in itemSubscriptions) item.PropertyChanged += OnItemPropertyChanged;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnUiThread(() =>
            {
                // A marker's value is worked out again when it moves or changes kind.
                if (sender is MarkerSpectrumViewModel &&
                    e.PropertyName is nameof(MarkerSpectrumViewModel.Position) or nameof(MarkerSpectrumViewModel.IsNoise)
                        or nameof(MarkerSpectrumViewModel.IsAutoUpdateValue))
                    Refresh();
                else
                    InvalidateVisual();
            });
        }

        private static void OnUiThread(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess()) action();
            else Dispatcher.UIThread.Post(action);
        }

        private bool ShowsMHz => IsMHz && LabelX == null;

        private double EffectivePeriod => Period > 0 && ChartTools.IsFinite(Period) ? Period : 1;

        /// <summary>The x range drawn: LeftRange..RightRange, or the data's extent if that is empty.</summary>
        private void GetXRange(IList<double> data, out double xmin, out double xmax)
        {
            xmin = LeftRange;
            xmax = RightRange;
            if (ChartTools.IsFinite(xmin) && ChartTools.IsFinite(xmax) && xmax > xmin) return;
            int n = data?.Count ?? 0;
            xmin = OffsetX;
            xmax = OffsetX + Math.Max(1, n - 1) * EffectivePeriod;
        }

        /// <summary>Index range of the bins inside [xmin, xmax].</summary>
        private void GetIndexRange(int n, double xmin, double xmax, out int i0, out int i1)
        {
            double period = EffectivePeriod;
            i0 = (int)Math.Max(0, Math.Min(n, Math.Ceiling((xmin - OffsetX) / period - 1e-9)));
            i1 = (int)Math.Max(-1, Math.Min(n - 1, Math.Floor((xmax - OffsetX) / period + 1e-9)));
        }

        /// <summary>
        /// Applies auto scaling (writing the ranges back), updates the markers that follow the
        /// trace, then redraws.
        /// </summary>
        private void Refresh()
        {
            if (refreshing) return;
            refreshing = true;
            try
            {
                var data = Data;
                int n = data?.Count ?? 0;
                if (IsAutoScaleX && n > 0)
                {
                    SetCurrentValue(LeftRangeProperty, OffsetX);
                    SetCurrentValue(RightRangeProperty, OffsetX + Math.Max(1, n - 1) * EffectivePeriod);
                }
                GetXRange(data, out double xmin, out double xmax);
                if (IsAutoScaleY && n > 0)
                {
                    GetIndexRange(n, xmin, xmax, out int i0, out int i1);
                    double min = double.PositiveInfinity, max = double.NegativeInfinity;
                    for (int i = i0; i <= i1; i++)
                    {
                        double v = data[i];
                        if (!ChartTools.IsFinite(v)) continue;
                        if (v < min) min = v;
                        if (v > max) max = v;
                    }
                    if (min <= max)
                    {
                        // A little room, so peaks do not touch the top edge.
                        double pad = (max - min) * 0.05;
                        min -= pad;
                        max += pad;
                        ChartTools.RoundOutward(ref min, ref max, 8);
                        SetCurrentValue(BottomRangeProperty, min);
                        SetCurrentValue(TopRangeProperty, max);
                    }
                }
                UpdateMarkers(data, xmin, xmax);
            }
            finally
            {
                refreshing = false;
            }
            InvalidateVisual();
        }

        private void UpdateMarkers(IList<double> data, double xmin, double xmax)
        {
            var markers = Markers;
            if (markers == null) return;
            int n = data?.Count ?? 0;
            foreach (var marker in markers)
            {
                if (marker == null) continue;
                // A new marker without a frequency goes to the highest visible bin.
                if (double.IsNaN(marker.Position) && n > 0)
                {
                    GetIndexRange(n, xmin, xmax, out int i0, out int i1);
                    int best = -1;
                    for (int i = i0; i <= i1; i++)
                        if (ChartTools.IsFinite(data[i]) && (best < 0 || data[i] > data[best])) best = i;
                    if (best >= 0) marker.Position = OffsetX + best * EffectivePeriod;
                }
                if (!marker.IsAutoUpdateValue || double.IsNaN(marker.Position)) continue;
                string units = MarkersUnits ?? "";
                if (marker.IsNoise)
                {
                    var func = GetValueNoiseMarker;
                    if (func == null) { marker.Value = "—"; continue; }
                    try
                    {
                        double v = func(new NoiseMarkerArgs
                        {
                            Frequency = marker.Position,
                            Span = xmax - xmin,
                            Period = EffectivePeriod,
                            OffsetX = OffsetX
                        });
                        marker.Value = FormatLevel(v, "дБм/Гц");
                    }
                    catch (Exception)
                    {
                        marker.Value = "—";
                    }
                }
                else
                {
                    int index = IndexOf(marker.Position, n);
                    marker.Value = index >= 0 ? FormatLevel(data[index], units) : "—";
                }
            }
        }

        /// <summary>Bin nearest to x, or -1 outside the trace.</summary>
        private int IndexOf(double x, int n)
        {
            if (n == 0 || !ChartTools.IsFinite(x)) return -1;
            double i = Math.Round((x - OffsetX) / EffectivePeriod);
            return i >= 0 && i < n ? (int)i : -1;
        }

        private static string FormatLevel(double v, string units)
        {
            string text = v.ToString("F2", CultureInfo.CurrentCulture);
            return string.IsNullOrEmpty(units) ? text : text + " " + units;
        }

        private string FormatX(double x)
        {
            return ShowsMHz
                ? (x / 1e6).ToString("0.000###", CultureInfo.CurrentCulture) + " МГц"
                : x.ToString("0.###", CultureInfo.CurrentCulture);
        }

        public override void Render(DrawingContext context)
        {
            var size = Bounds.Size;
            if (size.Width < 20 || size.Height < 20) return;
            IBrush fg = Foreground ?? Brushes.Gray;
            IBrush gridBrush = ChartTools.WithOpacity(fg, 0.15);
            var axisPen = new Pen(ChartTools.WithOpacity(fg, 0.6), 1);
            var gridPen = new Pen(gridBrush, 1);
            // Transparent fill, so the whole area takes the pointer (context menu).
            context.DrawRectangle(Brushes.Transparent, null, new Rect(size));

            var data = Data;
            int n = data?.Count ?? 0;
            double scaleX = ShowsMHz ? 1e6 : 1;
            GetXRange(data, out double xmin, out double xmax);
            double ymin = BottomRange, ymax = TopRange;
            if (!(ChartTools.IsFinite(ymin) && ChartTools.IsFinite(ymax) && ymax > ymin))
            {
                ymin = -100; ymax = 0;
            }

            double lineHeight = ChartTools.Text("0", fg).Height;
            double top = 4;
            if (!string.IsNullOrEmpty(Title))
            {
                var t = ChartTools.Text(Title, fg, ChartTools.FontSize + 2);
                context.DrawText(t, new Point((size.Width - t.Width) / 2, top));
                top += t.Height + 4;
            }
            var markers = Markers;
            double panelTop = top;
            if (IsVisiblePanelMarkers && markers != null && markers.Count > 0)
                top += lineHeight + 4;

            var yTicks = ChartTools.LinearTicks(ymin, ymax, Math.Max(2, (int)(size.Height / 40)), out double yStep);
            double yLabelWidth = 0;
            foreach (var v in yTicks) yLabelWidth = Math.Max(yLabelWidth, ChartTools.Text(ChartTools.FormatTick(v, yStep), fg).Width);
            string labelX = LabelX ?? (ShowsMHz ? "Частота, МГц" : "Частота, Гц");
            double left = yLabelWidth + 8 + (string.IsNullOrEmpty(LabelY) ? 0 : lineHeight + 4);
            double bottom = size.Height - lineHeight - 6 - (string.IsNullOrEmpty(labelX) ? 0 : lineHeight + 2);
            var plot = new Rect(left, top + 2, Math.Max(1, size.Width - left - 10), Math.Max(1, bottom - top - 2));

            double X(double x) => plot.Left + (x - xmin) / (xmax - xmin) * plot.Width;
            double Y(double y) => Clamp(plot.Bottom - (y - ymin) / (ymax - ymin) * plot.Height);

            // Grid, ticks and captions.
            ChartTools.DrawYTicks(context, yTicks, yStep, Y, plot, gridPen, fg);
            var xTicks = ChartTools.LinearTicks(xmin / scaleX, xmax / scaleX, Math.Max(2, (int)(plot.Width / 90)), out double xStep);
            foreach (var v in xTicks)
            {
                double px = X(v * scaleX);
                context.DrawLine(gridPen, new Point(px, plot.Top), new Point(px, plot.Bottom));
                var t = ChartTools.Text(ChartTools.FormatTick(v, xStep), fg);
                context.DrawText(t, new Point(Math.Clamp(px - t.Width / 2, 0, Math.Max(0, size.Width - t.Width)), plot.Bottom + 3));
            }
            ChartTools.DrawFrame(context, plot, axisPen, fg, lineHeight, labelX, LabelY);

            using (context.PushClip(plot))
            {
                // Band markers under the trace.
                var spanMarkers = SpanMarkers;
                if (spanMarkers != null)
                {
                    foreach (var band in spanMarkers)
                    {
                        if (band == null || !ChartTools.IsFinite(band.Position) || !ChartTools.IsFinite(band.Span)) continue;
                        double x0 = Clamp(X(band.Position - band.Span / 2)), x1 = Clamp(X(band.Position + band.Span / 2));
                        var rect = new Rect(new Point(Math.Min(x0, x1), plot.Top), new Point(Math.Max(x0, x1), plot.Bottom));
                        context.DrawRectangle(new SolidColorBrush(band.Color, 0.25), new Pen(new SolidColorBrush(band.Color), 1), rect);
                        if (!string.IsNullOrEmpty(band.Value))
                        {
                            var t = ChartTools.Text(band.Value, new SolidColorBrush(band.Color));
                            // Below the marker captions, which sit at the top.
                            context.DrawText(t, new Point(rect.Center.X - t.Width / 2, plot.Bottom - t.Height - 2));
                        }
                    }
                }

                if (n > 0) DrawTrace(context, data, n, plot, xmin, xmax, X, Y);

                // Markers: a vertical line, a dot on the trace and the marker's value.
                if (markers != null)
                {
                    for (int k = 0; k < markers.Count; k++)
                    {
                        var marker = markers[k];
                        if (marker == null || !ChartTools.IsFinite(marker.Position)) continue;
                        double px = X(marker.Position);
                        if (px < plot.Left - 1 || px > plot.Right + 1) continue;
                        var brush = new SolidColorBrush(marker.Color);
                        context.DrawLine(new Pen(brush, 1), new Point(px, plot.Top), new Point(px, plot.Bottom));
                        int index = IndexOf(marker.Position, n);
                        if (index >= 0 && ChartTools.IsFinite(data[index]))
                            context.DrawEllipse(brush, null, new Point(px, Y(data[index])), 3, 3);
                        var t = ChartTools.Text($"M{k + 1} {marker.Value}", brush);
                        double tx = px + 3 + t.Width > plot.Right ? px - 3 - t.Width : px + 3;
                        context.DrawText(t, new Point(tx, plot.Top + 2 + (k % 4) * lineHeight));
                    }
                }

                if (IsVisiblePanelCountPoints)
                {
                    var t = ChartTools.Text($"Точек: {n}", fg);
                    context.DrawText(t, new Point(plot.Right - t.Width - 4, plot.Bottom - t.Height - 2));
                }
            }

            // The marker panel: every marker's frequency and value in one line.
            if (IsVisiblePanelMarkers && markers != null && markers.Count > 0)
            {
                double x = plot.Left;
                for (int k = 0; k < markers.Count && x < size.Width; k++)
                {
                    var marker = markers[k];
                    if (marker == null) continue;
                    var brush = new SolidColorBrush(marker.Color);
                    context.DrawRectangle(brush, null, new Rect(x, panelTop + (lineHeight - 8) / 2, 8, 8));
                    string pos = ChartTools.IsFinite(marker.Position) ? FormatX(marker.Position) : "—";
                    var t = ChartTools.Text($"M{k + 1} {pos}: {marker.Value}", fg);
                    context.DrawText(t, new Point(x + 11, panelTop));
                    x += 11 + t.Width + 16;
                }
            }
        }

        /// <summary>
        /// Draws the visible bins as one line. With more bins than pixels, each pixel column gets
        /// the minimum and maximum of its bins, so peaks stay visible.
        /// </summary>
        private void DrawTrace(DrawingContext context, IList<double> data, int n, Rect plot, double xmin, double xmax,
            Func<double, double> X, Func<double, double> Y)
        {
            GetIndexRange(n, xmin, xmax, out int i0, out int i1);
            // One bin either side, so the line runs to the plot edges.
            i0 = Math.Max(0, i0 - 1);
            i1 = Math.Min(n - 1, i1 + 1);
            if (i1 < i0) return;
            double period = EffectivePeriod;
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
            {
                bool open = false;
                void AddPoint(double px, double py)
                {
                    if (!open) { g.BeginFigure(new Point(px, py), false); open = true; }
                    else g.LineTo(new Point(px, py));
                }
                void Break()
                {
                    if (open) g.EndFigure(false);
                    open = false;
                }

                if (i1 - i0 > 2 * plot.Width)
                {
                    int column = int.MinValue;
                    double cmin = 0, cmax = 0;
                    for (int i = i0; i <= i1; i++)
                    {
                        double v = data[i];
                        if (!ChartTools.IsFinite(v)) continue;
                        int c = (int)Math.Floor(X(OffsetX + i * period));
                        if (c != column)
                        {
                            if (column != int.MinValue) { AddPoint(column, Y(cmax)); AddPoint(column, Y(cmin)); }
                            column = c; cmin = cmax = v;
                        }
                        else
                        {
                            cmin = Math.Min(cmin, v);
                            cmax = Math.Max(cmax, v);
                        }
                    }
                    if (column != int.MinValue) { AddPoint(column, Y(cmax)); AddPoint(column, Y(cmin)); }
                }
                else
                {
                    for (int i = i0; i <= i1; i++)
                    {
                        double v = data[i];
                        if (!ChartTools.IsFinite(v)) { Break(); continue; }
                        AddPoint(Clamp(X(OffsetX + i * period)), Y(v));
                    }
                }
                Break();
            }
            context.DrawGeometry(null, new Pen(SignalColorBrush, 1.2), geometry);
        }

        /// <summary>Keeps pixel coordinates of far-off values in a range the renderer handles.</summary>
        private static double Clamp(double v) => Math.Clamp(v, -1e5, 1e5);
    }
}

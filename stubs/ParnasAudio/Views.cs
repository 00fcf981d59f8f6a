// Stand-in for the ParnasAudio library: the LF generator panel and the demodulated-signal panel. No sound
// card is attached: the generator panel says so, and the playback panel draws the bound samples as a
// waveform but cannot play them.
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace ParnasAudio
{
    /// <summary>LF generator panel; DataContext is a <see cref="ManagerAudio"/>.</summary>
    public class GeneratorLfView : UserControl
    {
        public GeneratorLfView()
        {
            Content = new TextBlock
            {
                Text = "Генератор НЧ (звуковая карта) не подключен",
                Margin = new Thickness(4),
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
            };
        }
    }

    /// <summary>
    /// Demodulated-signal panel; DataContext is a <see cref="ManagerAudio"/>. Shows <see cref="Data"/>
    /// over <see cref="Time_ms"/> as a waveform. Playback through a sound card is not available.
    /// </summary>
    public class PlaybackDataView : UserControl
    {
        /// <summary>Demodulated samples, evenly spaced over <see cref="Time_ms"/>.</summary>
        public static readonly StyledProperty<List<double>> DataProperty =
            AvaloniaProperty.Register<PlaybackDataView, List<double>>(nameof(Data));

        /// <summary>Duration of <see cref="Data"/>, ms.</summary>
        public static readonly StyledProperty<double> Time_msProperty =
            AvaloniaProperty.Register<PlaybackDataView, double>(nameof(Time_ms));

        public List<double> Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        public double Time_ms
        {
            get => GetValue(Time_msProperty);
            set => SetValue(Time_msProperty, value);
        }

        private readonly Waveform waveform = new Waveform { Height = 80 };
        private readonly TextBlock textTime = new TextBlock { Margin = new Thickness(4, 2) };
        private readonly TextBlock textRange = new TextBlock { Margin = new Thickness(4, 2) };

        public PlaybackDataView()
        {
            var panel = new StackPanel { Orientation = Orientation.Vertical };
            panel.Children.Add(new Border
            {
                Margin = new Thickness(4),
                BorderThickness = new Thickness(1),
                BorderBrush = Brushes.Gray,
                Child = waveform,
            });
            panel.Children.Add(textTime);
            panel.Children.Add(textRange);
            panel.Children.Add(new TextBlock
            {
                Margin = new Thickness(4, 2),
                Text = "Воспроизведение через звуковую карту недоступно",
                TextWrapping = TextWrapping.Wrap,
                Opacity = 0.7,
            });
            Content = panel;
            UpdateTexts();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == DataProperty)
            {
                waveform.Samples = Data;
                UpdateTexts();
            }
            else if (change.Property == Time_msProperty)
                UpdateTexts();
        }

        private void UpdateTexts()
        {
            CultureInfo c = CultureInfo.CurrentCulture;
            List<double> data = Data;
            int count = data?.Count ?? 0;
            textTime.Text = string.Format(c, "Время: 0 … {0:0.###} мс, отсчётов: {1}", Time_ms, count);
            if (count == 0)
                textRange.Text = "Нет данных";
            else
            {
                double min = double.MaxValue, max = double.MinValue;
                foreach (double v in data)
                {
                    if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                    if (v < min) min = v;
                    if (v > max) max = v;
                }
                textRange.Text = min > max
                    ? "Нет конечных значений"
                    : string.Format(c, "Мин: {0:G4}, макс: {1:G4}", min, max);
            }
        }

        /// <summary>Draws samples left to right across its width, scaled from their minimum to maximum.</summary>
        private sealed class Waveform : Control
        {
            private List<double> samples;

            public List<double> Samples
            {
                get => samples;
                set { samples = value; InvalidateVisual(); }
            }

            private static readonly IPen PenAxis = new Pen(Brushes.Gray, 1, DashStyle.Dash);
            private static readonly IPen PenSignal = new Pen(Brushes.DodgerBlue, 1);

            public override void Render(DrawingContext context)
            {
                Rect r = new Rect(Bounds.Size);
                context.FillRectangle(Brushes.Transparent, r);
                double mid = r.Height / 2;
                context.DrawLine(PenAxis, new Point(0, mid), new Point(r.Width, mid));

                List<double> data = samples;
                if (data == null || data.Count == 0 || r.Width <= 0 || r.Height <= 0)
                    return;

                double min = double.MaxValue, max = double.MinValue;
                foreach (double v in data)
                {
                    if (double.IsNaN(v) || double.IsInfinity(v)) continue;
                    if (v < min) min = v;
                    if (v > max) max = v;
                }
                if (min > max)
                    return;

                const double pad = 2;
                double height = r.Height - 2 * pad;
                Func<double, double> y = max > min
                    ? v => pad + (max - v) / (max - min) * height
                    : _ => mid;
                double step = data.Count > 1 ? r.Width / (data.Count - 1) : 0;

                var geometry = new StreamGeometry();
                using (StreamGeometryContext g = geometry.Open())
                {
                    bool started = false;
                    for (int i = 0; i < data.Count; i++)
                    {
                        double v = data[i];
                        if (double.IsNaN(v) || double.IsInfinity(v))
                        {
                            // A gap in the trace where a sample is not finite.
                            if (started) g.EndFigure(false);
                            started = false;
                            continue;
                        }
                        Point p = new Point(i * step, y(v));
                        if (!started)
                        {
                            g.BeginFigure(p, false);
                            started = true;
                        }
                        else
                            g.LineTo(p);
                    }
                    if (started) g.EndFigure(false);
                }
                context.DrawGeometry(null, PenSignal, geometry);

                // A single sample draws as a dot.
                if (data.Count == 1 && !double.IsNaN(data[0]) && !double.IsInfinity(data[0]))
                    context.DrawEllipse(PenSignal.Brush, null, new Point(r.Width / 2, y(data[0])), 2, 2);
            }
        }
    }
}

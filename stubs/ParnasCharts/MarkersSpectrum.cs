// Stand-in for the ParnasCharts library: MarkersSpectrum, the editor of a ChartSpectrum's markers.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace ParnasCharts
{
    /// <summary>
    /// Lists the markers of <see cref="Markers"/> (bind it to a chart's Markers): each with its
    /// colour, frequency editor (in the unit chosen by <see cref="SelectedIndexUnitFrequency"/>:
    /// 0 Hz, 1 kHz, 2 MHz, 3 GHz), value and a remove button; a noise check box when
    /// <see cref="IsEnableSetType"/>. "Добавить" adds a marker, which the chart puts on the
    /// trace peak. Static markers are shown but cannot be edited or removed.
    /// </summary>
    public class MarkersSpectrum : UserControl
    {
        public static readonly StyledProperty<ObservableCollection<MarkerSpectrumViewModel>> MarkersProperty =
            AvaloniaProperty.Register<MarkersSpectrum, ObservableCollection<MarkerSpectrumViewModel>>(nameof(Markers));

        public static readonly StyledProperty<bool> IsEnableSetTypeProperty =
            AvaloniaProperty.Register<MarkersSpectrum, bool>(nameof(IsEnableSetType), true);

        public static readonly StyledProperty<int> SelectedIndexUnitFrequencyProperty =
            AvaloniaProperty.Register<MarkersSpectrum, int>(nameof(SelectedIndexUnitFrequency), 2, defaultBindingMode: BindingMode.TwoWay);

        public ObservableCollection<MarkerSpectrumViewModel> Markers { get => GetValue(MarkersProperty); set => SetValue(MarkersProperty, value); }
        /// <summary>Lets the user make a marker a noise marker.</summary>
        public bool IsEnableSetType { get => GetValue(IsEnableSetTypeProperty); set => SetValue(IsEnableSetTypeProperty, value); }
        public int SelectedIndexUnitFrequency { get => GetValue(SelectedIndexUnitFrequencyProperty); set => SetValue(SelectedIndexUnitFrequencyProperty, value); }

        private static readonly string[] UnitNames = { "Гц", "кГц", "МГц", "ГГц" };
        private static readonly double[] UnitScales = { 1, 1e3, 1e6, 1e9 };
        private static readonly Color[] Palette =
            { Colors.Red, Colors.LimeGreen, Colors.Orange, Colors.Magenta, Colors.Cyan, Colors.Gold, Colors.DeepPink, Colors.SpringGreen };

        private readonly StackPanel rows = new StackPanel();
        private readonly Button addButton = new Button { Content = "Добавить", Margin = new Thickness(3, 0, 0, 0) };
        private readonly Button clearButton = new Button { Content = "Удалить все", Margin = new Thickness(3, 0, 0, 0) };
        private INotifyCollectionChanged notifier;

        public MarkersSpectrum()
        {
            var units = new ComboBox { ItemsSource = UnitNames, MinWidth = 70, VerticalAlignment = VerticalAlignment.Center };
            units.Bind(ComboBox.SelectedIndexProperty,
                new Binding(nameof(SelectedIndexUnitFrequency)) { Source = this, Mode = BindingMode.TwoWay });
            addButton.Click += (_, _) => AddMarker();
            clearButton.Click += (_, _) =>
            {
                if (Markers == null) return;
                foreach (var marker in Markers.Where(m => m != null && !m.IsStatic).ToList())
                    Markers.Remove(marker);
            };
            var top = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 3) };
            top.Children.Add(units);
            top.Children.Add(addButton);
            top.Children.Add(clearButton);

            var panel = new StackPanel();
            panel.Children.Add(top);
            panel.Children.Add(rows);
            Content = panel;
            Rebuild();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == MarkersProperty)
            {
                if (notifier != null) notifier.CollectionChanged -= OnMarkersChanged;
                notifier = change.NewValue as INotifyCollectionChanged;
                if (notifier != null) notifier.CollectionChanged += OnMarkersChanged;
                Rebuild();
            }
            else if (change.Property == IsEnableSetTypeProperty || change.Property == SelectedIndexUnitFrequencyProperty)
            {
                Rebuild();
            }
        }

        private void OnMarkersChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (Dispatcher.UIThread.CheckAccess()) Rebuild();
            else Dispatcher.UIThread.Post(Rebuild);
        }

        private void AddMarker()
        {
            var markers = Markers;
            if (markers == null) return;
            // A NaN position asks the chart to put the marker on the highest point of its trace.
            var used = markers.Where(m => m != null).Select(m => m.Color).ToList();
            var color = Palette.FirstOrDefault(c => !used.Contains(c));
            if (used.Contains(color)) color = Palette[markers.Count % Palette.Length];
            markers.Add(new MarkerSpectrumViewModel { Color = color, Position = double.NaN });
        }

        private int UnitIndex => SelectedIndexUnitFrequency >= 0 && SelectedIndexUnitFrequency < UnitScales.Length ? SelectedIndexUnitFrequency : 2;

        private void Rebuild()
        {
            rows.Children.Clear();
            var markers = Markers;
            addButton.IsEnabled = markers != null;
            clearButton.IsEnabled = markers != null;
            if (markers == null) return;
            var converter = new ChartTools.DoubleToDecimalConverter(UnitScales[UnitIndex]);
            for (int k = 0; k < markers.Count; k++)
            {
                var marker = markers[k];
                if (marker != null) rows.Children.Add(CreateRow(marker, k, converter));
            }
        }

        private Control CreateRow(MarkerSpectrumViewModel marker, int index, IValueConverter converter)
        {
            var notStatic = new Binding(nameof(MarkerSpectrumViewModel.IsStatic)) { Source = marker, Converter = BoolConverters.Not };

            var square = new Border { Width = 10, Height = 10, Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center };
            square.Bind(Border.BackgroundProperty, new Binding(nameof(MarkerSpectrumViewModel.Color))
            {
                Source = marker,
                Converter = new FuncValueConverter<Color, IBrush>(c => new SolidColorBrush(c))
            });
            var name = new TextBlock { Text = $"M{index + 1}", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) };
            var frequency = new NumericUpDown { FormatString = "0.######", Increment = 1, Margin = new Thickness(0, 1) };
            frequency.Bind(NumericUpDown.ValueProperty, new Binding(nameof(MarkerSpectrumViewModel.Position))
            {
                Source = marker,
                Mode = BindingMode.TwoWay,
                Converter = converter
            });
            frequency.Bind(IsEnabledProperty, notStatic);
            var unit = new TextBlock { Text = UnitNames[UnitIndex], VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0) };
            var remove = new Button { Content = "✕", VerticalAlignment = VerticalAlignment.Center };
            remove.Bind(IsEnabledProperty, notStatic);
            remove.Click += (_, _) => Markers?.Remove(marker);

            var line1 = new DockPanel();
            foreach (var (control, dock) in new (Control, Dock)[] { (square, Dock.Left), (name, Dock.Left), (remove, Dock.Right), (unit, Dock.Right) })
            {
                DockPanel.SetDock(control, dock);
                line1.Children.Add(control);
            }
            line1.Children.Add(frequency);

            var noise = new CheckBox { Content = "Шум", IsVisible = IsEnableSetType, Margin = new Thickness(0, 0, 8, 0) };
            noise.Bind(CheckBox.IsCheckedProperty, new Binding(nameof(MarkerSpectrumViewModel.IsNoise)) { Source = marker, Mode = BindingMode.TwoWay });
            noise.Bind(IsEnabledProperty, notStatic);
            var value = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
            value.Bind(TextBlock.TextProperty, new Binding(nameof(MarkerSpectrumViewModel.Value)) { Source = marker });
            var line2 = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(14, 0, 0, 4) };
            line2.Children.Add(noise);
            line2.Children.Add(value);

            var row = new StackPanel();
            row.Children.Add(line1);
            row.Children.Add(line2);
            return row;
        }
    }
}

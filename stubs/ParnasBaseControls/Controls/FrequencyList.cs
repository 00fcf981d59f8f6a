// Stand-in for the ParnasBaseControls library: an editable list of frequencies (add, change,
// remove), shown in a chosen unit.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasBaseControls;

/// <summary>
/// <see cref="ListFrequencies"/> holds the frequencies in Hz. They are shown and entered in the
/// unit <see cref="SelectedIndexUnit"/> (0 Hz, 1 kHz, 2 MHz, 3 GHz), which the user can change
/// when <see cref="ShowUnits"/>. Selecting a row raises <see cref="SelectionChanged"/> and puts
/// its value in the entry box; "Добавить" appends the entry, "Изменить" replaces the selected
/// value with it, "Удалить" removes the selected value.
/// </summary>
public class FrequencyList : Decorator
{
    private static readonly string[] UnitNames = { "Гц", "кГц", "МГц", "ГГц" };

    public delegate void SelectionChangedHandler(int index, double value);

    public static readonly StyledProperty<ObservableCollection<double>> ListFrequenciesProperty =
        AvaloniaProperty.Register<FrequencyList, ObservableCollection<double>>(nameof(ListFrequencies),
            defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<bool> ShowUnitsProperty =
        AvaloniaProperty.Register<FrequencyList, bool>(nameof(ShowUnits), true);
    public static readonly StyledProperty<int> SelectedIndexUnitProperty =
        AvaloniaProperty.Register<FrequencyList, int>(nameof(SelectedIndexUnit), 2, defaultBindingMode: BindingMode.TwoWay);

    public ObservableCollection<double> ListFrequencies { get => GetValue(ListFrequenciesProperty); set => SetValue(ListFrequenciesProperty, value); }
    public bool ShowUnits { get => GetValue(ShowUnitsProperty); set => SetValue(ShowUnitsProperty, value); }
    public int SelectedIndexUnit { get => GetValue(SelectedIndexUnitProperty); set => SetValue(SelectedIndexUnitProperty, value); }

    /// <summary>Raised with the index and value (Hz) of the row the user selected.</summary>
    public event SelectionChangedHandler SelectionChanged;

    private readonly ListBox list;
    private readonly NumericUpDown entry;
    private readonly ComboBox units;

    public FrequencyList()
    {
        entry = new NumericUpDown { Minimum = 0, Maximum = decimal.MaxValue, Increment = 1, FormatString = "0.######", HorizontalAlignment = HorizontalAlignment.Stretch };
        units = new ComboBox { ItemsSource = UnitNames, MinWidth = 70, Margin = new Thickness(3, 0, 0, 0), VerticalAlignment = VerticalAlignment.Stretch };
        units.SelectionChanged += (_, _) =>
        {
            if (units.SelectedIndex >= 0 && units.SelectedIndex != SelectedIndexUnit)
                SetCurrentValue(SelectedIndexUnitProperty, units.SelectedIndex);
        };
        units.Bind(IsVisibleProperty, new Binding(nameof(ShowUnits)) { Source = this });
        var entryRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Margin = new Thickness(0, 0, 0, 3) };
        entryRow.Children.Add(entry);
        Grid.SetColumn(units, 1);
        entryRow.Children.Add(units);

        var add = new Button { Content = "Добавить", HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center };
        add.Click += (_, _) => AddEntry();
        var change = new Button { Content = "Изменить", HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center, Margin = new Thickness(3, 0) };
        change.Click += (_, _) => ChangeSelected();
        var remove = new Button { Content = "Удалить", HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center };
        remove.Click += (_, _) => RemoveSelected();
        var buttons = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*,*"), Margin = new Thickness(0, 0, 0, 3) };
        buttons.Children.Add(add);
        Grid.SetColumn(change, 1);
        buttons.Children.Add(change);
        Grid.SetColumn(remove, 2);
        buttons.Children.Add(remove);

        list = new ListBox();
        list.SelectionChanged += (_, _) =>
        {
            int index = list.SelectedIndex;
            var values = ListFrequencies;
            if (values == null || index < 0 || index >= values.Count)
                return;
            entry.Value = (decimal)(values[index] / UnitFactor);
            SelectionChanged?.Invoke(index, values[index]);
        };

        var root = new DockPanel();
        DockPanel.SetDock(entryRow, Dock.Top);
        DockPanel.SetDock(buttons, Dock.Top);
        root.Children.Add(entryRow);
        root.Children.Add(buttons);
        root.Children.Add(list);
        Child = root;
        UpdateUnit();
    }

    private double UnitFactor => Math.Pow(1000, Math.Clamp(SelectedIndexUnit, 0, UnitNames.Length - 1));

    private double? EntryHz => entry.Value is decimal value ? (double)value * UnitFactor : null;

    private ObservableCollection<double> EnsureList()
    {
        if (ListFrequencies == null)
            SetCurrentValue(ListFrequenciesProperty, new ObservableCollection<double>());
        return ListFrequencies;
    }

    private void AddEntry()
    {
        if (EntryHz is double hz)
        {
            var values = EnsureList();
            values.Add(hz);
            list.SelectedIndex = values.Count - 1;
        }
    }

    private void ChangeSelected()
    {
        int index = list.SelectedIndex;
        var values = ListFrequencies;
        if (EntryHz is double hz && values != null && index >= 0 && index < values.Count)
        {
            values[index] = hz;
            list.SelectedIndex = index;
        }
    }

    private void RemoveSelected()
    {
        int index = list.SelectedIndex;
        var values = ListFrequencies;
        if (values != null && index >= 0 && index < values.Count)
        {
            values.RemoveAt(index);
            list.SelectedIndex = Math.Min(index, values.Count - 1);
        }
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ListFrequenciesProperty && list != null)
            list.ItemsSource = ListFrequencies;
        else if (change.Property == SelectedIndexUnitProperty)
            UpdateUnit();
    }

    private void UpdateUnit()
    {
        if (list == null)
            return;
        int index = Math.Clamp(SelectedIndexUnit, 0, UnitNames.Length - 1);
        if (units.SelectedIndex != index)
            units.SelectedIndex = index;
        double factor = UnitFactor;
        string unit = UnitNames[index];
        // A new template re-renders the rows in the new unit.
        list.ItemTemplate = new FuncDataTemplate<double>((value, _) =>
            new TextBlock { Text = (value / factor).ToString("0.######", CultureInfo.CurrentCulture) + " " + unit });
        list.ItemsSource = null;
        list.ItemsSource = ListFrequencies;
    }
}

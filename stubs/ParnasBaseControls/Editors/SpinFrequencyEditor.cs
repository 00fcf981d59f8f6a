// Stand-in for the ParnasBaseControls library: a frequency spin editor. The value is in Hz; the
// user edits it in Hz, kHz, MHz or GHz, picked in a drop-down beside it.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasBaseControls.Editors;

/// <summary>
/// <see cref="SpinEditor.Value"/>, <see cref="SpinEditor.Minimum"/> and
/// <see cref="SpinEditor.Maximum"/> are in Hz. <see cref="SelectedIndexUnit"/>: 0 Hz, 1 kHz,
/// 2 MHz (default), 3 GHz. The spin step is one displayed unit, or <see cref="Increment"/> Hz when
/// <see cref="CustomIncrement"/> is set.
/// </summary>
public class SpinFrequencyEditor : SpinEditor
{
    private static readonly string[] UnitNames = { "Гц", "кГц", "МГц", "ГГц" };

    public static readonly StyledProperty<int> SelectedIndexUnitProperty =
        AvaloniaProperty.Register<SpinFrequencyEditor, int>(nameof(SelectedIndexUnit), 2,
            defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<double> IncrementProperty =
        AvaloniaProperty.Register<SpinFrequencyEditor, double>(nameof(Increment), 1,
            defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<bool> CustomIncrementProperty =
        AvaloniaProperty.Register<SpinFrequencyEditor, bool>(nameof(CustomIncrement));

    public int SelectedIndexUnit { get => GetValue(SelectedIndexUnitProperty); set => SetValue(SelectedIndexUnitProperty, value); }
    public double Increment { get => GetValue(IncrementProperty); set => SetValue(IncrementProperty, value); }
    public bool CustomIncrement { get => GetValue(CustomIncrementProperty); set => SetValue(CustomIncrementProperty, value); }

    private ComboBox units;

    public SpinFrequencyEditor()
    {
        UpdateUnit();
    }

    protected override double UnitFactor => Math.Pow(1000, Math.Clamp(SelectedIndexUnit, 0, UnitNames.Length - 1));

    protected override Control CreateTrailing()
    {
        units = new ComboBox
        {
            ItemsSource = UnitNames,
            SelectedIndex = 2,
            MinWidth = 70,
            Margin = new Thickness(2, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Stretch,
        };
        units.SelectionChanged += (_, _) =>
        {
            if (units.SelectedIndex >= 0 && units.SelectedIndex != SelectedIndexUnit)
                SetCurrentValue(SelectedIndexUnitProperty, units.SelectedIndex);
        };
        return units;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == SelectedIndexUnitProperty || change.Property == IncrementProperty
            || change.Property == CustomIncrementProperty)
            UpdateUnit();
    }

    private void UpdateUnit()
    {
        if (units == null || Editor == null)
            return;
        int index = Math.Clamp(SelectedIndexUnit, 0, UnitNames.Length - 1);
        if (units.SelectedIndex != index)
            units.SelectedIndex = index;
        Editor.FormatString = index == 0 ? "0.###" : "0.#########";
        double step = CustomIncrement && Increment > 0 ? Increment / UnitFactor : 1;
        Editor.Increment = (decimal)Math.Min(step, 7.9e27);
        PushValue();
    }
}

// Stand-in for the ParnasBaseControls library: a numeric spin editor (Avalonia NumericUpDown)
// with a two-way Value, limits and a unit suffix.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasBaseControls.Editors;

/// <summary>
/// Edits <see cref="Value"/>. What the user types or spins is clamped to
/// [<see cref="Minimum"/>, <see cref="Maximum"/>] (when Minimum ≤ Maximum) and written back;
/// values set by the program are shown as they are.
/// </summary>
public class SpinEditor : Decorator
{
    public static readonly StyledProperty<double> ValueProperty =
        AvaloniaProperty.Register<SpinEditor, double>(nameof(Value), defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<double> MinimumProperty =
        AvaloniaProperty.Register<SpinEditor, double>(nameof(Minimum), double.MinValue, defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<double> MaximumProperty =
        AvaloniaProperty.Register<SpinEditor, double>(nameof(Maximum), double.MaxValue, defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<string> SuffixProperty =
        AvaloniaProperty.Register<SpinEditor, string>(nameof(Suffix));

    public double Value { get => GetValue(ValueProperty); set => SetValue(ValueProperty, value); }
    public double Minimum { get => GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
    public double Maximum { get => GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
    public string Suffix { get => GetValue(SuffixProperty); set => SetValue(SuffixProperty, value); }

    /// <summary>The inner editor; it shows Value divided by <see cref="UnitFactor"/>.</summary>
    protected readonly NumericUpDown Editor;
    private bool pushing;

    public SpinEditor()
    {
        Editor = new NumericUpDown
        {
            Minimum = decimal.MinValue,
            Maximum = decimal.MaxValue,
            Increment = 1,
            FormatString = "0.###",
            MinWidth = 90,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Center,
        };
        Editor.ValueChanged += (_, e) =>
        {
            if (!pushing)
                OnUserValue(e.NewValue);
        };
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        grid.Children.Add(Editor);
        Control trailing = CreateTrailing();
        Grid.SetColumn(trailing, 1);
        grid.Children.Add(trailing);
        Child = grid;
        PushValue();
    }

    /// <summary>Value units per editor unit (1 here).</summary>
    protected virtual double UnitFactor => 1;

    /// <summary>The control right of the editor: the suffix text here.</summary>
    protected virtual Control CreateTrailing()
    {
        var suffix = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 2, 0) };
        suffix.Bind(TextBlock.TextProperty, this.GetObservable(SuffixProperty));
        return suffix;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == ValueProperty)
            PushValue();
    }

    /// <summary>Shows the current Value in the inner editor.</summary>
    protected void PushValue()
    {
        if (Editor == null)
            return;
        pushing = true;
        try
        {
            double shown = Value / UnitFactor;
            Editor.Value = double.IsNaN(shown) ? null : ToDecimal(shown);
        }
        finally
        {
            pushing = false;
        }
    }

    private void OnUserValue(decimal? newValue)
    {
        if (newValue == null)
        {
            PushValue();
            return;
        }
        double value = (double)newValue.Value * UnitFactor;
        double clamped = value;
        if (Minimum <= Maximum)
            clamped = Math.Clamp(value, Minimum, Maximum);
        SetCurrentValue(ValueProperty, clamped);
        if (clamped != value)
            PushValue();
    }

    private static decimal ToDecimal(double value)
    {
        const double limit = 7.9e27;
        if (value >= limit) return (decimal)limit;
        if (value <= -limit) return (decimal)(-limit);
        return (decimal)value;
    }
}

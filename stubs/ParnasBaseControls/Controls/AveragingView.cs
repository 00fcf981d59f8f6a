// Stand-in for the ParnasBaseControls library: the averaging settings of the analyser (on/off,
// number of traces, progress and reset).
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasBaseControls;

/// <summary>
/// <see cref="IsEnableAveraging"/> and <see cref="MaxCountAveraging"/> are edited by the user;
/// <see cref="CountAveraging"/> (traces averaged so far) is shown against the maximum, and
/// "Сброс" sets it to 0 to restart averaging.
/// </summary>
public class AveragingView : Decorator
{
    public static readonly StyledProperty<double> CountAveragingProperty =
        AvaloniaProperty.Register<AveragingView, double>(nameof(CountAveraging), defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<double> MaxCountAveragingProperty =
        AvaloniaProperty.Register<AveragingView, double>(nameof(MaxCountAveraging), 1, defaultBindingMode: BindingMode.TwoWay);
    public static readonly StyledProperty<bool> IsEnableAveragingProperty =
        AvaloniaProperty.Register<AveragingView, bool>(nameof(IsEnableAveraging), defaultBindingMode: BindingMode.TwoWay);

    public double CountAveraging { get => GetValue(CountAveragingProperty); set => SetValue(CountAveragingProperty, value); }
    public double MaxCountAveraging { get => GetValue(MaxCountAveragingProperty); set => SetValue(MaxCountAveragingProperty, value); }
    public bool IsEnableAveraging { get => GetValue(IsEnableAveragingProperty); set => SetValue(IsEnableAveragingProperty, value); }

    private readonly NumericUpDown maxEditor;
    private readonly ProgressBar progress;
    private readonly TextBlock progressText;
    private bool pushing;

    public AveragingView()
    {
        var enable = new CheckBox { Content = "Включить усреднение" };
        enable.Bind(CheckBox.IsCheckedProperty, new Binding(nameof(IsEnableAveraging)) { Source = this, Mode = BindingMode.TwoWay });

        maxEditor = new NumericUpDown
        {
            Minimum = 1, Maximum = 100000, Increment = 1, FormatString = "0",
            HorizontalAlignment = HorizontalAlignment.Stretch,
        };
        maxEditor.ValueChanged += (_, e) =>
        {
            if (!pushing && e.NewValue != null)
                SetCurrentValue(MaxCountAveragingProperty, (double)e.NewValue.Value);
        };
        var maxRow = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), Margin = new Thickness(0, 2) };
        maxRow.Children.Add(new TextBlock { Text = "Количество:", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 4, 0) });
        Grid.SetColumn(maxEditor, 1);
        maxRow.Children.Add(maxEditor);

        progress = new ProgressBar { Minimum = 0, VerticalAlignment = VerticalAlignment.Center, MinWidth = 40 };
        progressText = new TextBlock { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0) };
        var reset = new Button { Content = "Сброс" };
        reset.Click += (_, _) => SetCurrentValue(CountAveragingProperty, 0d);
        var progressRow = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto"), Margin = new Thickness(0, 2) };
        progressRow.Children.Add(progress);
        Grid.SetColumn(progressText, 1);
        progressRow.Children.Add(progressText);
        Grid.SetColumn(reset, 2);
        progressRow.Children.Add(reset);
        progressRow.Bind(IsEnabledProperty, new Binding(nameof(IsEnableAveraging)) { Source = this });

        Child = new StackPanel { Children = { enable, maxRow, progressRow } };
        Update();
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);
        if (change.Property == CountAveragingProperty || change.Property == MaxCountAveragingProperty)
            Update();
    }

    private void Update()
    {
        if (maxEditor == null)
            return;
        pushing = true;
        maxEditor.Value = (decimal)Math.Clamp(MaxCountAveraging, 1, 100000);
        pushing = false;
        // The analyser keeps counting past the maximum; the display stops at it.
        double done = Math.Min(CountAveraging, MaxCountAveraging);
        progress.Maximum = Math.Max(MaxCountAveraging, 1);
        progress.Value = Math.Max(done, 0);
        progressText.Text = $"{done:0} / {MaxCountAveraging:0}";
    }
}

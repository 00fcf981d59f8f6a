// Stand-in for the ParnasBaseControls library: the progress of a measurement method (steps done,
// elapsed / remaining / total time), read from the method view model set as DataContext.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasBaseControls;

/// <summary>
/// Binds by name to the DataContext (a method view model): TextProgress, CurrentProgress and
/// FullProgress (steps), IsVisibleTimeProrgess, CurrentTimeProgress, WaitTimeProgress and
/// FullTimeProgress (TimeSpan).
/// </summary>
public class CurrentProgress : Decorator
{
    public CurrentProgress()
    {
        var caption = new TextBlock { Margin = new Thickness(0, 0, 0, 2) };
        caption.Bind(TextBlock.TextProperty, new Binding("TextProgress"));

        var bar = new ProgressBar { Minimum = 0, ShowProgressText = true, MinHeight = 16 };
        bar.Bind(RangeBase.ValueProperty, new Binding("CurrentProgress"));
        bar.Bind(RangeBase.MaximumProperty, new Binding("FullProgress"));

        var steps = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
        steps.Bind(TextBlock.TextProperty, new MultiBinding
        {
            Bindings = { new Binding("CurrentProgress"), new Binding("FullProgress") },
            StringFormat = "{0} / {1}",
        });

        var times = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), RowDefinitions = new RowDefinitions("Auto,Auto,Auto") };
        AddTimeRow(times, 0, "Прошло:", "CurrentTimeProgress");
        AddTimeRow(times, 1, "Осталось:", "WaitTimeProgress");
        AddTimeRow(times, 2, "Всего:", "FullTimeProgress");
        times.Bind(IsVisibleProperty, new Binding("IsVisibleTimeProrgess"));

        Child = new StackPanel { Spacing = 2, Children = { caption, bar, steps, times } };
    }

    private static void AddTimeRow(Grid grid, int row, string label, string property)
    {
        var name = new TextBlock { Text = label, Margin = new Thickness(0, 0, 6, 0) };
        var value = new TextBlock();
        value.Bind(TextBlock.TextProperty, new Binding(property) { StringFormat = "{0:hh\\:mm\\:ss}" });
        Grid.SetRow(name, row);
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        grid.Children.Add(name);
        grid.Children.Add(value);
    }
}

// Stand-in for the ParnasBaseControls library: the Start/Stop (and Open/Save) buttons of a
// measurement; DataContext is a ButtonsStartStopViewModel.
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace ParnasBaseControls;

/// <summary>
/// Start (text TextStart, shown while not IsAuto) runs StartAuto; Stop (shown while IsAuto) runs
/// StopAuto; Open and Save (shown when IsVisibleButtonsSaveOpen) run OpenData and SaveData.
/// Everything follows the view model's IsEnabled.
/// </summary>
public class ButtonsStartStop : Decorator
{
    private static readonly IValueConverter Not = new FuncValueConverter<bool, bool>(b => !b);

    public ButtonsStartStop()
    {
        var start = new Button { HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center };
        start.Bind(ContentControl.ContentProperty, new Binding(nameof(ButtonsStartStopViewModel.TextStart)));
        start.Bind(IsVisibleProperty, new Binding(nameof(ButtonsStartStopViewModel.IsAuto)) { Converter = Not });
        start.Click += async (_, _) => await Run(vm => vm.StartAuto);

        var stop = new Button { Content = "Стоп", HorizontalAlignment = HorizontalAlignment.Stretch, HorizontalContentAlignment = HorizontalAlignment.Center };
        stop.Bind(IsVisibleProperty, new Binding(nameof(ButtonsStartStopViewModel.IsAuto)));
        stop.Click += async (_, _) => await Run(vm => vm.StopAuto);

        var open = new Button { Content = "Открыть", Margin = new Thickness(3, 0, 0, 0) };
        open.Click += async (_, _) => await Run(vm => vm.OpenData);
        var save = new Button { Content = "Сохранить", Margin = new Thickness(3, 0, 0, 0) };
        save.Click += async (_, _) => await Run(vm => vm.SaveData);
        var files = new StackPanel { Orientation = Orientation.Horizontal, Children = { open, save } };
        files.Bind(IsVisibleProperty, new Binding(nameof(ButtonsStartStopViewModel.IsVisibleButtonsSaveOpen)));

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        grid.Children.Add(start);
        grid.Children.Add(stop);
        Grid.SetColumn(files, 1);
        grid.Children.Add(files);
        grid.Bind(IsEnabledProperty, new Binding(nameof(ButtonsStartStopViewModel.IsEnabled)) { FallbackValue = true });
        Child = grid;
    }

    private async Task Run(Func<ButtonsStartStopViewModel, Func<Task>> action)
    {
        if (DataContext is ButtonsStartStopViewModel vm && action(vm) is { } run)
            await run();
    }
}

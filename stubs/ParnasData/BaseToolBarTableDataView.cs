// Stand-in for the ParnasData library: the tool bar placed above a TableDataView (the callers dock
// it on top and put the TableDataView of the same TableDataViewModel below it). Its buttons run the
// view model's import, export and clear commands.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;

namespace ParnasData;

public class BaseToolBarTableDataView : UserControl
{
    public BaseToolBarTableDataView()
    {
        Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(0, 0, 0, 4),
            Children =
            {
                MakeButton("Импорт", nameof(TableDataViewModel.ImportDataCommand)),
                MakeButton("Экспорт", nameof(TableDataViewModel.ExportDataCommand)),
                MakeButton("Очистить", nameof(TableDataViewModel.ClearDataCommand))
            }
        };
    }

    private static Button MakeButton(string text, string commandPath)
    {
        return new Button
        {
            Content = text,
            [!Button.CommandProperty] = new Binding(commandPath)
        };
    }
}

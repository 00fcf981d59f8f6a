// Stand-in for the ParnasBaseControls library: a read-only view of the DataTable of a table view
// model (DataContext), found by reflection through its "DataTable" property.
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace ParnasBaseControls;

/// <summary>
/// Shows the columns and rows of <c>DataContext.DataTable</c> (a System.Data.DataTable) and
/// follows its changes.
/// </summary>
public class Table : Decorator
{
    private DataTable table;
    private INotifyPropertyChanged source;
    private bool refreshPending;

    public Table()
    {
        Child = new ScrollViewer { HorizontalScrollBarVisibility = Avalonia.Controls.Primitives.ScrollBarVisibility.Auto };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (source != null)
            source.PropertyChanged -= OnSourcePropertyChanged;
        source = DataContext as INotifyPropertyChanged;
        if (source != null)
            source.PropertyChanged += OnSourcePropertyChanged;
        AttachTable();
    }

    private void OnSourcePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == "DataTable")
            Dispatcher.UIThread.Post(AttachTable);
    }

    private void AttachTable()
    {
        if (table != null)
        {
            table.RowChanged -= OnTableChanged;
            table.RowDeleted -= OnTableChanged;
            table.TableCleared -= OnTableCleared;
            table.Columns.CollectionChanged -= OnColumnsChanged;
        }
        table = DataContext?.GetType().GetProperty("DataTable")?.GetValue(DataContext) as DataTable;
        if (table != null)
        {
            table.RowChanged += OnTableChanged;
            table.RowDeleted += OnTableChanged;
            table.TableCleared += OnTableCleared;
            table.Columns.CollectionChanged += OnColumnsChanged;
        }
        ScheduleRefresh();
    }

    private void OnTableChanged(object sender, DataRowChangeEventArgs e) => ScheduleRefresh();
    private void OnTableCleared(object sender, DataTableClearEventArgs e) => ScheduleRefresh();
    private void OnColumnsChanged(object sender, CollectionChangeEventArgs e) => ScheduleRefresh();

    private void ScheduleRefresh()
    {
        if (refreshPending)
            return;
        refreshPending = true;
        Dispatcher.UIThread.Post(Refresh, DispatcherPriority.Background);
    }

    private void Refresh()
    {
        refreshPending = false;
        var grid = new Grid();
        if (table != null)
        {
            try
            {
                foreach (DataColumn _ in table.Columns)
                    grid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Auto));
                grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                for (int c = 0; c < table.Columns.Count; c++)
                    AddCell(grid, 0, c, table.Columns[c].Caption, true);
                for (int r = 0; r < table.Rows.Count; r++)
                {
                    DataRow row = table.Rows[r];
                    if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                        continue;
                    int gridRow = grid.RowDefinitions.Count;
                    grid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    for (int c = 0; c < table.Columns.Count; c++)
                        AddCell(grid, gridRow, c, Format(row[c]), false);
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is IndexOutOfRangeException
                                      || e is ArgumentOutOfRangeException)
            {
                // The table changed while it was being read; the change schedules another refresh.
            }
        }
        ((ScrollViewer)Child).Content = grid;
    }

    private static void AddCell(Grid grid, int row, int column, string text, bool header)
    {
        var cell = new TextBlock
        {
            Text = text,
            Margin = new Thickness(4, 1),
            FontWeight = header ? FontWeight.Bold : FontWeight.Normal,
        };
        Grid.SetRow(cell, row);
        Grid.SetColumn(cell, column);
        grid.Children.Add(cell);
    }

    private static string Format(object value) => value switch
    {
        null or DBNull => string.Empty,
        IFormattable formattable => formattable.ToString(null, CultureInfo.CurrentCulture),
        _ => value.ToString(),
    };
}

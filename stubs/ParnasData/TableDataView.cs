// Stand-in for the ParnasData library: the table control. DataContext is a TableDataViewModel; it
// shows the view model's rows in an Avalonia DataGrid with one column per visible column view
// model, lets the user edit cells and add/remove rows when AllowEditableRow is set, and passes cell
// clicks to the view model's CellClicks.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;

namespace ParnasData;

public class TableDataView : UserControl
{
    private readonly DataGrid grid;
    private readonly StackPanel rowButtons;
    private readonly List<ColumnTableDataViewModel> hookedColumns = new();
    private TableDataViewModel table;
    private bool isCellEditing;
    private bool refreshAfterEdit;
    private DataRow rowToSelect;

    public TableDataView()
    {
        grid = new DataGrid
        {
            IsReadOnly = true,
            CanUserSortColumns = false,
            CanUserResizeColumns = true,
            CanUserReorderColumns = false,
            GridLinesVisibility = DataGridGridLinesVisibility.All,
            HeadersVisibility = DataGridHeadersVisibility.Column,
            SelectionMode = DataGridSelectionMode.Extended,
            BorderThickness = new Thickness(1),
            BorderBrush = Brushes.Gray
        };
        grid.CellPointerPressed += OnCellPointerPressed;
        grid.BeginningEdit += (_, _) => isCellEditing = true;
        grid.CellEditEnding += OnCellEditEnding;
        grid.CellEditEnded += (_, _) => EndCellEdit();
        grid.KeyDown += OnGridKeyDown;

        var addRow = new Button { Content = "Добавить строку" };
        addRow.Click += (_, _) => AddRow();
        var removeRow = new Button { Content = "Удалить строку" };
        removeRow.Click += (_, _) => RemoveSelectedRows();
        rowButtons = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
            Margin = new Thickness(0, 4, 0, 0),
            IsVisible = false,
            Children = { addRow, removeRow }
        };
        DockPanel.SetDock(rowButtons, Dock.Bottom);

        Content = new DockPanel { Children = { rowButtons, grid } };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (VisualRoot != null) Attach(DataContext as TableDataViewModel);
    }

    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        Attach(DataContext as TableDataViewModel);
    }

    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        Attach(null);
    }

    private void Attach(TableDataViewModel viewModel)
    {
        if (ReferenceEquals(table, viewModel)) return;
        if (table != null)
        {
            table.PropertyChanged -= OnTablePropertyChanged;
            table.Columns.CollectionChanged -= OnColumnsChanged;
        }
        table = viewModel;
        if (table != null)
        {
            table.PropertyChanged += OnTablePropertyChanged;
            table.Columns.CollectionChanged += OnColumnsChanged;
        }
        RebuildColumns();
        UpdateEditable();
        table?.Update();
        RefreshItems();
    }

    private void OnTablePropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        OnUiThread(() =>
        {
            switch (e.PropertyName)
            {
                case nameof(TableDataViewModel.ShownRows):
                    RefreshItems();
                    break;
                case nameof(TableDataViewModel.AllowEditableRow):
                    UpdateEditable();
                    break;
            }
        });
    }

    private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e) => OnUiThread(RebuildColumns);

    private static void OnUiThread(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess()) action();
        else Dispatcher.UIThread.Post(action);
    }

    #region Columns

    private void RebuildColumns()
    {
        foreach (var column in hookedColumns)
            column.PropertyChanged -= OnColumnPropertyChanged;
        hookedColumns.Clear();
        // One by one: Clear on a grid showing grouped rows drops its group spacer column but not
        // the mark that it is there, and the next column added then falls out of range.
        while (grid.Columns.Count > 0)
            grid.Columns.RemoveAt(grid.Columns.Count - 1);
        if (table == null) return;

        foreach (var column in table.Columns)
        {
            column.PropertyChanged += OnColumnPropertyChanged;
            hookedColumns.Add(column);
            var owner = table;
            grid.Columns.Add(new DataGridTemplateColumn
            {
                Tag = column,
                Header = MakeHeader(column),
                IsVisible = column.IsVisible,
                Width = new DataGridLength(1, DataGridLengthUnitType.Star),
                MinWidth = 60,
                CellTemplate = new FuncDataTemplate<DataRow>((row, _) => new TextBlock
                {
                    Text = CellValues.Format(owner.GetCellValue(row, column)),
                    VerticalAlignment = VerticalAlignment.Center,
                    Margin = new Thickness(6, 0)
                }),
                CellEditingTemplate = new FuncDataTemplate<DataRow>((row, _) => MakeEditor(owner, row, column))
            });
        }
    }

    private static Control MakeEditor(TableDataViewModel owner, DataRow row, ColumnTableDataViewModel column)
    {
        var editor = new TextBox
        {
            Text = CellValues.EditText(owner.GetCellValue(row, column)),
            VerticalAlignment = VerticalAlignment.Stretch,
            Padding = new Thickness(6, 0),
            MinHeight = 0
        };
        editor.AttachedToVisualTree += (_, _) => Dispatcher.UIThread.Post(() =>
        {
            editor.Focus();
            editor.SelectAll();
        });
        return editor;
    }

    private static object MakeHeader(ColumnTableDataViewModel column)
    {
        var text = new TextBlock { Text = column.Header, TextWrapping = TextWrapping.Wrap };
        if (column.Color is Color color)
        {
            text.Foreground = new SolidColorBrush(color);
            text.FontWeight = FontWeight.SemiBold;
        }
        return text;
    }

    private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (sender is not ColumnTableDataViewModel column) return;
        OnUiThread(() =>
        {
            var gridColumn = grid.Columns.FirstOrDefault(c => ReferenceEquals(c.Tag, column));
            if (gridColumn == null) return;
            gridColumn.Header = MakeHeader(column);
            gridColumn.IsVisible = column.IsVisible;
        });
    }

    #endregion

    #region Rows

    private void UpdateEditable()
    {
        bool editable = table?.AllowEditableRow == true;
        grid.IsReadOnly = !editable;
        rowButtons.IsVisible = editable;
    }

    private void RefreshItems()
    {
        if (isCellEditing)
        {
            // Rebuilding the items would drop the user's edit; do it when the edit ends.
            refreshAfterEdit = true;
            return;
        }
        var selected = rowToSelect ?? grid.SelectedItem as DataRow;
        rowToSelect = null;
        var rows = table?.ShownRows ?? Array.Empty<DataRow>();

        var groupColumns = table == null ? new List<ColumnTableDataViewModel>() : table.GetSortColumns().Take(Math.Max(0, table.GroupCount)).ToList();
        if (groupColumns.Count > 0)
        {
            var view = new DataGridCollectionView(rows.ToList());
            foreach (var column in groupColumns)
                view.GroupDescriptions.Add(new ColumnGroupDescription(table, column));
            grid.ItemsSource = view;
        }
        else
        {
            grid.ItemsSource = rows.ToList();
        }

        if (selected != null && rows.Contains(selected))
        {
            grid.SelectedItem = selected;
            grid.ScrollIntoView(selected, null);
        }
    }

    private void EndCellEdit()
    {
        isCellEditing = false;
        if (refreshAfterEdit)
        {
            refreshAfterEdit = false;
            Dispatcher.UIThread.Post(RefreshItems);
        }
    }

    private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit || table == null) return;
        if (e.EditingElement is TextBox editor && e.Row.DataContext is DataRow row && e.Column.Tag is ColumnTableDataViewModel column)
        {
            rowToSelect = row;
            table.SetValueCellFromText(row, column, editor.Text);
        }
    }

    private void OnCellPointerPressed(object sender, DataGridCellPointerPressedEventArgs e)
    {
        if (table == null || e.Row.DataContext is not DataRow row || e.Column.Tag is not ColumnTableDataViewModel column) return;
        var args = new CellClickArgs(table.GetCellValue(row, column), column.Tag);
        foreach (var click in table.CellClicks.ToList())
            click?.Invoke(args);
    }

    private void OnGridKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Delete && !isCellEditing && table?.AllowEditableRow == true)
        {
            RemoveSelectedRows();
            e.Handled = true;
        }
    }

    private void AddRow()
    {
        if (table == null) return;
        var row = table.DataTable.NewRow();
        table.DataTable.Rows.Add(row);
        rowToSelect = row;
        table.Update();
    }

    private void RemoveSelectedRows()
    {
        if (table == null) return;
        var rows = grid.SelectedItems.OfType<DataRow>().Where(r => r.Table == table.DataTable && r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToList();
        if (rows.Count == 0) return;
        foreach (var row in rows)
            table.DataTable.Rows.Remove(row);
        table.Update();
    }

    #endregion

    /// <summary>Groups rows by the shown text of one column; the group header names the column.</summary>
    private sealed class ColumnGroupDescription : DataGridGroupDescription
    {
        private readonly TableDataViewModel table;
        private readonly ColumnTableDataViewModel column;

        public ColumnGroupDescription(TableDataViewModel table, ColumnTableDataViewModel column)
        {
            this.table = table;
            this.column = column;
        }

        public override string PropertyName => column.Header;

        public override object GroupKeyFromItem(object item, int level, CultureInfo culture)
        {
            return CellValues.Format(table.GetCellValue(item as DataRow, column));
        }
    }
}

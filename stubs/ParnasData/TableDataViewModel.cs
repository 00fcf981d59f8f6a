// Stand-in for the ParnasData library: the view model of a result table. It keeps its rows in a
// System.Data.DataTable (one DataColumn per ColumnTableDataViewModel, named by the column's tag),
// works out the rows the view shows (filters, sort keys), and imports/exports files through the
// file dialogs of the active window (XML of the DataTable, or a reader registered per extension).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ParnasData;

public partial class TableDataViewModel : ObservableObject
{
    private readonly List<ColumnTableDataViewModel> hookedColumns = new();
    private volatile bool refreshPending;
    private bool isEditing;
    private IReadOnlyList<DataRow> shownRows = Array.Empty<DataRow>();

    /// <summary>Name of the table (also the DataTable's name, used in the XML files).</summary>
    [ObservableProperty]
    private string header;

    /// <summary>True lets the user edit cells and add or remove rows.</summary>
    [ObservableProperty]
    private bool allowEditableRow;

    /// <summary>Number of leading sort columns (by SortIndex) whose values group the rows in the view.</summary>
    [ObservableProperty]
    private int groupCount;

    public TableDataViewModel()
    {
        DataTable = new DataTable("Table");
        DataTable.RowChanged += (_, _) => ScheduleRefresh();
        DataTable.RowDeleted += (_, _) => ScheduleRefresh();
        DataTable.TableCleared += (_, _) => ScheduleRefresh();

        Columns = new ObservableCollection<ColumnTableDataViewModel>();
        Columns.CollectionChanged += OnColumnsChanged;

        Clear = ClearRows;
        ExtensionsImport = new List<ExtensionImport> { new ExtensionImport("xml", ReadXmlTable) };
        ExtensionsExport = new List<ExtensionExport> { new ExtensionExport("xml", SaveXmlData) };
    }

    #region Data

    public DataTable DataTable { get; }

    public DataRowCollection Rows => DataTable.Rows;

    public int Count => DataTable.Rows.Count;

    /// <summary>Columns in display order; adding, removing or clearing them does the same to the DataTable.</summary>
    public ObservableCollection<ColumnTableDataViewModel> Columns { get; }

    /// <summary>Rows the view shows: those passing every enabled filter, ordered by the sort columns.</summary>
    internal IReadOnlyList<DataRow> ShownRows => shownRows;

    public List<FilterDataTable> Filters { get; } = new();

    public List<CellClick> CellClicks { get; } = new();

    /// <summary>Clears the table; by default it removes all rows, and handlers added with += run after that.</summary>
    public Action Clear { get; set; }

    /// <summary>Run after rows were imported from a file through the import dialog.</summary>
    public Action EndDataImport { get; set; }

    /// <summary>While true the view is not refreshed; setting it back to false refreshes it once.</summary>
    public bool IsEditing
    {
        get => isEditing;
        set
        {
            if (isEditing == value) return;
            isEditing = value;
            if (!value) Update();
        }
    }

    /// <summary>Adds a column (a DataColumn of strings named by the tag) at the end of the table.</summary>
    public ColumnTableDataViewModel AddColumn(string tag, string header = null, object editorProps = null)
    {
        var column = new ColumnTableDataViewModel(tag, header, editorProps);
        Columns.Add(column);
        return column;
    }

    public bool GetValueCellDouble(ColumnTableDataViewModel column, int row, out double value)
    {
        return CellValues.TryToDouble(GetCell(column, row), out value);
    }

    public double? GetValueCellDouble(ColumnTableDataViewModel column, int row)
    {
        return GetValueCellDouble(column, row, out var value) ? value : null;
    }

    /// <summary>Stores a value (number, text, or null for an empty cell) converted to the column's type.</summary>
    public void SetValueCell(ColumnTableDataViewModel column, int row, object value)
    {
        var dataRow = GetRow(row);
        if (dataRow == null || !IsOwnColumn(column)) return;
        dataRow[column.DataTableColumn] = CellValues.ToColumnValue(value, column.DataTableColumn.DataType);
    }

    /// <summary>Stores what the user typed; text that a numeric column cannot read leaves the cell as it was.</summary>
    internal void SetValueCellFromText(DataRow row, ColumnTableDataViewModel column, string text)
    {
        if (row == null || row.Table != DataTable || !IsOwnColumn(column) || !IsLive(row)) return;
        text = text?.Trim() ?? "";
        if (text.Length == 0)
        {
            row[column.DataTableColumn] = DBNull.Value;
            return;
        }
        var value = CellValues.ToColumnValue(text, column.DataTableColumn.DataType);
        if (value != DBNull.Value) row[column.DataTableColumn] = value;
    }

    /// <summary>Value of a cell as the user sees it: null when empty, a double when it holds a number.</summary>
    internal object GetCellValue(DataRow row, ColumnTableDataViewModel column)
    {
        if (row == null || row.Table != DataTable || !IsOwnColumn(column) || !IsLive(row)) return null;
        var value = row[column.DataTableColumn];
        if (value == DBNull.Value) return null;
        return CellValues.TryToDouble(value, out var number) ? number : value;
    }

    private object GetCell(ColumnTableDataViewModel column, int row)
    {
        var dataRow = GetRow(row);
        if (dataRow == null || !IsOwnColumn(column)) return null;
        return dataRow[column.DataTableColumn];
    }

    private DataRow GetRow(int row)
    {
        if (row < 0 || row >= DataTable.Rows.Count) return null;
        var dataRow = DataTable.Rows[row];
        return IsLive(dataRow) ? dataRow : null;
    }

    private bool IsOwnColumn(ColumnTableDataViewModel column)
    {
        return column != null && column.DataTableColumn.Table == DataTable;
    }

    private static bool IsLive(DataRow row)
    {
        return row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached;
    }

    private void ClearRows()
    {
        DataTable.Rows.Clear();
        Update();
    }

    partial void OnHeaderChanged(string value)
    {
        if (!string.IsNullOrEmpty(value)) DataTable.TableName = value;
    }

    partial void OnGroupCountChanged(int value) => Update();

    #endregion

    #region Columns

    private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // The DataTable follows the collection: same columns, same order.
        var wanted = Columns.Select(c => c.DataTableColumn).ToList();
        for (int i = DataTable.Columns.Count - 1; i >= 0; i--)
        {
            if (!wanted.Contains(DataTable.Columns[i]))
                DataTable.Columns.RemoveAt(i);
        }
        int ordinal = 0;
        foreach (var dataColumn in wanted)
        {
            if (dataColumn.Table == null)
                DataTable.Columns.Add(dataColumn);
            if (dataColumn.Table != DataTable)
                continue;
            if (dataColumn.Ordinal != ordinal)
                dataColumn.SetOrdinal(ordinal);
            ordinal++;
        }

        foreach (var column in hookedColumns.Except(Columns).ToList())
        {
            column.PropertyChanged -= OnColumnPropertyChanged;
            hookedColumns.Remove(column);
        }
        foreach (var column in Columns.Except(hookedColumns).ToList())
        {
            column.PropertyChanged += OnColumnPropertyChanged;
            hookedColumns.Add(column);
        }
        ScheduleRefresh();
    }

    private void OnColumnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName is nameof(ColumnTableDataViewModel.SortIndex) or nameof(ColumnTableDataViewModel.SortDirection))
            ScheduleRefresh();
    }

    /// <summary>Columns that order the view, by SortIndex.</summary>
    internal List<ColumnTableDataViewModel> GetSortColumns()
    {
        return Columns.Where(c => c.SortIndex >= 0 && IsOwnColumn(c)).OrderBy(c => c.SortIndex).ToList();
    }

    #endregion

    #region View refresh

    /// <summary>Works out the shown rows again and tells the view; skipped while IsEditing.</summary>
    public void Update()
    {
        if (isEditing) return;
        if (Dispatcher.UIThread.CheckAccess())
        {
            Refresh();
        }
        else
        {
            refreshPending = false;
            ScheduleRefresh();
        }
    }

    private void ScheduleRefresh()
    {
        if (isEditing || refreshPending) return;
        refreshPending = true;
        Dispatcher.UIThread.Post(() =>
        {
            if (refreshPending && !isEditing) Refresh();
            refreshPending = false;
        });
    }

    private void Refresh()
    {
        refreshPending = false;
        var filters = Filters.Where(f => f != null && f.IsEnabled && f.RowPredicate != null).ToList();
        var rows = new List<DataRow>();
        for (int i = 0; i < DataTable.Rows.Count; i++)
        {
            var row = DataTable.Rows[i];
            if (!IsLive(row)) continue;
            if (filters.All(f => Passes(f, i))) rows.Add(row);
        }

        var sortColumns = GetSortColumns();
        if (sortColumns.Count > 0)
            rows = rows.OrderBy(r => r, new RowComparer(sortColumns)).ToList();

        shownRows = rows;
        OnPropertyChanged(nameof(ShownRows));
        OnPropertyChanged(nameof(Count));
    }

    private static bool Passes(FilterDataTable filter, int index)
    {
        try
        {
            return filter.RowPredicate(index);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ParnasData filter failed on row {index}: {ex.Message}");
            return true;
        }
    }

    /// <summary>Orders rows by the sort columns; numbers compare as numbers and empty cells go last.</summary>
    private sealed class RowComparer : IComparer<DataRow>
    {
        private readonly List<ColumnTableDataViewModel> columns;

        public RowComparer(List<ColumnTableDataViewModel> columns) => this.columns = columns;

        public int Compare(DataRow x, DataRow y)
        {
            foreach (var column in columns)
            {
                int result = CellValues.Compare(x[column.DataTableColumn], y[column.DataTableColumn]);
                if (result != 0)
                {
                    bool emptyInvolved = x[column.DataTableColumn] == DBNull.Value || y[column.DataTableColumn] == DBNull.Value;
                    return column.SortDirection == ListSortDirection.Descending && !emptyInvolved ? -result : result;
                }
            }
            return 0;
        }
    }

    #endregion

    #region XML and files

    /// <summary>Writes the DataTable with its schema as XML (element names are the column tags).</summary>
    public void SaveXmlData(FileStream fileStream)
    {
        if (string.IsNullOrEmpty(DataTable.TableName)) DataTable.TableName = "Table";
        DataTable.WriteXml(fileStream, XmlWriteMode.WriteSchema);
        fileStream.Flush();
    }

    /// <summary>Replaces the rows with those of an XML file; its columns are matched to this table's by tag.</summary>
    public void LoadXmlData(FileStream fileStream)
    {
        DataTable data;
        try
        {
            data = ReadXmlTable(fileStream);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ParnasData: cannot read {fileStream.Name}: {ex.Message}");
            return;
        }
        if (data != null) ImportTable(data);
    }

    private static DataTable ReadXmlTable(FileStream fileStream)
    {
        var dataSet = new DataSet();
        dataSet.ReadXml(fileStream);
        return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
    }

    /// <summary>
    /// Replaces the rows with those of the given table. Its columns go to this table's columns of
    /// the same name; when no name matches (e.g. unnamed columns) they go by position.
    /// </summary>
    internal void ImportTable(DataTable source)
    {
        var targets = new DataColumn[source.Columns.Count];
        bool anyNameMatches = false;
        for (int i = 0; i < source.Columns.Count; i++)
        {
            string name = source.Columns[i].ColumnName;
            targets[i] = DataTable.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName == name)
                         ?? DataTable.Columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, name, StringComparison.OrdinalIgnoreCase));
            anyNameMatches |= targets[i] != null;
        }
        if (!anyNameMatches)
        {
            for (int i = 0; i < targets.Length; i++)
                targets[i] = i < DataTable.Columns.Count ? DataTable.Columns[i] : null;
        }

        bool wasEditing = isEditing;
        isEditing = true;
        try
        {
            DataTable.Rows.Clear();
            foreach (DataRow sourceRow in source.Rows)
            {
                if (!IsLive(sourceRow)) continue;
                var row = DataTable.NewRow();
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] != null)
                        row[targets[i]] = CellValues.ToColumnValue(sourceRow[i], targets[i].DataType);
                }
                DataTable.Rows.Add(row);
            }
        }
        finally
        {
            isEditing = wasEditing;
        }
        Update();
    }

    /// <summary>Import readers offered by the import dialog (first one is the dialog's default).</summary>
    public List<ExtensionImport> ExtensionsImport { get; }

    /// <summary>Export writers offered by the export dialog (first one is the default).</summary>
    public List<ExtensionExport> ExtensionsExport { get; }

    /// <summary>Offers XML files with this extension in the import dialog, at the given place in the list.</summary>
    public void AddImportXml(string extension, int index = 0)
    {
        ExtensionsImport.Insert(Math.Clamp(index, 0, ExtensionsImport.Count), new ExtensionImport(extension, ReadXmlTable));
    }

    /// <summary>Offers XML files with this extension in the export dialog, at the given place in the list.</summary>
    public void AddExportXml(string extension, int index = 0)
    {
        ExtensionsExport.Insert(Math.Clamp(index, 0, ExtensionsExport.Count), new ExtensionExport(extension, SaveXmlData));
    }

    /// <summary>Drops every import and export format (including the default XML one).</summary>
    public void ResetExtensions()
    {
        ExtensionsImport.Clear();
        ExtensionsExport.Clear();
    }

    [RelayCommand]
    private async Task ImportData()
    {
        try
        {
            var provider = GetStorageProvider();
            if (provider == null || !provider.CanOpen) return;
            var imports = ExtensionsImport.Where(e => !string.IsNullOrEmpty(e.Extension)).ToList();
            if (imports.Count == 0) imports.Add(new ExtensionImport("xml", ReadXmlTable));

            var files = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Импорт",
                AllowMultiple = false,
                FileTypeFilter = MakeFileTypes(imports.Select(e => e.Extension))
            });
            string path = files.Count > 0 ? files[0].TryGetLocalPath() : null;
            if (path == null) return;

            string extension = Path.GetExtension(path).TrimStart('.');
            var import = imports.FirstOrDefault(e => string.Equals(e.Extension, extension, StringComparison.OrdinalIgnoreCase)) ?? imports[0];
            DataTable data;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                data = await import.Load(stream);
            }
            if (data == null) return;
            ImportTable(data);
            EndDataImport?.Invoke();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ParnasData import failed: {ex}");
        }
    }

    [RelayCommand]
    private async Task ExportData()
    {
        try
        {
            var provider = GetStorageProvider();
            if (provider == null || !provider.CanSave) return;
            var exports = ExtensionsExport.Where(e => !string.IsNullOrEmpty(e.Extension)).ToList();
            if (exports.Count == 0) exports.Add(new ExtensionExport("xml", SaveXmlData));

            var file = await provider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "Экспорт",
                SuggestedFileName = string.IsNullOrEmpty(Header) ? "table" : Header,
                DefaultExtension = exports[0].Extension,
                FileTypeChoices = MakeFileTypes(exports.Select(e => e.Extension)),
                ShowOverwritePrompt = true
            });
            string path = file?.TryGetLocalPath();
            if (path == null) return;

            string extension = Path.GetExtension(path).TrimStart('.');
            var export = exports.FirstOrDefault(e => string.Equals(e.Extension, extension, StringComparison.OrdinalIgnoreCase)) ?? exports[0];
            using var stream = new FileStream(path, FileMode.Create, FileAccess.Write);
            export.Save(stream);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"ParnasData export failed: {ex}");
        }
    }

    [RelayCommand]
    private void ClearData()
    {
        Clear?.Invoke();
    }

    private static List<FilePickerFileType> MakeFileTypes(IEnumerable<string> extensions)
    {
        var types = extensions.Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(e => new FilePickerFileType($"{e.ToUpperInvariant()} (*.{e})") { Patterns = new[] { "*." + e } })
            .ToList();
        types.Add(FilePickerFileTypes.All);
        return types;
    }

    /// <summary>Storage provider of the active window (a dialog hosting the table, or the main window).</summary>
    private static IStorageProvider GetStorageProvider()
    {
        switch (Application.Current?.ApplicationLifetime)
        {
            case IClassicDesktopStyleApplicationLifetime desktop:
                var window = desktop.Windows.FirstOrDefault(w => w.IsActive) ?? desktop.MainWindow ?? desktop.Windows.FirstOrDefault();
                return window?.StorageProvider;
            case ISingleViewApplicationLifetime single:
                return TopLevel.GetTopLevel(single.MainView)?.StorageProvider;
            default:
                return null;
        }
    }

    #endregion
}

/// <summary>Conversions between cell contents, numbers and text.</summary>
internal static class CellValues
{
    /// <summary>Reads a number from a cell: a number, or text with a point or a comma as decimal separator.</summary>
    public static bool TryToDouble(object cell, out double value)
    {
        value = 0;
        switch (cell)
        {
            case null:
            case DBNull:
                return false;
            case double d:
                value = d;
                return true;
            case string s:
                return TryParse(s, out value);
            case IConvertible convertible:
                try
                {
                    value = convertible.ToDouble(CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            default:
                return false;
        }
    }

    public static bool TryParse(string text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text)) return false;
        return double.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>
    /// Converts a value for a column of the given type: null becomes DBNull; text columns keep
    /// numbers as invariant text (so files read the same everywhere); other columns convert or
    /// stay empty when they cannot.
    /// </summary>
    public static object ToColumnValue(object value, Type type)
    {
        if (value == null || value == DBNull.Value) return DBNull.Value;
        if (type == typeof(string))
        {
            if (value is string text)
                return TryParse(text, out var number) ? number.ToString(CultureInfo.InvariantCulture) : text;
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
        if (type == typeof(double))
            return TryToDouble(value, out var number) ? number : DBNull.Value;
        try
        {
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return DBNull.Value;
        }
    }

    /// <summary>Text shown in a cell: numbers in the user's culture with up to 6 decimals.</summary>
    public static string Format(object cell)
    {
        if (cell == null || cell == DBNull.Value) return "";
        if (TryToDouble(cell, out var number))
        {
            double magnitude = Math.Abs(number);
            return magnitude == 0 || magnitude >= 1e-4 && magnitude < 1e12
                ? number.ToString("0.######", CultureInfo.CurrentCulture)
                : number.ToString("G6", CultureInfo.CurrentCulture);
        }
        return cell.ToString();
    }

    /// <summary>Text put in the editor: numbers in full precision in the user's culture.</summary>
    public static string EditText(object cell)
    {
        if (cell == null || cell == DBNull.Value) return "";
        return TryToDouble(cell, out var number) ? number.ToString(CultureInfo.CurrentCulture) : cell.ToString();
    }

    /// <summary>Numbers compare as numbers, text as text, numbers before text, empty cells last.</summary>
    public static int Compare(object x, object y)
    {
        bool xEmpty = x == null || x == DBNull.Value;
        bool yEmpty = y == null || y == DBNull.Value;
        if (xEmpty || yEmpty) return xEmpty == yEmpty ? 0 : xEmpty ? 1 : -1;
        bool xNumber = TryToDouble(x, out var a);
        bool yNumber = TryToDouble(y, out var b);
        if (xNumber && yNumber) return a.CompareTo(b);
        if (xNumber != yNumber) return xNumber ? -1 : 1;
        return string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCulture);
    }
}

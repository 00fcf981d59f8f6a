// Stand-in for the ParnasData library: small helper types of TableDataViewModel (row filters,
// cell-click handlers and the import/export formats offered by its file dialogs).
using System;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace ParnasData;

/// <summary>Hides, while enabled, every row whose index fails the predicate.</summary>
public class FilterDataTable
{
    private readonly TableDataViewModel table;
    private bool isEnabled;

    public FilterDataTable(Func<int, bool> rowPredicate, TableDataViewModel table)
    {
        RowPredicate = rowPredicate;
        this.table = table;
    }

    /// <summary>True keeps the row (index into DataTable.Rows).</summary>
    public Func<int, bool> RowPredicate { get; }

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            if (isEnabled == value) return;
            isEnabled = value;
            table?.Update();
        }
    }
}

public class CellClickArgs
{
    public CellClickArgs(object cellValue, string fieldName)
    {
        CellValue = cellValue;
        FieldName = fieldName;
    }

    /// <summary>Value of the clicked cell: a double when the cell holds a number, null when empty.</summary>
    public object CellValue { get; }

    /// <summary>Tag of the clicked column.</summary>
    public string FieldName { get; }
}

/// <summary>Handler run when the user clicks a cell of the table.</summary>
public class CellClick
{
    public CellClick(Action<CellClickArgs> action)
    {
        Action = action;
    }

    public Action<CellClickArgs> Action { get; }

    public void Invoke(CellClickArgs args) => Action?.Invoke(args);
}

/// <summary>A file extension the import dialog offers, with the reader that turns such a file into rows.</summary>
public class ExtensionImport
{
    public ExtensionImport(string extension, Func<FileStream, DataTable> load)
        : this(extension, stream => Task.FromResult(load(stream)))
    {
    }

    public ExtensionImport(string extension, Func<FileStream, Task<DataTable>> load)
    {
        Extension = extension?.TrimStart('.');
        Load = load;
    }

    public string Extension { get; }

    /// <summary>Returns the rows read from the file, or null to cancel the import.</summary>
    public Func<FileStream, Task<DataTable>> Load { get; }
}

/// <summary>A file extension the export dialog offers, with the writer for it.</summary>
public class ExtensionExport
{
    public ExtensionExport(string extension, Action<FileStream> save)
    {
        Extension = extension?.TrimStart('.');
        Save = save;
    }

    public string Extension { get; }

    public Action<FileStream> Save { get; }
}

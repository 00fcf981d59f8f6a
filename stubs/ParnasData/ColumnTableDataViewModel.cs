// Stand-in for the ParnasData library: one column of a TableDataViewModel. It owns the DataColumn
// (named by its tag) and the header, which is built from a prefix, a body and a suffix.
using System;
using System.ComponentModel;
using System.Data;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasData;

public partial class ColumnTableDataViewModel : ObservableObject
{
    private string prefixName = "";
    private string bodyName = "";
    private string suffixName = "";
    private bool isNameFromParts;
    private Func<string, string, string, string> updateName = DefaultUpdateName;

    /// <summary>Header shown above the column.</summary>
    [ObservableProperty]
    private string header;

    [ObservableProperty]
    private bool isVisible = true;

    /// <summary>Text colour of the header; null keeps the theme's colour.</summary>
    [ObservableProperty]
    private Color? color;

    [ObservableProperty]
    private ListSortDirection sortDirection = ListSortDirection.Ascending;

    /// <summary>Position among the sort keys of the table view; negative means the column does not sort.</summary>
    [ObservableProperty]
    private int sortIndex = -1;

    public ColumnTableDataViewModel(string tag, string header = null, object editorProps = null)
    {
        DataTableColumn = new DataColumn(tag, typeof(string));
        // editorProps (the caller's spin-editor settings) is accepted; cells are edited as text
        // and numeric columns (DataType double) read the number from it.
        this.header = string.IsNullOrEmpty(header) ? tag : header;
    }

    /// <summary>The column of the table's DataTable; its name is the tag.</summary>
    public DataColumn DataTableColumn { get; }

    /// <summary>Field name of the column (the DataColumn's name).</summary>
    public string Tag
    {
        get => DataTableColumn.ColumnName;
        set
        {
            if (DataTableColumn.ColumnName == value) return;
            DataTableColumn.ColumnName = value;
            OnPropertyChanged();
        }
    }

    /// <summary>Builds the header from (prefix, body, suffix).</summary>
    public Func<string, string, string, string> UpdateName
    {
        get => updateName;
        set
        {
            updateName = value ?? DefaultUpdateName;
            if (isNameFromParts) RebuildHeader();
        }
    }

    public void SetPrefixName(string prefix)
    {
        prefixName = prefix ?? "";
        RebuildHeader();
    }

    public void SetBodyName(string body)
    {
        bodyName = body ?? "";
        RebuildHeader();
    }

    public void SetSuffixName(string suffix)
    {
        suffixName = suffix ?? "";
        RebuildHeader();
    }

    public void SetColor(Color value) => Color = value;

    private void RebuildHeader()
    {
        isNameFromParts = true;
        Header = updateName(prefixName, bodyName, suffixName);
    }

    /// <summary>"U" + "нес" + "дБ(мкВ)" gives "Uнес, дБ(мкВ)"; an empty suffix drops the comma.</summary>
    private static string DefaultUpdateName(string prefix, string body, string suffix)
    {
        return string.IsNullOrEmpty(suffix) ? prefix + body : prefix + body + ", " + suffix;
    }
}

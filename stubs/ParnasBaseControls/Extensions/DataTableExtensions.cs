// Stand-in for the ParnasBaseControls library: reading and writing DataTable cells as text.
using System;
using System.Data;
using System.Globalization;

namespace ParnasBaseControls.Extensions;

/// <summary>
/// Cell access by (column, row) index. Numbers are written as text in the invariant culture; read
/// them back with <c>ValueToDouble</c> (ParnasBaseControls.Tools), which accepts '.' and ','.
/// </summary>
public static class DataTableExtensions
{
    /// <summary>Text of cell (<paramref name="column"/>, <paramref name="row"/>); "" for an empty or missing cell.</summary>
    public static string GetTextCell(this DataTable table, int column, int row)
    {
        if (table == null || row < 0 || row >= table.Rows.Count || column < 0 || column >= table.Columns.Count)
            return string.Empty;
        return ToText(table.Rows[row][column]);
    }

    /// <summary>
    /// Writes cell (<paramref name="column"/>, <paramref name="row"/>). Missing columns are added
    /// (text columns); the row must exist.
    /// </summary>
    public static void SetTextCell(this DataTable table, int column, int row, object value)
    {
        ArgumentNullException.ThrowIfNull(table);
        while (table.Columns.Count <= column)
            table.Columns.Add();
        DataColumn dataColumn = table.Columns[column];
        table.Rows[row][column] = dataColumn.DataType == typeof(string)
            ? (value == null || value is DBNull ? DBNull.Value : ToText(value))
            : value ?? DBNull.Value;
    }

    /// <summary>Writes cell <paramref name="column"/> of the last row (a row is added to an empty table).</summary>
    public static void SetTextCellLastRow(this DataTable table, int column, string value)
    {
        ArgumentNullException.ThrowIfNull(table);
        if (table.Rows.Count == 0)
            table.Rows.Add();
        table.SetTextCell(column, table.Rows.Count - 1, value);
    }

    private static string ToText(object value) => value switch
    {
        null or DBNull => string.Empty,
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString(),
    };
}

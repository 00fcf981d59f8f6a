// Stand-in for the Eremex Avalonia UI suite: the data a GridColumn's CellTemplate is given: Value is the
// field FieldName of the row (a DataRowView's column, or a property of another row object).
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;

namespace Eremex.AvaloniaUI.Controls.DataGrid
{
    public class GridCellData : INotifyPropertyChanged
    {
        private bool _listening;
        private object _row;

        public GridCellData(string fieldName)
        {
            FieldName = fieldName;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The row object (for a DataView, its DataRowView); a shown cell moves to another row when the table scrolls.</summary>
        public object Row
        {
            get => _row;
            internal set
            {
                if (ReferenceEquals(_row, value))
                    return;
                var listening = _listening;
                Listen(false);
                _row = value;
                Listen(listening);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Row)));
                Changed();
            }
        }

        public string FieldName { get; }

        public object Value
        {
            get
            {
                if (string.IsNullOrEmpty(FieldName))
                    return null;
                if (Row is DataRowView view)
                {
                    var row = view.Row;
                    if (row.RowState == DataRowState.Detached && row.Table == null)
                        return null;
                    if (!row.Table.Columns.Contains(FieldName) || row.RowState == DataRowState.Deleted)
                        return null;
                    var value = row[FieldName];
                    return value is DBNull ? null : value;
                }
                return Row?.GetType().GetProperty(FieldName)?.GetValue(Row);
            }
            set
            {
                if (string.IsNullOrEmpty(FieldName))
                    return;
                try
                {
                    if (Row is DataRowView view)
                    {
                        var column = view.Row.Table?.Columns[FieldName];
                        if (column == null)
                            return;
                        view.Row[column] = value == null || (value is string s && s.Length == 0)
                            ? DBNull.Value
                            : Convert.ChangeType(value, column.DataType, CultureInfo.CurrentCulture);
                    }
                    else
                    {
                        var property = Row?.GetType().GetProperty(FieldName);
                        if (property == null || !property.CanWrite)
                            return;
                        var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(Row, value == null || type.IsInstanceOfType(value)
                            ? value
                            : Convert.ChangeType(value, type, CultureInfo.CurrentCulture));
                    }
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException
                                          || e is ArgumentException || e is InvalidOperationException)
                {
                    // Not a value of the field's type: keep the old value.
                }
                Changed();
            }
        }

        /// <summary>Follow changes of the field made elsewhere (only while the cell is shown).</summary>
        internal void Listen(bool on)
        {
            if (on == _listening)
                return;
            _listening = on;
            if (Row is DataRowView view && view.Row.Table is DataTable table)
            {
                if (on)
                    table.ColumnChanged += OnColumnChanged;
                else
                    table.ColumnChanged -= OnColumnChanged;
            }
            else if (Row is INotifyPropertyChanged notifying)
            {
                if (on)
                    notifying.PropertyChanged += OnRowPropertyChanged;
                else
                    notifying.PropertyChanged -= OnRowPropertyChanged;
            }
        }

        private void OnColumnChanged(object sender, DataColumnChangeEventArgs e)
        {
            if (Row is DataRowView view && ReferenceEquals(e.Row, view.Row) && e.Column?.ColumnName == FieldName)
                Changed();
        }

        private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == FieldName)
                Changed();
        }

        private void Changed() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
    }
}

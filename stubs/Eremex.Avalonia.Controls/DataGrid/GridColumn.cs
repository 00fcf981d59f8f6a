// Stand-in for the Eremex Avalonia UI suite: GridColumn, a column of DataGridControl showing the row's
// field FieldName. A CellTemplate gets a GridCellData (its Value is the field, read and written);
// without a template the value is shown as text and, with AllowEditing, edited in a TextBox.
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Controls.Utils;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.Layout;

namespace Eremex.AvaloniaUI.Controls.DataGrid
{
    public class GridColumn : DataGridColumn
    {
        private string _fieldName;
        private bool _allowEditing = true;

        /// <summary>Name of the row's field (a DataRowView column, or a property of the row object).</summary>
        public string FieldName
        {
            get => _fieldName;
            set
            {
                _fieldName = value;
                if (Header == null)
                    Header = value;
            }
        }

        public bool AllowEditing
        {
            get => _allowEditing;
            set
            {
                _allowEditing = value;
                IsReadOnly = !value;
            }
        }

        public bool AllowImmediateEditorValuePosting { get; set; }

        /// <summary>Template of a cell; its content gets a GridCellData.</summary>
        public IDataTemplate CellTemplate { get; set; }

        protected override Control GenerateElement(DataGridCell cell, object dataItem)
        {
            return new GridCellPresenter(this, editing: false);
        }

        protected override Control GenerateEditingElement(DataGridCell cell, object dataItem, out ICellEditBinding binding)
        {
            binding = null;
            return new GridCellPresenter(this, editing: true);
        }

        protected override object PrepareCellForEdit(Control editingElement, RoutedEventArgs editingEventArgs)
        {
            if (editingElement is GridCellPresenter { Child: TextBox textBox })
            {
                textBox.Focus();
                textBox.SelectAll();
            }
            return null;
        }

        /// <summary>The content of one cell: follows the row (the cell's DataContext) it is shown for.</summary>
        private sealed class GridCellPresenter : Decorator
        {
            private readonly GridColumn _column;
            private readonly bool _editing;
            private readonly GridCellData _data;

            public GridCellPresenter(GridColumn column, bool editing)
            {
                _column = column;
                _editing = editing;
                _data = new GridCellData(column.FieldName);
                VerticalAlignment = VerticalAlignment.Center;
                Child = BuildChild();
                // The content keeps this one GridCellData; only its Row follows the cell's DataContext
                // (a DataContext must not be set while Avalonia is handing one down the tree).
                if (Child != null)
                    Child.DataContext = _data;
            }

            private Control BuildChild()
            {
                if (_column.CellTemplate != null)
                    return _column.CellTemplate.Build(null);
                if (_editing && _column.AllowEditing)
                    return new TextBox { [!TextBox.TextProperty] = new Binding(nameof(GridCellData.Value)) { Mode = BindingMode.TwoWay } };
                return new TextBlock
                {
                    Margin = new Thickness(4, 0),
                    [!TextBlock.TextProperty] = new Binding(nameof(GridCellData.Value)),
                };
            }

            protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
            {
                base.OnPropertyChanged(change);
                if (change.Property == DataContextProperty)
                    _data.Row = change.NewValue;
            }

            protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e)
            {
                base.OnAttachedToVisualTree(e);
                _data.Listen(true);
            }

            protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
            {
                base.OnDetachedFromVisualTree(e);
                _data.Listen(false);
            }
        }
    }
}

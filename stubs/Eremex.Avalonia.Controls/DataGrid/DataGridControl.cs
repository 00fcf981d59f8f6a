// Stand-in for the Eremex Avalonia UI suite: DataGridControl, a table, here Avalonia's DataGrid showing
// the GridColumns it is given (rows from ItemsSource, e.g. a System.Data.DataView).
using System;
using AvDataGrid = Avalonia.Controls.DataGrid;

namespace Eremex.AvaloniaUI.Controls.DataGrid
{
    public class DataGridControl : AvDataGrid
    {
        public DataGridControl()
        {
            AutoGenerateColumns = false;
        }

        protected override Type StyleKeyOverride => typeof(AvDataGrid);
    }
}

/*
 * Keeps an editable three-column table of frequency bands (start, stop, step) and answers lookups
 * against it. The constructor builds the table and stores its columns in the three column fields,
 * which GetStep and GetRange use to read rows one by one. SetStep appends a row. GetStep
 * multiplies cell values by 1E+6, while GetRange returns them unscaled.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Controls.Editors;
using ParnasData;

namespace CYSARIX;

public partial class SettingsStepsViewModel : ObservableObject
{
    [ObservableProperty]
    private TableDataViewModel table;

    public ColumnTableDataViewModel ColumnStartFrequency;
    public ColumnTableDataViewModel ColumnStopFrequency;
    public ColumnTableDataViewModel ColumnStepFrequency;

    /// <summary>
    /// Returns the scaled step of the first complete row whose scaled range contains frequency,
    /// with start inclusive and stop exclusive, or 0 if no row matches. For example, a row of 10,
    /// 20, 0.5 gives 500000 for 15E+6 but 0 for 20E+6.
    /// </summary>
    public double GetStep(double frequency)
    {
        for (int i = 0; i < Table.Count; i++)
        {
            // Skips a row when any of its three cells yields no double.
            if (Table.GetValueCellDouble(ColumnStartFrequency, i) is not double valueStart) continue;
            if (Table.GetValueCellDouble(ColumnStopFrequency, i) is not double valueStop) continue;
            if (Table.GetValueCellDouble(ColumnStepFrequency, i) is not double valueStep) continue;
            if (valueStart * 1E+6 <= frequency && valueStop * 1E+6 > frequency)
                return valueStep * 1E+6;
        }
        return 0;
    }
    public void SetStep(double start, double stop,double step)
    {
        Table.Rows.Add(start, stop, step);
    }

    /// <summary>
    /// Finds the smallest start and the largest stop over rows that have all three cells set. Uses
    /// -1 to mean "none yet", so it returns false when no row qualifies.
    /// </summary>
    public bool GetRange(out double startFrequency, out double stopFrequency)
    {
        startFrequency = -1;
        stopFrequency = -1;
        for (int i = 0; i < Table.Count; i++)
        {
            if (Table.GetValueCellDouble(ColumnStartFrequency, i) is not double valueStart) continue;
            if (Table.GetValueCellDouble(ColumnStopFrequency, i) is not double valueStop) continue;
            if (Table.GetValueCellDouble(ColumnStepFrequency, i) is null) continue;
            if (startFrequency < 0 || startFrequency > valueStart)
                startFrequency = valueStart;
            if (stopFrequency < 0 || stopFrequency < valueStop)
                stopFrequency = valueStop;
        }
        if (startFrequency < 0)
            return false;
        if (stopFrequency < 0)
            return false;
        return true;
    }



    public SettingsStepsViewModel()
    {
        Table = new TableDataViewModel();
        Table.Header = "Freq";
        Table.ExtensionsExport.Clear();
        Table.ExtensionsImport.Clear();
        Table.AddExportXml("hf", 0);
        Table.AddImportXml("hf", 0);

        ColumnStartFrequency = Table.AddColumn("F1", "От, МГц", new SpinEditorProperties());
        ColumnStartFrequency.DataTableColumn.DataType = typeof(double);

        ColumnStopFrequency = Table.AddColumn("F2", "До, МГц", new SpinEditorProperties());
        ColumnStopFrequency.DataTableColumn.DataType = typeof(double);

        ColumnStepFrequency = Table.AddColumn("Step", "Шаг, МГц", new SpinEditorProperties());
        ColumnStepFrequency.DataTableColumn.DataType = typeof(double);
        Table.AllowEditableRow = true;
    }

}

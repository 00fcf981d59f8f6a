/*
 * Holds an editable table of frequency bands, where each row gives start, stop, step and RBW
 * values, and answers lookups against it. The constructor builds the table and its four
 * double-typed columns. The columns are kept in public fields so the lookup methods can read cells
 * by column and row index. Both GetStep overloads scan rows in order and return the first matching
 * band's step times 1e6, while GetRange reports the lowest start and highest stop. A row is
 * skipped when any cell that the method reads is empty.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasData;
using Eremex.AvaloniaUI.Controls.Editors;
using Avalonia.Controls;

namespace CYSARIX
{
    public partial class SettingsStepsPeminViewModel : ObservableObject
    {
        [ObservableProperty]
        private TableDataViewModel table;

        /// <summary>
        /// Assigned only in the constructor; the lookup methods pass these to GetValueCellDouble to
        /// choose which cell of row i to read.
        /// </summary>
        public ColumnTableDataViewModel ColumnStartFrequency;
        public ColumnTableDataViewModel ColumnStopFrequency;
        public ColumnTableDataViewModel ColumnStepFrequency;
        public ColumnTableDataViewModel ColumnRbw;

        public SettingsStepsPeminViewModel()
        {
            Table = new TableDataViewModel();
            Table.Header = "Freq";
            // Clearing first leaves only the XML entries added next, not whatever extensions a new
            // table starts with.
            Table.ExtensionsExport.Clear();
            Table.ExtensionsImport.Clear();
            Table.AddExportXml("hf", 0);
            Table.AddImportXml("hf", 0);

            this.ColumnStartFrequency = Table.AddColumn("F1", "От, МГц", new SpinEditorProperties());
            this.ColumnStartFrequency.DataTableColumn.DataType = typeof(double);
            this.ColumnStopFrequency = Table.AddColumn("F2", "До, МГц", new SpinEditorProperties());
            this.ColumnStopFrequency.DataTableColumn.DataType = typeof(double);
            this.ColumnStepFrequency = Table.AddColumn("Step", "Шаг, МГц", new SpinEditorProperties());
            this.ColumnStepFrequency.DataTableColumn.DataType = typeof(double);
            this.ColumnRbw = Table.AddColumn("RBW", "RBW, кГц", new SpinEditorProperties());
            this.ColumnRbw.DataTableColumn.DataType = typeof(double);

            Table.AllowEditableRow = true;
        }

        /// <summary>
        /// Returns the step of the first row whose band contains frequency, or 0 when no row
        /// matches or the table is empty. Table values are multiplied by 1e6 before comparing, so
        /// for a row 10, 20, 0.5 a frequency of 15e6 returns 500000. The RBW cell is not read here,
        /// so a row with an empty RBW can still match.
        /// </summary>
        public double GetStep(double frequency)
        {
            for (int i = 0; i < Table.Count; i++)
            {
                double startFrequency;
                double stopFrequency;
                double step;

                double? resultCell;

                resultCell = Table.GetValueCellDouble(this.ColumnStartFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                startFrequency = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnStopFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                stopFrequency = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnStepFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                step = resultCell.Value;
                // The band is half-open: for the row above, 20e6 fails this test and falls through
                // to later rows.
                if (startFrequency * 1e6 <= frequency && stopFrequency * 1e6 > frequency)
                {
                    return step * 1e6;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same scan as the other overload, but the row must also have an RBW cell, and stop is
        /// inclusive. For a row 10, 20, 0.5, 100, a frequency of 20e6 returns 500000 and sets rbw
        /// to 100000. When nothing matches, it returns 0 and rbw stays -1.
        /// </summary>
        public double GetStep(double frequency, out double rbw)
        {
            bool usedPrevious = false;
            rbw = -1;

            for (int i = 0; i < Table.Count; i++)
            {
                double startFrequency;
                double stopFrequency;
                double step;
                double rbwCell;

                double? resultCell;

                resultCell = Table.GetValueCellDouble(this.ColumnStartFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                startFrequency = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnStopFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                stopFrequency = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnStepFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                step = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnRbw, i);
                if (!resultCell.HasValue)
                    continue;
                rbwCell = resultCell.Value;
                if (startFrequency * 1e6 < frequency || !usedPrevious && startFrequency * 1e6 <= frequency)
                {
                    if (stopFrequency * 1e6 >= frequency)
                    {
                        usedPrevious = false;
                        // The RBW cell is multiplied by 1000, while the frequency columns are
                        // multiplied by 1e6.
                        rbw = rbwCell * 1000;
                        return step * 1e6;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Only rows with all four cells filled count. The results are left in table units, without
        /// scaling.
        /// </summary>
        public bool GetRange(out double startFrequency, out double stopFrequency)
        {
            startFrequency = -1;
            stopFrequency = -1;
            for (int i = 0; i < Table.Count; i++)
            {
                double start;
                double stop;
                double step;
                double rbw;

                double? resultCell;

                resultCell = Table.GetValueCellDouble(this.ColumnStartFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                start = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnStopFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                stop = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnStepFrequency, i);
                if (!resultCell.HasValue)
                    continue;
                step = resultCell.Value;

                resultCell = Table.GetValueCellDouble(this.ColumnRbw, i);
                if (!resultCell.HasValue)
                    continue;
                rbw = resultCell.Value;

                // -1 means no value yet, so the first complete row seeds both ends. Rows (10, 20)
                // and (5, 15) give 5 and 20.
                if (startFrequency < 0 || startFrequency > start)
                {
                    startFrequency = start;
                }
                if (stopFrequency < 0 || stopFrequency < stop)
                {
                    stopFrequency = stop;
                }
            }
            // Both values stay -1 only when no complete row was found, in which case the method
            // returns false.
            if (startFrequency < 0)
                return false;
            if (stopFrequency < 0)
                return false;
            return true;
        }
    }


}

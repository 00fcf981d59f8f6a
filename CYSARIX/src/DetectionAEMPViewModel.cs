/*
 * Drives a detection run over a list of high-frequency carriers. A register of frequencies with
 * carrier and carrier-noise levels is loaded from a file or passed in, written to the result
 * table, then visited one frequency at a time. UpdateStartSetting picks the first unvisited row,
 * SetNextFrequencies moves to the next and stops the automatic run when none remain, and
 * UpdateChartsAndTable writes each measurement back into the matching row and the three result
 * charts. FrequenciesAfterDetection is the shared record of visited frequencies in Hz; it is
 * cleared at the start of an automatic run and its size is the progress count. Rows whose
 * signal-to-noise ratio reaches Limit are then handed on for research.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using MathNet.Numerics.RootFinding;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasBaseControls.Extensions;
using ParnasCharts;
using ParnasData;
using ParnasPeripheralDevices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace CYSARIX
{
    public partial class DetectionAEMPViewModel : DetectionFSTEKViewModel
    {
        /// <summary>
        /// Column for the carrier-noise level from the register; UpdateNamesColumns switches its
        /// prefix between P and U to follow the analyser unit.
        /// </summary>
        private ColumnTableDataViewModel Column_Carrier_Noise;
        /// <summary>
        /// Frequencies in Hz already visited in the current automatic run, in visit order.
        /// GetFrequencyInTable appends to it and uses it to skip rows, so clearing it restarts the
        /// walk from the first row.
        /// </summary>
        private List<double> FrequenciesAfterDetection;

        /// <summary>
        /// Builds the result columns in display order: HF frequency, hidden LF frequency, carrier,
        /// carrier-noise, signal+noise, noise and SNR. Reset is called only after every column
        /// exists.
        /// </summary>
        public DetectionAEMPViewModel()
        {
            IsUsingGeneratorHF = false;
            IsAutoScaleXChartsResults = true;
            TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;
            this.FrequenciesAfterDetection = new List<double>();
            TableResult = new TableDataViewModel();
            Column_F_HF = TableResult.AddColumn("f", "", null);
            Column_F_HF.SetBodyName("F");
            Column_F_HF.SetSuffixName("МГц");
            // The LF frequency column is hidden, but each measurement still fills it and
            // ClearWithoutDataRegister empties it.
            Column_F_LF = TableResult.AddColumn("F", "f, Гц", null);
            Column_F_LF.IsVisible = false;
            Column_Carrier = TableResult.AddColumn(TagColumn_Carrier, "", null);
            Column_Carrier.SetColor(ColorCarrier);
            Column_Carrier.SetPrefixName("U");
            Column_Carrier.SetBodyName("нес");
            Column_Carrier.SetSuffixName("");
            Column_Carrier_Noise = TableResult.AddColumn("U нес ш", "", null);
            Column_Carrier_Noise.SetColor(Colors.Teal);
            Column_Carrier_Noise.SetPrefixName("U");
            Column_Carrier_Noise.SetBodyName("нес ш");
            Column_Carrier_Noise.SetSuffixName("");
            Column_S_N = TableResult.AddColumn(TagColumn_S_N, "", null);
            Column_S_N.SetColor(ColorSignalAndNoise);
            Column_S_N.SetPrefixName("U");
            Column_S_N.SetBodyName("с+ш");
            Column_S_N.SetSuffixName("");
            Column_N = TableResult.AddColumn(TagColumn_N, "", null);
            Column_N.SetColor(ColorNoise);
            Column_N.SetPrefixName("U");
            Column_N.SetBodyName("ш");
            Column_N.SetSuffixName("");
            Column_SNR = TableResult.AddColumn(TagColumn_SNR, "", null);
            Column_SNR.SetColor(ColorSNR);
            Column_SNR.SetPrefixName("U");
            // The SNR header repeats the prefix on both sides of the slash, so with prefix U and
            // suffix дБ it reads Uc/Uш, дБ.
            Column_SNR.UpdateName = (prefix, body, suffix) => prefix + "c/" + prefix + "ш, " + suffix;
            Column_SNR.SetSuffixName("дБ");
            TableResult.Filters.Add(FilterWarning);

            TableResult.CellClicks.Add(new CellClick(ClickCarrierInTable));
            // Clearing from the table clears the whole view model through Clear(). After an
            // import, TableToCharts rebuilds the charts from the table values.
            TableResult.Clear += () => Clear();
            TableResult.EndDataImport = () => TableToCharts();
            ChartsResults = new ObservableCollection<SeriesResultsViewModel>(new SeriesResultsViewModel[]
            {
                ChartResultValueSignalNoise,
                ChartResultValueNoise,
                ChartResultValueSNR
            });

            TableResult.ResetExtensions();
            TableResult.AddImportXml("aemp");
            TableResult.AddExportXml("aemp");

            // Inserted at index 0, so the register import comes ahead of the xml import added
            // above. LoadDataRegister builds the table it imports.
            TableResult.ExtensionsImport.Insert(0, new ExtensionImport("raemp", LoadDataRegister));
             
            ChartsResults = new ObservableCollection<SeriesResultsViewModel>(new SeriesResultsViewModel[]
            {
                ChartResultValueSignalNoise,
                ChartResultValueNoise,
                ChartResultValueSNR
            });
             
            // Start, stop and step are marked unavailable. UpdateTypeMeasure sets start and stop
            // for each measurement type instead.
            IsAvailableStepFrequencyDetection = false;
            IsAvailableStartFrequencyDetection = false;
            IsAvailableStopFrequencyDetection = false;
            Reset();
        }

        /// <summary>
        /// Sets the detection range, antenna type and analyser unit for the selected measurement
        /// type. With no analyser selected nothing changes, including the range. For example,
        /// MagneticalComponentHF gives 10 kHz to 30.11 MHz with a magnetic antenna in dB_mW, while
        /// ElectricalSignal uses a current collector, a 400 MHz stop and dB_mkV.
        /// </summary>
        private void UpdateTypeMeasure()
        {
            if (Analysers.Selected == null)
                return;
            switch (TypeMeasure.Item1)
            {
                default:
                    break;
                case TypeMeasureAEMP.ElectricalComponentHF:
                    StartFrequencyDetection = 10000;
                    StopFrequencyDetection = 1e10;
                    TypeAntennaAnalyser = TypeToolMeasure.Electric;
                    Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                    break;
                case TypeMeasureAEMP.MagneticalComponentHF:
                    StartFrequencyDetection = 10000;
                    StopFrequencyDetection = 3.011e7;
                    TypeAntennaAnalyser = TypeToolMeasure.Magnetic;
                    Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                    break;
                case TypeMeasureAEMP.ElectricalSignal:
                    StartFrequencyDetection = 10000;
                    StopFrequencyDetection = 4e8;
                    TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
                    Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;
                    break;
            }
        }

        /// <summary>
        /// Hook for the TypeMeasure observable property, so choosing another type from the list
        /// reapplies the range and unit at once.
        /// </summary>
        partial void OnTypeMeasureChanged(Tuple<TypeMeasureAEMP, string> value)
        {
            UpdateTypeMeasure();
        }

        [ObservableProperty]
        private Tuple<TypeMeasureAEMP, string> typeMeasure;
        /// <summary>
        /// Selectable measurement types; each tuple pairs the enum value with a display string.
        /// </summary>
        [ObservableProperty]
        private List<Tuple<TypeMeasureAEMP, string>> typeMeasureList = new List<Tuple<TypeMeasureAEMP, string>>(new Tuple<TypeMeasureAEMP, string>[]
        {
            TupleMeasureAEMP.ElectricalComponentHF,
            TupleMeasureAEMP.MagneticalComponentHF,
            TupleMeasureAEMP.ElectricalSignal
        });
        /// <summary>
        /// Research set filled by IsEnableResearch, one entry per row: frequency in Hz, carrier
        /// level and carrier-noise level.
        /// </summary>
        [ObservableProperty]
        private List<(double, double, double)> dataToResearchAemp = new List<(double, double, double)>();

        /// <summary>
        /// Reads a registration file with three numeric columns per row (frequency, carrier,
        /// carrier-noise) into a four-column table. Values land in columns 0, 2 and 3 and column 1
        /// stays empty. A row is dropped if any of its three values fails to parse. An unreadable
        /// file, or one without a table, returns null.
        /// </summary>
        public static DataTable LoadDataRegister(FileStream stream)
        {
            var ds = new DataSet();
            try { ds.ReadXml(stream); }
            catch { return null; }
            if (ds.Tables.Count == 0) return null;
            var table = new DataTable();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            table.Columns.Add();
            for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
            {
                if (Tools.ValueToDouble(ds.Tables[0].GetTextCell(0, i), out double f) &&
                    Tools.ValueToDouble(ds.Tables[0].GetTextCell(1, i), out double sn) &&
                    Tools.ValueToDouble(ds.Tables[0].GetTextCell(2, i), out double nl))
                {
                    table.Rows.Add();
                    // Values are written back through ToString, so they take the current culture's
                    // number format.
                    table.SetTextCellLastRow(0, f.ToString());
                    table.SetTextCellLastRow(2, sn.ToString());
                    table.SetTextCellLastRow(3, nl.ToString());
                }
            }
            return table;
        }

        /// <summary>
        /// After the base naming, the carrier-noise column takes P for the power units dB_mW and mW
        /// and U for any other unit. Its suffix is the unit's display text. With no analyser
        /// selected it keeps its previous names.
        /// </summary>
        public override void UpdateNamesColumns()
        {
            base.UpdateNamesColumns();
            if (Analysers.Selected == null) 
            { 
                return; 
            }
            switch (Analysers.Selected.UnitMeasure.Item1)
            {
                case TypeUnitMeasure.dB_mW:
                case TypeUnitMeasure.mW:
                    Column_Carrier_Noise.SetPrefixName("P");
                    break;
                default:
                    Column_Carrier_Noise.SetPrefixName("U");
                    break;
            }
            Column_Carrier_Noise.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
        }

        /// <summary>
        /// Restores defaults: SNR Limit 3, analyser in sweeping mode centred at 100 MHz with a 10
        /// kHz span, and the electrical HF measurement type. Setting TypeMeasure only fires the
        /// change hook when the value differs, so the explicit UpdateTypeMeasure call covers the
        /// case where it was already set.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Limit = 3;
            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.CentralFrequency = 100 * 1e6;
                Analysers.Selected.Span = 1e4;
                if (Analysers.Selected.Type == TypeAnalyser.Panaromic)
                {
                    Analysers.Selected.IsAutoSelectionOutParnasEHO = true; //ЭХО-ПЛ
                }
                // The starting HF frequency follows the analyser's new centre.
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;
                UpdateTypeMeasure();
            }
        }

        /// <summary>
        /// Asks whether to clear old results only when some row already holds a signal+noise value;
        /// the first such row decides. Returns false if the user declines; otherwise it clears
        /// through the given action and returns true. A table with no measured values returns true
        /// without asking.
        /// </summary>
        public static async Task<bool> CheckIsRunAutoSet(TableDataViewModel tableResult, ColumnTableDataViewModel column_S_N, Action clear)
        {
            for (int i = 0; i < tableResult.Rows.Count; i++)
            {
                if (tableResult.GetValueCellDouble(column_S_N, i, out _))
                {
                    if (!await MethodHFViewModel.ShowMessageClearData()) { return false; }
                    clear();
                    return true;
                }
            }
            return true;
        }

        public override async Task<bool> CheckIsRunAutoSet()
        {
            // Passes ClearWithoutDataRegister, so confirming keeps the register frequencies and
            // carrier levels and drops only the measured values.
            return await CheckIsRunAutoSet(TableResult,
                Column_S_N, ClearWithoutDataRegister);
        }

        #region======================================= Progress =======================================

        /// <summary>
        /// Total progress is the row count, since an automatic run visits each complete row once.
        /// </summary>
        public override void UpdateFullProgress()
        {
            FullProgress = TableResult.Rows.Count;
            StartTimeProgress = DateTime.Now;
            CountAllFrequencies = TableResult.Rows.Count;
        }

        public override void UpdateCurrentProgress()
        {
            // Progress counts visited frequencies including the current one, because
            // GetFrequencyInTable adds a frequency as it picks it.
            CurrentProgress = FrequenciesAfterDetection.Count;
            UpdateTimeProgress();
        }

        #endregion

        #region======================================= Utils =======================================

        /// <summary>
        /// Empties the measured columns row by row and clears the three charts. The rows and their
        /// frequency, carrier and carrier-noise cells stay.
        /// </summary>
        public void ClearWithoutDataRegister()
        {
            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                TableResult.SetValueCell(Column_S_N, i, null);
                TableResult.SetValueCell(Column_N, i, null);
                TableResult.SetValueCell(Column_SNR, i, null);
                TableResult.SetValueCell(Column_F_LF, i, null);
            }
            ChartResultValueNoise.Clear();
            ChartResultValueSignalNoise.Clear();
            ChartResultValueSNR.Clear();
        }

        /// <summary>
        /// Replaces the table with one row per register entry. Item1 is in Hz and is stored in MHz,
        /// so 150000000 becomes 150. Item2 goes to the carrier column and Item3 to carrier-noise.
        /// The measured columns stay empty until detection runs.
        /// </summary>
        public virtual void SetDataRegister(List<(double, double, double)> data)
        {
            TableResult.Clear();
            
            for (int i = 0; i < data.Count; i++)
            {
                TableResult.Rows.Add();
                TableResult.SetValueCell(Column_F_HF, i, data[i].Item1 / 1e6);
                TableResult.SetValueCell(Column_Carrier, i, data[i].Item2);
                TableResult.SetValueCell(Column_Carrier_Noise, i, data[i].Item3);
            }
            TableResult.Update();

            CountAllFrequencies = TableResult.Rows.Count;
        }

        /// <summary>
        /// Research is allowed only when the table has rows, at least one row reaches Limit, and
        /// the user confirms. DataToResearchAemp keeps the collected set even when the user
        /// declines.
        /// </summary>
        public override async Task<bool> IsEnableResearch()
        {
            if (TableResult.Rows.Count == 0)
            {
                return false;
            }
            DataToResearchAemp = GetFrequenciesToResearch();
            if (DataToResearchAemp.Count == 0)
            {
                await ShowMessageNoFoundFrequenciesToResearch();
                return false;
            }
            if (!await ShowMessageToResearch())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Collects the rows whose SNR is at or above Limit, with the frequency in Hz and the
        /// carrier and carrier-noise levels (as ResearchAEMP.SetDataDetection reads them). Rows
        /// missing any of the four values are skipped.
        /// </summary>
        public List<(double, double, double)> GetFrequenciesToResearch()
        {
            var frequenciesToResearch = new List<(double, double, double)>();
            for (int i = 0; i < TableResult.DataTable.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out double f) &&
                    TableResult.GetValueCellDouble(Column_Carrier, i, out double uc) &&
                    TableResult.GetValueCellDouble(Column_Carrier_Noise, i, out double ucn) &&
                    TableResult.GetValueCellDouble(Column_SNR, i, out double snr))
                {
                    // The table holds MHz and research uses Hz, so 150 becomes 150000000.
                    f *= 1e6;
                    if (snr >= Limit)
                    {
                        frequenciesToResearch.Add((f, uc, ucn));
                    }
                }
            }
            return frequenciesToResearch;
        }

        /// <summary>
        /// Returns the first complete row, top to bottom, whose frequency in Hz is not yet in the
        /// visited list, and adds that frequency to the list before returning. A complete row has
        /// frequency, carrier and carrier-noise values. Returns false, with frequencyHF 0, when
        /// every complete row has been visited or none exists. A frequency that appears twice in
        /// the table is visited only once.
        /// </summary>
        public static bool GetFrequencyInTable(TableDataViewModel tableResult, ColumnTableDataViewModel column_F_HF,
            ColumnTableDataViewModel column_Carrier, ColumnTableDataViewModel column_Carrier_Noise,
            ref List<double> frequenciesAfterDetection, out double frequencyHF)
        {
            frequencyHF = 0;
            for (int i = 0; i < tableResult.Rows.Count; i++)
            {
                if (tableResult.GetValueCellDouble(column_F_HF, i, out var f) &&
                    tableResult.GetValueCellDouble(column_Carrier, i, out var uc) &&
                    tableResult.GetValueCellDouble(column_Carrier_Noise, i, out var ucn))
                {
                    f *= 1e6;
                    if (!frequenciesAfterDetection.Contains(f))
                    {
                        frequencyHF = f;
                        frequenciesAfterDetection.Add(frequencyHF);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Moves to the next unvisited frequency and refreshes progress. When none is left, it
        /// turns auto mode off in both the view model and the start/stop buttons and starts
        /// stopping without awaiting it.
        /// </summary>
        public override void SetNextFrequencies()
        {
            if (GetFrequencyInTable(TableResult, Column_F_HF, Column_Carrier, Column_Carrier_Noise, ref FrequenciesAfterDetection, out var frequencyNext))
            {
                CurrentFrequencyHF = frequencyNext;
                UpdateCurrentProgress();
                return;
            }
            IsAutoSet = false;
            ButtonsStartStop.IsAuto = IsAutoSet;
            _ = StopAutoAsync();
        }

        public override bool CheckStop()
        {
            return true;
        }

        /// <summary>
        /// In automatic mode the HF frequency starts at the first complete row and falls back to
        /// the analyser centre when there is none. In both modes the LF frequency comes from the
        /// selected audio generator, or 1025 when no generator is selected.
        /// </summary>
        public override void UpdateStartSetting()
        {
            if (IsAutoSet)
            {
                // Must be cleared before the lookup; otherwise a repeated run would find every
                // frequency already visited and stop at once.
                FrequenciesAfterDetection.Clear();
                if (GetFrequencyInTable(TableResult, Column_F_HF, Column_Carrier, Column_Carrier_Noise, ref FrequenciesAfterDetection, out var frequencyNext))
                {
                    CurrentFrequencyHF = frequencyNext;
                }
                else if (Analysers.Selected != null)
                {
                    CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                }

                if (App.ManagerAudio.SelectedGenerator != null)
                {
                    CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
                }
                else
                {
                    CurrentFrequencyLF = 1025;
                }
            }
            else
            {
                if (Analysers.ViewModel.SelectedAnalyser != null)
                {
                    CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                }
                if (App.ManagerAudio.SelectedGenerator != null)
                {
                    CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
                }
                else
                {
                    CurrentFrequencyLF = 1025;
                }
            }
        }

        /// <summary>
        /// Finds the row whose frequency, converted back to Hz, equals CurrentFrequencyHF, or
        /// appends a new row if none does. Then it writes the measured values into that row and
        /// adds one point to each chart.
        /// </summary>
        public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
        {
            int rowIndex = -1;
            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out var f))
                {
                    f *= 1e6;
                    if (f == CurrentFrequencyHF)
                    {
                        rowIndex = i;
                        break;
                    }
                }
            }
            if (rowIndex == -1)
            {
                rowIndex = TableResult.Rows.Count;
                TableResult.Rows.Add();
            }
            // A row already at or above the limit was counted when it was measured before.
            bool isCounted = TableResult.GetValueCellDouble(Column_SNR, rowIndex, out var lastSNR) && lastSNR >= Limit;
            TableResult.SetValueCell(Column_F_HF, rowIndex, CurrentFrequencyHF / 1e6);
            TableResult.SetValueCell(Column_F_LF, rowIndex, CurrentFrequencyLF);
            TableResult.SetValueCell(Column_S_N, rowIndex, ValueSignalAndNoise);
            TableResult.SetValueCell(Column_N, rowIndex, ValueNoise);
            TableResult.SetValueCell(Column_SNR, rowIndex, ValueSNR);
            // With Limit 3, a row measured at SNR 5 and later at 4 is counted only on the first
            // measurement.
            if (ValueSNR >= Limit && !isCounted)
            {
                CountDangerousFrequencies++;
            }
            // The charts take the HF frequency in Hz, while the table stores it in MHz.
            ChartResultValueSignalNoise.Add(CurrentFrequencyHF, ValueSignalAndNoise);
            ChartResultValueNoise.Add(CurrentFrequencyHF, ValueNoise);
            ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);
        }

        #endregion
    }
}

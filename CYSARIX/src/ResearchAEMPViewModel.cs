/*
 * Runs the second stage of a measurement: for each carrier found earlier, it steps through a list
 * of low-frequency tones and writes one table row per carrier and tone pair. The constructor
 * builds the result table's columns and hooks its events. UpdateStartSetting collects the carriers
 * from the table into InfoCarriers and resets the indexes. Measurements then pass through
 * CalculateValues and UpdateChartsAndTable, and SetNextFrequencies advances the tone and carrier.
 * The table stores carrier frequencies in MHz, while CurrentFrequencyHF and InfoCarriers hold them
 * in Hz.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using AlmeRa;
using ParnasBaseControls;
using ParnasData;
using ParnasPeripheralDevices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CYSARIX
{
    /// <summary>
    /// Exposes a static reference to a ResearchAEMPViewModel; the class itself has no instance
    /// state.
    /// </summary>
    public class ResearchAEMP
    {
        public static ResearchAEMPViewModel ViewModel;

        public ResearchAEMP() { }
    }

    public partial class ResearchAEMPViewModel: ResearchFSTEKViewModel
    {
        #region ObservableProperties

        /// <summary>
        /// Offers three measurement types; choosing one triggers UpdateTypeMeasure through the
        /// generated change hook.
        /// </summary>
        [ObservableProperty]
        private List<Tuple<TypeMeasureAEMP, string>> typeMeasureList = 
            new List<Tuple<TypeMeasureAEMP, string>>()
            {
                TupleMeasureAEMP.ElectricalComponentHF,
                TupleMeasureAEMP.MagneticalComponentHF,
                TupleMeasureAEMP.ElectricalSignal
            };
        /// <summary>
        /// Carrier-noise level of the carrier now being measured: it is read from the table in
        /// UpdateChartsAndTable and copied into each new tone row of that carrier.
        /// </summary>
        [ObservableProperty]
        private double valueCarrierNoise;
        [ObservableProperty]
        private Tuple<TypeMeasureAEMP, string> typeMeasure;
        [ObservableProperty]
        private List<double> frequenciesAfterResearch;
        /// <summary>
        /// Each entry is (carrier frequency in Hz, carrier level, carrier-noise level), so a table
        /// value of 12.5 MHz is held here as 12 500 000.
        /// </summary>
        [ObservableProperty]
        private List<(double, double, double)> infoCarriers;
        #endregion
        /// <summary>
        /// The only column this class adds itself; UpdateNamesColumns keeps its prefix and unit in
        /// step with the analyser.
        /// </summary>
        private ColumnTableDataViewModel Column_Carrier_Noise;

        /// <summary>
        /// The HF generator is turned off, the first measurement type is preselected and the table
        /// is built with no rows.
        /// </summary>
        public ResearchAEMPViewModel() : base()
        {
            IsUsingGeneratorHF = false;
            TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;
            IndexResearchFrequency = 0;
            InfoCarriers = new List<(double, double, double)>();
            FrequenciesAfterResearch = new List<double>();
            TableResult = new TableDataViewModel();

            // Column_F_HF holds the carrier in MHz; Column_F_LF holds the tone in Hz and starts
            // hidden.
            Column_F_HF = TableResult.AddColumn("f", "");
            Column_F_HF.SetBodyName("F");
            Column_F_HF.SetSuffixName("МГц");

            Column_F_LF = TableResult.AddColumn("F", "f, Гц");
            Column_F_LF.IsVisible = false;

            Column_Carrier = TableResult.AddColumn(TagColumn_Carrier, "");
            Column_Carrier.SetColor(ColorCarrier);
            Column_Carrier.SetPrefixName("U");
            Column_Carrier.SetBodyName("нес");
            Column_Carrier.SetSuffixName("");

            Column_Carrier_Noise = TableResult.AddColumn("U нес ш", "");
            Column_Carrier_Noise.SetColor(Colors.Teal);
            Column_Carrier_Noise.SetPrefixName("U");
            Column_Carrier_Noise.SetBodyName("нес ш");
            Column_Carrier_Noise.SetSuffixName("");

            Column_S_N = TableResult.AddColumn(TagColumn_S_N, "");
            Column_S_N.SetColor(ColorSignalAndNoise);
            Column_S_N.SetPrefixName("U");
            Column_S_N.SetBodyName("с+ш");
            Column_S_N.SetSuffixName("");

            Column_N = TableResult.AddColumn(TagColumn_N, "");
            Column_N.SetColor(ColorNoise);
            Column_N.SetPrefixName("U");
            Column_N.SetBodyName("ш");
            Column_N.SetSuffixName("");

            Column_SNR = TableResult.AddColumn(TagColumn_SNR, "");
            Column_SNR.SetColor(ColorSNR);
            Column_SNR.SetPrefixName("U");
            // The body text is ignored: with prefix "U" and suffix "дБ" the header becomes "Uc/Uш,
            // дБ".
            Column_SNR.UpdateName = (string prefix, string body, string suffix) =>
            {
                return prefix + "c/" + prefix + "ш, " + suffix;
            };
            Column_SNR.SetSuffixName("дБ");

            // Rows sort by carrier frequency first and tone second, so each carrier's tone rows
            // stay together.
            Column_F_HF.SortDirection = ListSortDirection.Ascending;
            Column_F_HF.SortIndex = 1;
            Column_F_LF.SortDirection = ListSortDirection.Ascending;
            Column_F_LF.SortIndex = 2;
            TableResult.GroupCount = 1;

            Column_GEN = TableResult.AddColumn(TagColumn_Gen, "Pген. дБ(мВт)");

            // A table clear also resets this view model, and finishing an import rebuilds the
            // charts from the imported rows.
            TableResult.Clear += () =>
            {
                Clear();
            };
            TableResult.EndDataImport = () =>
            {
                TableToCharts();
            };

            ChartsResults = new()
            {
                ChartResultValueSignalNoise,
                ChartResultValueNoise,
                ChartResultValueSNR,
            };
            // Both import and export use the "aemp" XML format. A "raemp" importer is placed first
            // in the import list and reads files through DetectionAEMPViewModel.LoadDataRegister.
            TableResult.ResetExtensions();
            TableResult.AddImportXml("aemp");
            TableResult.AddExportXml("aemp");
            TableResult.ExtensionsImport.Insert(0, new ExtensionImport("raemp", LoadDataRegister));
            TableResult.AllowEditableRow = false;
            // Reset runs last, after every column exists, because base.Reset and
            // UpdateNamesColumns may touch them.
            Reset();
        }
        partial void OnTypeMeasureChanged(Tuple<TypeMeasureAEMP, string> value)
        {
            UpdateTypeMeasure();
        }
        /// <summary>
        /// Sets the detection range, antenna type and analyser unit for the chosen type. For
        /// example, the magnetic type gives 10 kHz to 30.11 MHz in dB_mW. With no analyser selected
        /// nothing changes, and a later change of type is needed to apply it.
        /// </summary>
        private void UpdateTypeMeasure() //Типы измерений
        {
            if (Analysers.Selected != null)
            {
                switch (TypeMeasure.Item1)
                {
                    case TypeMeasureAEMP.ElectricalComponentHF:
                        StartFrequencyDetection = 10000;
                        StopFrequencyDetection = 10e9;
                        TypeAntennaAnalyser = TypeToolMeasure.Electric;
                        Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                        break;
                    case TypeMeasureAEMP.MagneticalComponentHF:
                        StartFrequencyDetection = 10000;
                        StopFrequencyDetection = 30.11e6;
                        TypeAntennaAnalyser = TypeToolMeasure.Magnetic;
                        Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                        break;
                    case TypeMeasureAEMP.ElectricalSignal:
                        StartFrequencyDetection = 10000;
                        StopFrequencyDetection = 400e6;
                        TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
                        Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;
                        break;
                }
            }
        }
        public DataTable LoadDataRegister(FileStream stream)
        {
            return DetectionAEMPViewModel.LoadDataRegister(stream);
        }
        /// <summary>
        /// In dB_mW the carrier-noise header uses "P", and any other unit uses "U". The unit text
        /// from the analyser becomes the suffix.
        /// </summary>
        public override void UpdateNamesColumns()
        {
            base.UpdateNamesColumns();
            if(Analysers.Selected != null)
            {
                switch ( Analysers.Selected.UnitMeasure.Item1 )
                {
                    case TypeUnitMeasure.dB_mW:
                        Column_Carrier_Noise.SetPrefixName("P");
                        break;
                    default:
                        Column_Carrier_Noise.SetPrefixName("U");
                        break;
                }
                Column_Carrier_Noise.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
            }
        }
        /// <summary>
        /// Sets a limit of 3.0 and puts the selected analyser into a fixed sweep preset: 100 MHz
        /// centre, 10 kHz span, RBW 100 and VBW 10 with auto off, and an average detector. The HF
        /// frequency follows that centre.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            Limit = 3.0;
            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.CentralFrequency = 100e6;
                Analysers.Selected.Span = 10000;
                Analysers.Selected.RefLevel = 12;
                Analysers.Selected.IsAutoRBW = false;
                Analysers.Selected.RBW = 100;
                Analysers.Selected.IsAutoVBW = false;
                Analysers.Selected.VBW = 10;
                Analysers.Selected.Detector = TupleDetectorAnalyser.Average;
                if (Analysers.Selected.Type == TypeAnalyser.Parus)
                {
                    Analysers.Selected.IsAutoSelectionOutParnasEHO = true;
                }
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                IndexResearchFrequency = 0;
            }
        }
        /// <summary>
        /// Hands the table and the signal-plus-noise column to the shared check, along with
        /// ClearWithoutDataRegister as the callback that clears results.
        /// </summary>
        public async override Task<bool> CheckIsRunAutoSet()
        {
            return await DetectionAEMPViewModel.CheckIsRunAutoSet(TableResult, Column_S_N, ClearWithoutDataRegister);
        }
        /// <summary>
        /// Keeps only the first row for each carrier frequency and blanks every measured column,
        /// leaving only frequency, carrier and carrier-noise. Values are compared exactly in MHz.
        /// Rows with no frequency are left as they are. After RemoveAt, i is decremented so the row
        /// that moved up is still checked. Only the per-carrier research charts are cleared.
        /// </summary>
        public void ClearWithoutDataRegister()
        {
            List<double> frequencies = new List<double>();
            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out double freqHF))
                {
                    if (frequencies.Contains(freqHF))
                    {
                        TableResult.Rows.RemoveAt(i);
                        i--;
                        continue;
                    }
                    frequencies.Add(freqHF);
                    TableResult.SetValueCell(Column_S_N, i, null);
                    TableResult.SetValueCell(Column_N, i, null);
                    TableResult.SetValueCell(Column_SNR, i, null);
                    TableResult.SetValueCell(Column_F_LF, i, null);
                    TableResult.SetValueCell(Column_GEN, i, null);
                }
            }
            ChartResultResearchValueSignalNoise.Clear();
            ChartResultResearchValueNoise.Clear();
        }
        /// <summary>
        /// Tones form the inner loop and carriers the outer one. When the tone index wraps, the
        /// next carrier starts. With an empty tone list the start tone stays.
        /// </summary>
        public override void SetNextFrequencies()
        {
            IndexListLF++;
            if (IndexListLF < ListLF.Count)
            {
                CurrentFrequencyLF = ListLF[IndexListLF];
            }
            else
            {
                IndexListLF = 0;
                // With an empty tone list the current tone stays unchanged, so every carrier is
                // measured at one tone.
                if (ListLF.Count > 0)
                {
                    CurrentFrequencyLF = ListLF[IndexListLF];
                }
                //Clear Charts
                ChartResultResearchValueSignalNoise.Clear();
                ChartResultResearchValueNoise.Clear();
                //End Clear Charts
                IndexResearchFrequency++;
                if (InfoCarriers.Count > IndexResearchFrequency)
                {
                    CurrentFrequencyHF = InfoCarriers[IndexResearchFrequency].Item1;
                }
                else
                {
                    // StopAutoAsync is started without waiting for it to finish.
                    IsAutoSet = false;
                    ButtonsStartStop.IsAuto = false;
                    _ = StopAutoAsync();
                }
            }
        }
        public override void UpdateStartSetting()
        {
            if (IsAutoSet)
            {
                // The carrier list must be taken from the table before ClearWithoutDataRegister
                // drops the duplicate rows and blanks the results. Rows without a frequency, a
                // carrier level or a carrier-noise level are skipped, and so are the further (tone)
                // rows of a carrier already taken.
                InfoCarriers.Clear();
                for (int i = 0; i < TableResult.Rows.Count; i++)
                {
                    if (TableResult.GetValueCellDouble(Column_F_HF, i, out double f) &&
                        TableResult.GetValueCellDouble(Column_Carrier, i, out double signal) &&
                        TableResult.GetValueCellDouble(Column_Carrier_Noise, i, out double noise) &&
                        !InfoCarriers.Any(c => c.Item1 == f * 1e6))
                    {
                        InfoCarriers.Add((f * 1e6, signal, noise));
                    }
                }
                // Progress is counted from the carriers just taken: carriers × tones.
                UpdateFullProgress();
                ClearWithoutDataRegister();
                FrequenciesAfterResearch.Clear();
                IndexResearchFrequency = 0;
                IndexListLF = 0;
                // With no carriers collected, the run starts at the analyser's centre frequency
                // instead.
                if (InfoCarriers.Count > IndexResearchFrequency)
                {
                    CurrentFrequencyHF = InfoCarriers[IndexResearchFrequency].Item1;
                }
                else if (Analysers.Selected != null)
                {
                    CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                }
                // The starting tone is the first listed tone. If the list is empty, it is the
                // generator's current frequency, and with no generator it is 1025.
                if (ListLF.Count > 0)
                {
                    CurrentFrequencyLF = ListLF[0];
                }
                else if (App.ManagerAudio.SelectedGenerator != null)
                {
                    //Начало с текущей ЧМ 
                    CurrentFrequencyLF =
                    App.ManagerAudio.SelectedGenerator.Frequency;
                }
                else
                {
                    CurrentFrequencyLF = 1025;
                }
            }
            else
            {
                // Outside auto mode, the run simply starts from the analyser's current centre and
                // the generator's current tone.
                if (Analysers.ViewModel.SelectedAnalyser != null)
                {
                    CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                }
                if (App.ManagerAudio.SelectedGenerator != null)
                {
                    //Начало с текущей ЧМ 
                    CurrentFrequencyLF =
                    App.ManagerAudio.SelectedGenerator.Frequency;
                }
                else
                {
                    CurrentFrequencyLF = 1025;
                }
            }
        }
        public override void UpdateCurrentProgress()
        {
            base.UpdateCurrentProgress();
        }
        public override void UpdateFullProgress()
        {
            // Zero when either list is empty; for example, 4 carriers and 5 tones give 20.
            FullProgress = InfoCarriers.Count * ListLF.Count;
        }
        /// <summary>
        /// Finds the row for the current carrier and tone. The first row whose MHz value times 1e6
        /// equals CurrentFrequencyHF exactly supplies ValueCarrier and ValueCarrierNoise. If that
        /// row has no tone yet, as after ClearWithoutDataRegister, it is reused. Otherwise the scan
        /// continues, and the first row past that carrier's block gets a new row inserted in front
        /// of it. With no match, or a block that reaches the end, a row is appended.
        /// </summary>
        public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
        {
            TableResult.IsEditing = true;
            int indexInsert = -1;
            bool isFindHF = false;
            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                if(TableResult.GetValueCellDouble(Column_F_HF, i, out double freqHF) && 
                    freqHF * 1e6 == CurrentFrequencyHF)
                {
                    isFindHF = true;
                    //Заполняем уровни несущей.
                    if (TableResult.GetValueCellDouble(Column_Carrier, i, out double carr))
                    {
                        ValueCarrier = carr;
                    }
                    if (TableResult.GetValueCellDouble(Column_Carrier_Noise, i, out double carrNoise))
                    {
                        ValueCarrierNoise = carrNoise;
                    }
                    if (TableResult.GetValueCellDouble(Column_F_LF, i, out _))
                    {
                        continue;
                    }
                    indexInsert = i;
                    break;
                }
                else if (isFindHF)
                {
                    // Rows.Add() creates a row with the table's schema; it is taken back off the
                    // end and inserted at i, so the new tone row joins its carrier's block.
                    DataRow newRow = TableResult.Rows.Add();
                    TableResult.Rows.RemoveAt(TableResult.Rows.Count - 1);
                    TableResult.Rows.InsertAt(newRow, i);
                    indexInsert = i;
                    break;
                }
            }
            if (indexInsert == -1)
            {
                indexInsert = TableResult.Rows.Count;
                TableResult.Rows.Add();
            }
             
            // Points are added at the tone frequency, so each carrier gets its own curve.
            ChartResultResearchValueSignalNoise.Add(CurrentFrequencyLF, ValueSignalAndNoise);
            ChartResultResearchValueNoise.Add(CurrentFrequencyLF, ValueNoise);
            // Converts back to MHz; for example, 433 920 000 Hz is stored as 433.92.
            TableResult.SetValueCell(Column_F_HF, indexInsert,  CurrentFrequencyHF / 1e6 );
            TableResult.SetValueCell(Column_F_LF, indexInsert, CurrentFrequencyLF);
            TableResult.SetValueCell(Column_Carrier, indexInsert, ValueCarrier);
            TableResult.SetValueCell(Column_Carrier_Noise, indexInsert, ValueCarrierNoise);
            TableResult.SetValueCell(Column_S_N, indexInsert, ValueSignalAndNoise);
            TableResult.SetValueCell(Column_N, indexInsert, ValueNoise);
            TableResult.SetValueCell(Column_SNR, indexInsert, ValueSNR);
            // Records the generator level only when the HF generator is marked selected and one
            // exists; otherwise it records 0.
            TableResult.SetValueCell(Column_GEN, indexInsert, GeneratorHFInfo.IsSelected? 
                App.ManagerGenerators.Selected?.Level ?? 0.0: 
                0.0);
            TableResult.IsEditing = false;
            TableResult.Update();
        }
        public override bool CheckStop()
        {
            // Always reports true.
            return true;
        }
        /// <summary>
        /// Replaces the table with detection results, one row per (Hz, carrier, carrier-noise)
        /// tuple, converting Hz to MHz. InfoCarriers is filled later, from these rows, by
        /// UpdateStartSetting.
        /// </summary>
        public void SetDataDetection(List<(double, double, double)> data)
        {
            CountAllFrequencies = data.Count;
            TableResult.Clear();
            for (int j = 0; j < data.Count; j++)
            {
                TableResult.Rows.Add();
                TableResult.SetValueCell(Column_F_HF, j, data[j].Item1 / 1e6);
                TableResult.SetValueCell(Column_Carrier, j, data[j].Item2);
                TableResult.SetValueCell(Column_Carrier_Noise, j, data[j].Item3);
            }
            TableResult.Update();
        }

        /// <summary>
        /// Works like ClearWithoutDataRegister, but compares in Hz, removes rows with no frequency,
        /// clears every chart, and wraps the edits in IsEditing before calling Update.
        /// </summary>
        public override void ClearDataWithoutDetection()
        {
            TableResult.IsEditing = true;
            List<double> frequencies = new List<double>();
            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out double freqHF))
                {
                    freqHF *= 1e6;
                    if (frequencies.Contains(freqHF))
                    {
                        TableResult.Rows.RemoveAt(i);
                        i--;
                        continue;
                    }
                    frequencies.Add(freqHF);
                    TableResult.SetValueCell(Column_S_N, i, null);
                    TableResult.SetValueCell(Column_N, i, null);
                    TableResult.SetValueCell(Column_F_LF, i, null);
                    TableResult.SetValueCell(Column_SNR, i, null);
                    TableResult.SetValueCell(Column_GEN, i, null);
                }
                else
                {
                    TableResult.Rows.RemoveAt(i);
                    i--;
                }
            }
            ChartResultValueCarrier.Clear();
            ChartResultValueSignalNoise.Clear();
            ChartResultValueNoise.Clear();
            ChartResultValueSNR.Clear();
            ChartResultResearchValueSignalNoise.Clear();
            ChartResultResearchValueNoise.Clear();
            TableResult.IsEditing = false;
            TableResult.Update();
        }
        public override void CalculateValues(MethodHFViewModel.Measurement measureSignalAndNoise, MethodHFViewModel.Measurement measureNoise)
        {
            // Needs a selected analyser, because IsLog is read from it directly.
            bool isLog = Analysers.Selected.IsLog;
            CalculateValuesResearchAEMP(measureSignalAndNoise, measureNoise, isLog, 
                out double signal, out double noise, out double snr);
            ValueSignalAndNoise = signal;
            ValueNoise = noise;
            ValueSNR = snr;
        }
        /// <summary>
        /// Works out the SNR for the left and right sidebands and keeps the sideband with the
        /// larger SNR, along with its signal and noise levels. For example, 12 dB on the left and
        /// 15 dB on the right picks the right side. On a tie IndexOf finds the left side first. The
        /// default branch sets all three outputs to 0.
        /// </summary>
        public static void CalculateValuesResearchAEMP(MethodHFViewModel.Measurement measureSignalAndNoise, 
            MethodHFViewModel.Measurement measureNoise, bool isLog,
            out double signal, out double noise, out double snr)
        {  
            double snrLeft = MethodHFViewModel.GetSNR(
                measureSignalAndNoise.ValueCarrierLeft, 
                measureNoise.ValueCarrierLeft, 
                isLog);
            double snrRight = MethodHFViewModel.GetSNR(
                measureSignalAndNoise.ValueCarrierRight, 
                measureNoise.ValueCarrierRight, 
                isLog);
            double[] snrs = new double[2] 
            { 
                snrLeft, 
                snrRight
            };
            switch (snrs.IndexOf(snrs.Max()))
            {
                case 0:
                    snr = snrLeft;
                    signal = measureSignalAndNoise.ValueCarrierLeft;
                    noise = measureNoise.ValueCarrierLeft;
                    break;
                case 1:
                    snr = snrRight;
                    signal = measureSignalAndNoise.ValueCarrierRight;
                    noise = measureNoise.ValueCarrierRight;
                    break;
                default:
                    snr =0.0;
                    signal = 0.0;
                    noise = 0.0;
                    break;
            }
        }
    }
}

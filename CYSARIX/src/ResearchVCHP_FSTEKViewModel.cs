/*
 * Runs the research stage on HF frequencies carried over from detection, each with its carrier
 * level. It measures each HF frequency at every LF frequency in the list, which is the octave list
 * by default. Input arrives through SetDataDetection as (Hz, carrier) pairs, or through
 * LoadDetectionFile from a saved XML table filtered by a limit the user chooses.
 * ClearDataWithoutDetection reduces the table to one row per HF frequency. UpdateChartsAndTable
 * then writes one row per HF and LF pair, keeping the rows of each HF frequency together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AlmeRa;
using ParnasBaseControls;
using ParnasBaseControls.Extensions;
using ParnasData;
using CYSARIX.Services.ExportImport;
using static CYSARIX.Services.ExportImport.ExtensionsAnalyzer;

namespace CYSARIX
{
    public class ResearchVCHP_FSTEKViewModel : ResearchFSTEKViewModel
    {
        #region Constructors and Destructor

        public ResearchVCHP_FSTEKViewModel()
        {
            IsVisibleTimeProrgess = false;

            // Users cannot edit table rows.
            TableResult.AllowEditableRow = false;
        }
        #endregion



        #region Methods

        public override void Reset()
        {
            base.Reset();

            TypeListLF = TupleListFreuencyLF.Octave_1_1;

            TypeAntennaAnalyser = TypeToolMeasure.Electric;
            TypeAntennaGenerator = TypeToolMeasure.Inductor;

            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.CentralFrequency = 100 * MHzToHz;
                Analysers.Selected.Span = 10_000;// Hz

                if (Analysers.Selected.Type == TypeAnalyser.Parnas_R4_169_AU)
                {
                    Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                    Analysers.Selected.OutParnasEHO = TupleOutParnasEHO.VCHN_VCHP;
                }

                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            }
        }

        /// <summary>
        /// Keeps only the first row for each HF frequency that has both a frequency and a carrier,
        /// and clears the measured cells of that row. Duplicate rows and rows missing either value
        /// are removed. Example: [100, 42, LF set], [100, 42], [120, no carrier] leaves only the
        /// first row, with its LF cleared.
        /// </summary>
        public override void ClearDataWithoutDetection()
        {
            List<double> frequenciesHFAdded = new List<double>();

            for (int indexRow = 0; indexRow < TableResult.Rows.Count; indexRow++)
            {
                // After each RemoveAt the index steps back, so the row that moved into that
                // position is checked next.
                if (TableResult.GetValueCellDouble(Column_F_HF, indexRow, out var freqHF)
                    && TableResult.GetValueCellDouble(Column_Carrier, indexRow, out _))
                {
                    freqHF = freqHF * ExtensionsAnalyzer.MHzToHz;
                    if (frequenciesHFAdded.Contains(freqHF))
                        TableResult.Rows.RemoveAt(indexRow--);
                    else
                    {
                        frequenciesHFAdded.Add(freqHF);
                        TableResult.SetValueCell(Column_S_N, indexRow, null);
                        TableResult.SetValueCell(Column_N, indexRow, null);
                        TableResult.SetValueCell(Column_F_LF, indexRow, null);
                        TableResult.SetValueCell(Column_SNR, indexRow, null);
                    }
                }
                else TableResult.Rows.RemoveAt(indexRow--);
            }

            // The charts are cleared in full, because they are rebuilt from new measurements.
            ChartResultValueCarrier.Clear();
            ChartResultValueSignalNoise.Clear();
            ChartResultValueNoise.Clear();
            ChartResultValueSNR.Clear();
            ChartResultResearchValueSignalNoise.Clear();
            ChartResultResearchValueNoise.Clear();
        }

        public override void CalculateValues(MethodHFViewModel.Measurement measureSignalAndNoise, MethodHFViewModel.Measurement measureNoise)
        {
            base.CalculateValues(measureSignalAndNoise, measureNoise);
        }

        /// <summary>
        /// Returns null when the XML cannot be read, contains no tables, or the user cancels the
        /// limit panel. Only the first table is parsed. Columns are matched by name, and a row is
        /// kept only when frequency, SNR and carrier all parse and SNR ≥ limit. Example: f=150,
        /// SNR=2, carrier=40 with a limit of 3 is dropped.
        /// </summary>
        public async override Task<DataTable> LoadDetectionFile(FileStream path)
        {
            //Загрузка данных из файла
            DataSet ds = new DataSet();
            try// загрузка данных из файла
            {
                ds.ReadXml(path);
            }
            catch
            {
                return null;
            }

            if (ds.Tables.Count == 0)
                return null;

            var (isRun, limit) = await ShowPanelSetLimitDetection();
            if (!isRun)
                return null;


            var listCarriersFromFile = new List<(double, double)>();

            // Парсинг данных
            for (int indexRow = 0; indexRow < ds.Tables[0].Rows.Count; indexRow++)
            {
                double? frequencyHF = null;
                double? snr = null;
                double? carrier = null;

                for (int i = 0; i < ds.Tables[0].Columns.Count; i++)
                {
                    if (ds.Tables[0].Columns[i].ColumnName == "f")
                    {
                        // A decimal point or comma reads the same under any culture.
                        if (ds.Tables[0].Rows[indexRow].ItemArray[i].ToString().ValueToDouble(out var valueF))
                            frequencyHF = valueF;
                    }

                    else if (ds.Tables[0].Columns[i].ColumnName == TagColumn_SNR)
                    {
                        if (ds.Tables[0].Rows[indexRow].ItemArray[i].ToString().ValueToDouble(out var valueSNR))
                            snr = valueSNR;
                    }
                    else if (ds.Tables[0].Columns[i].ColumnName == TagColumn_Carrier)
                    {
                        if (ds.Tables[0].Rows[indexRow].ItemArray[i].ToString().ValueToDouble(out var valueCarrier))
                            carrier = valueCarrier;
                    }
                }

                if (frequencyHF != null && snr != null && carrier != null)
                    if (snr >= limit)
                        listCarriersFromFile.Add((frequencyHF.Value * ExtensionsAnalyzer.MHzToHz, carrier.Value));
            }

            DataTable dataTable = new DataTable();
            // The total equals the number of rows that passed the filter.
            CountAllFrequencies = listCarriersFromFile.Count;

            foreach (var item in listCarriersFromFile)
            {
                var indexRow = dataTable.Rows.Count;
                dataTable.Rows.Add();
                // Columns 0 and 2 are written by position, so they must match the frequency and
                // carrier positions in the research table layout.
                dataTable.SetTextCell(0, indexRow, item.Item1 / ExtensionsAnalyzer.MHzToHz);
                dataTable.SetTextCell(2, indexRow, item.Item2);
            }

            return dataTable;
        }


        /// <summary>
        /// Replaces the table contents with one row per pair. The pairs use the (Hz, carrier) shape
        /// that GetDataToResearch returns, and each frequency is stored in MHz.
        /// </summary>
        public void SetDataDetection(List<(double, double)> freqs)
        {
            CountAllFrequencies = freqs.Count;
            TableResult.Clear();
            foreach (var item in freqs)
            {
                var indexRow = TableResult.Rows.Count;
                TableResult.Rows.Add();
                TableResult.SetValueCell(Column_F_HF, indexRow, item.Item1 / ExtensionsAnalyzer.MHzToHz);
                TableResult.SetValueCell(Column_Carrier, indexRow, item.Item2);
            }
            TableResult.Update();
        }

        public override void UpdateFullProgress()
        {
            // Example: 4 HF frequencies with 10 LF frequencies each gives 40 units.
            FullProgress = ResearchFrequences.Count * ListLF.Count;
        }
        public override void UpdateCurrentProgress()
        {
            // Example: HF index 2, LF index 3 and 10 LF frequencies give 2·10+3 = 23.
            CurrentProgress = IndexResearchFrequency * ListLF.Count + IndexListLF;
            UpdateTimeProgress();
        }



        /// <summary>
        /// Rows of the current HF that already have an LF value are skipped, but their carrier is
        /// picked up. The first row of that HF without an LF value is reused. When every row of
        /// that HF is filled, a new row is inserted just after them, so each HF frequency's rows
        /// stay grouped. When the HF is absent, a row is appended.
        /// </summary>
        public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
        {
            int rowIndex = -1;
            bool isFoundHF = false;
            for (int indexRow = 0; indexRow < TableResult.Rows.Count; indexRow++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, indexRow, out double freqHF) && freqHF * ExtensionsAnalyzer.MHzToHz == CurrentFrequencyHF)
                {
                    isFoundHF = true;
                    if (TableResult.GetValueCellDouble(Column_Carrier, indexRow, out double carrier))
                        ValueCarrier = carrier;

                    if (TableResult.GetValueCellDouble(Column_F_LF, indexRow, out _))
                        continue;

                    rowIndex = indexRow;
                    break;
                }
                else if (isFoundHF)
                {
                    // A new row is added at the end, removed, and then inserted at indexRow, so it
                    // sits directly after the current HF's rows.
                    var newRow = TableResult.Rows.Add();
                    TableResult.Rows.RemoveAt(TableResult.Rows.Count - 1);
                    TableResult.Rows.InsertAt(newRow, indexRow);
                    rowIndex = indexRow;
                    break;
                }
            }

            if (rowIndex == -1)
            {
                rowIndex = TableResult.Rows.Count;
                TableResult.Rows.Add();
            }
            TableResult.SetValueCell(Column_F_HF, rowIndex, CurrentFrequencyHF / ExtensionsAnalyzer.MHzToHz);
            TableResult.SetValueCell(Column_F_LF, rowIndex, CurrentFrequencyLF);
            // The carrier is taken from the matched HF row, or is the last ValueCarrier when no
            // row matched.
            TableResult.SetValueCell(Column_Carrier, rowIndex, ValueCarrier);
            TableResult.SetValueCell(Column_S_N, rowIndex, ValueSignalAndNoise);
            TableResult.SetValueCell(Column_N, rowIndex, ValueNoise);
            TableResult.SetValueCell(Column_SNR, rowIndex, ValueSNR);

            // The generator level is written only when the HF generator is selected. Otherwise the
            // cell gets 0, which also happens when no generator is chosen.
            TableResult.SetValueCell(Column_GEN, rowIndex, GeneratorHFInfo.IsSelected ? App.ManagerGenerators.Selected?.Level ?? 0.0d : 0);

            // The research charts are plotted against LF frequency, not HF.
            ChartResultResearchValueSignalNoise.Add(CurrentFrequencyLF, ValueSignalAndNoise);
            ChartResultResearchValueNoise.Add(CurrentFrequencyLF, ValueNoise);
            TableResult.Update();
        }
        #endregion
    }
}

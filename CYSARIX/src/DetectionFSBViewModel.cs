/*
 * Measures a carrier and its two sidebands. For each HF carrier and LF tone it tunes the selected
 * analyser and can re-centre on a drifted carrier. It then reads the carrier and sideband levels
 * from the RF spectrum, and the tone level and signal-to-noise ratio from the demodulated
 * spectrum. GetMeasurement does the tuning and reading and fills the Value properties, and
 * UpdateChartsAndTable then appends those values to five chart series and a new table row, so it
 * must follow a successful measurement. TableToCharts rebuilds the series from the table rows,
 * turning the MHz column back into Hz. State is shared through inherited properties such as
 * CurrentFrequencyHF, CurrentFrequencyLF, the markers and Analysers.Selected.
 */
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Controls;
using MathNet.Numerics.Distributions;
using ParnasCharts;
using ParnasData;
using ParnasBaseControls;
using AlmeRa;
using ParnasPeripheralDevices;
using System;
using System.Linq;
using System.Threading.Tasks;
using ParnasAudio;
using System.Collections.ObjectModel;
using Avalonia.Controls;


namespace CYSARIX
{
    public partial class DetectionFSBViewModel : DetectionFSTEKViewModel
    {

        /// <summary>
        /// Collection for the demodulated-spectrum marker; the constructor replaces it with one
        /// that holds only MarkerDemodulation.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<MarkerSpectrumViewModel> markersDemodulation = new ObservableCollection<MarkerSpectrumViewModel>();
        [ObservableProperty]
        private MarkerSpectrumViewModel markerDemodulation;
        /// <summary>
        /// Collection for the demodulated-spectrum span marker; the constructor replaces it with
        /// one that holds only SpanMarkerDemodulation.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<SpanMarkerSpectrumViewModel> spanMarkersDemodulation = new ObservableCollection<SpanMarkerSpectrumViewModel>();
        [ObservableProperty]
        private SpanMarkerSpectrumViewModel spanMarkerDemodulation;
        /// <summary>
        /// Width around the tone, in the units of CurrentFrequencyLF, used both for the SNR
        /// calculation and as the span marker's width; it defaults to 100, with bounds of 0 and
        /// 100000000.
        /// </summary>
        [ObservableProperty]
        private double  spanSNR = 100, spanSNRMinimum, spanSNRMaximum = 100000000;
        /// <summary>
        /// Carrier frequency after drift tracking. When tracking is off it equals the requested HF
        /// frequency, and the side markers sit at ±CurrentFrequencyLF around it.
        /// </summary>
        [ObservableProperty]
        private double currentFrequencyAPCH;
        /// <summary>
        /// Level read at the carrier minus the tone frequency, rounded to two decimals on a log
        /// scale.
        /// </summary>
        [ObservableProperty]
        private double valueCarrierLeft;
        /// <summary>
        /// Level read at the carrier plus the tone frequency, rounded to two decimals on a log
        /// scale.
        /// </summary>
        [ObservableProperty]
        private double valueCarrierRight;
        /// <summary>
        /// When true, GetMeasurement and UpdateParametersAfterGetDataAnalyser re-estimate the
        /// carrier from the spectrum instead of trusting the requested frequency.
        /// </summary>
        [ObservableProperty]
        private bool isEnableAPCH = true;

        public const string ExtensionFSB = "fsb";

        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueCarrierLeft = new SeriesResultsViewModel();
        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueCarrierRight = new SeriesResultsViewModel();

        /// <summary>
        /// Filled from ValueCarrierRight in UpdateChartsAndTable and read back into the
        /// right-sideband series by TableToCharts.
        /// </summary>
        ColumnTableDataViewModel Column_CarrierRight;

        /// <summary>
        /// Filled from ValueCarrierLeft in UpdateChartsAndTable and read back into the
        /// left-sideband series by TableToCharts.
        /// </summary>
        ColumnTableDataViewModel Column_CarrierLeft;

        /// <summary>
        /// Plots ValueSignalAndNoise, the tone level taken from the demodulated spectrum.
        /// </summary>
        [ObservableProperty]
        private SeriesResultsViewModel chartResultValueSignalDemodulation = new SeriesResultsViewModel();


        /// <summary>
        /// Цвета
        /// </summary>
        public readonly Color ColorSignalDemodulation = Colors.Green;

        /// <summary>
        /// Builds the demodulation markers, a new result table with its columns, and the extra
        /// chart series, then calls Reset once all of them exist.
        /// </summary>
        public DetectionFSBViewModel()
        {
            MarkerDemodulation = new MarkerSpectrumViewModel();
            MarkerDemodulation.Color = Colors.Green;
            // Not auto-updated: GetMeasurement writes this marker's Value explicitly after each
            // reading.
            MarkerDemodulation.IsStatic = true;
            MarkerDemodulation.IsAutoUpdateValue = false;
            MarkersDemodulation = new ObservableCollection<MarkerSpectrumViewModel> { MarkerDemodulation };

            SpanMarkerDemodulation = new SpanMarkerSpectrumViewModel();
            SpanMarkerDemodulation.Color = Colors.DarkOrange;
            SpanMarkersDemodulation = new ObservableCollection<SpanMarkerSpectrumViewModel> { SpanMarkerDemodulation };

            // A new table is created here, so the column fields inherited from the base class are
            // reassigned to columns of this table.
            TableResult = new TableDataViewModel();
            Column_F_HF = TableResult.AddColumn("f");
            Column_F_HF.SetBodyName("F");
            Column_F_HF.SetSuffixName("МГц");

            Column_Carrier = TableResult.AddColumn("Un");
            Column_Carrier.SetColor(ColorCarrier);
            Column_Carrier.SetPrefixName("U");
            Column_Carrier.SetBodyName("нес");
            Column_Carrier.SetSuffixName("");

            Column_CarrierRight = TableResult.AddColumn("UL");
            Column_CarrierRight.SetColor(ColorSignalAndNoise);
            Column_CarrierRight.SetPrefixName("U");
            Column_CarrierRight.SetBodyName("п");
            Column_CarrierRight.SetSuffixName("");

            Column_CarrierLeft = TableResult.AddColumn("UR");
            Column_CarrierLeft.SetColor(ColorSignalAndNoise);
            Column_CarrierLeft.SetPrefixName("U");
            Column_CarrierLeft.SetBodyName("л");
            Column_CarrierLeft.SetSuffixName("");

            Column_S_N = TableResult.AddColumn("Ud");
            Column_S_N.SetPrefixName("U");
            Column_S_N.SetBodyName("дем");
            Column_S_N.SetSuffixName("");
            Column_S_N.SetColor(ColorSignalDemodulation);

            Column_SNR = TableResult.AddColumn("С/Ш");
            Column_SNR.SetSuffixName("дБ");
            Column_SNR.SetBodyName("С/Ш");
            Column_SNR.SetPrefixName("");
            Column_SNR.SetColor(ColorSNR);

            // Clearing the table also clears every series through Clear, and finishing an import
            // rebuilds the charts from the imported rows.
            TableResult.Filters.Add(FilterWarning);
            TableResult.CellClicks.Add(new CellClick(ClickCarrierInTable));
            TableResult.Clear += () => { Clear(); };
            TableResult.EndDataImport = () => { TableToCharts(); };

            // Existing extensions are reset before dfsb is registered for both import and export.
            TableResult.ResetExtensions();
            TableResult.AddImportXml("dfsb", 0);
            TableResult.AddExportXml("dfsb", 0);

            // The sideband and demodulated series start hidden; the carrier and SNR series keep
            // their inherited visibility.
            ChartResultValueCarrierLeft = new SeriesResultsViewModel("ВЧ(Л)", TypeVerticalAxis.Left, ColorSignalAndNoise);
            ChartResultValueCarrierLeft.IsVisible = false;
            ChartResultValueCarrierRight = new SeriesResultsViewModel("ВЧ(П)", TypeVerticalAxis.Left, ColorSignalAndNoise);
            ChartResultValueCarrierRight.IsVisible = false;


            ChartResultValueSignalDemodulation = new SeriesResultsViewModel("НЧ", TypeVerticalAxis.Left, ColorSignalDemodulation);
            ChartResultValueSignalDemodulation.IsVisible = false;
            // This fixes the series order in ChartsResults: carrier, left, right, demodulated,
            // SNR.
            ChartsResults = new ObservableCollection<SeriesResultsViewModel> { ChartResultValueCarrier, ChartResultValueCarrierLeft, ChartResultValueCarrierRight,ChartResultValueSignalDemodulation, ChartResultValueSNR };


            Reset();
        }

        public override void Clear()
        {
            // The base clear runs first, then the three series this class adds are emptied.
            base.Clear();
            ChartResultValueCarrierLeft.Clear();
            ChartResultValueCarrierRight.Clear();
            ChartResultValueSignalDemodulation.Clear();
        }

        public override void UpdateStartSetting()
        {
            base.UpdateStartSetting();
        }

        /// <summary>
        /// All five series are emptied before the rows are replayed, so calling this twice does not
        /// duplicate points.
        /// </summary>
        public override void TableToCharts()
        {
            ChartResultValueCarrier.Clear();
            ChartResultValueCarrierLeft.Clear();
            ChartResultValueCarrierRight.Clear();
            ChartResultValueSignalDemodulation.Clear();
            ChartResultValueSNR.Clear();
            for (int i = 0; i < TableResult.DataTable.Rows.Count; i++)
            {
                // A row is plotted only when all six cells read as numbers; a single blank or
                // non-numeric cell drops that row from every series.
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out double f_hf) &&
                    TableResult.GetValueCellDouble(Column_Carrier, i, out double carrier) &&
                    TableResult.GetValueCellDouble(Column_CarrierLeft, i, out double carrierLeft) &&
                    TableResult.GetValueCellDouble(Column_CarrierRight, i, out double carrierRight) &&
                    TableResult.GetValueCellDouble(Column_S_N, i, out double signal) &&
                    TableResult.GetValueCellDouble(Column_SNR, i, out double snr))
                {
                    // The table stores MHz and the charts use Hz, so 145.5 becomes 145500000,
                    // matching what UpdateChartsAndTable plots.
                    double frequencyHF = f_hf * 1000000;
                    ChartResultValueCarrier.Add(frequencyHF, carrier);
                    ChartResultValueCarrierLeft.Add(frequencyHF, carrierLeft);
                    ChartResultValueCarrierRight.Add(frequencyHF, carrierRight);
                    ChartResultValueSignalDemodulation.Add(frequencyHF, signal);
                    ChartResultValueSNR.Add(frequencyHF, snr);

                }

            }


        }
        public override void UpdateNamesColumns()
        {
            base.UpdateNamesColumns();
            // With no analyser selected, the sideband columns keep their previous names.
            if (Analysers.Selected == null) return;
            var unitMeasure = Analysers.Selected.UnitMeasure.Item1;
            // For dBµV and dBµV/m the sideband columns get the prefix "P", for every other unit
            // "U"; the suffix always follows the analyser's unit.
            if (unitMeasure == TypeUnitMeasure.DbmkV || unitMeasure == TypeUnitMeasure.DBMkVm)
            {
                Column_CarrierLeft.SetPrefixName("P");
                Column_CarrierRight.SetPrefixName("P");
            }
            else
            {
                Column_CarrierLeft.SetPrefixName("U");
                Column_CarrierRight.SetPrefixName("U");
            }
            Column_CarrierLeft.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
            Column_CarrierRight.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
        }

        /// <summary>
        /// Snaps the audio generator frequency to a multiple of the analyser resolution, in step
        /// with the bin that GetMeasurement rounds the tone to.
        /// </summary>
        public override void UpdateParametersNoAutoSet()
        {
            base.UpdateParametersNoAutoSet();
            if (App.ManagerAudio.SelectedGenerator != null)
            {
                // The +0.01 makes exact halves round up instead of to even: with 1005 Hz and a 10
                // Hz resolution, 100.5 becomes 100.51, which rounds to 101, giving 1010 Hz rather
                // than 1000 Hz.
                App.ManagerAudio.SelectedGenerator.Frequency = (Math.Round(App.ManagerAudio.SelectedGenerator.Frequency / Analysers.Selected.Resolution + 0.01)) * Analysers.Selected.Resolution;
            }
        }

        /// <summary>
        /// Snaps the generator frequency whether or not auto-set is on. With IsAutoSet it enables
        /// the HF generator (awaited) before the LF one and then measures, returning true only for
        /// a non-null measurement; otherwise it returns false.
        /// </summary>
        public override async Task<bool> UpdateDataAutoSet()
        {
            if (App.ManagerAudio.SelectedGenerator != null)
            {
                App.ManagerAudio.SelectedGenerator.Frequency = (Math.Round(App.ManagerAudio.SelectedGenerator.Frequency / Analysers.Selected.Resolution + 0.01)) * Analysers.Selected.Resolution;
            }
            if (IsAutoSet)
            {
                await EnableGeneratorHF();
                EnableGeneratorLF();
                return await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF, true) != null;
            }
            return false;
        }

        /// <summary>
        /// Appends the current Value properties at CurrentFrequencyHF to every series and to a new
        /// table row.
        /// </summary>
        public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
        {
            ChartResultValueCarrier.Add(CurrentFrequencyHF, ValueCarrier);
            ChartResultValueCarrierLeft.Add(CurrentFrequencyHF, ValueCarrierLeft);
            ChartResultValueCarrierRight.Add(CurrentFrequencyHF, ValueCarrierRight);
            ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);
            ChartResultValueSignalDemodulation.Add(CurrentFrequencyHF, ValueSignalAndNoise);

            // The row index is taken before Add, so it addresses the row just added.
            int row = TableResult.Rows.Count;
            TableResult.Rows.Add();
            // Stored in MHz, so 145500000 Hz is written as 145.5, which TableToCharts multiplies
            // back.
            TableResult.SetValueCell(Column_F_HF, row, CurrentFrequencyHF / 1000000);
            TableResult.SetValueCell(Column_Carrier, row, ValueCarrier);
            TableResult.SetValueCell(Column_CarrierLeft, row, ValueCarrierLeft);
            TableResult.SetValueCell(Column_CarrierRight, row, ValueCarrierRight);
            TableResult.SetValueCell(Column_S_N, row, ValueSignalAndNoise);
            TableResult.SetValueCell(Column_SNR, row, ValueSNR);
        }

        /// <summary>
        /// When tracking is on, re-estimates the carrier from the analyser's latest spectrum, then
        /// moves the markers without changing their displayed values.
        /// </summary>
        public override void UpdateParametersAfterGetDataAnalyser()
        {
            if (IsEnableAPCH)
            {
                // The last argument is the span minus twice the tone frequency: a 3000 Hz span
                // with a 1000 Hz tone gives 1000.
                CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(
                               Analysers.Selected.Spectrum.ToArray(),
                               CurrentFrequencyHF,
                               Analysers.Selected.TraceStartFrequency,
                               Analysers.Selected.TraceBinSize,
                               Analysers.Selected.Span - CurrentFrequencyLF * 2);
            }
            MarkerCentral.Position = CurrentFrequencyAPCH;
            MarkerLeft.Position = CurrentFrequencyAPCH - CurrentFrequencyLF;
            MarkerRight.Position = CurrentFrequencyAPCH + CurrentFrequencyLF;
            // Demodulation markers are positioned at the tone frequency itself, as an offset on
            // the demodulated spectrum rather than around the carrier.
            MarkerDemodulation.Position = CurrentFrequencyLF;
            SpanMarkerDemodulation.Span = SpanSNR;
            SpanMarkerDemodulation.Position = CurrentFrequencyLF;
        }




        /// <summary>
        /// Returns null when the analyser read fails or reading a bin throws. Otherwise the new
        /// Measurement acts as a success flag, and the readings themselves are left in the Value,
        /// Marker and CurrentFrequencyAPCH properties.
        /// </summary>
        public override async Task<Measurement?> GetMeasurement(double frequencyHF, double frequencyLF, bool isUpdateMarkers = true)
        {
            Measurement measure = new();
            Analysers.Selected.CentralFrequency = frequencyHF;
            // The analyser window must hold the carrier and both sidebands at ±frequencyLF plus 20
            // Hz of margin on each side; for a 1000 Hz tone that is 2040 Hz. A current span at least
            // that wide is kept as it is.
            double span = frequencyLF * 2 + 20 * 2;
            if (span > Analysers.Selected.Span)
            {
                // A wider span gives 1000 Hz of total margin instead of 40; for a 1000 Hz tone it
                // is 3000 Hz.
                double spanNew = frequencyLF * 2 + 1000;

                // If a window centred on the carrier would start below the analyser's minimum, the
                // analyser switches to start/stop with stop = start + spanNew, and the window is
                // then no longer centred on the carrier.
                if ((Analysers.Selected.CentralFrequency - spanNew / 2) < Analysers.Selected.StartFrequencyMinimum)
                {
                    Analysers.Selected.FrequencyAssignment = AlmeRa.TypeFrequencyAssignment.StartStop;
                    Analysers.Selected.StartFrequency = Analysers.Selected.StartFrequency;
                    Analysers.Selected.StopFrequency = (Analysers.Selected.StartFrequency + spanNew);
                }
                else
                {
                    Analysers.Selected.FrequencyAssignment = AlmeRa.TypeFrequencyAssignment.CenterSpan;
                    Analysers.Selected.Span = spanNew;
                    Analysers.Selected.CentralFrequency = frequencyHF;
                }
            }
            else
            {
                Analysers.Selected.FrequencyAssignment = AlmeRa.TypeFrequencyAssignment.CenterSpan;
                Analysers.Selected.CentralFrequency = frequencyHF;
            }
            // The tracked carrier frequency starts from the one given; it only moves if drift
            // tracking runs below, so with tracking off the given frequency is measured.
            CurrentFrequencyAPCH = frequencyHF;
            // Averaging is reset before acquiring, so sweeps taken at an earlier tuning are not
            // averaged into this reading.
            ResetAveraging();
            if (!await GetDataAnalyser(true))
            {
                return null;
            }
            if (IsEnableAPCH)
            {
                CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(
                                Spectrum.ToArray(),
                                frequencyHF,
                                TraceStartFrequency,
                                TraceBinSize,
                                Analysers.Selected.Span - CurrentFrequencyLF * 2);
            }
            // From here on, the bin lookups use the tracked carrier, so the sideband bins follow
            // any drift correction.
            frequencyHF = CurrentFrequencyAPCH;
            int index = Tools.GetIndexByFrequency(frequencyHF, TraceStartFrequency, TraceBinSize);
            int indexL = Tools.GetIndexByFrequency(frequencyHF - frequencyLF, TraceStartFrequency, TraceBinSize);
            int indexR = Tools.GetIndexByFrequency(frequencyHF + frequencyLF, TraceStartFrequency, TraceBinSize);
            // The demodulated spectrum is indexed by frequency divided by resolution: a 1000 Hz
            // tone at 10 Hz resolution reads bin 100.
            int indexDemodulation = (int)Math.Round(CurrentFrequencyLF / Analysers.Selected.Resolution);
            bool isLog = Analysers.Selected.IsLog;
            try
            {
                // All reads happen before the first assignment, so a throwing read leaves the
                // Value properties from the previous measurement intact.
                double signalAndNoise = SpectrumDemodulation[indexDemodulation];
                // SNR is computed from SpectrumDemodulation_mkV over a SpanSNR-wide window around
                // the tone, while the tone level comes from SpectrumDemodulation.
                double signalToNoise = Tools.SNR(SpectrumDemodulation_mkV.ToArray(), CurrentFrequencyLF, SpanSNR, Analysers.Selected.Resolution);
                double carrier = Spectrum[index];
                double carrierL = Spectrum[indexL];
                double carrierR = Spectrum[indexR];

                // On a log scale the values are rounded to two decimals, linear values are kept
                // unrounded, and a negative SNR is clamped to 0.
                ValueSignalAndNoise = isLog ? Math.Round(signalAndNoise, 2) : signalAndNoise;
                ValueSNR = isLog ? Math.Round(signalToNoise, 2) : signalToNoise;
                if (ValueSNR < 0) { ValueSNR = 0; }
                ValueCarrier = isLog ? Math.Round(carrier, 2) : carrier;
                ValueNoise = 0;
                ValueCarrierLeft = isLog ? Math.Round(carrierL, 2) : carrierL;
                ValueCarrierRight = isLog ? Math.Round(carrierR, 2) : carrierR;
            }
            catch
            {
                return null;
            }
            // Markers get both positions and formatted values here, unlike
            // UpdateParametersAfterGetDataAnalyser, which only moves them.
            if (isUpdateMarkers)
            {
                MarkerCentral.Position = CurrentFrequencyAPCH;
                MarkerCentral.Value = Tools.ValueToString(ValueCarrier);
                MarkerLeft.Position = CurrentFrequencyAPCH - CurrentFrequencyLF;
                MarkerLeft.Value = Tools.ValueToString(ValueCarrierLeft);
                MarkerRight.Position = CurrentFrequencyAPCH + CurrentFrequencyLF;
                MarkerRight.Value = Tools.ValueToString(ValueCarrierRight);
                MarkerDemodulation.Position = CurrentFrequencyLF;
                MarkerDemodulation.Value = Tools.ValueToString(ValueSignalAndNoise);
                SpanMarkerDemodulation.Span = SpanSNR;
                SpanMarkerDemodulation.Position = CurrentFrequencyLF;
                SpanMarkerDemodulation.Value = Tools.ValueToString(ValueSNR);
            }
            return measure;
        }
    }
}

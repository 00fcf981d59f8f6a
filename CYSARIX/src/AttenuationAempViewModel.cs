/*
 * Runs a three-point attenuation measurement over frequencies typed into a table. For each
 * frequency the HF generator is enabled and the analyser spectrum is read at the carrier and at
 * two neighbouring points, offset by a decade-based delta. UpdateStartSetting builds a sorted,
 * de-duplicated list from the table, and SetNextFrequencies and CheckStop walk that list by
 * IndexFrequency. UpdateDataAutoSet fills the SignalCarrier fields, and UpdateChartsAndTable
 * writes them into the matching row and the three chart series. The table holds frequencies in
 * MHz, and every other part of the code uses Hz.
 */
#region using
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using AlmeRa;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using ParnasCharts;
using ParnasData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
#endregion

namespace CYSARIX;

public partial class AttenuationAempViewModel : DetectionFSTEKViewModel
{
    /// <summary>
    /// Carrier frequency after automatic adjustment (APCH). It equals the requested frequency when
    /// adjustment is off or the analyser centre is below 20000.
    /// </summary>
    [ObservableProperty]
    private double currentFrequencyAPCH;

    [ObservableProperty]
    public TableDataViewModel table;
    /// <summary>
    /// Cells are addressed through these handles, which are set once in the constructor by
    /// Table.AddColumn.
    /// </summary>
    private ColumnTableDataViewModel ColumnFrequency;
    private ColumnTableDataViewModel ColumnSignal;
    private ColumnTableDataViewModel ColumnSignalLeft;
    private ColumnTableDataViewModel ColumnSignalRight;
    private ColumnTableDataViewModel ColumnGenerator;
    /// <summary>
    /// Tags passed to Table.AddColumn to identify each column.
    /// </summary>
    public const string TagColumnFrequency = "frequency";
    public const string TagColumnSignal = "carrier";
    public const string TagColumnSignalLeft = "carrier_left";
    public const string TagColumnSignalRight = "carrier_right";
    public const string TagColumnGenerator = "generator";

    /// <summary>
    /// Places the three markers from the selected analyser's own trace: the centre at the adjusted
    /// carrier, and left and right at CurrentFrequencyLF below and above it. Example: carrier 100
    /// MHz and CurrentFrequencyLF 1 MHz give markers at 99, 100 and 101 MHz.
    /// </summary>
    public override void UpdateParametersAfterGetDataAnalyser()
    {
        // Adjustment searches the analyser spectrum around CurrentFrequencyHF, with 10000 as the
        // last argument. At centres under 20000 the requested frequency is kept unchanged.
        if (IsEnableAPCH && Analysers.Selected!.CentralFrequency >= 20000)
            CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(Analysers.Selected.Spectrum.ToArray(), CurrentFrequencyHF, Analysers.Selected.TraceStartFrequency, Analysers.Selected.TraceBinSize, 10000);
        else
            CurrentFrequencyAPCH = CurrentFrequencyHF;
        MarkerCentral.Position = CurrentFrequencyAPCH;
        MarkerLeft.Position = CurrentFrequencyAPCH - CurrentFrequencyLF;
        MarkerRight.Position = CurrentFrequencyAPCH + CurrentFrequencyLF;
    }

    /// <summary>
    /// Electric or magnetic field measurement. Changing it runs OnTypeEtherMeasureChanged, which
    /// retunes the analyser and the antenna types.
    /// </summary>
    [ObservableProperty]
    private TypeEtherMeasureAttenuation typeEtherMeasure = TypeEtherMeasureAttenuation.Electric;
    [ObservableProperty]
    private ObservableCollection<TypeEtherMeasureAttenuation> typeEtherMeasureList = new()
    {
        TypeEtherMeasureAttenuation.Electric,
        TypeEtherMeasureAttenuation.Magnetic
    };
    /// <summary>
    /// Number of list frequencies already taken: 1 after UpdateStartSetting, then incremented by
    /// each SetNextFrequencies. It is also shown as CurrentProgress.
    /// </summary>
    int IndexFrequency;
    /// <summary>
    /// Offset between the carrier and its two side points, chosen by GetDelta except at the two
    /// range ends in UpdateDataAutoSet.
    /// </summary>
    double CurrentDelta;
    /// <summary>
    /// Values are in Hz, ascending, unique and limited to 10 kHz..10 GHz, as built in
    /// UpdateStartSetting.
    /// </summary>
    List<double> frequencies = [];

    [ObservableProperty]
    private SeriesResultsViewModel chartSignal = new();
    [ObservableProperty]
    private SeriesResultsViewModel chartSignalLeft = new();
    [ObservableProperty]
    private SeriesResultsViewModel chartSignalRight = new();

    /// <summary>
    /// Carrier levels from the last UpdateDataAutoSet, held until UpdateChartsAndTable writes them.
    /// </summary>
    double SignalCarrier;
    double SignalCarrierLeft;
    double SignalCarrierRight;

    /// <summary>
    /// Turns automatic frequency adjustment on for both marker placement and GetMeasurement.
    /// </summary>
    [ObservableProperty]
    private bool isEnableAPCH = true;

    /// <summary>
    /// Series and columns share colours: red for the carrier, steel blue for f-Δf and green for
    /// f+Δf. The table and its Clear handler are created before Reset runs, because Reset invokes
    /// Table.Clear.
    /// </summary>
    public AttenuationAempViewModel()
    {

        IsVisibleCountDangerousFrequencies = false;
        IsUsingGeneratorLF = false;
        ChartSignal = new SeriesResultsViewModel("P(f)", TypeVerticalAxis.Default, Avalonia.Media.Colors.Red);
        ChartSignalLeft = new SeriesResultsViewModel("P(f-Δf)", TypeVerticalAxis.Default, Avalonia.Media.Colors.SteelBlue);
        ChartSignalRight = new SeriesResultsViewModel("P(f+Δf)", TypeVerticalAxis.Default, Avalonia.Media.Colors.Green);
        ChartsResults = new ObservableCollection<SeriesResultsViewModel>
        {
            ChartSignal,
            ChartSignalLeft,
            ChartSignalRight,
        };
        Table = new TableDataViewModel();
        ColumnFrequency = Table.AddColumn(TagColumnFrequency, @"F, МГц");
        ColumnSignal = Table.AddColumn(TagColumnSignal, @"P(f), дБ(мВт)");
        ColumnSignal.SetColor(Avalonia.Media.Colors.Red);
        ColumnSignalLeft = Table.AddColumn(TagColumnSignalLeft, @"P(f-Δf), дБ(мВт)");
        ColumnSignalLeft.SetColor(Avalonia.Media.Colors.SteelBlue);
        ColumnSignalRight = Table.AddColumn(TagColumnSignalRight, @"P(f+Δf), дБ(мВт)");
        ColumnSignalRight.SetColor(Avalonia.Media.Colors.Green);
        ColumnGenerator = Table.AddColumn(TagColumnGenerator, @"Pген., дБ(мВт)");
        // Keeps the charts in step with the table: clearing the table empties the series, and the
        // end of an import rebuilds them from the rows.
        Table.Clear += new Action(() => Clear());
        Table.EndDataImport += new Action(() => TableToCharts());
        Table.AllowEditableRow = true;
        TypeAntennaAnalyser = TypeToolMeasure.Electric;
        frequencies = new List<double>();
        Reset();
    }

    /// <summary>
    /// Returns the view to electric measurement and zero progress times, and gives the analyser a
    /// fixed setup: sweeping, centre 100 MHz, span 20000, RBW 100, automatic VBW, dBm, RMS detector
    /// and Blackman-Nuttall window. CurrentFrequencyHF follows the centre, so the next manual
    /// reading starts there.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        // Runs the Clear handler attached in the constructor, emptying the three series.
        Table.Clear.Invoke();

        WaitTimeProgress = TimeSpan.Zero;
        CurrentTimeProgress = TimeSpan.Zero;
        FullTimeProgress = TimeSpan.Zero;
        // The toolkit-generated setter runs OnTypeEtherMeasureChanged only when the value actually
        // changes.
        TypeEtherMeasure = TypeEtherMeasureAttenuation.Electric;
        TypeAntennaAnalyser = TypeToolMeasure.Electric;
        TypeAntennaGenerator = TypeToolMeasure.Electric;
        if (Analysers.Selected != null)
        {
            Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
            Analysers.Selected.CentralFrequency = 100000000; //f100 МГц
            Analysers.Selected.Span = 20000;
            Analysers.Selected.RBW = 100;
            Analysers.Selected.IsAutoVBW = true;
            Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;    // единицы измерения
            Analysers.Selected.Detector = TupleDetectorAnalyser.RMS;
            Analysers.Selected.Window = TupleWindowAnalyser.Blackman_Nuttall;
            // R3272Tracking analysers also get automatic output selection switched on.
            if (Analysers.Selected.Type == TypeAnalyser.R3272Tracking)
                Analysers.Selected.IsAutoSelectionOutParnasEHO = true;
            CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
        }
        TypeAntennaAnalyser = TypeToolMeasure.Electric;
    }

    /// <summary>
    /// A magnetic measurement caps the analyser centre: above 30 MHz it is moved to 10 MHz before
    /// the analyser parameters are pushed. Analyser and generator antenna types follow the field
    /// type and are set only after that update has been awaited.
    /// </summary>
    async partial void OnTypeEtherMeasureChanged(TypeEtherMeasureAttenuation value)
    {
        if (Analysers.Selected != null)
        {
            if (value.Type == TypeEtherMeasureAttenuation.Types.Magnetic && Analysers.Selected.CentralFrequency > 30000000)
                Analysers.Selected.CentralFrequency = 10000000;
            await Analysers.Selected.UpdateParametersAsync();
        }
        TypeAntennaAnalyser = value.Type == TypeEtherMeasureAttenuation.Types.Electric ? TypeToolMeasure.Electric : TypeToolMeasure.Magnetic;
        TypeAntennaGenerator = value.Type == TypeEtherMeasureAttenuation.Types.Electric ? TypeToolMeasure.Electric : TypeToolMeasure.Magnetic;
    }

    #region Commands

    /// <summary>
    /// Clears the series and blanks every measured and generator cell, but keeps the frequency
    /// column so the same list can be measured again.
    /// </summary>
    [RelayCommand]
    private void ClearData()
    {
        ChartSignal.Clear();
        ChartSignalLeft.Clear();
        ChartSignalRight.Clear();
        for (int i = 0; i < Table.Count; i++)
        {
            Table.SetValueCell(ColumnSignal, i, null);
            Table.SetValueCell(ColumnSignalLeft, i, null);
            Table.SetValueCell(ColumnSignalRight, i, null);
            Table.SetValueCell(ColumnGenerator, i, null);
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Tunes the analyser to frequencyHF, resets averaging and takes one fresh trace. Returns null
    /// when there is no analyser, the trace cannot be read or the carrier bin lies outside the
    /// trace. frequencyLF is only copied into the result; the side points are read at
    /// ±CurrentFrequencyLF.
    /// </summary>
    public override async Task<Measurement?> GetMeasurement(double frequencyHF, double frequencyLF, bool isUpdateMarkers = true)
    {
        if (Analysers.Selected == null)
            return null;
        Measurement measure;
        Analysers.Selected.CentralFrequency = frequencyHF;

        ResetAveraging();
        if (!await GetDataAnalyser(true))
            return null;

        // With adjustment on, the carrier frequency is replaced by the adjusted value, and all
        // readings and markers below use it.
        if (IsEnableAPCH && Analysers.Selected!.CentralFrequency >= 20000)
            CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(Spectrum.ToArray(), frequencyHF, TraceStartFrequency, TraceBinSize, 10000);
        else
            CurrentFrequencyAPCH = frequencyHF;
        frequencyHF = CurrentFrequencyAPCH;

        // Bin index computed from the trace start frequency and the bin size.
        int indexFrequencyHF = Tools.GetIndexByFrequency(frequencyHF, TraceStartFrequency, TraceBinSize);

        measure = default;
        measure.FrequencyHF = frequencyHF;
        measure.FrequencyLF = frequencyLF;

        try
        {
            // An index outside the trace throws here, and the measurement is reported as failed.
            measure.ValueCarrier = Spectrum[indexFrequencyHF];
        }
        catch
        {
            return null;
        }
        // The sides are read where the side markers stand; one outside the trace reads as 0.
        measure.ValueCarrierLeft = Spectrum.ElementAtOrDefault(Tools.GetIndexByFrequency(frequencyHF - CurrentFrequencyLF, TraceStartFrequency, TraceBinSize));
        measure.ValueCarrierRight = Spectrum.ElementAtOrDefault(Tools.GetIndexByFrequency(frequencyHF + CurrentFrequencyLF, TraceStartFrequency, TraceBinSize));

        if (isUpdateMarkers)
        {
            MarkerCentral.Position = frequencyHF;
            MarkerCentral.Value = Tools.ValueToString(measure.ValueCarrier);
            MarkerLeft.Position = frequencyHF - CurrentFrequencyLF;
            MarkerLeft.Value = Tools.ValueToString(measure.ValueCarrierLeft);
            MarkerRight.Position = frequencyHF + CurrentFrequencyLF;
            MarkerRight.Value = Tools.ValueToString(measure.ValueCarrierRight);
        }
        return measure;
    }

    /// <summary>
    /// Before an automatic run: if any row with a frequency already holds a P value, the user must
    /// confirm clearing, and refusing cancels the run. If no row has a frequency, an error is shown
    /// and the run is cancelled. The generator column is not checked.
    /// </summary>
    public override async Task<bool> CheckIsRunAutoSet()
    {
        bool isNotMeasured = true;
        bool isFoundFrequency = false;
        for (int i = 0; i < Table.Count; i++)
        {
            if (Table.GetValueCellDouble(ColumnFrequency, i) != null)
            {
                isFoundFrequency = true;
                if (Table.GetValueCellDouble(ColumnSignal, i) != null || Table.GetValueCellDouble(ColumnSignalLeft, i) != null
                || Table.GetValueCellDouble(ColumnSignalRight, i) != null)
                {
                    isNotMeasured = false;
                    break;
                }
            }
        }

        if (!isNotMeasured)
        {
            if (!await ShowMessageClearData())
                return false;
        }
        else if (!isFoundFrequency)
        {
            await MessageBoxWindow.ShowError("В таблице нет частот для измерения!");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Ends the automatic run and returns false once IndexFrequency exceeds the list count;
    /// otherwise returns true.
    /// </summary>
    public override bool CheckStop()
    {
        if (IndexFrequency > frequencies.Count)
        {
            ButtonsStartStop.IsAuto = false;
            StopAutoAsync();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Empties only the chart series; table cells are left as they are.
    /// </summary>
    public override void Clear()
    {
        ChartSignal.Clear();
        ChartSignalLeft.Clear();
        ChartSignalRight.Clear();
    }

    /// <summary>
    /// Rebuilds the series only from rows that have a frequency and all three P values; a row
    /// missing any of them is skipped.
    /// </summary>
    public override void TableToCharts()
    {
        ChartSignal.Clear();
        ChartSignalLeft.Clear();
        ChartSignalRight.Clear();
        for (int i = 0; i < Table.Count; i++)
        {
            if (Table.GetValueCellDouble(ColumnFrequency, i) is double frequency &&
                Table.GetValueCellDouble(ColumnSignal, i) is double signal &&
                Table.GetValueCellDouble(ColumnSignalLeft, i) is double signalLeft &&
                Table.GetValueCellDouble(ColumnSignalRight, i) is double signalRight)
            {
                frequency *= 1e6;    //перевод из МГц в Гц
                ChartSignal.Add(frequency, signal);
                ChartSignalLeft.Add(frequency, signalLeft);
                ChartSignalRight.Add(frequency, signalRight);
            }
        }
    }

    /// <summary>
    /// Returns an offset of 1% of the upper edge of the frequency's decade band. Example: 5 MHz
    /// falls in the ≤10 MHz band and gets 100 kHz; 250 MHz gets 10 MHz; anything above 10 GHz keeps
    /// 100 MHz.
    /// </summary>
    private double GetDelta(double frequency)
    {
        return frequency switch
        {
            <= 100000 => 1000,
            <= 1000000 => 10000,
            <= 10000000 => 100000,
            <= 100000000 => 1000000,
            <= 1000000000 => 10000000,
            <= 10000000000 => 100000000,
            _ => 100000000
        };
    }


    /// <summary>
    /// In auto mode, reads the table frequencies (MHz to Hz), sorts them and makes the first one
    /// current with IndexFrequency set to 1. In manual mode it only takes the analyser centre as
    /// the current frequency and marker position.
    /// </summary>
    public override void UpdateStartSetting()
    {
        IndexFrequency = 0;
        if (IsAutoSet)
        {
            if(Analysers.Selected != null)
                Analysers.Selected.Span = 20000;
            frequencies.Clear();
            for (int i = 0; i < Table.Rows.Count; i++)
            {
                if (Table.GetValueCellDouble(ColumnFrequency, i) is double freq)
                {
                    freq *= 1e6;
                    if (!frequencies.Contains(freq))
                    {
                        // Out-of-range values never enter the list, so their rows stay, and
                        // repeats of them are not removed.
                        if (freq >= 10000 && freq <= 10000000000)
                            frequencies.Add(freq);
                    }
                    else
                    {
                        // Removes a row that repeats an earlier frequency. The i-- makes sure the
                        // row that slides into this index is still checked.
                        Table.Rows.RemoveAt(i);
                        i--;
                    }
                }
            }

            // With no usable frequency nothing more is prepared, and IndexFrequency stays 0.
            if (frequencies.Count == 0)
                return;
            frequencies.Sort();
            StartFrequencyDetection = frequencies.Min();
            StopFrequencyDetection = frequencies.Max();

            CurrentFrequencyHF = frequencies[0];
            IndexFrequency++;
            CurrentDelta = GetDelta(CurrentFrequencyHF);
            // Earlier results are wiped before the new run fills the rows.
            ClearData();
            UpdateFullProgress();
        }
        else
        {
            if (Analysers.Selected != null)
                PositionMarkerOnChartResult = CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            CurrentDelta = GetDelta(CurrentFrequencyHF);
        }
    }

    public override void UpdateFullProgress()
    {
        FullProgress = frequencies.Count;
        CountAllFrequencies = FullProgress;
        StartTimeProgress = DateTime.Now;
    }

    /// <summary>
    /// Advances to the next list frequency and its delta. After the last one, it switches auto mode
    /// off and stops the run.
    /// </summary>
    public override void SetNextFrequencies()
    {
        if (IndexFrequency < frequencies.Count)
        {
            CurrentFrequencyHF = frequencies[IndexFrequency];
            CurrentDelta = GetDelta(CurrentFrequencyHF);
            IndexFrequency++;
            UpdateCurrentProgress();
        }
        else
        {
            ButtonsStartStop.IsAuto = false;
            StopAutoAsync();
        }
    }

    public override void UpdateCurrentProgress()
    {
        CurrentProgress = IndexFrequency;
        UpdateTimeProgress();
    }

    /// <summary>
    /// Takes three readings at the current list frequency, setting CurrentFrequencyHF to each point
    /// before EnableGeneratorHF and GetMeasurement. Only each reading's ValueCarrier is kept, and
    /// any failed reading returns false at once.
    /// </summary>
    public override async Task<bool> UpdateDataAutoSet()
    {
        if (IsAutoSet)
        {
            var freq = CurrentFrequencyHF;
            Measurement? carrier = null;
            Measurement? carrierLeft = null;
            Measurement? carrierRight = null;
            if (freq == 10000)
            {
                // At the 10 kHz lower edge both side points lie above the carrier with Δ=1 kHz:
                // readings at 10, 11 and 12 kHz. The left slot holds f+Δ and the right slot holds
                // f+2Δ.
                CurrentDelta = 1000;
                CurrentFrequencyHF = freq;
                await EnableGeneratorHF();
                carrier = await GetMeasurement(freq, 0);
                if (carrier == null)
                    return false;
                CurrentFrequencyHF = freq + CurrentDelta;
                await EnableGeneratorHF();
                carrierLeft = await GetMeasurement(freq + CurrentDelta, 0);
                if (carrierLeft == null)
                    return false;
                CurrentFrequencyHF = freq + CurrentDelta * 2;
                await EnableGeneratorHF();
                carrierRight = await GetMeasurement(freq + CurrentDelta * 2, 0);
                if (carrierRight == null)
                    return false;
            }
            else if (freq == 10_000_000_000)
            {
                // At the 10 GHz upper edge both side points lie below the carrier with Δ=100 kHz.
                // The left slot holds f-2Δ and the right slot holds f-Δ.
                CurrentDelta = 100000;
                CurrentFrequencyHF = freq;
                await EnableGeneratorHF();
                carrier = await GetMeasurement(freq, 0);
                if (carrier == null)
                    return false;
                CurrentFrequencyHF = freq - CurrentDelta * 2;
                await EnableGeneratorHF();
                carrierLeft = await GetMeasurement(freq - CurrentDelta * 2, 0);
                if (carrierLeft == null)
                    return false;
                CurrentFrequencyHF = freq - CurrentDelta;
                await EnableGeneratorHF();
                carrierRight = await GetMeasurement(freq - CurrentDelta, 0);
                if (carrierRight == null)
                    return false;
            }
            else
            {
                CurrentFrequencyHF = freq;
                await EnableGeneratorHF();
                carrier = await GetMeasurement(freq, 0);
                if (carrier == null)
                    return false;
                CurrentFrequencyHF = freq - CurrentDelta;
                await EnableGeneratorHF();
                carrierLeft = await GetMeasurement(freq - CurrentDelta, 0);
                if (carrierLeft == null)
                    return false;
                CurrentFrequencyHF = freq + CurrentDelta;
                await EnableGeneratorHF();
                carrierRight = await GetMeasurement(freq + CurrentDelta, 0);
                if (carrierRight == null)
                    return false;
            }

            // Restored so that UpdateChartsAndTable finds the row for this list frequency.
            CurrentFrequencyHF = freq;
            if (carrier != null && carrierLeft != null && carrierRight != null)
            {
                bool isLog = false;
                if (Analysers.Selected != null)
                {
                    isLog = Analysers.Selected.IsLog;
                    if (Analysers.Selected != null)
                    {
                        isLog = Analysers.Selected.IsLog;
                    }
                    // On a log scale the levels are rounded to two decimals.
                    SignalCarrier = isLog ? Math.Round(carrier.Value.ValueCarrier, 2) : carrier.Value.ValueCarrier;
                    SignalCarrierLeft = isLog ? Math.Round(carrierLeft.Value.ValueCarrier, 2) : carrierLeft.Value.ValueCarrier;
                    SignalCarrierRight = isLog ? Math.Round(carrierRight.Value.ValueCarrier, 2) : carrierRight.Value.ValueCarrier;

                    return true;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Returns 0 for every frequency; this class moves through the table list in SetNextFrequencies
    /// instead.
    /// </summary>
    public override double GetStep(double freq) => 0;

    /// <summary>
    /// Writes the last three levels and the selected generator level (0 when there is no generator)
    /// into the row whose MHz value times 1e6 exactly equals CurrentFrequencyHF, and adds the
    /// points to the series. A row is appended when none matches. During auto runs the match holds
    /// because the list values came from the same cells times 1e6.
    /// </summary>
    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        if (Analysers.Selected == null)
            return;
        // IsEditing is held true for the whole block of cell writes and reset after the series are
        // updated.
        Table.IsEditing = true;
        int index = -1;
        for (int i = 0; i < Table.Rows.Count; i++)
        {
            if (Table.GetValueCellDouble(ColumnFrequency, i) is double freq)
            {
                if (freq * 1e6 == CurrentFrequencyHF)
                {
                    index = i;
                    break;
                }
            }
        }
        if (index < 0)
        {
            Table.Rows.Add(Array.Empty<object>());
            index = Table.Rows.Count - 1;
        }
        Table.SetValueCell(ColumnFrequency, index, CurrentFrequencyHF / 1e6);
        Table.SetValueCell(ColumnSignal, index, SignalCarrier);
        Table.SetValueCell(ColumnSignalLeft, index, SignalCarrierLeft);
        Table.SetValueCell(ColumnSignalRight, index, SignalCarrierRight);
        Table.SetValueCell(ColumnGenerator, index, App.ManagerGenerators.Selected?.Level ?? 0);
        ChartSignal.Add(CurrentFrequencyHF, SignalCarrier);
        ChartSignalLeft.Add(CurrentFrequencyHF, SignalCarrierLeft);
        ChartSignalRight.Add(CurrentFrequencyHF, SignalCarrierRight);
        Table.IsEditing = false;
    }
    #endregion
}

/*
 * Runs an automatic measurement over a list of carrier frequencies taken from a register, as a
 * view model built on AutoResearchFSTEKViewModel. Register data (frequency, carrier level and the
 * Column_Carrier_Noise level) enters the results table through SetDataRegister or the raemp
 * import. In an automatic run, UpdateStartSetting turns the table rows into InfoCarriers and
 * clears the earlier measured cells. SetNextFrequencies then measures each carrier at the
 * detection low frequency, and when a carrier's SNR reaches Limit it sweeps ListLF before moving
 * on; UpdateChartsAndTable writes each result into that carrier's rows and onto the charts. The
 * chosen measurement type sets the detection frequency range, the antenna type and the analyser
 * unit, and two small classes each hold one static view model reference.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using AlmeRa;
using ParnasData;
using ParnasAudio;
using ParnasBaseControls;
using ParnasPeripheralDevices;
using CYSARIX;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ParnasCharts;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;

#pragma warning disable CA1822 // Mark members as static
#pragma warning disable CA1416

namespace CYSARIX;

/// <summary>
/// Holds a static reference to the automatic-research view model and has no state of its own.
/// </summary>
public class AutoResearchAEMP
{
    public static AutoResearchAEMPViewModel ViewModel;
    public AutoResearchAEMP()
    {

    }
}
public class DetectionAEMP
{
    public static DetectionAEMPViewModel ViewModel;
    public DetectionAEMP()
    {

    }
}
public partial class AutoResearchAEMPViewModel : AutoResearchFSTEKViewModel
{
    #region Public and private fields, properties, constructor
    [ObservableProperty]
    Tuple<TypeMeasureAEMP, string> typeMeasure;
    [ObservableProperty]
    List<Tuple<TypeMeasureAEMP, string>> typeMeasureList = new() { TupleMeasureAEMP.ElectricalComponentHF, TupleMeasureAEMP.MagneticalComponentHF, TupleMeasureAEMP.ElectricalSignal };

    [ObservableProperty]
    ColumnTableDataViewModel column_Carrier_Noise;
    /// <summary>
    /// One entry per carrier for the current run: frequency in Hz, carrier level and
    /// Column_Carrier_Noise level. UpdateStartSetting fills it only from rows whose three cells all
    /// hold numbers.
    /// </summary>
    [ObservableProperty]
    List<(double,double,double)> infoCarriers;
    /// <summary>
    /// Column_Carrier_Noise value of the current carrier's row, reloaded by UpdateChartsAndTable
    /// before each write so the value is copied into every row of that carrier.
    /// </summary>
    [ObservableProperty]
    double valueCarrierNoise;
    public AutoResearchAEMPViewModel()
    {        
        IsUsingGeneratorHF = false;
        TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;

        IsAutoScaleXChartsResults = true;
        IsAvailableStartFrequencyDetection = false;
        IsAvailableStepFrequencyDetection = false;
        IsAvailableStopFrequencyDetection = false;
        InfoCarriers = new List<(double, double,double)>();

        // Table results
        TableResult = new TableDataViewModel();
        // This column shows frequencies in MHz. Every write divides hertz by 1e6, and every read
        // multiplies by 1e6 again.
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

        Column_Carrier_Noise = TableResult.AddColumn("Pнесш", "");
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
        // The SNR header uses the prefix twice and ignores the body; prefix U and suffix дБ give
        // "Uc/Uш, дБ".
        Column_SNR.UpdateName = new((prefix,body,suffix)=>$"{prefix}c/{prefix}ш, {suffix}");
        Column_SNR.SetSuffixName("дБ");

        Column_GEN = TableResult.AddColumn(TagColumn_Gen, "Pген. дБ(мВт)");

        // Rows sort by carrier frequency first and by low frequency second, so the sweep rows of a
        // carrier stay next to its register row.
        Column_F_HF.SortDirection = ListSortDirection.Ascending;
        Column_F_HF.SortIndex = 1;

        Column_F_LF.SortDirection = ListSortDirection.Ascending;
        Column_F_LF.SortIndex = 2;
        
        TableResult.GroupCount = 1;

        // Clearing the table also runs the overridden Clear, which disables the start button until
        // new data arrives.
        TableResult.Clear += () =>
        {
            Clear();
        };
        TableResult.EndDataImport = () =>
        {
            TableToCharts();
        };

        TableResult.Filters.Add(FilterWarning);
        TableResult.CellClicks.Add(new CellClick(ClickCarrierInTable));
        // Charts
        ChartsResults = new ObservableCollection<SeriesResultsViewModel>()
        {
            ChartResultValueSignalNoise, ChartResultValueNoise, ChartResultValueSNR
        };

        // Extensions
        TableResult.ResetExtensions();
        TableResult.AddImportXml("aemp");
        TableResult.AddExportXml("aemp");
        // The register import goes first in ExtensionsImport and is handled by LoadDataRegister,
        // which enables the start button when rows load.
        TableResult.ExtensionsImport.Insert(0, new ExtensionImport("raemp", LoadDataRegister));

        IsAvailableStepFrequencyDetection = false;
        // Applies the default limit, analyser settings and measurement type at construction.
        Reset();
    }
    #endregion


    #region Methods
    
    /// <summary>
    /// The carrier-noise prefix follows the analyser unit: P for dB(mW), U for any other unit. The
    /// suffix is the unit's own label. With no analyser selected, the column keeps its names.
    /// </summary>
    public override void UpdateNamesColumns()
    {
        base.UpdateNamesColumns();

        if (Analysers.Selected is null) return;

        switch (Analysers.Selected.UnitMeasure.Item1)
        {
            case TypeUnitMeasure.dB_mW:
                {
                    Column_Carrier_Noise.SetPrefixName("P");
                    break;
                }
            default:
                {
                    Column_Carrier_Noise.SetPrefixName("U");
                    break;
                }
        }
        Column_Carrier_Noise.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
    }
    /// <summary>
    /// Replaces the table with one row per register entry. Item1 is in Hz and is stored in MHz, so
    /// 150e6 becomes 150. Start is enabled only if at least one row resulted.
    /// </summary>
    public virtual void SetDataRegister(List<(double, double, double)> data)
    {
        TableResult.Clear();
        for (int index = 0; index < data.Count; index++)
        {
            TableResult.Rows.Add();
            TableResult.SetValueCell(Column_F_HF, index, data[index].Item1 / 1e6);
            TableResult.SetValueCell(Column_Carrier, index, data[index].Item2);
            TableResult.SetValueCell(Column_Carrier_Noise, index, data[index].Item3);
        }
        TableResult.Update();
        if (TableResult.Count > 0)
        {
            ButtonsStartStop.IsEnabled = true;
        }
    }
    public override async Task<bool> CheckIsRunAutoSet()
    {
        // Shares the check with the detection view model and passes ClearWithoutDataRegister as
        // the clearing step, so register cells are kept.
        return await DetectionAEMPViewModel.CheckIsRunAutoSet(TableResult, Column_S_N, ClearWithoutDataRegister);
    }
    public void ClearWithoutDataRegister()
    {
        // The list holds carrier frequencies in MHz. The first row per carrier
        // keeps its register data with its measured cells cleared, and later duplicate rows for
        // that carrier are removed. The index steps back after each RemoveAt so that no row is
        // skipped.
        List<double> frequencies = new();
        for (int index = 0; index < TableResult.Rows.Count; index++)
        {
            if (TableResult.GetValueCellDouble(Column_F_HF, index, out var value))
            {                
                if (frequencies.Contains(value))
                {
                    TableResult.Rows.RemoveAt(index);
                    index--;
                }
                else
                {
                    frequencies.Add(value);                    
                    TableResult.SetValueCell(Column_S_N, index, null);
                    TableResult.SetValueCell(Column_N, index, null);
                    TableResult.SetValueCell(Column_SNR, index, null);
                    TableResult.SetValueCell(Column_F_LF, index, null);
                    TableResult.SetValueCell(Column_GEN, index, null);
                }                
            }
        }
        
        
        // Chart data has no register counterpart, so all of it is dropped.
        ChartResultValueSignalNoise.Clear();
        ChartResultValueNoise.Clear();
        ChartResultValueSNR.Clear();
        ChartResultResearchValueSignalNoise.Clear();
        ChartResultResearchValueNoise.Clear();
    }

    public override void Reset()
    {
        base.Reset();
        // Limit is the SNR threshold in SetNextFrequencies at or above which a carrier counts as
        // dangerous and gets a low-frequency sweep.
        Limit = 3;
        ButtonsStartStop.IsEnabled = false;
        if (Analysers.Selected is not null)
        {
            Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
            Analysers.Selected.CentralFrequency = 100e6;
            Analysers.Selected.Span = 10000;
            if (Analysers.Selected.Type == TypeAnalyser.R469uDP) Analysers.Selected.IsAutoSelectionOutParnasEHO = true;
            CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            IndexResearchFrequency = 0;
            // UpdateTypeMeasure is also called directly because assigning the value TypeMeasure
            // already holds does not raise OnTypeMeasureChanged, yet the analyser settings must
            // still be applied.
            TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;
            UpdateTypeMeasure();
        }
    }
    public override void UpdateFullProgress()
    {
        // Every carrier counts as ListLF.Count steps, whether it is swept or not.
        FullProgress = InfoCarriers.Count * ListLF.Count;
        CountAllFrequencies = InfoCarriers.Count;
    }

    public override void UpdateCurrentProgress()
    {
        base.UpdateCurrentProgress();
    }
    public override void Clear()
    {
        base.Clear();
        ButtonsStartStop.IsEnabled = false;
    }
    /// <summary>
    /// Works as a two-phase state machine driven by IsResearch: detection measures each carrier
    /// once at DetectionFrequencyLF, and research sweeps ListLF for a dangerous carrier. Phase
    /// changes happen by calling itself again, so one call always leaves the next frequencies set
    /// or the run stopped.
    /// </summary>
    public override void SetNextFrequencies()
    {
        if (!IsResearch)
        {
            CurrentFrequencyLF = DetectionFrequencyLF;
            // Set to -1 so that the first increment in the research branch lands on ListLF[0].
            IndexListLF = -1;
            // Example: with Limit 3 and ValueSNR 4.5, the carrier is counted as dangerous and the
            // recursive call starts its sweep at once.
            if (ValueSNR >= Limit)
            {
                CountDangerousFrequencies++;
                IsResearch = true;
                SetNextFrequencies();
            }
            else
            {
                // Below the limit the next carrier is chosen; past the last one the automatic run
                // stops. Every carrier counts as ListLF.Count steps, matching FullProgress; a
                // dangerous carrier counts them here once its sweep is over.
                CurrentProgress += ListLF.Count;
                IndexResearchFrequency++;
                if (InfoCarriers.Count > IndexResearchFrequency) CurrentFrequencyHF = InfoCarriers[IndexResearchFrequency].Item1;
                else
                {
                    IsAutoSet = false;
                    ButtonsStartStop.IsAuto = false;
                    StopAutoAsync();
                }
            }
        }
        else
        {
            IndexListLF++;

            if (IndexListLF < ListLF.Count)
            {
                CurrentFrequencyLF = ListLF[IndexListLF];
                // The detection frequency was already measured in the detection step, so the sweep
                // skips it. With ListLF {500, 1025, 2000} and detection 1025, only 500 and 2000
                // are measured.
                if (CurrentFrequencyLF == DetectionFrequencyLF) SetNextFrequencies();

            }
            else
            {
                // Once the sweep is done, the state is reset and the recursion returns to
                // detection. This advances to the next carrier, because ValueSNR is now below any
                // Limit.
                IsResearch = false;
                // Negative infinity is below any Limit, so the recursive detection step cannot
                // restart the sweep and moves on to the next carrier.
                ValueSNR = double.NegativeInfinity;
                IndexListLF = 0;
                CurrentFrequencyLF = ListLF[IndexListLF];
                // Clear resultCharts ton
                ChartResultResearchValueSignalNoise.Clear();
                ChartResultResearchValueNoise.Clear();
                SetNextFrequencies();
            }
        }
    }
    /// <summary>
    /// Finds or makes the table row for the current carrier and low frequency, refreshes the
    /// carrier values from that carrier's rows, then writes the measurement to the row and to the
    /// detection or sweep charts.
    /// </summary>
    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        // Update and add data in Charts
        var indexRow = -1;
        bool isFoundHF = false;        
        
        TableResult.IsEditing = true;
        for (int i = 0; i<TableResult.Rows.Count; i++)
        {
            // Matching compares the stored MHz value times 1e6 exactly with CurrentFrequencyHF,
            // the same value InfoCarriers was built from.
            if(TableResult.GetValueCellDouble(Column_F_HF, i, out var valueF) && valueF * 1e6 == CurrentFrequencyHF)
            {
                isFoundHF = true;
                if (TableResult.GetValueCellDouble(Column_Carrier, i, out var valueCarrier)) ValueCarrier = valueCarrier;
                if (TableResult.GetValueCellDouble(Column_Carrier_Noise, i, out var valueCarrierNoise)) this.ValueCarrierNoise = valueCarrierNoise;
                // A matching row with no low frequency is the register row left by
                // ClearWithoutDataRegister, so a carrier's first measurement fills it instead of
                // adding a row.
                if (!TableResult.GetValueCellDouble(Column_F_LF, i, out _))
                {
                    indexRow = i;
                    break;
                }
            }
            else if (isFoundHF)
            {
                // The first non-matching row after the carrier's rows is where the new row goes,
                // so the carrier's rows stay together. The row is made by Add, taken off the end
                // and inserted at i.
                var row = TableResult.Rows.Add();
                TableResult.Rows.RemoveAt(TableResult.Rows.Count-1);
                TableResult.Rows.InsertAt(row, i);
                indexRow = i;
                break;
            }
        }
        // No place was found because the carrier has no row or its rows run to the end of the
        // table, so the row is appended.
        if(indexRow == -1)
        {
            indexRow = TableResult.Rows.Count; 
            TableResult.Rows.Add();
        }

        // Sweep results are plotted against the low frequency, and detection results against the
        // carrier frequency. Only detection also feeds the SNR chart.
        if (IsResearch)
        {
            ChartResultResearchValueSignalNoise.Add(CurrentFrequencyLF, ValueSignalAndNoise);
            ChartResultResearchValueNoise.Add(CurrentFrequencyLF, ValueNoise);
        }
        else
        {
            ChartResultValueSignalNoise.Add(CurrentFrequencyHF, ValueSignalAndNoise);
            ChartResultValueNoise.Add(CurrentFrequencyHF, ValueNoise);
            ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);
        }             
        TableResult.SetValueCell(Column_F_HF, indexRow, CurrentFrequencyHF / 1e6);
        TableResult.SetValueCell(Column_F_LF, indexRow, CurrentFrequencyLF);
        TableResult.SetValueCell(Column_Carrier, indexRow, ValueCarrier);
        TableResult.SetValueCell(Column_Carrier_Noise, indexRow, ValueCarrierNoise);
        TableResult.SetValueCell(Column_S_N, indexRow, ValueSignalAndNoise);
        TableResult.SetValueCell(Column_N, indexRow, ValueNoise);
        TableResult.SetValueCell(Column_SNR, indexRow, ValueSNR);
        // The generator level is written only when the HF generator is selected and a generator is
        // chosen; otherwise 0 is written.
        TableResult.SetValueCell(Column_GEN, indexRow, GeneratorHFInfo.IsSelected ? App.ManagerGenerators.Selected?.Level??0:0);
        TableResult.IsEditing = false;
        TableResult.Update();
    }

    /// <summary>
    /// Returns false only in detection when IndexResearchFrequency exceeds InfoCarriers.Count. In a
    /// sweep, it clears IsResearch once IndexListLF has passed the end of ListLF.
    /// </summary>
    public override bool CheckStop()
    {
        if (!IsResearch)
        {
            if (IndexResearchFrequency > InfoCarriers.Count) return false;
        }
        else
        {
            if (IndexListLF >= ListLF.Count) IsResearch = false;
        }
        return true;
    }
    public override void UpdateStartSetting()
    {
        if (IsAutoSet)
        {
            IsResearch = false;
            // Carriers are rebuilt from the table before ClearWithoutDataRegister clears the
            // measured cells. The register columns it reads are left intact, so a 150 MHz row
            // becomes an entry at 150e6 Hz.
            InfoCarriers.Clear();
            for (int index = 0; index < TableResult.Rows.Count; index++)
            {                
                if (TableResult.GetValueCellDouble(Column_F_HF, index, out var valueF) &&
                    TableResult.GetValueCellDouble(Column_Carrier, index, out var valueCarrier) &&
                    TableResult.GetValueCellDouble(Column_Carrier_Noise, index, out var valueCarrierNoise))
                {
                    InfoCarriers.Add((valueF*1e6, valueCarrier, valueCarrierNoise));
                }
            }
            // Progress totals are set from the new carrier list before the run starts.
            UpdateFullProgress();
            ClearWithoutDataRegister();
            IndexResearchFrequency = 0;
            // With no carriers, the analyser's central frequency is used instead.
            if (InfoCarriers.Count > IndexResearchFrequency) CurrentFrequencyHF = InfoCarriers[IndexResearchFrequency].Item1;
            else if (Analysers.Selected is not null) CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            IndexListLF = 0;
            // Without a selected audio generator, the low frequency defaults to 1025.
            if (App.ManagerAudio.SelectedGenerator != null) CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
            else CurrentFrequencyLF = 1025;
            // SetNextFrequencies returns to this value for every carrier and skips it during each
            // sweep.
            DetectionFrequencyLF = CurrentFrequencyLF;
        }
        else
        {
            // Outside an automatic run only the current frequencies are taken from the analyser
            // and audio generator; the carrier list and table stay as they are.
            if (Analysers.ViewModel.SelectedAnalyser is not null) CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            if (App.ManagerAudio.SelectedGenerator != null) CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
            else CurrentFrequencyLF = 1025;
        }
    }

    /// <summary>
    /// Reads a register file through the detection view model's loader and enables start when it
    /// yields rows. A null result is passed through unchanged.
    /// </summary>
    public DataTable LoadDataRegister(FileStream stream)
    {
        var data = DetectionAEMPViewModel.LoadDataRegister(stream);
        if (data != null && data.Rows.Count > 0)
        {
            ButtonsStartStop.IsEnabled = true;
        }
        return data;
    }
    partial void OnTypeMeasureChanged(Tuple<TypeMeasureAEMP, string> value)
    {
        UpdateTypeMeasure();
    }
    private void UpdateTypeMeasure()
    {
        if (Analysers.Selected == null) return;
        // Each type sets the detection range (from 10 kHz up to 10 GHz, 30.11 MHz or 400 MHz), the
        // antenna type and the analyser unit. Without a selected analyser nothing changes, and the
        // call from Reset applies these values once an analyser exists.
        switch (TypeMeasure.Item1)
        {
            case TypeMeasureAEMP.ElectricalComponentHF:
                StartFrequencyDetection = 10000;
                StopFrequencyDetection = 1e10;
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
            default:
                break;
        }
    }   
    #endregion
}

#pragma warning restore CA1822 // Mark members as static
#pragma warning restore CA1416

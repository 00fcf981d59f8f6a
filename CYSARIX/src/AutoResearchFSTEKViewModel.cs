/*
 * Runs an automatic scan that switches between detection and research. In detection the HF
 * frequency steps from the start to the stop frequency at the detection tone, and each point adds
 * one table row and one point to each HF chart. When the SNR reaches Limit, the mode flips to
 * research, and the same HF point is measured at each other tone in ListLF through the base
 * class's table and chart update. SetNextFrequencies drives both modes and returns to detection
 * after the last tone. CheckStop ends the run past the stop frequency, and UpdateStartSetting sets
 * the start HF frequency and the detection tone the other methods return to.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MathNet.Numerics.LinearAlgebra.Double;
using AlmeRa;
using ParnasData;
using SkiaSharp;

namespace CYSARIX;

    public partial class AutoResearchFSTEKViewModel : ResearchFSTEKViewModel
{

    public const string ExtensionAutoResearch = "r";
    /// <summary>
    /// True while the tones of a dangerous HF point are measured and false during detection; its
    /// change handler switches the chart selection.
    /// </summary>
    [ObservableProperty] private bool isResearch = false;
    [ObservableProperty] private bool isSelectedChartsDetection = true;


    /// <summary>
    /// Replaces the inherited table with one for this mode: HF frequency in MHz, tone in Hz,
    /// carrier, signal plus noise, noise, SNR and generator power, with rows sorted by HF frequency
    /// and then by tone, and asi XML export and import.
    /// </summary>
    public AutoResearchFSTEKViewModel()
    {
        IsVisibleCountDangerousFrequencies = true;
        TableResult = new TableDataViewModel();
        TableResult.AllowEditableRow = false;
        Column_F_HF = TableResult.AddColumn("fMHz", "", null);
        Column_F_HF.SetBodyName("F");
        Column_F_HF.SetSuffixName("МГц");
        Column_F_LF = TableResult.AddColumn("FHz", "f, Гц", null);

        Column_Carrier = TableResult.AddColumn(TagColumn_Carrier, "", null);
        Column_Carrier.SetColor(ColorCarrier);
        Column_Carrier.SetPrefixName("U");
        Column_Carrier.SetBodyName("нес");
        Column_Carrier.SetSuffixName("");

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
        // The SNR header uses the prefix twice and the suffix and ignores the body, giving Uc/Uш,
        // дБ.
        Column_SNR.UpdateName = (prefix, body, suffix) => $"{prefix}c/{prefix}ш, {suffix}";
        Column_SNR.SetSuffixName("дБ");

        Column_GEN = TableResult.AddColumn(TagColumn_Gen, "Pген. дБ(мВт)", null);


        // Clearing the table also clears this model's data, and an import ends by rebuilding the
        // charts from the table rows.
        TableResult.Clear += () => Clear();
        TableResult.EndDataImport = () => TableToCharts();
        // The warning filter of the base constructors went to the table replaced above.
        TableResult.Filters.Add(FilterWarning);

        Column_F_HF.SortDirection= ListSortDirection.Ascending;
        Column_F_HF.SortIndex = 1;
        Column_F_LF.SortDirection= ListSortDirection.Ascending;
        Column_F_LF.SortIndex = 2;

        TableResult.GroupCount = 1;
        TableResult.ResetExtensions();
        TableResult.AddExportXml("asi", 0);
        TableResult.AddImportXml("asi", 0);
    }


    /// <summary>
    /// Asks a question only when results exist. A refusal cancels the run, and a confirmation
    /// clears both the model data and the table.
    /// </summary>
    public override async Task<bool> CheckIsRunAutoSet()
    {
        if (TableResult.Rows.Count > 0)
        {
            if (!await ShowMessageClearData())
                return false;
            Clear();
            TableResult.Clear();
            return true;
        }

        return true;
    }

    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        // Research points go through the base update with the carrier always added, whatever the
        // argument says.
        if(IsResearch) base.UpdateChartsAndTable(true);
        else
        {
            TableResult.IsEditing = true;
            var index = -1;
            if (index == -1)
            {
                // Each detection point appends a new row at the end of the table.
                index = TableResult.Rows.Count;
                TableResult.Rows.Add();
            }
            // Dividing by 1e6 gives MHz, so CurrentFrequencyHF is held in Hz: 2.4e8 shows as 240.
            TableResult.SetValueCell(Column_F_HF, index, CurrentFrequencyHF / 1e6);
            TableResult.SetValueCell(Column_F_LF, index, CurrentFrequencyLF);
            TableResult.SetValueCell(Column_Carrier, index, ValueCarrier);
            TableResult.SetValueCell(Column_S_N, index, ValueSignalAndNoise);
            TableResult.SetValueCell(Column_N, index, ValueNoise);
            TableResult.SetValueCell(Column_SNR, index, ValueSNR);
            // Records the generator level only when the HF generator is selected; otherwise, or
            // with no selected generator, the cell gets 0.
            TableResult.SetValueCell(Column_GEN, index,                                          GeneratorHFInfo.IsSelected
                                                       ? App.ManagerGenerators.Selected?.Level ?? 0
                                                       : 0);
            if (isAddDataCarrier) ChartResultValueCarrier.Add(CurrentFrequencyHF, ValueCarrier);
            ChartResultValueSignalNoise.Add(CurrentFrequencyHF, ValueSignalAndNoise);
            ChartResultValueNoise.Add(CurrentFrequencyHF, ValueNoise);
            ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);
            // The research charts show only the current tone, so they are emptied and get one
            // point each.
            ChartResultResearchValueSignalNoise.Clear();
            ChartResultResearchValueNoise.Clear();
            ChartResultResearchValueSignalNoise.Add(CurrentFrequencyLF, ValueSignalAndNoise);
            ChartResultResearchValueNoise.Add(CurrentFrequencyLF, ValueNoise);
            TableResult.IsEditing = false;
            TableResult.Update();
        }
    }
    /// <summary>
    /// Moves to the next measurement point by recursion through the two modes, so one call may
    /// enter research, skip the detection tone, or finish research and step the HF frequency before
    /// it returns.
    /// </summary>
    public override void SetNextFrequencies()
    {
        if(IsResearch == false)
        {
            //Детекция
            CurrentFrequencyLF = DetectionFrequencyLF;
            IndexListLF = -1;
            // With Limit 10, an SNR of 12 here starts research. The recursive call enters the
            // research branch, which takes ListLF[0] as the first tone, and the HF frequency is
            // not stepped.
            if(ValueSNR >= Limit)
            {
                IsResearch = true;
                CountDangerousFrequencies++;
                SetNextFrequencies();
                return;
            }
            // Every HF point counts as ListLF.Count steps, matching FullProgress, which reserves
            // one step per test tone for every HF point; a dangerous point counts them here once
            // its research is over.
            CurrentProgress += ListLF.Count;
            // With auto step, the step comes from GetStep for the current HF frequency; otherwise
            // the fixed step is kept.
            if(IsAutoStep) StepFrequencyDetection =                                        GetStep(CurrentFrequencyHF);
            CurrentFrequencyHF += StepFrequencyDetection;
        }
        else
        {
            //Исследование
            IndexListLF++;
            if(IndexListLF < ListLF.Count)
            {
                CurrentFrequencyLF = ListLF[IndexListLF];
                // The detection tone was already measured at this HF point, so recursion skips it
                // and moves to the next index.
                if(CurrentFrequencyLF == DetectionFrequencyLF)
                {
                    SetNextFrequencies();
                    return;
                }
            }
            else
            {
                //ФНЧ закончились
                IsResearch = false;
                // Below any limit, so the detection branch moves on to the next HF point.
                ValueSNR = double.NegativeInfinity;
                IndexListLF = 0;
                // With an empty tone list the detection tone stays.
                if(ListLF.Count > 0) CurrentFrequencyLF = ListLF[IndexListLF];
                ChartResultResearchValueSignalNoise.Clear();
                ChartResultResearchValueNoise.Clear();
                // The recursion lands in the detection branch, which sets the tone back to the
                // detection tone, adds this point's progress and steps the HF frequency.
                SetNextFrequencies();
            }
        }
    }

    public override void UpdateFullProgress()
    {
        FullProgress = 0;
        var step     = StepFrequencyDetection;
        // Counts HF points with the same step rule SetNextFrequencies uses. With a start of 100, a
        // stop of 110 and a fixed step of 5, that gives 3 points, and with 4 test tones, 12 steps.
        // A zero step (a frequency no band of the step table covers, such as the upper edge of the
        // last band) ends the count after that point, which is measured before the run stops.
        for(var i = StartFrequencyDetection; i <= StopFrequencyDetection;)
        {
            if (IsAutoStep) step = GetStep(i);

            FullProgress++;
            if (step == 0) break;
            i                    += step;
        }
        // CountAllFrequencies keeps the number of HF points before FullProgress is scaled by the
        // tone count.
        CountAllFrequencies = FullProgress;
        FullProgress        *= ListLF.Count;

        // Start time for the time estimate of the run.
        StartTimeProgress = DateTime.Now;
    }

    /// <summary>
    /// After a stop the tone returns to the detection tone, and the LF generator is retuned to it
    /// only when it is in use and one is selected.
    /// </summary>
    public override void UpdateSettingsAfterStopAuto()
    {
        CurrentFrequencyLF = DetectionFrequencyLF;

        if(IsUsingGeneratorLF && App.ManagerAudio.SelectedGenerator != null) App.ManagerAudio.SelectedGenerator.Frequency = CurrentFrequencyLF;
    }

    /// <summary>
    /// Progress itself advances in SetNextFrequencies, so this only calls UpdateTimeProgress.
    /// </summary>
    public override void UpdateCurrentProgress()
    {
        UpdateTimeProgress();
    }

    /// <summary>
    /// Picks the detection or the research formula by the current mode and stores the three
    /// results. Analysers.Selected must not be null here.
    /// </summary>
    public override void CalculateValues(MethodHFViewModel.Measurement measureSignalAndNoise, MethodHFViewModel.Measurement measureNoise)
    {
        var isLog = Analysers.Selected.IsLog;

        double signalAndNoise, noise, snr;
        if(IsResearch == false) DetectionFSTEKViewModel.CalculateValuesDetection(measureSignalAndNoise, measureNoise, isLog, out signalAndNoise, out noise, out snr);
        else                    DetectionFSTEKViewModel.CalculateValuesResearch(measureSignalAndNoise, measureNoise, isLog, out signalAndNoise, out noise, out snr);
        ValueSignalAndNoise = signalAndNoise;
        ValueNoise = noise;
        ValueSNR = snr;
    }

    public override void UpdateStartSetting()
    {
        // An automatic run starts in detection at the start frequency. A manual one takes the HF
        // frequency from the selected analyser, and with no analyser the current value stays.
        if(IsAutoSet)
        {
            IsResearch = false;
            CurrentFrequencyHF = StartFrequencyDetection;
        }
        else if(Analysers.Selected != null)
        {
            CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
        }

        if(App.ManagerAudio.SelectedGenerator != null)
        {
            CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
        }
        else
        {
            // Fallback tone when no audio generator is selected.
            CurrentFrequencyLF = 1025.0;
        }

        // The starting tone becomes the detection tone that SetNextFrequencies and
        // UpdateSettingsAfterStopAuto return to.
        DetectionFrequencyLF = CurrentFrequencyLF;
    }

    public override bool CheckStop()
    {
        if(IsResearch == false)
        {
            // Returning false ends the scan once the next detection frequency passes the stop
            // frequency, or, as in detection, the step is zero. During research the HF frequency
            // does not change, so this check does not apply.
            if(CurrentFrequencyHF > StopFrequencyDetection || StepFrequencyDetection == 0) return false; 
        }
        else
        {
            // Once the tones have run out, research also ends here, and the method still returns
            // true, so the run goes on.
            if(IndexListLF >= ListLF.Count) IsResearch = false; // Переходим к следующей частоте детекции
        }

        return true;
    }

    /// <summary>
    /// Generated change hook of IsResearch: the detection charts are selected outside research and
    /// deselected during it.
    /// </summary>
    partial void OnIsResearchChanged(bool value)
    {
        IsSelectedChartsDetection = !value;
    }
}

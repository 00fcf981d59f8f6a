/*
 * Drives a two-level measurement sweep. It takes a set of high frequencies, either from the result
 * table or from a detection file filtered by a signal-to-noise threshold, and at each one measures
 * every tone of the selected low-frequency list. CheckIsRunAutoSet gathers and sorts the high
 * frequencies and blanks old results, and UpdateStartSetting puts both indices at zero.
 * SetNextFrequencies then advances the tone index before the frequency index, and CheckStop ends
 * the run once the frequency index passes the list. Each measurement goes through
 * UpdateChartsAndTable into the row group of its high frequency, and the two research charts show
 * the tone response of a single high frequency. The table keeps high frequencies in MHz while
 * ResearchFrequences and CurrentFrequencyHF hold Hz, so values are scaled by 1E+06 at every
 * crossing.
 */
namespace CYSARIX;

using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData.Binding;
using AlmeRa;
using ParnasData;
using ParnasBaseControls.MessageBox;
using ParnasBaseControls.Extensions;
using ParnasPeripheralDevices;
using System.ComponentModel;
using ParnasAudio;
using MessageBoxResult = ParnasBaseControls.MessageBox.MessageBoxResult;
using ParnasCharts;
using System.Collections.ObjectModel;
using ParnasBaseControls;

public partial class ResearchFSTEKViewModel: DetectionFSTEKViewModel
{
    #region Свойства

    /// <summary>
    /// High frequencies to research, in Hz. CheckIsRunAutoSet fills it without duplicates and sorts
    /// it ascending, and IndexResearchFrequency indexes into it.
    /// </summary>
    [ObservableProperty] private List<double> researchFrequences = new();
    /// <summary>
    /// Tone in use outside an automatic run. UpdateStartSetting saves it in manual mode and
    /// UpdateSettingsAfterStopAuto restores it.
    /// </summary>
    [ObservableProperty] private double detectionFrequencyLF;
    /// <summary>
    /// Tones swept at each high frequency. UpdateAsync replaces it from the octave table of
    /// TypeListLF, or it is filled from CustomListLF for the custom type.
    /// </summary>
    [ObservableProperty] private List<double> listLF = new();

    /// <summary>
    /// Selected tone list type. Changing it runs OnTypeListLFChanged, which reloads ListLF and
    /// restarts a running measurement.
    /// </summary>
    [ObservableProperty] Tuple<TypeListFreuencyLF, string> typeListLF = TupleListFreuencyLF.Octave_1_3;
    [ObservableProperty] bool isCustomListLF;

    /// <summary>
    /// Persistence callbacks supplied from outside. Assigning LoadListLF replaces CustomListLF with
    /// its result at once, and SaveListLF receives the custom list after each edit.
    /// </summary>
    [ObservableProperty] Action<List<double>> saveListLF;
    [ObservableProperty] Func<List<double>> loadListLF;
    [ObservableProperty] List<double> customListLF = new();

    /// <summary>
    /// Choices offered for TypeListLF: the five octave lists and the custom one.
    /// </summary>
    [ObservableProperty]
    ObservableCollection<Tuple<TypeListFreuencyLF, string>> listTypeListLF = new ObservableCollection<Tuple<TypeListFreuencyLF, string>>() {
        TupleListFreuencyLF.Octave_1_1,
        TupleListFreuencyLF.Octave_1_3,
        TupleListFreuencyLF.Octave_1_6,
        TupleListFreuencyLF.Octave_1_12,
        TupleListFreuencyLF.Octave_1_24,
        TupleListFreuencyLF.Custom };
    /// <summary>
    /// Positions in ResearchFrequences and ListLF during an automatic run; together they give the
    /// progress value.
    /// </summary>
    [ObservableProperty] int indexResearchFrequency;
    [ObservableProperty] int indexListLF;
    #endregion
    public const string ExtensionResearch = "r";

    #region Поля

    /// <summary>
    /// Column that receives the HF generator level of each measurement, or 0 when no HF generator
    /// is chosen.
    /// </summary>
    public ColumnTableDataViewModel Column_GEN;

    #endregion

    [ObservableProperty] ObservableCollection<SeriesResultsViewModel> chartsResultsResearch = new();
    /// <summary>
    /// Tone response at one high frequency: signal plus noise, and noise, plotted against the low
    /// tone.
    /// </summary>
    [ObservableProperty] SeriesResultsViewModel chartResultResearchValueSignalNoise = new();
    [ObservableProperty] SeriesResultsViewModel chartResultResearchValueNoise = new();
    /// <summary>
    /// Builds the result table columns and wires import, export and clearing. Rows are sorted by
    /// high frequency and then by tone, so the measurements of each frequency stay together.
    /// </summary>
    public ResearchFSTEKViewModel() : base()
    {
        ResearchFrequences = new List<double>();
        IsVisibleCountDangerousFrequencies = false;

        ChartResultResearchValueSignalNoise = new("Сигнал", TypeVerticalAxis.Y, Colors.SteelBlue);
        ChartResultResearchValueNoise = new("Шум", TypeVerticalAxis.Y, Colors.Green);
        ChartsResultsResearch = new() { ChartResultResearchValueSignalNoise, ChartResultResearchValueNoise };

        TableResult = new TableDataViewModel();

        // The HF column holds MHz, while the rest of the class uses Hz.
        Column_F_HF = TableResult.AddColumn("fMHz");
        Column_F_HF.SetBodyName("F");
        Column_F_HF.SetSuffixName("МГц");

        Column_F_LF = TableResult.AddColumn("FHz", "f, Гц");

        Column_Carrier = TableResult.AddColumn(TagColumn_Carrier);
        Column_Carrier.SetColor(ColorCarrier);
        Column_Carrier.SetPrefixName("U");
        Column_Carrier.SetBodyName("нес");
        Column_Carrier.SetSuffixName("");

        Column_S_N = TableResult.AddColumn(TagColumn_S_N);
        Column_S_N.SetColor(ColorSignalAndNoise);
        Column_S_N.SetPrefixName("U");
        Column_S_N.SetBodyName("с+ш");
        Column_S_N.SetSuffixName("");

        Column_N = TableResult.AddColumn(TagColumn_N);
        Column_N.SetColor(ColorNoise);
        Column_N.SetPrefixName("U");
        Column_N.SetBodyName("ш");
        Column_N.SetSuffixName("");

        Column_SNR = TableResult.AddColumn(TagColumn_SNR);
        Column_SNR.SetColor(ColorSNR);
        Column_SNR.SetPrefixName("U");
        // The ratio column header is built from its parts; for example, prefix U and suffix дБ
        // give Uc/Uш, дБ.
        Column_SNR.UpdateName = (prefix, _, suffix) => prefix + "c/" + prefix + "ш, " + suffix;
        Column_SNR.SetSuffixName("дБ");

        Column_GEN = TableResult.AddColumn(TagColumn_Gen, "Pген. дБ(мВт)");

        // Any clear of the table also empties all charts through Clear.
        TableResult.Clear += () => Clear();

        // After an import, the charts are rebuilt from the table.
        TableResult.EndDataImport = () => TableToCharts();


        TableResult.ResetExtensions();

        TableResult.AddExportXml("rfstek");
        TableResult.AddImportXml("rfstek");
        // Detection results can be imported too: LoadDetectionFile turns them into a list of
        // frequencies to research.
        TableResult.ExtensionsImport.Add(new ExtensionImport("dfstek", LoadDetectionFile));


        //устанавливаем сортировку
        Column_F_HF.SortDirection = ListSortDirection.Ascending;
        Column_F_HF.SortIndex = 1;

        Column_F_LF.IsVisible = true;
        Column_F_LF.SortDirection = ListSortDirection.Ascending;
        Column_F_LF.SortIndex = 2;

        TableResult.GroupCount = 1;

        TableResult.AllowEditableRow = true;

        // Reset also empties ResearchFrequences before the base reset runs.
        Reset();
    }

    /// <summary>
    /// Drops the research frequency list, so a new run starts from whatever CheckIsRunAutoSet
    /// gathers.
    /// </summary>
    public override void Reset()
    {
        ResearchFrequences = new List<double>();
        base.Reset();
    }

    /// <summary>
    /// Reads a detection XML file, asks for a threshold and returns a one-column table of the
    /// frequencies, in MHz, whose SNR passes it. It returns null when the XML cannot be read, holds
    /// no table, or the threshold dialog is not confirmed. CountAllFrequencies is set to the number
    /// of frequencies kept.
    /// </summary>
    public virtual async Task<DataTable?> LoadDetectionFile(FileStream path)
    {
        DataSet dataSet = new DataSet();
        try
        {
            dataSet.ReadXml(path);
        }
        catch
        {
            return null;
        }
        if (dataSet.Tables.Count == 0)
        {
            return null;
        }

        //получаем порог обнаружения
        var (isRun, limit) = await ShowPanelSetLimitDetection();
        if (!isRun)
        {
            return null;
        }

        var dt = new DataTable();
        var freqs = LoadDataDetection(dataSet.Tables[0], limit, "f", TagColumn_SNR);
        CountAllFrequencies = freqs.Count;
        foreach (var item in freqs)
        {
            int row = dt.Rows.Count;
            dt.Rows.Add();
            // LoadDataDetection returns Hz, so 12500000 is written as 12.5 in the first column.
            dt.SetTextCell(0, row, item / 1E+06);
        }
        return dt;
    }

    /// <summary>
    /// Fills the table with detection frequencies given in Hz, one row each, written to the HF
    /// column as MHz; for example, 433920000 becomes 433.92. Every handler of TableResult.Clear
    /// runs first, including this class's Clear of the charts.
    /// </summary>
    public void SetDataDetection(List<double> freqs)
    {
        CountAllFrequencies = freqs.Count;
        TableResult.Clear.Invoke();
        TableResult.IsEditing = true;
        foreach (var item in freqs)
        {
            int row = TableResult.Rows.Count;
            TableResult.Rows.Add();
            TableResult.SetValueCell(Column_F_HF, row, item / 1E+06);
        }
        TableResult.IsEditing = false;
        TableResult.Update();
    }

    /// <summary>
    /// Возвращает частоты для исследования из таблицы данных обнаружения    
    /// </summary>
    /// <param name="dataTable"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    public static List<double> LoadDataDetection(DataTable dataTable, double limit, string tagFreq, string tagSNR) /// возвращает частоты для исследования
    {
        // Each row is scanned by column name, and if a name appears twice the later column wins.
        // Example with limit 3: f 12.5 with SNR 6 adds 12500000; SNR 2 or a missing SNR skips the
        // row; an SNR equal to the limit is kept.
        List<double> freqs = new();
        for (int row = 0; row < dataTable.Rows.Count; row++)
        {
            double? valFreq = null;
            double? valSNR = null;
            for (int col = 0; col < dataTable.Columns.Count; col++)
            {
                if (dataTable.Columns[col].ColumnName == tagFreq)
                {
                    // A value written as "12.5" or "12,5" reads as 12.5 under any culture.
                    if (dataTable.Rows[row].ItemArray[col].ToString().ValueToDouble(out var v))
                    {
                        valFreq = v;
                    }
                }
                else if (dataTable.Columns[col].ColumnName == tagSNR)
                {
                    if (dataTable.Rows[row].ItemArray[col].ToString().ValueToDouble(out var v))
                    {
                        valSNR = v;
                    }
                }
            }
            //если есть значения и проходит по уровню обнаружения
            if (valFreq.HasValue && valSNR.HasValue && valSNR >= limit)
            {
                freqs.Add(valFreq.Value * 1E+06);
            }
        }
        return freqs;
    }

    /// <summary>
    /// Opens the custom tone list in an editor that works on a copy. On OK, the contents of
    /// CustomListLF are replaced in place, copied into ListLF when the custom type is active, and
    /// passed to SaveListLF. Cancel leaves every list as it was.
    /// </summary>
    [RelayCommand]
    private async Task OpenCustomListLF()
    {
        var panel = new FrequencyList()
        {
            Width = 300,
            Height = 400,
            ShowUnits = false,
            SelectedIndexUnit = 0
        };
        panel.ListFrequencies = new ObservableCollection<double>();
        foreach (var item in CustomListLF)
        {
            panel.ListFrequencies.Add(item);
        }

        var isRun = await MessageBoxWindow.ShowPanel(panel, "Список частот", TypeButtonsMessageBox.OkCancel);
        if (isRun)
        {
            CustomListLF.Clear();
            foreach (var item in panel.ListFrequencies)
            {
                CustomListLF.Add(item);
            }
            if (TypeListLF.Item1 == TypeListFreuencyLF.Custom)
            {
                ListLF.Clear();
                foreach (var item in CustomListLF)
                {
                    ListLF.Add(item);
                }
            }
            SaveListLF?.Invoke(CustomListLF);
        }
    }

    /// <summary>
    /// Asks for confirmation only when the table has rows, then blanks the measurements while
    /// keeping one row per high frequency.
    /// </summary>
    [RelayCommand]
    private async Task ClearDataResearch()
    {
        if (TableResult.Rows.Count > 0)
        {
            if (!await MethodHFViewModel.ShowMessageClearData())
            {
                return;
            }
            ClearDataWithoutDetection();            
        }
    }

    /// <summary>
    /// Returns whether the threshold dialog was confirmed, together with the threshold entered; an
    /// unconfirmed dialog gives (false, 0).
    /// </summary>
    public async Task<(bool, double)> ShowPanelSetLimitDetection()
    {
        var panelLimit = new MessageLimitDetection();
        var isRun = await MessageBoxWindow.ShowPanel(panelLimit, "Порог обнаружения", TypeButtonsMessageBox.Ok);
        if (!isRun)
        {
            return (isRun, 0);
        }
        return (isRun, panelLimit.Limit);
    }

    /// <summary>
    /// Collects the research frequencies before an automatic run, returning false to cancel it.
    /// Each distinct HF value counts once, converted to Hz; for example, rows of 100, 100 and 200
    /// MHz give [1E+08, 2E+08] with start 1E+08 and stop 2E+08. The clear-data prompt appears at
    /// most once, at the first row that already holds a signal-plus-noise value, and declining it
    /// cancels the run.
    /// </summary>
    public override async Task<bool> CheckIsRunAutoSet()
    {
        double start = double.MaxValue;
        double stop = double.MinValue;

        ResearchFrequences.Clear();
        if (TableResult.Rows.Count > 0)
        {
            bool isFoundData = false;
            for (int row = 0; row < TableResult.Rows.Count; row++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, row, out var val))
                {
                    if (!isFoundData && TableResult.GetValueCellDouble(Column_S_N, row, out _))
                    {
                        isFoundData = true;
                        if (!await MethodHFViewModel.ShowMessageClearData())
                        {
                            return false;
                        }
                    }
                    val = (val * 1000000);
                    if (!ResearchFrequences.Contains(val))
                    {
                        ResearchFrequences.Add(val);
                        if (val < start)
                        {
                            start = val;
                        }
                        if (val > stop)
                        {
                            stop = val;
                        }
                    }
                }
            }
            StartFrequencyDetection = start;
            StopFrequencyDetection = stop;
        }
        CountAllFrequencies = ResearchFrequences.Count;
        if (ResearchFrequences.Count == 0)
        {
            await MessageBoxWindow.ShowError("В таблице нет данных для исследования!");
            return false;
        }
        // Sorted so the run visits frequencies in ascending order. The table is then reduced to
        // one blank row per frequency, for UpdateChartsAndTable to fill.
        ResearchFrequences.Sort();
        ClearDataWithoutDetection();
        return true;
    }


    /// <summary>
    /// Keeps the first row of each high frequency with all measured cells emptied, and removes
    /// later rows of the same frequency as well as rows without one. For example, rows of 100 MHz
    /// at 1000 Hz, 100 MHz at 2000 Hz and a blank row leave a single 100 MHz row. The emptied LF
    /// cell marks that row as the slot UpdateChartsAndTable fills first.
    /// </summary>
    public virtual void ClearDataWithoutDetection()
    {
        TableResult.IsEditing = true;
        var freqsHF = new List<double>();
        for (int row = 0; row < TableResult.Rows.Count; row++)
        {
            if (TableResult.GetValueCellDouble(Column_F_HF, row, out var val))
            {
                val = val * 1000000;
                if (freqsHF.Contains(val))
                {
                    TableResult.Rows.RemoveAt(row);
                    // Steps back after a removal so the row that moved into this index is not
                    // skipped.
                    row--;
                }
                else
                {
                    freqsHF.Add(val);
                    TableResult.SetValueCell(Column_Carrier, row, null);
                    TableResult.SetValueCell(Column_S_N, row, null);
                    TableResult.SetValueCell(Column_N, row, null);
                    TableResult.SetValueCell(Column_F_LF, row, null);
                    TableResult.SetValueCell(Column_SNR, row, null);
                    TableResult.SetValueCell(Column_GEN, row, null);
                }
            }
            else
            {
                TableResult.Rows.RemoveAt(row);
                row--;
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


    /// <summary>
    /// Clears only the charts; table rows are not touched here.
    /// </summary>
    public override void Clear()
    {
        ChartResultValueCarrier.Clear();
        ChartResultValueSignalNoise.Clear();
        ChartResultValueNoise.Clear();
        ChartResultValueSNR.Clear();
        ChartResultResearchValueSignalNoise.Clear();
        ChartResultResearchValueNoise.Clear();
    }

    /// <summary>
    /// Total steps are frequencies times tones; for example, 5 frequencies with 31 tones give 155.
    /// </summary>
    public override void UpdateFullProgress()
    {
        FullProgress = ResearchFrequences.Count * ListLF.Count;
    }

    public override void UpdateCurrentProgress()
    {
        // Example: frequency index 2 and tone index 4 with 31 tones give 2 * 31 + 4 = 66.
        CurrentProgress = IndexResearchFrequency * ListLF.Count + IndexListLF;
        UpdateTimeProgress();
    }


    /// <summary>
    /// Outside an automatic run, rebuilds the tone response charts from the table rows whose HF,
    /// converted to Hz, exactly equals the marker position. Rows missing any of the four values are
    /// ignored.
    /// </summary>
    public override void UpdatedPositionMarker()
    {
        if (!IsAutoSet)
        {
            base.UpdatedPositionMarker();

            ChartResultResearchValueSignalNoise.Clear();
            ChartResultResearchValueNoise.Clear();

            for (int i = 0; i < TableResult.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out var freqHF) &&
                    TableResult.GetValueCellDouble(Column_F_LF, i, out var freqLF) &&
                    TableResult.GetValueCellDouble(Column_S_N, i, out var valSignalNoise) &&
                    TableResult.GetValueCellDouble(Column_N, i, out var valNoise))
                {
                    freqHF *= 1000000;
                    CurrentFrequencyLF = freqLF;
                    if (freqHF == PositionMarkerOnChartResult)
                    {
                        ChartResultResearchValueSignalNoise.Add(CurrentFrequencyLF, valSignalNoise);
                        ChartResultResearchValueNoise.Add(CurrentFrequencyLF, valNoise);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes the current measurement into the table and appends it to the tone response charts.
    /// The target row is the blank slot of the current high frequency if one exists. Otherwise a
    /// new row is inserted right after that frequency's group, at the first following row with a
    /// different HF, or appended when the group is last or absent. For example, rows of 100, 100
    /// and 200 MHz, all with tones, and a current 100 MHz put the new row at index 2.
    /// </summary>
    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        int ind = -1;
        bool isEqual = false;
        TableResult.IsEditing = true;
        for (int i = 0; i < TableResult.Rows.Count; i++)
        {
            if (TableResult.GetValueCellDouble(Column_F_HF, i, out double val))
            {
                if (val * 1000000 == CurrentFrequencyHF)
                {
                    isEqual = true;
                    if (!TableResult.GetValueCellDouble(Column_F_LF, i, out _))
                    {
                        ind = i;
                        break;
                    }
                    continue;
                }
                if (isEqual)
                {
                    // The row created by Add is taken off the end and put back at index i, which
                    // places it before the rows of the next frequency.
                    var newRow = TableResult.Rows.Add();
                    TableResult.Rows.RemoveAt(TableResult.Rows.Count - 1);
                    TableResult.Rows.InsertAt(newRow, i);
                    ind = i;
                    break;
                }
            }
        }
        if (ind == -1)
        {
            ind = TableResult.Rows.Count;
            TableResult.Rows.Add();
        }

        TableResult.SetValueCell(Column_F_HF, ind, CurrentFrequencyHF / 1000000);
        TableResult.SetValueCell(Column_F_LF, ind, CurrentFrequencyLF);
        if (isAddDataCarrier)
        {
            TableResult.SetValueCell(Column_Carrier, ind, ValueCarrier);
        }
        TableResult.SetValueCell(Column_S_N, ind, ValueSignalAndNoise);
        TableResult.SetValueCell(Column_N, ind, ValueNoise);
        TableResult.SetValueCell(Column_SNR, ind, ValueSNR);
        // The level is taken only when an HF generator is chosen; if the manager then has none
        // selected the cell gets null, and without a chosen HF generator it gets 0.
        TableResult.SetValueCell(Column_GEN, ind, GeneratorHFInfo.IsSelected ? App.ManagerGenerators.Selected?.Level : 0);


        TableResult.IsEditing = false;
        TableResult.Update();

        ChartResultResearchValueSignalNoise.Add(CurrentFrequencyLF, ValueSignalAndNoise);
        ChartResultResearchValueNoise.Add(CurrentFrequencyLF, ValueNoise);
    }

    /// <summary>
    /// Stops a running measurement and, except for the custom type, rebuilds ListLF as a new list
    /// from the octave table of TypeListLF. It restarts only if it was running before.
    /// </summary>
    public override async Task UpdateAsync()
    {
        var wasRunning = IsRun;
        await StopAsync();

        switch (TypeListLF.Item1)
        {
            case TypeListFreuencyLF.Octave_1_1:
                ListLF = Enumerable.ToList(ToolsMethodHF.OctaveListLF.Octave_1_1);
                break;
            case TypeListFreuencyLF.Octave_1_3:
                ListLF = Enumerable.ToList(ToolsMethodHF.OctaveListLF.Octave_1_3);
                break;
            case TypeListFreuencyLF.Octave_1_6:
                ListLF = Enumerable.ToList(ToolsMethodHF.OctaveListLF.Octave_1_6);
                break;
            case TypeListFreuencyLF.Octave_1_12:
                ListLF = Enumerable.ToList(ToolsMethodHF.OctaveListLF.Octave_1_12);
                break;
            case TypeListFreuencyLF.Octave_1_24:
                ListLF = Enumerable.ToList(ToolsMethodHF.OctaveListLF.Octave_1_24);
                break;
            case TypeListFreuencyLF.Custom:
                // The custom list is copied into ListLF by OnTypeListLFChanged and
                // OpenCustomListLF, so it is left as it is here.
                break;
        }
        if (wasRunning)
        {
            await StartAsync();
        }
    }

    /// <summary>
    /// Назначает следующие частоты для исследования при автонастройке
    /// </summary>
    public override void SetNextFrequencies()
    {
        // Advances the tone first, and the frequency only after the last tone. With three tones
        // the tone index goes 1, then 2, then 3 wraps to 0 while the frequency index moves on.
        // Past the last frequency, CurrentFrequencyHF stays as it is and CheckStop stops the run.
        // With no research frequencies, the tone index keeps growing until CheckStop sees it past
        // ListLF.
        if (IsAutoSet)
        {
            IndexListLF++;
            if (IndexListLF < ListLF.Count)
            {
                CurrentFrequencyLF = ListLF[IndexListLF];
                return;
            }

            if (ResearchFrequences.Count > 0)
            {
                IndexListLF = 0;
                // With an empty tone list the start tone of UpdateStartSetting stays.
                if (ListLF.Count > 0)
                {
                    CurrentFrequencyLF = ListLF[IndexListLF];
                }

                IndexResearchFrequency++;
                if (IndexResearchFrequency < ResearchFrequences.Count)
                {
                    CurrentFrequencyHF = ResearchFrequences[IndexResearchFrequency];
                    // The charts hold one frequency's tone response, so they start empty for the
                    // new frequency.
                    ChartResultResearchValueSignalNoise.Clear();
                    ChartResultResearchValueNoise.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Returns the tone to the one saved before the automatic run and, when the LF generator is
    /// used, retunes the generator to it.
    /// </summary>
    public override void UpdateSettingsAfterStopAuto()
    {       
        CurrentFrequencyLF = DetectionFrequencyLF;
        if (IsUsingGeneratorLF && App.ManagerAudio.SelectedGenerator != null)
        {
            App.ManagerAudio.SelectedGenerator.Frequency = CurrentFrequencyLF;
        }
    }

    /// <summary>
    /// In an automatic run, both indices restart at zero and the first frequency and first tone are
    /// taken, falling back to the analyser centre, the LF generator frequency or 1025 Hz. In manual
    /// mode the frequencies follow the selected devices, and the tone is saved in
    /// DetectionFrequencyLF so it can be restored after a run.
    /// </summary>
    public override void UpdateStartSetting()
    {
        if (IsAutoSet)
        {
            IndexResearchFrequency = 0;
            IndexListLF = 0;
            if (ResearchFrequences.Count > 0)
            {
                CurrentFrequencyHF = ResearchFrequences[0];
            }
            else if (Analysers.Selected != null)
            {
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            }

            if (ListLF.Count > 0)
            {
                CurrentFrequencyLF = ListLF[0];
            }
            else if (App.ManagerAudio.SelectedGenerator != null)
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
            if (Analysers.Selected != null)            
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;

            if (App.ManagerAudio.SelectedGenerator != null)
                CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
            else
                CurrentFrequencyLF = 1025;

            DetectionFrequencyLF = CurrentFrequencyLF;
        }
    }

    /// <summary>
    /// Requires a selected analyser. Its IsLog flag is passed with both measurements to
    /// CalculateValuesResearch, whose results become the signal, noise and ratio values.
    /// </summary>
    public override void CalculateValues(MethodHFViewModel.Measurement measureSignalAndNoise, MethodHFViewModel.Measurement measureNoise)
    {
        var isLog = Analysers.Selected!.IsLog;
        CalculateValuesResearch(measureSignalAndNoise, measureNoise, isLog, out var signalAndNoise, out var noise, out var snr);
        ValueSignalAndNoise = signalAndNoise;
        ValueNoise = noise;
        ValueSNR = snr;
    }

    /// <summary>
    /// Returns false and starts StopAutoAsync without awaiting it once the frequency index passes
    /// the research list, or, when that list is empty, once the tone index passes ListLF.
    /// </summary>
    public override bool CheckStop()
    {        
        if (ResearchFrequences.Count > 0)
        {
            if (IndexResearchFrequency >= ResearchFrequences.Count)
            {
                StopAutoAsync();
                return false;
            }
        }        
        else if (IndexListLF >= ListLF.Count)
        {
            StopAutoAsync();
            return false;
        }

        return true;
    }

    /// <summary>
    /// For the custom type, sets IsCustomListLF and copies CustomListLF into ListLF. UpdateAsync
    /// then reloads any octave list and restarts a running measurement.
    /// </summary>
    async partial void OnTypeListLFChanged(Tuple<TypeListFreuencyLF, string> oldValue, Tuple<TypeListFreuencyLF, string> newValue)
    {
        if (newValue.Item1 == TypeListFreuencyLF.Custom)
        {
            IsCustomListLF = true;
            ListLF.Clear();
            foreach (var item in CustomListLF)
            {
                ListLF.Add(item);
            }
        }
        else
        {
            IsCustomListLF = false;
        }
        await UpdateAsync();
    }

    /// <summary>
    /// As soon as a save callback is assigned, a non-empty custom list is handed to it.
    /// </summary>
    partial void OnSaveListLFChanged(Action<List<double>> value)
    {
        if (CustomListLF.Count > 0)
        {
            SaveListLF?.Invoke(CustomListLF);
        }
    }

    /// <summary>
    /// Assigning a loader loads the custom list at once, and CustomListLF becomes the returned list
    /// object itself. A null loader is ignored.
    /// </summary>
    partial void OnLoadListLFChanged(Func<List<double>> value)
    {
        if (value == null) return;
        CustomListLF = value();
    }
}

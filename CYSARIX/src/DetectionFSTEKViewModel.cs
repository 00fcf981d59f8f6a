using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using MathNet.Numerics;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using ParnasData;
using ParnasPeripheralDevices;

namespace CYSARIX;

/// <summary>
/// Класс, отвечающий за логику окна обнаружения и ФСТЭК
/// </summary>
public partial class DetectionFSTEKViewModel : MethodHFViewModel
{
    #region ApplicationSettings

    #region PerformanceMeasurements

    /// <summary>
    /// Можно ли автоматически масштабировать ось Ox на графиках результатов
    /// </summary>
    [ObservableProperty]
    private bool isAutoScaleXChartsResults;

    /// <summary>
    /// Видна ли панель "Настройки обнаружения"
    /// </summary>
    [ObservableProperty]
    private bool isVisibleSettingsDetection = true;

    /// <summary>
    /// Доступно ли изменения начальной частоты
    /// </summary>
    [ObservableProperty]
    private bool isAvailableStartFrequencyDetection = true;

    /// <summary>
    /// Начальная частота обнаружения
    /// </summary>
    [ObservableProperty]
    private double startFrequencyDetection = 1e6;

    /// <summary>
    /// Доступно ли изменения конечной частоты
    /// </summary>
    [ObservableProperty]
    private bool isAvailableStopFrequencyDetection = true;

    /// <summary>
    /// Конечная частота обнаружения
    /// </summary>
    [ObservableProperty]
    private double stopFrequencyDetection = 1e6;

    /// <summary>
    /// Минимальная конечная (начальная) частота обнаружения
    /// </summary>
    [ObservableProperty]
    private double frequencyDetectionMinimum;

    /// <summary>
    /// Максимальная конечная (начальная) частота обнаружения
    /// </summary>
    [ObservableProperty]
    private double frequencyDetectionMaximum = 1e8;

    /// <summary>
    /// Шаг начальной частоты обнаружения
    /// </summary>
    [ObservableProperty]
    private double stepFrequencyDetection = 1e6;

    /// <summary>
    /// Минимальный шаг начальной частоты обнаружения
    /// </summary>
    [ObservableProperty]
    private double stepFrequencyDetectionMinimum;

    /// <summary>
    /// Максимальный шаг начальной частоты обнаружения
    /// </summary>
    [ObservableProperty]
    private double stepFrequencyDetectionMaximum = 1e8;

    /// <summary>
    /// Используется ли автоматический/ручной шаг начальной частоты обнаружения
    /// </summary>
    [ObservableProperty]
    private bool isAutoStep = true;

    // Путь до xml файла с настройками обнаружения опасных частот
    private string pathSaveSettingsSteps;

    /// <summary>
    /// Параметры (шагов обнаружения) обнаружения опасных частот в различных диапазонах
    /// </summary>
    [ObservableProperty]
    private SettingsStepsViewModel settingsSteps;

    /// <summary>
    /// Доступно ли настройка шага обнаружения
    /// </summary>
    [ObservableProperty]
    private bool isAvailableStepFrequencyDetection = true;
    #endregion

    #endregion

    #region FstekPanel

    /// <summary>
    /// Данные для перехода в режим исследования
    /// </summary>
    [ObservableProperty]
    private List<double> dataToResearch = [];

    /// <summary>
    /// Видна ли панель с выбором частот
    /// </summary>
    [ObservableProperty]
    private bool isVisibleFilterWarning = true;

    /// <summary>
    /// Действие, выполняемое при переходе в режим исследования
    /// </summary>
    public Func<Task> ToResearch;

    #endregion

    /// <summary>
    /// Расширение файла с результатами обнаружений
    /// </summary>
    public const string ExtensionDetection = "d";

    /// <summary>
    /// Расширение файла с результатами ФСТЭК
    /// </summary>
    public const string ExtensionFSTEK = "fstek";

    /// <summary>
    /// Имя колонки таблицы, отвечающей за высокую частоту
    /// </summary>
    public const string TagColumn_F_HF = "f";

    /// <summary>
    /// Имя колонки таблицы, отвечающей за низкую частоту
    /// </summary>
    public const string TagColumn_F_LF = "F";

    /// <summary>
    /// Имя колонки таблицы, отвечающей за уровень кончной агрузки
    /// </summary>
    public const string TagColumn_Carrier = "Pнес";

    /// <summary>
    /// Имя колонки таблицы, отвечающей за уровень сигнала и шума
    /// </summary>
    public const string TagColumn_S_N = "Pс+ш";

    /// <summary>
    /// Имя колонки таблицы, отвечающей за уровень шум
    /// </summary>
    public const string TagColumn_N = "Pш";

    // Имя колонки таблицы, отвечающей за отношения сигнал-шум
    public const string TagColumn_SNR = "Pс/Pш";

    /// <summary>
    /// Имя колонки таблицы, отвечающей за уровень генератора
    /// </summary>
    public const string TagColumn_Gen = "Pген.";

    /// <summary>
    /// Открыть настройки обнаружения
    /// </summary>
    [RelayCommand]
    private async Task OpenSettingsSteps()
    {
        await EditSettingsSteps();
    }

    /// <summary>
    /// Редактирование списка шагов для различных частот
    /// </summary>
    /// <returns></returns>
    protected virtual async Task EditSettingsSteps()
    {
        var view = new SettingsStepsView
        {
            DataContext = SettingsSteps
        };
        await MessageBoxWindow.ShowPanel(view, "Списко частот", TypeButtonsMessageBox.Ok, 700d, 300d);
        // Settings are saved whenever the panel closes, since it only offers an OK button.
        SaveSettingsSteps();
    }

    /// <summary>
    /// Сохранить список шагов на диск
    /// </summary>
    public void SaveSettingsSteps()
    {
        // Without a path set by SetPathSaveSettingsSteps nothing is written.
        if (pathSaveSettingsSteps == null)
        {
            return;
        }
        // FileMode.Create overwrites the whole file, so the saved table always replaces the
        // previous one.
        var fileStream = FileTools.OpenFileStream(pathSaveSettingsSteps, FileMode.Create);
        if (fileStream != null)
        {
            SettingsSteps.Table.SaveXmlData(fileStream);
        }
        fileStream?.Close();
    }

    /// <summary>
    /// Загрузить список шагов с диска
    /// </summary>
    public void LoadSettingsSteps()
    {
        if (pathSaveSettingsSteps == null)
        {
            return;
        }
        var fileStream = FileTools.OpenFileStream(pathSaveSettingsSteps, FileMode.Open);
        if (fileStream != null)
        {
            SettingsSteps.Table.LoadXmlData(fileStream);
        }

        // Rows without a start frequency are dropped after loading; the index is stepped back
        // after RemoveAt so the row that moves into the freed slot is still checked.
        for (var i = 0; i < SettingsSteps.Table.Rows.Count; i++)
        {
            if (SettingsSteps.Table.GetValueCellDouble(SettingsSteps.ColumnStartFrequency, i) == null)
            {
                SettingsSteps.Table.Rows.RemoveAt(i);
                i--;
            }
        }
        // The stream is closed only after the cleanup loop, which reads the table, not the file;
        // the null check lets a missing file leave the table unchanged.
        fileStream?.Close();
    }

    /// <summary>
    /// Задать путь, по которому сохраняются (загружаются) настройки расчета шага обнаружения
    /// </summary>
    /// <param name="path"></param>
    public void SetPathSaveSettingsSteps(string path)
    {
        pathSaveSettingsSteps = path;
        // Setting the path loads at once, so the step table reflects the file before any sweep
        // uses GetStep.
        LoadSettingsSteps();
    }

    /// <summary>
    /// Перейти в режим исследования
    /// </summary>
    [RelayCommand]
    private async Task ToResearchClick()
    {
        if (await IsEnableResearch() && ToResearch != null)
        {
            await ToResearch();
        }
    }

    /// <summary>
    /// При изменении начальной частоты обнаружения обновить данные
    /// </summary>
    async partial void OnStartFrequencyDetectionChanging(double oldValue, double newValue)
    {
        // The Changing hook runs before the new value is stored, so UpdateAsync sees the old start
        // frequency. Changes made while the field is locked do not trigger an update.
        if (oldValue != newValue && IsAvailableStartFrequencyDetection)
        {
            await UpdateAsync();
        }
    }

    /// <summary>
    /// При изменении конечной частоты обнаружения обновить данные
    /// </summary>
    async partial void OnStopFrequencyDetectionChanging(double oldValue, double newValue)
    {
        if (oldValue != newValue && IsAvailableStopFrequencyDetection)
        {
            await UpdateAsync();
        }
    }

    public DetectionFSTEKViewModel()
    {
        SettingsSteps = new SettingsStepsViewModel();

        TableResult = new TableDataViewModel();
        Column_F_HF = TableResult.AddColumn(TagColumn_F_HF);
        Column_F_HF.SetBodyName("F");
        Column_F_HF.SetSuffixName("МГц");

        Column_F_LF = TableResult.AddColumn(TagColumn_F_LF, "f, Гц");
        Column_F_LF.IsVisible = false;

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
        // The SNR title uses the prefix twice, e.g. "Uc/Uш, дБ"; its suffix stays dB when units
        // change.
        Column_SNR.UpdateName = (prefix, _, suffix) => prefix + "c/" + prefix + "ш, " + suffix;
        Column_SNR.SetSuffixName("дБ");

        // FilterWarning is attached to the result table so the warning panel can limit rows shown.
        TableResult.Filters.Add(FilterWarning);

        TableResult.CellClicks.Add(new CellClick(ClickCarrierInTable));

        TableResult.Clear += () => Clear();
        // After an import the charts are rebuilt from the table, so the charts always follow the
        // imported rows.
        TableResult.EndDataImport = TableToCharts;
        TableResult.ResetExtensions();
        // Import and export use the extension "d" followed by ExtensionFSTEK.
        TableResult.AddImportXml($"d{ExtensionFSTEK}", 0);
        TableResult.AddExportXml($"d{ExtensionFSTEK}", 0);
    }

    /// <summary>
    /// Можно ли перейти в режим исследования
    /// </summary>
    /// <returns></returns>
    public virtual async Task<bool> IsEnableResearch()
    {
        if (TableResult.Rows.Count == 0)
        {
            return false;
        }

        // The frequency list is filled before the confirmation, so DataToResearch holds the
        // candidates even if the user then declines.
        DataToResearch = GetFrequenciesToResearch();

        if (DataToResearch.Count == 0)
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
    /// Показать сообщения о том что не найдены опасные частоты
    /// </summary>
    /// <returns></returns>
    public async Task ShowMessageNoFoundFrequenciesToResearch()
    {
        await MessageBoxWindow.ShowInfo("Опасных частот не обнаружено!");
    }

    /// <summary>
    /// Есть ли сообщения о подтверждение "Переход в режим исследования"
    /// </summary>
    /// <returns></returns>
    public async Task<bool> ShowMessageToResearch()
    {
        // The question is only asked when the table has rows; an empty table returns false without
        // a prompt.
        return TableResult.Rows.Count > 0 && await MessageBoxWindow.ShowQuestion("Вы уверены что хотете выйти из режима поиска опасных частот?\n" +
                                              "Все результаты измерений будут потеряны!\n" +
                                              "В режим \"Исследования\" будет перенесен только список\n" +
                                              "опасных частот.", "");
    }

    /// <summary>
    /// Задать начальные параметры перед запуском обнаружения
    /// </summary>
    public override void Reset()
    {
        CountDangerousFrequencies = 0;
        FilterWarningIsEnabled = false;
        if (Analysers.Selected != null)
        {
            FrequencyDetectionMinimum = Analysers.Selected.FrequencyMinimum;
            FrequencyDetectionMaximum = Analysers.Selected.FrequencyMaximum;
        }
        WaitTimeProgress = TimeSpan.Zero;
        CurrentTimeProgress = TimeSpan.Zero;
        FullTimeProgress = TimeSpan.Zero;
        CountDangerousFrequencies = 0;
        // The danger threshold is reset to 10; rows with SNR at or above Limit count as dangerous
        // frequencies.
        Limit = 10;

        // The base reset runs last, after the detection-specific fields are cleared.
        base.Reset();
    }

    /// <summary>
    /// Корректно настроен ли коммутатор
    /// </summary>
    /// <returns></returns>
    public virtual bool CheckCorrectSwitch()
    {
        // если коммутатор не в автоматическом режиме
        if (App.ManagerSwitches.SelectedModeControl.Type != TypeModeControlSwitch.Types.Auto)
        {
            return true;
        }

        if (App.ManagerSwitches.SelectedFromInput == null)
        {
            return false;
        }

        if (IsUsingGeneratorHF && GeneratorHFInfo.IsSelected && App.ManagerSwitches.SelectedFromOutput == null)
        {
            return false;
        }

        // Определеям минимальную и максимальную частоту среди вcех схем на входе коммутатора
        // что бы сравнить с частотами обнаружения
        var minFrequency = double.MaxValue;
        // The MaxValue/MinValue sentinels stay in place if no range matches the measuring tool
        // type or has InputOutput set; that case is rejected below.
        var maxFrequency = double.MinValue;
        foreach (var range in App.ManagerSwitches.SelectedFromInput.Ranges)
        {
            if (range.TypeToolMeasure.Type == App.ManagerSwitches.SelectedInputTypeToolMeasure.Type && range.InputOutput != null)
            {
                if (minFrequency > range.FrequencyStart)
                {
                    minFrequency = range.FrequencyStart;
                }
                if (maxFrequency < range.FrequencyStop)
                {
                    maxFrequency = range.FrequencyStop;
                }
            }
        }

        if (minFrequency == double.MaxValue)
        {
            return false;
        }
        if (maxFrequency == double.MinValue)
        {
            return false;
        }


        // The combined input ranges must cover the whole sweep from start to stop.
        if (minFrequency > StartFrequencyDetection)
        {
            return false;
        }

        if (maxFrequency < StopFrequencyDetection)
        {
            return false;
        }

        // Проверяем выбранные настройки на выходе коммутатора, если
        // подключен и используется генератор ВЧ
        if (IsUsingGeneratorHF && GeneratorHFInfo.IsSelected)
        {
            // Определеям минимальную и максимальную частоту среди вcех схем на выходе коммутатора
            // что бы сравнить с частотами обнаружения
            minFrequency = double.MaxValue;
            maxFrequency = double.MinValue;
            foreach (var range in App.ManagerSwitches.SelectedFromOutput.Ranges)
            {
                if (range.TypeToolMeasure.Type == App.ManagerSwitches.SelectedOutputTypeToolMeasure.Type && range.InputOutput != null)
                {
                    if (minFrequency > range.FrequencyStart)
                    {
                        minFrequency = range.FrequencyStart;
                    }
                    if (maxFrequency < range.FrequencyStop)
                    {
                        maxFrequency = range.FrequencyStop;
                    }
                }
            }

            if (minFrequency == double.MaxValue)
            {
                return false;
            }
            if (maxFrequency == double.MinValue)
            {
                return false;
            }
            if (minFrequency > StartFrequencyDetection)
            {
                return false;
            }
            if (maxFrequency < StopFrequencyDetection)
            {
                return false;
            }
        }

        return true;
    }

    /// <inheritdoc/>
    public override async Task<bool> CheckSwitch()
    {
        if (!CheckCorrectSwitch())
        {
            await MessageBoxWindow.ShowError("Сценарий антенного коммутатора настроен неправильно!");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Обновить имена к колонкам таблицы
    /// </summary>
    public override void UpdateNamesColumns()
    {
        if (Analysers.Selected != null)
        {
            if (Analysers.Selected.UnitMeasure.Item1 == TypeUnitMeasure.dBm ||
                Analysers.Selected.UnitMeasure.Item1 == TypeUnitMeasure.W)
            {
                Column_Carrier.SetPrefixName("P");
                Column_S_N.SetPrefixName("P");
                Column_N.SetPrefixName("P");
                Column_SNR.SetPrefixName("P");
            }
            else
            {
                Column_Carrier.SetPrefixName("U");
                Column_S_N.SetPrefixName("U");
                Column_N.SetPrefixName("U");
                Column_SNR.SetPrefixName("U");
            }

            // SNR keeps its dB suffix; only the level columns take the analyser unit.
            Column_Carrier.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
            Column_S_N.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
            Column_N.SetSuffixName(Analysers.Selected.UnitMeasure.Item2);
        }
    }

    /// <summary>
    /// Получить список опасных частот
    /// </summary>
    /// <returns></returns>
    public virtual List<double> GetFrequenciesToResearch()
    {
        var result = new List<double>();
        for (var i = 0; i < TableResult.DataTable.Rows.Count; i++)
        {
            if (TableResult.GetValueCellDouble(Column_F_HF, i, out var frequency) &&
                TableResult.GetValueCellDouble(Column_SNR, i, out var snr))
            {
                // Table frequencies are stored in MHz and converted back to Hz here; e.g. 12.5
                // becomes 12 500 000.
                frequency *= 1e6;
                if (snr >= Limit)
                {
                    result.Add(frequency);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Загрузить данные из таблицы на графики
    /// </summary>
    public virtual void TableToCharts()
    {
        ChartResultValueCarrier.Clear();
        ChartResultValueSignalNoise.Clear();
        ChartResultValueNoise.Clear();
        ChartResultValueSNR.Clear();

        // IsEditing is held during the rebuild so the table updates once in Update() at the end.
        TableResult.IsEditing = true;

        for (var i = 0; i < TableResult.DataTable.Rows.Count; i++)
        {
            // Rows missing any of the five values are skipped on the charts but stay in the table.
            if (
                TableResult.GetValueCellDouble(Column_F_HF, i, out var frequency) &&
                TableResult.GetValueCellDouble(Column_S_N, i, out var valueSignalAndNoise) &&
                TableResult.GetValueCellDouble(Column_N, i, out var valueNoise) &&
                TableResult.GetValueCellDouble(Column_SNR, i, out var valueSNR) &&
                TableResult.GetValueCellDouble(Column_Carrier, i, out var valueCarrier))
            {
                frequency *= 1e6;
                ChartResultValueCarrier.Add(frequency, valueCarrier);
                ChartResultValueSignalNoise.Add(frequency, valueSignalAndNoise);
                ChartResultValueNoise.Add(frequency, valueNoise);
                ChartResultValueSNR.Add(frequency, valueSNR);
            }
        }

        TableResult.IsEditing = false;
        TableResult.Update();
    }

    /// <summary>
    /// Обновить измеренные данные в таблице и на графиках
    /// </summary>
    public override void UpdateStartSetting()
    {
        if (IsAutoSet)
        {
            CountDangerousFrequencies = 0;
            CurrentFrequencyHF = StartFrequencyDetection;
            if (App.ManagerAudio.SelectedGenerator != null)
            {
                CurrentFrequencyLF = App.ManagerAudio.SelectedGenerator.Frequency;
            }
            else
            {
                // Without a selected audio generator the low frequency falls back to 1025 Hz.
                CurrentFrequencyLF = 1025;
            }
        }
        else
        {
            if (Analysers.Selected != null)
            {
                // In manual mode the marker and current frequency follow the analyser centre
                // frequency.
                PositionMarkerOnChartResult = CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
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
    /// Рассчитать общее прогрес выполнения обнаружения,
    /// сколько будет общих результатов
    /// </summary>
    public override void UpdateFullProgress()
    {
        base.UpdateFullProgress();
        var step = StepFrequencyDetection;
        var curr = StartFrequencyDetection;
        // Counts sweep points the same way SetNextFrequencies advances: in auto-step mode the step
        // is looked up at each point. A zero step from the settings table returns early without
        // setting CountAllFrequencies or StartTimeProgress, which avoids an endless loop; a manual
        // step of zero counts the start point only, which CheckStop ends the sweep after.
        while (curr <= StopFrequencyDetection)
        {
            if (IsAutoStep)
            {
                // Without this check a range not covered by the step table would give step 0 and
                // the loop would never end.
                step = GetStep(curr);
                if (step == 0)
                {
                    return;
                }
            }
            FullProgress++;
            if (step == 0)
            {
                break;
            }
            curr += step;
        }
        CountAllFrequencies = FullProgress;
        StartTimeProgress = DateTime.Now;
    }

    /// <summary>
    /// Получить шаг начальной частоты обнаружения
    /// </summary>
    /// <param name="freq">Текущая начальная частота обнаружения</param>
    /// <returns></returns>
    public virtual double GetStep(double freq)
    {
        return SettingsSteps.GetStep(freq);
    }

    /// <summary>
    /// Иницилизировать значения таблицы для режима исследования
    /// </summary>
    /// <param name="measureSignalAndNoise"></param>
    /// <param name="measureNoise"></param>
    /// <param name="isLog"></param>
    /// <param name="signal"></param>
    /// <param name="noise"></param>
    /// <param name="snr"></param>
    public static void CalculateValuesResearch(Measurement measureSignalAndNoise, Measurement measureNoise,
       bool isLog, out double signal, out double noise, out double snr)
    {
        Measurement measure = new()
        {
            ValueCarrierLeft = GetSignal(measureSignalAndNoise.ValueCarrierLeft, measureNoise.ValueCarrierLeft, isLog),
            ValueCarrierRight = GetSignal(measureSignalAndNoise.ValueCarrierRight, measureNoise.ValueCarrierRight, isLog)
        };
        // The SNR is computed from the noise-clamped signal, but the reported signal is the raw
        // signal+noise reading of the winning carrier, not the clamped value.
        var snrLeft = GetSNR(measure.ValueCarrierLeft, measureNoise.ValueCarrierLeft, isLog);
        var snrRight = GetSNR(measure.ValueCarrierRight, measureNoise.ValueCarrierRight, isLog);
        double[] snrs = [snrLeft, snrRight];
        // The carrier with the largest SNR wins; IndexOf returns the first maximum, so on a tie
        // the left carrier is chosen. The default branch would only run if Max were not found in
        // the array, which cannot happen for a two-element array, but NaN SNRs would still compare
        // through Max.
        switch (snrs.IndexOf(snrs.Max()))
        {
            case 0:
                signal = measureSignalAndNoise.ValueCarrierLeft;
                noise = measureNoise.ValueCarrierLeft;
                snr = snrLeft;
                break;
            case 1:
                signal = measureSignalAndNoise.ValueCarrierRight;
                noise = measureNoise.ValueCarrierRight;
                snr = snrRight;
                break;
            default:
                signal = 0;
                noise = 0;
                snr = 0;
                break;
        }

        signal = isLog ? Math.Round(signal, 2) : signal;
        noise = isLog ? Math.Round(noise, 2) : noise;
        snr = Math.Round(snr, 2);
    }

    /// <summary>
    /// Иницилизировать значения таблицы для режима обнаружения
    /// </summary>
    /// <param name="measureSignalAndNoise"></param>
    /// <param name="measureNoise"></param>
    /// <param name="isLog"></param>
    /// <param name="signal"></param>
    /// <param name="noise"></param>
    /// <param name="snr"></param>
    public static void CalculateValuesDetection(Measurement measureSignalAndNoise, Measurement measureNoise,
       bool isLog, out double signal, out double noise, out double snr)
    {
        Measurement measure = new()
        {
            ValueCarrierLeft = GetSignal(measureSignalAndNoise.ValueCarrierLeft, measureNoise.ValueCarrierLeft, isLog),
            ValueCarrierLeftL10 = GetSignal(measureSignalAndNoise.ValueCarrierLeftL10, measureNoise.ValueCarrierLeftL10, isLog),
            ValueCarrierLeftR10 = GetSignal(measureSignalAndNoise.ValueCarrierLeftR10, measureNoise.ValueCarrierLeftR10, isLog),
            ValueCarrierRight = GetSignal(measureSignalAndNoise.ValueCarrierRight, measureNoise.ValueCarrierRight, isLog),
            ValueCarrierRightL10 = GetSignal(measureSignalAndNoise.ValueCarrierRightL10, measureNoise.ValueCarrierRightL10, isLog),
            ValueCarrierRightR10 = GetSignal(measureSignalAndNoise.ValueCarrierRightR10, measureNoise.ValueCarrierRightR10, isLog)
        };
        // Each SNR is built from the clamped signal, so a reading below noise gives the SNR of
        // signal equal to noise rather than a negative excess.
        var snrLeft = GetSNR(measure.ValueCarrierLeft, measureNoise.ValueCarrierLeft, isLog);
        var snrLeftL10 = GetSNR(measure.ValueCarrierLeftL10, measureNoise.ValueCarrierLeftL10, isLog);
        var snrLeftR10 = GetSNR(measure.ValueCarrierLeftR10, measureNoise.ValueCarrierLeftR10, isLog);
        var snrRight = GetSNR(measure.ValueCarrierRight, measureNoise.ValueCarrierRight, isLog);
        var snrRightL10 = GetSNR(measure.ValueCarrierRightL10, measureNoise.ValueCarrierRightL10, isLog);
        var snrRightR10 = GetSNR(measure.ValueCarrierRightR10, measureNoise.ValueCarrierRightR10, isLog);
        double[] snrs =
        [
            snrLeft,
            snrLeftL10,
            snrLeftR10,
            snrRight,
            snrRightL10,
            snrRightR10
        ];
        // Picks the strongest of six SNR candidates (each carrier and its L10/R10 neighbours); on
        // equal SNR the earliest in this order wins, e.g. Left beats RightR10.
        switch (snrs.IndexOf(snrs.Max()))
        {
            case 0:
                signal = measureSignalAndNoise.ValueCarrierLeft;
                noise = measureNoise.ValueCarrierLeft;
                snr = snrLeft;
                break;
            case 1:
                signal = measureSignalAndNoise.ValueCarrierLeftL10;
                noise = measureNoise.ValueCarrierLeftL10;
                snr = snrLeftL10;
                break;
            case 2:
                signal = measureSignalAndNoise.ValueCarrierLeftR10;
                noise = measureNoise.ValueCarrierLeftR10;
                snr = snrLeftR10;
                break;
            case 3:
                signal = measureSignalAndNoise.ValueCarrierRight;
                noise = measureNoise.ValueCarrierRight;
                snr = snrRight;
                break;
            case 4:
                signal = measureSignalAndNoise.ValueCarrierRightL10;
                noise = measureNoise.ValueCarrierRightL10;
                snr = snrRightL10;
                break;
            case 5:
                signal = measureSignalAndNoise.ValueCarrierRightR10;
                noise = measureNoise.ValueCarrierRightR10;
                snr = snrRightR10;
                break;
            default:
                signal = 0;
                noise = 0;
                snr = 0;
                break;
        }

        // Signal and noise are rounded to two decimals only on a logarithmic scale; linear values
        // keep full precision, while SNR is always rounded, e.g. 12.3456 becomes 12.35.
        signal = isLog ? Math.Round(signal, 2) : signal;
        noise = isLog ? Math.Round(noise, 2) : noise;
        snr = Math.Round(snr, 2);
    }

    /// <summary>
    /// Получить мощность сигнала
    /// </summary>
    /// <param name="signalAndNoise"></param>
    /// <param name="noise"></param>
    /// <param name="isLog"></param>
    /// <returns></returns>
    public static double GetSignal(double signalAndNoise, double noise, bool isLog)
    {
        // The signal estimate is clamped to the noise level: when signal+noise reads below noise,
        // or Psignal returns less than noise, the result equals noise, so the extracted signal is
        // never below the noise floor.
        var value = signalAndNoise < noise ? noise : ToolsMethodHF.Psignal(signalAndNoise, noise, isLog);
        value = value < noise ? noise : value;
        return value;
    }

    /// <summary>
    /// Расчет значения минус шум
    /// </summary>
    /// <param name="measureSignalAndNoise"></param>
    /// <param name="measureNoise"></param>
    public virtual void CalculateValues(Measurement measureSignalAndNoise, Measurement measureNoise)
    {
        var isLog = false;
        if (Analysers.Selected != null)
        {
            isLog = Analysers.Selected.IsLog;
        }

        CalculateValuesDetection(measureSignalAndNoise, measureNoise, isLog, out var valueSignalAndNoise, out var valueNoise, out var valueSNR);
        ValueSignalAndNoise = valueSignalAndNoise;
        ValueNoise = valueNoise;
        ValueSNR = valueSNR;
    }

    /// <summary>
    /// Обновить значения Uc, Uc+ш и Uш в автоматическом режиме
    /// для обнаружения
    /// </summary>
    /// <returns></returns>
    public override async Task<bool> UpdateDataAutoSet()
    {
        if (IsAutoSet)
        {
            await EnableGeneratorHF();

            EnableGeneratorLF();
            // The first reading is taken with the LF generator on (signal+noise), the second after
            // switching it off (noise only), so the order of these steps must be kept.
            var measureSignalAndNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF);
            if (measureSignalAndNoise != null)
            {
                DisableGeneratorLF();
                var measureNoise = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF);
                if (measureNoise != null)
                {
                    var isLog = false;
                    if (Analysers.Selected != null)
                    {
                        isLog = Analysers.Selected.IsLog;
                    }
                    // The carrier level is taken from the noise-only reading, with the LF
                    // generator off.
                    ValueCarrier = isLog ? Math.Round(measureNoise.Value.ValueCarrier, 2) : measureNoise.Value.ValueCarrier;
                    CalculateValues(measureSignalAndNoise.Value, measureNoise.Value);
                    return true;
                }
                return false;
            }
            return false;
        }

        return false;
    }

    /// <summary>
    /// Обновить данные на графиках и в таблице
    /// </summary>
    /// <param name="isAddDataCarrier">Добавлять ли значение Uc на график?</param>
    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        if (isAddDataCarrier)
        {
            ChartResultValueCarrier.Add(CurrentFrequencyHF, ValueCarrier);
        }
        ChartResultValueSignalNoise.Add(CurrentFrequencyHF, ValueSignalAndNoise);
        ChartResultValueNoise.Add(CurrentFrequencyHF, ValueNoise);
        ChartResultValueSNR.Add(CurrentFrequencyHF, ValueSNR);

        TableResult.IsEditing = true;
        // The new row index equals the row count before Add, so values go into the appended row.
        var curRow = TableResult.Rows.Count;
        TableResult.Rows.Add([]);
        // The frequency is stored in MHz, e.g. 150 000 000 Hz is written as 150.
        TableResult.SetValueCell(Column_F_HF, curRow, CurrentFrequencyHF / 1e6);
        TableResult.SetValueCell(Column_F_LF, curRow, CurrentFrequencyLF);
        TableResult.SetValueCell(Column_Carrier, curRow, ValueCarrier);
        TableResult.SetValueCell(Column_S_N, curRow, ValueSignalAndNoise);
        TableResult.SetValueCell(Column_N, curRow, ValueNoise);
        TableResult.SetValueCell(Column_SNR, curRow, ValueSNR);
        TableResult.IsEditing = false;
        TableResult.Update();

        // Dangerous frequencies are counted with the same SNR >= Limit rule as
        // GetFrequenciesToResearch.
        if (ValueSNR >= Limit)
        {
            CountDangerousFrequencies++;
        }
    }

    /// <summary>
    /// Обновить значение начальной частоты
    /// </summary>
    public override void SetNextFrequencies()
    {
        // The step is taken at the frequency just measured, so the step table entry that covers
        // the current point decides the distance to the next one.
        if (IsAutoStep)
        {
            StepFrequencyDetection = GetStep(CurrentFrequencyHF);
        }
        CurrentFrequencyHF += StepFrequencyDetection;
    }

    /// <summary>
    /// Проверка, выполнено ли автоматическое обнаружение
    /// </summary>
    /// <returns></returns>
    public override bool CheckStop()
    {
        // A zero step also stops the sweep, since otherwise CurrentFrequencyHF would never pass
        // the stop frequency.
        if (CurrentFrequencyHF > StopFrequencyDetection || StepFrequencyDetection == 0)
        {
            ButtonsStartStop.IsAuto = false;
            StopAutoAsync();
            return false;
        }
        return true;
    }

    public override async Task<bool> ShowMessageAfterMeasurement()
    {
        // No message is shown after a detection measurement; the method always returns true.
        await Task.Run(() => { });
        return true;
    }

    /// <summary>
    /// Обновить параметры измерений без автонастройки
    /// </summary>
    public override void UpdateParametersNoAutoSet()
    {
        // A marker at zero or below is ignored, so the current frequency is kept.
        if (PositionMarkerOnChartResult != CurrentFrequencyHF && PositionMarkerOnChartResult > 0)
        {
            CurrentFrequencyHF = PositionMarkerOnChartResult;
        }
    }

    /// <summary>
    /// Обновить позицию метки на графике
    /// </summary>
    public override void UpdatedPositionMarker()
    {
        if (!IsAutoSet)
        {
            // Duplicate table frequencies are merged so each appears once in the sorted list.
            var freqs = new List<double>();
            for (var i = 0; i < TableResult.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out var freq))
                {
                    freq *= 1e6;
                    if (!freqs.Contains(freq))
                    {
                        freqs.Add(freq);
                    }
                }
            }

            freqs.Sort();

            // A marker between two table frequencies snaps to one of them; outside the table it is
            // rounded to whole MHz below.
            for (var i = 1; i < freqs.Count; i++)
            {
                if (PositionMarkerOnChartResult > freqs[i - 1] && PositionMarkerOnChartResult < freqs[i])
                {
                    // The marker snaps to the nearer neighbour; on an exact tie it takes the upper
                    // one.
                    PositionMarkerOnChartResult = PositionMarkerOnChartResult - freqs[i - 1] < freqs[i] - PositionMarkerOnChartResult ?
                        freqs[i - 1] : freqs[i];
                    return;
                }
            }
        }

        // Otherwise the marker is rounded to a whole MHz, e.g. 12.6 MHz becomes 13 MHz.
        PositionMarkerOnChartResult = Math.Round(PositionMarkerOnChartResult / 1e6) * 1e6;
    }


    /// <summary>
    /// Аналогично GetSNR(), не сделано отрицательное для логарифмический величин
    /// </summary>
    /// <param name="signalAndNoise"></param>
    /// <param name="noise"></param>
    /// <param name="logScale"></param>
    /// <param name="isCalculateSignal">Вычислить мощность сигнала? True(по умолчанию) False-входящий параметр это мощность сигнала</param>
    /// <returns></returns>
    public static (double signalAndNoise, double noise, double ecNo) funcECHOGetSNR(
        double signalAndNoise, double noise, bool logScale, bool isCalculateSignal = true)
    {
        // When isCalculateSignal is false the input is treated as the signal itself; either way
        // the signal is clamped so it is never below noise, and the signal+noise returned is this
        // clamped signal.
        var signal = isCalculateSignal ? ToolsMethodHF.Psignal(signalAndNoise, noise, logScale) : signalAndNoise;
        signal = signalAndNoise < noise ? noise : signal;
        signal = signal < noise ? noise : signal;
        signalAndNoise = signal;
        return (signalAndNoise, noise, GetSNR(signalAndNoise, noise, logScale));
    }
}

/*
 * Runs an attenuation measurement over the air at a reference point and a control point, for an
 * electric or a magnetic field, on top of the DetectionFSTEKViewModel workflow. Two frequency-step
 * lists, one per field type, are read from and written to XML files, and TypeEtherMeasure picks
 * which one CheckIsRunAutoSet, GetStep and EditSettingsSteps use. Each sweep point is measured by
 * GetMeasurement and stored in ValueCarrier by UpdateDataAutoSet. UpdateChartsAndTable then writes
 * it into the row for that frequency in MHz, under the column of the current measurement point,
 * and adds it to the matching chart. TableToCharts rebuilds both charts from the table, for
 * instance after an import.
 */
using Avalonia.Media;


using MathNet.Numerics;

using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.IO;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using ParnasBaseControls;
using ParnasBaseControls.MessageBox;

using AlmeRa;

using ParnasData;
using ParnasCharts;

namespace CYSARIX;

public partial class AttenuationEtherPeminViewModel : DetectionFSTEKViewModel
{
    #region Implementation of abstract interface

    /// <summary>
    /// Opens the step list of the current field type for editing in a modal panel. Once the panel
    /// closes, both lists are written back to their files, whichever one was shown.
    /// </summary>
    protected override async Task EditSettingsSteps()
    {
        await MessageBoxWindow.ShowPanel(
             new SettingsStepsView
             {
                 DataContext = TypeEtherMeasure.Type == TypeEtherMeasureAttenuation.Types.Electric ? settingsStepsElectric : settingsStepsMagnetic
             },
             "Списко частот",
             TypeButtonsMessageBox.Ok,
             700, 300, true);

        SaveSettingsStepsElectric();
        SaveSettingsStepsMagnetic();
    }

    /// <summary>
    /// Load and save both go through this path: folder PEMIN under the main config folder, file
    /// name configEtherElectric or configEtherMagnetic. It is virtual, so a subclass can point them
    /// elsewhere.
    /// </summary>
    protected virtual string GetPathToSettingsSteps(bool isElectric) { return Path.Combine(ConfigFile.PathMainFolderConfigs, "PEMIN", "configEther" + (isElectric ? "Electric" : "Magnetic")); }

    /// <summary>
    /// Step list for electric-field measurement; it is created in the constructor before
    /// LoadSettingsStepsElectric, which needs it to exist.
    /// </summary>
    SettingsStepsPeminViewModel settingsStepsElectric;
    public void LoadSettingsStepsElectric()
    {
        // A null stream, checked below, leaves the list as it was created; the cleanup loop still
        // runs over whatever rows it holds.
        using var fileStream = FileTools.OpenFileStream(GetPathToSettingsSteps(true), FileMode.Open);
        if (fileStream != null)
        {
            settingsStepsElectric.Table.LoadXmlData(fileStream);
        }
        
        // Drops every row with no start frequency. After RemoveAt the next row shifts into index
        // i, so i is stepped back to check that row too: rows [10, empty, empty, 30] become [10,
        // 30].
        for (int i = 0; i < settingsStepsElectric.Table.Rows.Count; i++)
        {
            double? startFrequency = settingsStepsElectric.Table.GetValueCellDouble(settingsStepsElectric.ColumnStartFrequency, i);
            if (!startFrequency.HasValue)
            {
                settingsStepsElectric.Table.Rows.RemoveAt(i);
                i--;
                continue;
            }
        }

        if (fileStream != null)
            fileStream.Close();
    }

    /// <summary>
    /// Magnetic counterpart of settingsStepsElectric, loaded by the same steps from the
    /// configEtherMagnetic file.
    /// </summary>
    SettingsStepsPeminViewModel settingsStepsMagnetic;
    public void LoadSettingsStepsMagnetic()
    {
        using var fileStream = FileTools.OpenFileStream(GetPathToSettingsSteps(false), FileMode.Open);
        if (fileStream != null)
        {
            settingsStepsMagnetic.Table.LoadXmlData(fileStream);
        }
        
        for (int i = 0; i < settingsStepsMagnetic.Table.Rows.Count; i++)
        {
            double? startFrequency = settingsStepsMagnetic.Table.GetValueCellDouble(settingsStepsMagnetic.ColumnStartFrequency, i);
            if (!startFrequency.HasValue)
            {
                settingsStepsMagnetic.Table.Rows.RemoveAt(i);
                i--;
                continue;
            }
        }

        if (fileStream != null)
            fileStream.Close();
    }

    public void SaveSettingsStepsElectric()
    {
        // FileMode.Create replaces any existing file, so the saved file holds just the current
        // rows; a null stream skips the save without error.
        var fileStream = FileTools.OpenFileStream(GetPathToSettingsSteps(true), FileMode.Create);
        if (fileStream != null)
        {
            settingsStepsElectric.Table.SaveXmlData(fileStream);
        }

        if (fileStream != null)
            fileStream.Close();
    }

    public void SaveSettingsStepsMagnetic()
    {
        var fileStream = FileTools.OpenFileStream(GetPathToSettingsSteps(false), FileMode.Create);
        if (fileStream != null)
        {
            settingsStepsMagnetic.Table.SaveXmlData(fileStream);
        }

        if (fileStream != null)
            fileStream.Close();
    }

    #endregion

    #region Init

    /// <summary>
    /// Construction order matters here. The step lists must exist before they are loaded, and the
    /// charts and Table must exist before Reset, because Reset raises Table.Clear, whose handler
    /// clears both charts.
    /// </summary>
    public AttenuationEtherPeminViewModel()
    {
        IsVisibleCountDangerousFrequencies = false;
        IsUsingGeneratorLF = false;

        //
        // Создаем экземпляры
        //
        settingsStepsElectric = new SettingsStepsPeminViewModel();
        settingsStepsMagnetic = new SettingsStepsPeminViewModel();

        //
        // Загружаем данные
        //
        LoadSettingsStepsElectric();
        LoadSettingsStepsMagnetic();

        //
        // Инициализируем графики
        //
        ChartResultReferencePoint = new SeriesResultsViewModel("В опорной точке", TypeVerticalAxis.DecibelMicrovolt, Colors.SteelBlue);
        ChartResultControlPoint = new SeriesResultsViewModel("В контрольной точке", TypeVerticalAxis.DecibelMicrovolt, Colors.Green);
        ChartsResults = new ObservableCollection<SeriesResultsViewModel> { ChartResultReferencePoint, ChartResultControlPoint };

        //
        // Формируем таблицу 
        //
        Table = new TableDataViewModel();
        // The frequency column holds MHz and the RBW column kHz, as written by
        // UpdateChartsAndTable; the two point columns hold dB(µV).
        ColumnFrequency = Table.AddColumn(TagColumnFrequency, "F, МГц");
        ColumnReferencePoint = Table.AddColumn(TagColumnReferencePoint, "Uот, дБ(мкВ)");
        ColumnReferencePoint.SetColor(Colors.SteelBlue);
        ColumnControlPoint = Table.AddColumn(TagColumnControlPoint, "Uкт, дБ(мкВ)");
        ColumnControlPoint.SetColor(Colors.Green);
        ColumnRBW = Table.AddColumn(TagColumnRBW, "RBW, кГц");
        ColumnRBW.SetColor(Colors.Red);

        // Clearing the table also clears the charts, and finishing an import redraws them from the
        // table rows through TableToCharts.
        Table.Clear += () => Clear();
        Table.EndDataImport += () => TableToCharts();
        Table.AllowEditableRow = false;

        //
        // Отправляем в дефолтное состояние
        //
        TypeAntennaAnalyser = TypeToolMeasure.Electric;

        Reset();
    }

    /// <summary>
    /// Restores defaults: empty table and charts, zero timings, a 9 kHz to 6 GHz range with
    /// electric field at the reference point, and a standard sweep setup on the selected analyser
    /// when one exists.
    /// </summary>
    public override void Reset()
    {
        base.Reset();
        
        //
        // Ресетим таблицу
        //
        Table.Clear.Invoke();

        //
        // Ресетим тайминги
        //
        WaitTimeProgress = TimeSpan.Zero;
        CurrentTimeProgress = TimeSpan.Zero;
        FullTimeProgress = TimeSpan.Zero;

        //
        // Выставляем дефолтные значения
        //
        StartFrequencyDetection = 9e+3;
        StopFrequencyDetection = 6e+9;
        // Assigning Electric runs OnTypeEtherMeasureChanged only when the value actually changes,
        // so range and antennas are also set explicitly around it.
        TypeEtherMeasure = TypeEtherMeasureAttenuation.Electric;
        TypeAntennaAnalyser = TypeToolMeasure.Electric;
        TypeAntennaGenerator = TypeToolMeasure.Electric;
        TypeLocationMeasureAttenuation = TypeLocationMeasureAttenuation.ReferencePoint;

        if (Analysers.Selected != null)
        {
            Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
            Analysers.Selected.CentralFrequency = 100e+6;
            Analysers.Selected.Span = 20e+3;
            Analysers.Selected.RBW = 200;
            Analysers.Selected.IsAutoVBW = true;
            Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;
            Analysers.Selected.Detector = TupleDetectorAnalyser.PosPeak;
            Analysers.Selected.Window = TupleWindowAnalyser.Blackman_Nuttall;
            // The window is Blackman-Nuttall except for Receiver_Type, which gets Gaussian_CISPR
            // instead.
            if (Analysers.Selected.Type == TypeAnalyser.Receiver_Type)
                Analysers.Selected.Window = TupleWindowAnalyser.Gaussian_CISPR;
            if (Analysers.Selected.Type == TypeAnalyser.LORCH_Type)
                Analysers.Selected.IsAutoSelectionOutParnasEHO = true;

            // Manual measurement starts at the analyser's centre frequency, which is 100 MHz after
            // this reset.
            CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
        }

        TypeAntennaAnalyser = TypeToolMeasure.Electric;
    }

    /// <summary>
    /// Always returns false, so callers can return its result directly as a refusal.
    /// </summary>
    public static async Task<bool> ShowMessageErrorStep()
    {
        await MessageBoxWindow.ShowError("Список частот, используемых для автошага неверный!");
        return false;
    }

    /// <summary>
    /// Gate before an automatic run. It returns false when the user does not agree to clear
    /// existing rows, or when the active step list cannot cover the detection range.
    /// </summary>
    public override async Task<bool> CheckIsRunAutoSet()
    {
        //
        // проверяем таблицу на наличие записей, если есть - выводим сообщение и выходим
        //
        if (Table.Rows.Count > 0)
        {
            // Only a non-empty table prompts; the run goes ahead only if ShowMessageClearData
            // returns true.
            if (!await ShowMessageClearData())
                return false;
        }

        //
        // Проверяем, что бы частоты с паека ЧЭ соответствовали списку частот, которые нужно опрашивать
        //
        double startFrequencySteps, stopFrequencySteps;
        // GetRange returning false means the list has no complete row, and the run is then refused.
        bool isRangeFound = (TypeEtherMeasure.Type == TypeEtherMeasureAttenuation.Types.Electric ? settingsStepsElectric : settingsStepsMagnetic).GetRange(out startFrequencySteps, out stopFrequencySteps);
        if (isRangeFound)
        {
            // The detection range must lie inside the list's span, otherwise some
            // frequencies would have no step. The list is in MHz, the detection range in Hz.
            if (StartFrequencyDetection < startFrequencySteps * 1e6)
            {
                await ShowMessageErrorStep();
                return false;
            }
            // Example: a magnetic list covering 0.009 to 30 MHz passes a 9 kHz start, but a
            // StopFrequencyDetection of 6e9 Hz fails here, since 6e9 > 30e6.
            if (StopFrequencyDetection > stopFrequencySteps * 1e6)
            {
                await ShowMessageErrorStep();
                return false;
            }
        }
        else { return await ShowMessageErrorStep(); }

        return true;
    }

    #endregion

    #region Charts

    /// <summary>
    /// Таблица результатов
    /// </summary>
    [ObservableProperty]
    public TableDataViewModel table;
    
    /// <summary>
    /// Tags passed to Table.AddColumn in the constructor, one per column.
    /// </summary>
    public const string TagColumnFrequency = "f";
    ColumnTableDataViewModel ColumnFrequency;

    public const string TagColumnReferencePoint = "Urp";
    ColumnTableDataViewModel ColumnReferencePoint;

    public const string TagColumnControlPoint = "Ucp";
    ColumnTableDataViewModel ColumnControlPoint;

    public const string TagColumnRBW = "RBW";
    ColumnTableDataViewModel ColumnRBW;

    /// <summary>
    /// Тип местоположения измерения
    /// </summary>
    [ObservableProperty]
    TypeLocationMeasureAttenuation typeLocationMeasureAttenuation = TypeLocationMeasureAttenuation.ReferencePoint;

    /// <summary>
    /// Тип местоположения измерения
    /// </summary>
    [ObservableProperty]
    ObservableCollection<TypeLocationMeasureAttenuation> typeLocationMeasureAttenuationList = 
        new ObservableCollection<TypeLocationMeasureAttenuation> { TypeLocationMeasureAttenuation.ReferencePoint, TypeLocationMeasureAttenuation.ControlPoint };

    /// <summary>
    /// Тип эфирного измерения
    /// </summary>
    [ObservableProperty]
    TypeEtherMeasureAttenuation typeEtherMeasure = TypeEtherMeasureAttenuation.Electric;
    /// <summary>
    /// Switching field type resets the detection range to 9 kHz up to 6 GHz for electric or up to
    /// 30 MHz for magnetic. It also moves both analyser and generator antennas to the matching
    /// tool.
    /// </summary>
    partial void OnTypeEtherMeasureChanged(TypeEtherMeasureAttenuation value)
    {
        StartFrequencyDetection = 9e+3;
        StopFrequencyDetection = value.Type == TypeEtherMeasureAttenuation.Types.Electric ? 6e+9 : 30e+6;
        TypeAntennaAnalyser = value.Type == TypeEtherMeasureAttenuation.Types.Electric ? TypeToolMeasure.Electric : TypeToolMeasure.Magnetic;
        TypeAntennaGenerator = value.Type == TypeEtherMeasureAttenuation.Types.Electric ? TypeToolMeasure.Electric : TypeToolMeasure.Magnetic;
    }

    /// <summary>
    /// Тип видов эфирного измерения
    /// </summary>
    [ObservableProperty]
    ObservableCollection<TypeEtherMeasureAttenuation> typeEtherMeasureList = new ObservableCollection<TypeEtherMeasureAttenuation> { TypeEtherMeasureAttenuation.Electric, TypeEtherMeasureAttenuation.Magnetic };

    /// <summary>
    /// График результатов опорной точки
    /// </summary>
    [ObservableProperty]
    SeriesResultsViewModel chartResultReferencePoint = new SeriesResultsViewModel();

    /// <summary>
    /// График результатов контрольной точки
    /// </summary>
    [ObservableProperty]
    SeriesResultsViewModel chartResultControlPoint = new SeriesResultsViewModel();

    /// <summary>
    /// Очищает графики содержащие результат проведенных измерений и осуществляет их отрисовку
    /// </summary>
    public override void Clear()
    {
        ChartResultReferencePoint.Clear();
        ChartResultControlPoint.Clear();
    }

    /// <summary>
    /// Rebuilds both charts from the table. Only rows with a frequency and both point values are
    /// plotted; UpdateChartsAndTable fills one point column per pass, so a row measured only at the
    /// reference point is skipped until its control value exists. Frequencies are stored in MHz and
    /// plotted in Hz, so 150 becomes 150e6.
    /// </summary>
    public override void TableToCharts()
    {
        ChartResultReferencePoint.Clear();
        ChartResultControlPoint.Clear();

        for (int i = 0; i < Table.DataTable.Rows.Count; i++)
        {
            double? f = Table.GetValueCellDouble(ColumnFrequency, i);
            if (!f.HasValue) continue;

            double? controlPointValue = Table.GetValueCellDouble(ColumnControlPoint, i);
            double? referencePointValue = Table.GetValueCellDouble(ColumnReferencePoint, i);

            if (!referencePointValue.HasValue) continue;
            if (!controlPointValue.HasValue) continue;

            //
            // Опорная точка
            //
            ChartResultReferencePoint.Add(f.Value * 1e+6, referencePointValue.Value);

            //
            // Контрольная точка
            //
            ChartResultControlPoint.Add(f.Value * 1e+6, controlPointValue.Value);
        }
    }

    #endregion

    #region Methods with parnas equipments

    /// <summary>
    /// Carrier frequency after automatic adjustment, in Hz. The central marker sits on it, and the
    /// side markers sit CurrentFrequencyLF to either side.
    /// </summary>
    [ObservableProperty]
    double currentFrequencyAPCH;

    /// <summary>
    /// When this is false, or the centre frequency is below 20 kHz, the adjustment is skipped and
    /// the requested frequency is used unchanged.
    /// </summary>
    [ObservableProperty]
    bool isEnableAPCH = true;

    /// <summary>
    /// Обновляет параметры после получения АЧХ с анализатора
    /// Расчитывается автоматическая установка параметров и рабочей частоты генератора
    /// </summary>
    public override void UpdateParametersAfterGetDataAnalyser()
    {
        // Adjustment runs on the selected analyser's own spectrum, trace start and bin size,
        // starting from CurrentFrequencyHF.
        if (IsEnableAPCH && Analysers.Selected.CentralFrequency >= 20e+3)
        {
            CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(
                Analysers.Selected.Spectrum.ToArray(),
                CurrentFrequencyHF,
                Analysers.Selected.TraceStartFrequency,
                Analysers.Selected.TraceBinSize,
                10e3);
        }
        else
        {
            CurrentFrequencyAPCH = CurrentFrequencyHF;
        }

        // Example: an adjusted 100.002 MHz with a CurrentFrequencyLF of 1 kHz puts the markers at
        // 100.001, 100.002 and 100.003 MHz.
        MarkerCentral.Position = CurrentFrequencyAPCH;

        MarkerLeft.Position = CurrentFrequencyAPCH - CurrentFrequencyLF;
        MarkerRight.Position = CurrentFrequencyAPCH + CurrentFrequencyLF;
    }

    /// <summary>
    /// Получение измерения
    /// </summary>
    /// <param name="isUpdateMarkers">Флаг - обновлять ли маркеры в процессе измерения</param>
    public override async Task<Measurement?> GetMeasurement(double frequencyHF, double frequencyLF, bool isUpdateMarkers = true)
    {
        // Returns null when no analyser is selected, when GetDataAnalyser fails, or when the
        // carrier index falls outside Spectrum.
        if (Analysers.Selected == null) return null;

        Measurement measure = new Measurement();
        Analysers.Selected.CentralFrequency = frequencyHF;

        // Averaging is reset after retuning and before fresh data is read.
        ResetAveraging();
        if (!await GetDataAnalyser(true)) return null;

        //
        // Автоматическая установка частоты
        //
        if (IsEnableAPCH && Analysers.Selected.CentralFrequency >= 20e+3) 
        {
            // Unlike UpdateParametersAfterGetDataAnalyser, this uses the view model's Spectrum and
            // trace fields and starts from the requested frequencyHF.
            CurrentFrequencyAPCH = ToolsMethodHF.Automatic_Frequency_Adjustment(
                Spectrum.ToArray(),
                frequencyHF,
                TraceStartFrequency,
                TraceBinSize,
                10e3);
        }
        else
        {
            CurrentFrequencyAPCH = frequencyHF;
        }

        //
        // Переопределяем частоты генератора и входящие величины
        //
        frequencyHF = CurrentFrequencyAPCH;
        // frequencyHF now holds the adjusted carrier. The stored FrequencyHF and all three bin
        // indices follow it, with the side bands at ±frequencyLF around it.
        var indexHF = Tools.GetIndexByFrequency(frequencyHF, TraceStartFrequency, TraceBinSize);
        var indexLeftHF = Tools.GetIndexByFrequency(frequencyHF - frequencyLF, TraceStartFrequency, TraceBinSize);
        var indexRightHF = Tools.GetIndexByFrequency(frequencyHF + frequencyLF, TraceStartFrequency, TraceBinSize);

        measure.FrequencyHF = frequencyHF;
        measure.FrequencyLF = frequencyLF;

        try
        {
            // Only the carrier read is guarded; an out-of-range index ends the measurement with
            // null.
            measure.ValueCarrier = Spectrum[indexHF];
        }
        catch
        {
            return null;
        }
        // A side outside the trace (a span narrower than the LF offset) reads as 0.
        measure.ValueCarrierLeft = Spectrum.ElementAtOrDefault(indexLeftHF);
        measure.ValueCarrierRight = Spectrum.ElementAtOrDefault(indexRightHF);

        // Side markers are placed CurrentFrequencyLF away from the carrier. UpdateDataAutoSet
        // passes that same value as frequencyLF, so there the markers land on the bins just read.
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
    /// Prepares the start of a run. In automatic mode the span goes back to 20 kHz, the sweep
    /// starts at StartFrequencyDetection, and only the chart of the current measurement point is
    /// cleared, keeping the other point's curve. Otherwise the current frequency and the chart
    /// marker follow the analyser's centre frequency.
    /// </summary>
    public override void UpdateStartSetting()
    {
        //
        // Если используется автоподбор - устанавливаем стартовые значения
        // И если датчик поля - перезаписываем настройки на минимальную ширину полосы захвата
        //
        if (IsAutoSet)
        {
            //
            // Расширяем полосу обзора
            //
            if (Analysers.Selected != null)
            {
                Analysers.Selected.Span = 20e+3;
            }

            //
            // Переключаем на текущую частоту
            //
            CurrentFrequencyHF = StartFrequencyDetection;

            //
            // В зависимости от типа точки измерения очищаем графики
            //
            if (TypeLocationMeasureAttenuation.Type == TypeLocationMeasureAttenuation.Types.ReferencePoint)
            {
                ChartResultReferencePoint.Clear();
            }
            else
            {
                ChartResultControlPoint.Clear();
            }
        }
        else
        {
            //
            // Позиционируем маркер центральной частоты анализатора в положение несущей
            //
            if (Analysers.Selected != null)
            {
                CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
                PositionMarkerOnChartResult = CurrentFrequencyHF;
            }
        }
    }

    /// <summary>
    /// Counts sweep points from start to stop inclusive. With a fixed step of 10 kHz over 9 to 39
    /// kHz the points are 9, 19, 29 and 39, so FullProgress is 4.
    /// </summary>
    public override void UpdateFullProgress()
    {
        FullProgress = 0;

        //
        // Получаем шаг
        //
        double step = StepFrequencyDetection;

        for (double i = StartFrequencyDetection; i <= StopFrequencyDetection; i += step)
        {
            if (IsAutoStep)
            {
                // With auto step, the step is taken from the list at each frequency, and GetStep
                // also retunes RBW and span along the way. A zero step returns at once, leaving
                // CountAllFrequencies and StartTimeProgress unchanged.
                step = GetStep(i);

                if (step == 0)
                    return;
            }

            FullProgress++;
        }

        CountAllFrequencies = FullProgress;

        StartTimeProgress = DateTime.Now;
    }

    /// <summary>
    /// Обновление данных в случае если используется автоподбор
    /// </summary>
    public override async Task<bool> UpdateDataAutoSet()
    {
        // Measures one point of an automatic run. It returns false outside automatic mode or when
        // no measurement could be taken.
        if (IsAutoSet)
        {
            // Called for its effect on the analyser's RBW and span at this frequency; the returned
            // step is not used here.
            GetStep(CurrentFrequencyHF);
            await EnableGeneratorHF();
            Measurement? measurement = await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF);
            if (measurement.HasValue)
            {
                Measurement measureCarrier = measurement.Value;
                DisableGeneratorLF();

                bool isLog = false;
                if (Analysers.Selected != null)
                {
                    isLog = Analysers.Selected.IsLog;
                }

                // On a logarithmic scale the value is rounded to two decimals, so 42.3471 becomes
                // 42.35.
                ValueCarrier = isLog ?
                    Math.Round(measureCarrier.ValueCarrier, 2) :
                    measureCarrier.ValueCarrier;

                return true;
            }
            return false;
        }

        return false;
    }

    /// <summary>
    /// Looks up the step for freq in the active list. When the list also gives a positive rbw,
    /// automatic RBW is turned off and the span is set to twice the RBW; for example, rbw 9000
    /// gives span 18000. The step is returned even without a selected analyser.
    /// </summary>
    public override double GetStep(double freq)
    {
        var step = (TypeEtherMeasure.Type == TypeEtherMeasureAttenuation.Types.Electric ?
            settingsStepsElectric : settingsStepsMagnetic).GetStep(freq, out double rbw);

        if (Analysers.Selected == null) return step;

        if (rbw > 0)
        {
            Analysers.Selected.IsAutoRBW = false;
            Analysers.Selected.RBW = rbw;
            Analysers.Selected.Span = rbw * 2;
        }

        return step;
    }

    /// <summary>
    /// Обновляет графики и таблицу значениями : частота и уровень
    /// </summary>
    /// <param name="isAddDataCarrier">Флаг - добавить ли данные несущей</param>
    public override void UpdateChartsAndTable(bool isAddDataCarrier = true)
    {
        if (Analysers.Selected == null) return;

        // IsEditing stays true while the row is written and is set back to false at the end.
        Table.IsEditing = true;

        int indexRow = -1;
        for (int i = 0; i < Table.DataTable.Rows.Count; i++)
        {
            double? f = Table.GetValueCellDouble(ColumnFrequency, i);
            if (!f.HasValue) continue;
            // Rows are matched by exact equality with the current frequency in MHz, the value the
            // row was written with; a frequency with no exact match gets a new row.
            if (f.Value == CurrentFrequencyHF / 1e+6) { indexRow = i; break; }
        }

        // New rows go at the end, so the table keeps measurement order rather than frequency
        // order.
        if (indexRow < 0)
        {
            indexRow = Table.Rows.Count;
            Table.Rows.Add();
        }

        Table.SetValueCell(ColumnFrequency, indexRow, (CurrentFrequencyHF / 1e+6).ToString());
        // The analyser's RBW is in Hz and is stored in kHz, so 200 Hz becomes 0.2.
        Table.SetValueCell(ColumnRBW, indexRow, (Analysers.Selected.RBW / 1000).ToString());

        // Only the column and chart of the current measurement point are written. The other
        // point's value in the same row is kept, so the reference and control sweeps fill one row
        // per frequency.
        if (TypeLocationMeasureAttenuation.Type == TypeLocationMeasureAttenuation.Types.ReferencePoint)
        {
            Table.SetValueCell(ColumnReferencePoint, indexRow, ValueCarrier.ToString());
            ChartResultReferencePoint.Add(CurrentFrequencyHF, ValueCarrier);
        }
        else
        {
            Table.SetValueCell(ColumnControlPoint, indexRow, ValueCarrier.ToString());
            ChartResultControlPoint.Add(CurrentFrequencyHF, ValueCarrier);
        }

        Table.IsEditing = false;
    }

    #endregion
}

/*
 * Collects a signal spectrum and a noise spectrum from the selected analyser, compares them point
 * by point and registers in a table the frequencies where the clipped difference exceeds Limit.
 * The measurement type sets the frequency window, the analyser units and the file extensions. The
 * constructor wires a signal button group and a noise button group to StartSignalAsync or
 * StartNoiseAsync, which mark their group IsAuto and call the base StartAutoAsync. CheckSwitch
 * builds Ranges, GetData sweeps each range, ShowProgress polls progress alongside it, and
 * UpdateDataAutoSet stores the merged sweep for whichever group is running. Once both spectra have
 * the same length, UpdateDataAutoSet fills DataRegister, the table and the delta chart.
 */
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DynamicData;
using AlmeRa;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using ParnasCharts;
using ParnasPeripheralDevices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Avalonia.Application;


namespace CYSARIX
{
#pragma warning disable CS0108 // Член скрывает унаследуемый член: отсутствует ключевое слово new
    public partial class RegisterAEMPViewModel : DetectionFSTEKViewModel
#pragma warning restore CS0108 // Член скрывает унаследуемый член: отсутствует ключевое слово new
    {
        #region Публичные свойства
        /// <summary>
        /// Тип измерения
        /// </summary>
        [ObservableProperty]
        private Tuple<TypeMeasureAEMP, string> typeMeasure;
        /// <summary>
        /// Тип измерения, который был до изменения на новый
        /// </summary>
        private Tuple<TypeMeasureAEMP, string>? oldTypeMeasure;
        /// <summary>
        /// Тег столбца "Частота"
        /// </summary>
        public const string Column_F_HFTag = "Freq";
        /// <summary>
        /// Тег столбца "Сигнал"
        /// </summary>
        public const string Column_S_NTag = "Usig";
        /// <summary>
        /// Тег столбца "Шум"
        /// </summary>
        public const string Column_NTag = "Unois";
        /// <summary>
        /// Тег столбца "Вычисленный сигнал/шум"
        /// </summary>
        public const string Column_SNRTag = "dU";
        /// <summary>
        /// Текст начала измерения сигнала
        /// </summary>
        public const string TextStartSignal = "Старт сигнал";
        /// <summary>
        /// Текст обновления сигнала
        /// </summary>
        public const string TextUpdateSignal = "Обновить сигнал";
        /// <summary>
        /// Текст начала измерения шума
        /// </summary>
        public const string TextStartNoise = "Старт шум";
        /// <summary>
        /// Текст обновления шума
        /// </summary>
        public const string TextUpdateNoise = "Обновить шум";
        /// <summary>
        /// Текст статуса "Накопление данных"
        /// </summary>
        public const string TextProgressAccumulation = "Накопл.";
        /// <summary>
        /// Текст статуса "Обработка"
        /// </summary>
        public const string TextProgressProcessing = "Обработка";
        /// <summary>
        /// Текст статуса "Построение графиков"
        /// </summary>
        public const string TextProgressShowData = "Отрисовка";
        /// <summary>
        /// Расширение XML по умолчанию для записи/чтения данных сигнала
        /// </summary>
        public const string ExtensionSignalXMLDefault = "signal";
        /// <summary>
        /// Расширение файла по умолчанию для записи/чтения данных сигнала
        /// </summary>
        public const string FileTypeSignalXMLDefault = "Данные";
        /// <summary>
        /// Расширение XML по умолчанию для записи/чтения данных шума
        /// </summary>
        public const string ExtensionNoiseXMLDefault = "noise";
        /// <summary>
        /// Расширение файла по умолчанию для записи/чтения данных шума
        /// </summary>
        public const string FileTypeNoiseXMLDefault = "Данные";
        /// <summary>
        /// Extension для записи/чтения данных файлов -> электрическая составляющая ВЧ
        /// </summary>
        public const string ExtensionElectricalComponentXML = "EC";
        /// <summary>
        /// Extension для записи/чтения данных файлов -> магнитная составляющая ВЧ
        /// </summary>
        public const string ExtensionMagneticalComponentXML = "HC";
        /// <summary>
        /// Extension для записи/чтения данных файлов -> электрический сигнал
        /// </summary>
        public const string ExtensionElectricalSignalXML = "ES";
        /// <summary>
        /// Переход к обнаружению
        /// </summary>
        public Func<Task>? ToDetection;
        /// <summary>
        /// Колекция данных для обнаружения
        /// </summary>
        [ObservableProperty]
        private List<(double FreqHz, double Usig, double Unois)> dataToResearchAEMP = new();
        /// <summary>
        /// Список типов измерения
        /// </summary>
        [ObservableProperty]
        private List<Tuple<TypeMeasureAEMP, string>> typeMeasureList = new() { TupleMeasureAEMP.ElectricalComponentHF, TupleMeasureAEMP.MagneticalComponentHF, TupleMeasureAEMP.ElectricalSignal };
        /// <summary>
        /// Зарегистрированные данные
        /// </summary>
        [ObservableProperty]
        private List<(double Freq, double Usig, double Unois, double dU)> dataRegister = new();
        #endregion

        #region Конструкторы

        /// <summary>
        /// Конструктор
        /// </summary>
        public RegisterAEMPViewModel() : base()
        {
            // This is the same value as the highest stop frequency that UpdateTypeMeasure sets,
            // which is the one for the electrical HF component.
            IsVisibleFilterWarning = false;
            FrequencyDetectionMaximum = 1E+10d;
            IsVisiblePanelMarkers = false;
            Markers = new();
            // There is one button view model for each kind of capture. Both stop handlers point to
            // the same StopAutoAsync, so stopping either group ends the shared run.
            ButtonsStartStopSignal = new ButtonsStartStopViewModel();
            ButtonsStartStopNoise = new ButtonsStartStopViewModel();
            ButtonsStartStopSignal.IsVisibleButtonsSaveOpen = true;
            ButtonsStartStopNoise.IsVisibleButtonsSaveOpen = true;

            // The start labels switch to the "Обновить" texts once data of that kind exists. Reset
            // and a completed registration set them back to these texts.
            ButtonsStartStopSignal.TextStart = TextStartSignal;
            ButtonsStartStopNoise.TextStart = TextStartNoise;
            ButtonsStartStopSignal.StartAuto = StartSignalAsync;
            ButtonsStartStopSignal.StopAuto = StopAutoAsync;
            ButtonsStartStopSignal.OpenData = OpenDataSignal;
            ButtonsStartStopSignal.SaveData = SaveDataSignal;
            ButtonsStartStopNoise.StartAuto = StartNoiseAsync;
            ButtonsStartStopNoise.StopAuto = StopAutoAsync;
            ButtonsStartStopNoise.OpenData = OpenDataNoise;
            ButtonsStartStopNoise.SaveData = SaveDataNoise;
            // The list holds the signal group first, then the noise group.
            ButtonsStartStopList = new ObservableCollection<ButtonsStartStopViewModel>() { ButtonsStartStopSignal, ButtonsStartStopNoise };

            // The status starts as accumulation. UpdateDataAutoSet switches it to processing while
            // it compares signal and noise.
            TextProgress = TextProgressAccumulation;
            IsAvailableStatus = false;

            // Assigning through the generated property runs OnTypeMeasureChanged. Field
            // initialisers run before this body, so DataSignal and DataNoise are still empty here.
            // The handler therefore records the type and applies it without asking a question.
            TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;
            // This is the threshold for the clipped difference dU. Only points with dU strictly
            // greater than 3 are counted and written to the table.
            Limit = 3;
            IsUsingGeneratorHF = false;
            IsUsingGeneratorLF = false;
            
            DataSignal = new ObservableCollection<(double Freq, double Usig)>();
            DataNoise = new ObservableCollection<(double Freq, double Unois)>();
            ChartResultValueSNR.NameResult = "∆";
            // The inherited columns are removed, and the four columns are then added in a fixed
            // order: frequency, signal, noise, difference. Each column carries the tag constant
            // declared above.
            TableResult.Columns.Clear();
            Column_SNR.Header = "∆";

            Column_F_HF.Tag = Column_F_HFTag;
            Column_S_N.Tag = Column_S_NTag;
            Column_N.Tag = Column_NTag;
            Column_SNR.Tag = Column_SNRTag;
            TableResult.Header = "ResTab";
            TableResult.AddExportXml("raemp",0);
            TableResult.AddImportXml("raemp",0);
            TableResult.Columns.Add(Column_F_HF);
            TableResult.Columns.Add(Column_S_N);
            TableResult.Columns.Add(Column_N);
            TableResult.Columns.Add(Column_SNR);
            
            // The chart series are, in order, the signal, the noise and the difference that
            // UpdateDataAutoSet fills after registration.
            ChartsResults = new ObservableCollection<SeriesResultsViewModel>() { ChartResultValueSignalNoise, ChartResultValueNoise, ChartResultValueSNR };
            IsAvailableStepFrequencyDetection = false;
        }

        #endregion

        #region Приватные методы
        /// <summary>
        /// Показ сообщения-вопроса: уверены ли вы в изменении типа измерения? Данные будут очищены
        /// </summary>
        /// <returns>true - если нажата кнопка "Да", false - если нажата кнопка "Нет"</returns>
        private static async Task<bool> ShowMessageTypeMeasureChanging()
        {
            // Resolves to true only when the user agrees to clear the data.
            return await MessageBoxWindow.ShowQuestion("Для изменения типа измерений необходимо очистить данные. Очистить?", "");
        }
        /// <summary>
        /// Обновление данных в соответствии с типом измерения
        /// </summary>
        private void UpdateTypeMeasure()
        {
            // The extensions are reset to their defaults before the suffix is appended, so
            // repeated calls do not stack suffixes. For example, "signal" plus "EC" gives
            // "signalEC". With no analyser selected, the extensions stay at the defaults and the
            // window is left unchanged.
            ExtensionSignalXML = ExtensionSignalXMLDefault;
            ExtensionNoiseXML = ExtensionNoiseXMLDefault;
            if (Analysers.Selected is not null) //Если выбран анализатор
            {
                // Every type starts the window at 1E+4. The stop is 1E+10, 30.11E+6 or 400E+6
                // depending on the type. The two HF component types use dB_mW, and the electrical
                // signal type uses dB_mkV.
                switch (TypeMeasure.Item1)
                {
                    case TypeMeasureAEMP.ElectricalComponentHF: //Электрическая составляющая
                        StartFrequencyDetection = 1E+4d;
                        StopFrequencyDetection = 1E+10d;
                        TypeAntennaAnalyser = TypeToolMeasure.Electric;
                        Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                        ExtensionSignalXML += ExtensionElectricalComponentXML;
                        ExtensionNoiseXML += ExtensionElectricalComponentXML;
                        break;
                    case TypeMeasureAEMP.MagneticalComponentHF: //Магнитная составляющая
                        StartFrequencyDetection = 1E+4d;
                        StopFrequencyDetection = 30.11E+6d;
                        TypeAntennaAnalyser = TypeToolMeasure.Magnetic;
                        Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;
                        ExtensionSignalXML += ExtensionMagneticalComponentXML;
                        ExtensionNoiseXML += ExtensionMagneticalComponentXML;
                        break;
                    case TypeMeasureAEMP.ElectricalSignal: //Электрический сигнал
                        StartFrequencyDetection = 1E+4d;
                        StopFrequencyDetection = 400E+6d;
                        TypeAntennaAnalyser = TypeToolMeasure.CurrentCollector;
                        Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;
                        ExtensionSignalXML += ExtensionElectricalSignalXML;
                        ExtensionNoiseXML += ExtensionElectricalSignalXML;
                        break;
                }
            }
        }
        /// <summary>
        /// Переход к обнаружению
        /// </summary>
        [RelayCommand]
        private async Task ToDetectionClick()
        {
            // IsEnableResearch runs first and may show its messages. The handler is invoked only
            // after it returns true and only if one is assigned.
            if (await IsEnableResearch() && ToDetection != null)
            {
                await ToDetection.Invoke();
            }
        }
        /// <summary>
        /// Изменение типа измерения
        /// </summary>
        async partial void OnTypeMeasureChanged(Tuple<TypeMeasureAEMP, string> oldValue, Tuple<TypeMeasureAEMP, string> newValue)
        {
            if (oldTypeMeasure != newValue)
            {
                // A type change needs confirmation only while signal or noise data is held. The
                // new window and extensions would not match data captured under the old type.
                if (DataSignal.Count > 0 || DataNoise.Count > 0)
                {
                    if (await ShowMessageTypeMeasureChanging())
                    {
                        // Data is cleared before the new type is applied, so no data from the old
                        // window survives.
                        Clear();
                        UpdateTypeMeasure();
                        oldTypeMeasure = newValue;
                    }
                    else if (oldTypeMeasure != null)
                    {
                        // If the user refuses, the property is set back to the previous type,
                        // which the selector shows again. There is no earlier type to restore on
                        // the first change.
                        TypeMeasure = oldTypeMeasure;
                    }
                }
                else
                {
                    // Without data, the type is recorded and applied at once.
                    oldTypeMeasure = newValue;
                    UpdateTypeMeasure();
                }
            }
        }
        /// <summary>
        /// Проверка на возможность обнаружения
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> IsEnableResearch()
        {
            // An empty table stops detection silently. The message below is shown only when rows
            // exist but none parse.
            if (TableResult.Rows.Count == 0)
            {
                return false;
            }

            // The parsed rows are kept in DataToResearchAEMP, so the ToDetection handler can read
            // them after this returns true.
            DataToResearchAEMP = GetDataToDetection();
            if (DataToResearchAEMP.Count == 0)
            {
                await ShowMessageNoFoundFrequenciesToResearch();
                return false;
            }
            // The user still has to confirm the transition even when data is available.
            if (!await ShowMessageToResearch())
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Сброс настроек обнаружения
        /// </summary>
        public override void Reset()
        {
            // The analyser is put into a sweep of centre 1.1E+5 and span 2E+5, which covers 1E+4
            // to 2.1E+5, with fixed RBW 2E+3 and auto bandwidths off.
            base.Reset();
            if (Analysers.Selected is not null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                Analysers.Selected.CentralFrequency = 1.1E+5d;
                Analysers.Selected.Span = 2E+5d;
                Analysers.Selected.RefLevel = -30;
                Analysers.Selected.IsAutoRBW = false;
                Analysers.Selected.IsAutoVBW = false;
                Analysers.Selected.RBW = 2E+3d;
                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mkV;
                // Filtering settings differ by analyser type: Standard gets the Blackman-Nuttall
                // window with VBW 5, and Eco gets FlatTop with VBW 1E+2.
                switch (Analysers.Selected.Type)
                {
                    case TypeAnalyser.Standard:
                        Analysers.Selected.SpurRejection = TupleSpurRejectionAnalyser.Standard;
                        Analysers.Selected.Window = TupleWindowAnalyser.Blackman_Nuttall;
                        Analysers.Selected.VBW = 5;
                        break;
                    case TypeAnalyser.Eco:
                        Analysers.Selected.IsAutoSelectionOutParnasEHO = true;
                        Analysers.Selected.SpurRejection = TupleSpurRejectionAnalyser.Enable;
                        Analysers.Selected.Window = TupleWindowAnalyser.FlatTop;
                        Analysers.Selected.VBW = 1E+2;
                        break;
                }
                // The start and stop are locked because CheckSwitch and GetData set them per range
                // during a run.
                Analysers.Selected.IsAvailableStartFrequency = false;
                Analysers.Selected.IsAvailableStopFrequency = false;
            }
            ButtonsStartStopSignal.TextStart = TextStartSignal;
            ButtonsStartStopNoise.TextStart = TextStartNoise;
            // If the type is already ElectricalComponentHF, the setter sees the same reference and
            // the change handler does not run. The explicit UpdateTypeMeasure call still restores
            // the window and extensions, and it turns the dB_mkV unit set above into dB_mW.
            TypeMeasure = TupleMeasureAEMP.ElectricalComponentHF;
            UpdateTypeMeasure();
        }

        public override void Clear()
        {
            // In addition to what the base clears, the registered points from the last comparison
            // are dropped.
            base.Clear();
            DataRegister.Clear();
        }

        #endregion
        #region Публичные методы
        /// <summary>
        /// Открытие данных сигнала и вывод их на графике
        /// </summary>
        /// <returns>Загрузились ли данные</returns>
        public async Task<(bool Success, List<(double FreqHz, double SignalMkV)> Data)> OpenData(string extension, string fileType)
        {
            // The main window comes from the classic desktop lifetime. Without it there is no
            // storage provider, and the method returns (false, empty list) without showing a
            // dialog.
            List<(double FreqHz, double SignalMkV)> data = new();
            Avalonia.Controls.Window? mainWindow = (Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            Avalonia.Controls.TopLevel? topLevel = null;
            if (mainWindow != null)
            {
                topLevel = Avalonia.Controls.TopLevel.GetTopLevel(mainWindow);
            }
            if (topLevel != null)
            {
                // The picker offers a single filter whose label is built from the type and
                // extension, for example "Данные(*.signalEC)".
                IReadOnlyList<IStorageFile> result = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions()
                {
                    Title = "Открыть",
                    FileTypeFilter = new[]
                    {
                            new FilePickerFileType(fileType + "(*." + extension + ")")
                            {
                                Patterns = new[] { "*."+extension },
                            }
                    }
                });

                if (result != null)
                {
                    if (result.Count > 0)
                    {
                        IStorageFile? file = result[0];
                        if (file != null)
                        {
                            // Path.GetExtension returns the extension with its dot, so ".signalEC"
                            // contains "signalEC" and passes. Only the first chosen file is used,
                            // and any other file falls through to (false, empty list).
                            if (Path.GetExtension(file.Path.AbsolutePath).Contains(extension))
                            {
                                // The result comes from Load, so any exception File.ReadAllLines
                                // throws reaches the caller.
                                return (Load(file.Path.LocalPath, out data), data);
                            }
                        }
                    }
                }
            }
            return (false, data);
        }
        /// <summary>
        /// Сохранение данных
        /// </summary>
        /// <returns>Сохранились ли данные</returns>
        public async Task<bool> SaveData(string extension, string fileType, List<(double FreqHz, double SignalMkV)> data)
        {
            // The main window is found the same way as in OpenData. Without it no save dialog is
            // shown and nothing is written.
            Avalonia.Controls.Window? mainWindow = (Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            Avalonia.Controls.TopLevel? topLevel = null;
            if (mainWindow != null)
            {
                topLevel = Avalonia.Controls.TopLevel.GetTopLevel(mainWindow);
            }
            if (topLevel != null)
            {
                // The choice list holds one file type, built the same way as the open filter.
                FilePickerFileType? fileTypePicker = new FilePickerFileType(fileType + "(*." + extension + ")") { Patterns = new[] { "*." + extension }, };
                FilePickerFileType[] fileTypes = new[] { fileTypePicker };
                IStorageFile? result = await topLevel.StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions()
                {
                    Title = "Сохранить",
                    FileTypeChoices = fileTypes
                });

                if (result != null)
                {
                    // The file is written only when the chosen path's extension contains the
                    // expected one, and it is written by Save in the "frequency value" text
                    // format.
                    if (Path.GetExtension(result.Path.LocalPath).Contains(extension))
                    {
                        Save(result.Path.LocalPath, data);
                    }
                }

            }
            return false;
        }
        /// <summary>
        /// Загрузка данных из файла
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        /// <returns>Загрузился ли файл</returns>
        public bool Load(string path, out List<(double FreqHz, double SignalMkV)> data)
        {
            // The output list is created before reading, so an empty file yields true and an empty
            // list.
            data = new();
            string[] lines = File.ReadAllLines(path);
            foreach (string line in lines)
            {
                // Each line is "frequency value" separated by a single space, as Save writes it.
                // Lines that do not parse are skipped, but a line without a space throws on parts[1].
                string[] parts = line.Split(' ');
                string textFrequency = parts[0];
                string textValue = parts[1];
                // Both fields are parsed with the current culture, matching how Save formats them
                // with ToString, so a file read back under the same culture gives the same
                // numbers.
                if (double.TryParse(textFrequency, out double frequency) && double.TryParse(textValue, out double value))
                {
                    data.Add((frequency, value));
                }
            }
            return true;
        }

        /// <summary>
        /// Сохранение данных в файл
        /// </summary>
        /// <param name="path">Путь к файлу</param>
        public void Save(string path, List<(double FreqHz, double SignalMkV)> data)
        {
            // The output has one line per point, and an empty list produces an empty file.
            string[] lines = new string[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                // A point (10000, -85.5) is written as "10000 -85.5" under a culture that uses a
                // dot as the decimal separator.
                lines[i] = data[i].FreqHz.ToString() + " " + data[i].SignalMkV.ToString();
            }
            File.WriteAllLines(path, lines);
        }
        /// <summary>
        /// Сохранение данных
        /// </summary>
        public async Task SaveDataSignal()
        {
            // The (Freq, Usig) tuples convert to (FreqHz, SignalMkV) because tuple element names
            // play no part in conversion. The saved file gets the current signal extension.
            await SaveData(ExtensionSignalXML, "Данные", DataSignal.ToList());
        }
        /// <summary>
        /// Сохранение данных
        /// </summary>
        public async Task SaveDataNoise()
        {
            // The noise data is saved the same way as the signal, with the noise extension chosen
            // by the measurement type.
            await SaveData(ExtensionNoiseXML, "Данные", DataNoise.ToList());
        }

        /// <summary>
        /// Открытие данных
        /// </summary>
        public async Task OpenDataSignal()
        {
            (bool Success, List<(double FreqHz, double SignalMkV)> Data) opened = await OpenData(ExtensionSignalXML, "Данные");
            // Loaded points replace the signal data and its chart. The label changes to "update"
            // so the next capture reads as a refresh.
            if (opened.Success)
            {
                DataSignal.Clear();
                DataSignal.AddRange(opened.Data);
                ChartResultValueSignalNoise.Clear();
                ChartResultValueSignalNoise.SetData(DataSignal.ToArray());
                ButtonsStartStopSignal.TextStart = TextUpdateSignal;
            }
        }
        /// <summary>
        /// Открытие данных шума
        /// </summary>
        public async Task OpenDataNoise()
        {
            (bool Success, List<(double FreqHz, double SignalMkV)> Data) opened = await OpenData(ExtensionNoiseXML, "Данные");
            // This mirrors OpenDataSignal for the noise collection, its chart and its button
            // label.
            if (opened.Success)
            {
                DataNoise.Clear();
                DataNoise.AddRange(opened.Data);
                ChartResultValueNoise.Clear();
                ChartResultValueNoise.SetData(DataNoise.ToArray());
                ButtonsStartStopNoise.TextStart = TextUpdateNoise;
            }
        }

        /// <summary>
        /// Проверка на то, стоит ли ставить на паузу при получении данных с анализатора
        /// </summary>
        /// <returns></returns>
        public override bool CheckStop()
        {
            // Returning false means the data from the analyser never causes a pause.
            return false;
        }
        /// <summary>
        /// Обновление данных с устройств
        /// </summary>
        public override async Task<bool> UpdateDataAutoSet()
        {
            // Each group is disabled while the other is capturing, so only one spectrum is
            // collected at a time.
            ButtonsStartStopSignal.IsEnabled = !ButtonsStartStopNoise.IsAuto;
            ButtonsStartStopNoise.IsEnabled = !ButtonsStartStopSignal.IsAuto;
            if (Analysers.Selected.Type == TypeAnalyser.Eco)
            {
                Analysers.Selected.IsAutoSelectionOutParnasEHO = true;
            }
            // There is one package count per range, which the progress methods sum. For a Standard
            // analyser each range is configured and its FullProgress read. Other types estimate
            // the count as the range width divided by 1000, so 1E+4 to 2E+5 gives round(190) =
            // 190.
            countsPackagesInRanges = new int[Ranges.Count];
            if (Analysers.Selected.Type == TypeAnalyser.Standard)
            {
                for (int i = 0; i < Ranges.Count; i++)
                {
                    // The first range's start is raised to the detection start if it lies below
                    // it, and the last range's stop is lowered to the detection stop if it lies
                    // above it.
                    double freqStart = i == 0 && Ranges[i].FreqStart < StartFrequencyDetection ? StartFrequencyDetection : Ranges[i].FreqStart;
                    double freqStop = i == Ranges.Count - 1 && Ranges[i].FreqStop > StopFrequencyDetection ? StopFrequencyDetection : Ranges[i].FreqStop;
                    Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.StartStop;
                    Analysers.Selected.StartFrequency = freqStart;
                    Analysers.Selected.StopFrequency = freqStop;
                    await Analysers.Selected.UpdateParametersAsync();
                    countsPackagesInRanges[i] = (int)Analysers.Selected.FullProgress;
                }
            }
            else
            {
                for (int i = 0; i < Ranges.Count; i++)
                {
                    countsPackagesInRanges[i] = (int)Math.Round((Ranges[i].FreqStop - Ranges[i].FreqStart) / 1000);
                }
            }
            // GetData is called first and sets isGettingData before its first await. ShowProgress
            // then polls until GetData clears that flag.
            await Task.WhenAll(GetData(), ShowProgress());
            // GetData sets fullRangeValues to null when the analyser read fails. In that case
            // nothing is stored and the run only resets its buttons.
            if (fullRangeValues is not null)
            {
                // The group whose IsAuto flag was set by its start method decides whether the
                // sweep becomes signal or noise.
                if (ButtonsStartStopSignal.IsAuto)
                {
                    DataSignal.Clear();
                    DataSignal.AddRange(fullRangeValues);
                    ChartResultValueSignalNoise.Clear();
                    ChartResultValueSignalNoise.SetData(DataSignal.ToArray());
                    ButtonsStartStopSignal.TextStart = TextUpdateSignal;
                }
                else if (ButtonsStartStopNoise.IsAuto)
                {
                    DataNoise.Clear();
                    DataNoise.AddRange(fullRangeValues);
                    ChartResultValueNoise.Clear();
                    ChartResultValueNoise.SetData(DataNoise.ToArray());
                    ButtonsStartStopNoise.TextStart = TextUpdateNoise;
                }
                // Signal and noise are paired by index. That lines up the frequencies when both
                // came from the same Ranges on the 2000 Hz grid that GetData builds.
                if (DataSignal.Count > 0 && DataSignal.Count == DataNoise.Count)
                {
                    // All captured points are counted here, including those outside the detection
                    // window.
                    CountAllFrequencies = DataSignal.Count;
                    ObservableCollection<(double FreqHZ, double Delta)> dataDelta = new();
                    double delta;
                    double freq;
                    TableResult.Clear();
                    DataRegister.Clear();

                    TextProgress = TextProgressProcessing;
                    FullProgress = DataSignal.Count;
                    StartTimeProgress = DateTime.Now;
                    // The comparison runs on a worker thread. Progress goes to the UI through
                    // Dispatcher.UIThread.Invoke every progressStep points: 50000 points give a
                    // step of 500, and fewer than 100 points give a step of 1.
                    await Task.Run(() =>
                    {
                        int progressStep = Math.Max(1, DataSignal.Count / 100);
                        for (int i = 0; i < DataSignal.Count; i++)
                        {
                            if (i % progressStep == 0)
                            {
                                Avalonia.Threading.Dispatcher.UIThread.Invoke(() =>
                                {
                                    CurrentProgress = i;
                                    UpdateTimeProgress();
                                });
                            }
                            // A noise level above the signal gives a negative difference, which is
                            // clipped to zero. For example, signal 20 and noise 25 give 0, not -5.
                            delta = DataSignal[i].Item2 - DataNoise[i].Item2;
                            delta = delta > 0 ? delta : 0.0d;
                            freq = DataSignal[i].Freq;
                            // Only points inside the window are registered and charted, so
                            // DataRegister can be shorter than DataSignal.
                            if (freq >= StartFrequencyDetection && freq <= StopFrequencyDetection)
                            {
                                int registerIndex = DataRegister.Count;
                                DataRegister.Add((freq, DataSignal[i].Usig, DataNoise[i].Unois, delta));
                                dataDelta.Add((freq, delta));
                                // A point counts as dangerous when its dU exceeds Limit. The same
                                // test selects the table rows later.
                                if (DataRegister[registerIndex].dU > Limit)
                                {
                                    CountDangerousFrequencies++;
                                }
                            }
                        }
                    });
                    UpdateTimeProgress();
                    // With no point above the limit, the user is told nothing was found. The run
                    // ends with signal and noise kept and the table left empty.
                    if (CountDangerousFrequencies == 0)
                    {
                        await MessageBoxWindow.ShowInfo("Сигналы не обнаружены", TypeButtonsMessageBox.Ok);
                        return stopRegister();
                    }

                    // Both counters are doubles, so this is the share in percent. For example,
                    // 5 of 20 gives 25, and the question appears.
                    if (Math.Round(CountDangerousFrequencies / CountAllFrequencies * 100) > 10.0d)
                    {
                        // If the user declines, the table is not filled and the captured spectra
                        // stay in place.
                        if (!await MessageBoxWindow.ShowQuestion("Зарегистрировано " + CountDangerousFrequencies.ToString() + " сигналов.\nВы уверены в корректности измерений?\n", "Регистрация сигналов"))
                        {
                            return stopRegister();
                        }
                    }
                    // The labels go back to "start" because both spectra are cleared below, once
                    // the table is filled.
                    ButtonsStartStopSignal.TextStart = TextStartSignal;
                    ButtonsStartStopNoise.TextStart = TextStartNoise;
                    TableResult.IsEditing = true;
                    // DataRegister holds only in-window points, so the levels are taken from it,
                    // not from DataSignal and DataNoise at the same index.
                    for (int i = 0; i < DataRegister.Count; i++)
                    {
                        if (DataRegister[i].dU > Limit)
                        {
                            // Frequencies go into the table in megahertz, for example 1.5E+6 Hz
                            // becomes 1.5. GetDataToDetection multiplies by 1E+6 to get hertz
                            // back.
                            int row = TableResult.Rows.Count;
                            TableResult.Rows.Add();
                            TableResult.SetValueCell(Column_F_HF, row, DataRegister[i].Freq / 1000000);
                            TableResult.SetValueCell(Column_S_N, row, DataRegister[i].Usig);
                            TableResult.SetValueCell(Column_N, row, DataRegister[i].Unois);
                            TableResult.SetValueCell(Column_SNR, row, DataRegister[i].dU);
                        }
                    }
                    // Both spectra are dropped after registration, so the next comparison needs a
                    // new signal and a new noise capture.
                    DataSignal.Clear();
                    DataNoise.Clear();
                    TableResult.IsEditing = false;
                    ChartResultValueSNR.Clear();
                    // The delta chart shows every in-window point, not only those above the limit.
                    ChartResultValueSNR.SetData(dataDelta.ToArray());
                }
            }
            // These resets match stopRegister, which runs right after. Every return path of this
            // method goes through stopRegister and so returns false.
            IsAutoSet = false;
            ButtonsStartStopSignal.IsAuto = false;
            ButtonsStartStopNoise.IsAuto = false;
            ButtonsStartStopSignal.IsEnabled = true;
            ButtonsStartStopNoise.IsEnabled = true;
            return stopRegister();
        }
        private bool stopRegister()
        {
            // This ends a run: it clears the auto flags and enables both groups again, whatever
            // the outcome.
            IsAutoSet = false;
            ButtonsStartStopSignal.IsAuto = false;
            ButtonsStartStopNoise.IsAuto = false;
            ButtonsStartStopSignal.IsEnabled = true;
            ButtonsStartStopNoise.IsEnabled = true;
            return false;
        }
        /// <summary>
        /// No stepping happens here. GetData walks through Ranges itself.
        /// </summary>
        public override void SetNextFrequencies()
        {
        }
        public override async Task<bool> CheckSwitch()
        {
            // The range list is rebuilt from scratch only when the base check passes, and it is
            // emptied first on each call.
            if (await base.CheckSwitch())
            {
                Ranges.Clear();
                // In automatic switch mode, the ranges come from the selected input. A range is
                // kept only if its measuring tool type matches the input's and it has an output
                // assigned.
                if (App.ManagerSwitches.SelectedModeControl.Type == TypeModeControlSwitch.Types.Automatic)
                {
                    double minStart = double.MaxValue;
                    double maxStop = double.MinValue;
                    foreach (RangeAutoModeSwitchViewModel range in App.ManagerSwitches.SelectedFromInput.Ranges)
                    {
                        if (range.TypeToolMeasure.Type == App.ManagerSwitches.SelectedInputTypeToolMeasure.Type && range.InputOutput is not null)
                        {
                            if (minStart > range.FrequencyStart)
                            {
                                minStart = range.FrequencyStart;
                            }
                            if (maxStop < range.FrequencyStop)
                            {
                                maxStop = range.FrequencyStop;
                            }
                            Ranges.Add((range.FrequencyStart, range.FrequencyStop));
                        }
                    }
                    // If no range matched, both extremes keep their sentinel values and the check
                    // fails.
                    if (minStart == double.MaxValue)
                    {
                        return false;
                    }
                    if (maxStop == double.MinValue)
                    {
                        return false;
                    }
                    // Only the outer bounds are compared with the detection window: the lowest
                    // start must reach down to it and the highest stop must reach up to it.
                    if (minStart > StartFrequencyDetection)
                    {
                        return false;
                    }
                    if (maxStop < StopFrequencyDetection)
                    {
                        return false;
                    }
                    // Ranges are sorted in place by ascending start with a bubble sort.
                    for (int i = 0; i < Ranges.Count - 1; i++)
                    {
                        for (int j = 0; j < Ranges.Count - 1 - i; j++)
                        {
                            if (Ranges[j].FreqStart > Ranges[j + 1].FreqStart)
                            {
                                (double, double) t = Ranges[j + 1];
                                Ranges[j + 1] = Ranges[j];
                                Ranges[j] = t;
                            }
                        }
                    }
                    // Ranges that overlap the window are kept, and the outer edges are then pinned
                    // to the window. With window 1E+4 to 30.11E+6, the ranges (9E+3, 1E+6) and
                    // (1E+6, 50E+6) become (1E+4, 1E+6) and (1E+6, 30.11E+6).
                    List<(double FreqStart, double FreqStop)> rangesInWindow = new();
                    for (int i = 0; i < Ranges.Count; i++)
                    {
                        if (Ranges[i].FreqStart < StopFrequencyDetection && Ranges[i].FreqStop > StartFrequencyDetection)
                        {
                            rangesInWindow.Add(Ranges[i]);
                        }
                    }
                    Ranges = rangesInWindow;
                    Ranges[0] = (StartFrequencyDetection, Ranges[0].FreqStop);
                    Ranges[Ranges.Count - 1] = (Ranges[Ranges.Count - 1].FreqStart, StopFrequencyDetection);
                }
                else
                {
                    // Without automatic switching, the whole window is swept as one range.
                    Ranges.Add((StartFrequencyDetection, StopFrequencyDetection));
                }
                if (Analysers.Selected is not null && Analysers.Selected.Type == TypeAnalyser.Eco)
                {
                    for (int i = 0; i < Ranges.Count; i++)
                    {
                        if (Ranges[i].FreqStart < 16E+6d)
                        {
                            int j = 0;
                            for (j = 1; j < (Ranges[i].FreqStop - Ranges[i].FreqStart) / 0.2E+6d; j++)
                            {
                                double value = Ranges[i].FreqStart + 0.2E+6d * j;
                                if (value < 16E+6d)
                                {
                                    Ranges.Insert(i + j, (value, value + 0.2E+6d));
                                }
                                else
                                {
                                    Ranges.Insert(i + j, (value, Ranges[i].FreqStop));
                                    break;
                                }

                            }
                            Ranges[i] = (Ranges[i].FreqStart, Ranges[i].FreqStart + 0.2E+6d);
                            i += j;
                        }
                    }
                    for (int i = 0; i < Ranges.Count; i++)
                    {
                        if (Ranges[i].FreqStop - Ranges[i].FreqStart >= 100E+6d)
                        {
                            int j = 0;
                            for (j = 1; j < Ranges[i].FreqStop / (90E+6d); j++)
                            {
                                double value = Ranges[i].FreqStart + (90E+6d) * j;
                                if (value + (90E+6d) < Ranges[i].FreqStop)
                                {
                                    Ranges.Insert(i + j, (value, value + (90E+6d)));
                                }
                                else
                                {
                                    Ranges.Insert(i + j, (value, Ranges[i].FreqStop));
                                    break;
                                }
                            }
                            Ranges[i] = (Ranges[i].FreqStart, Ranges[i].FreqStart + (90E+6d));
                            Ranges[i + j] = (Ranges[i + j - 1].FreqStop, Ranges[i + j].FreqStop);
                            i += j - 1;
                        }
                    }
                    // The first range that ends above a boundary frequency read from the analyser
                    // is split there into two ranges. The break means at most one split is made.
                    for (int i = 0; i < Ranges.Count; i++)
                    {
                        if (Ranges[i].FreqStop > Analysers.Selected.FrequencyVCHOToVCHNParnasEHO)
                        {
                            Ranges.Insert(i + 1, (Analysers.Selected.FrequencyVCHOToVCHNParnasEHO, Ranges[i].FreqStop));
                            Ranges[i] = (Ranges[i].FreqStart, Analysers.Selected.FrequencyVCHOToVCHNParnasEHO);
                            break;
                        }
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Начать сбор данных сигнала
        /// </summary>
        public async Task StartSignalAsync()
        {
            // The analyser's start and stop are remembered before the run changes them per range.
            // UpdateSettingsAfterStopAuto puts them back.
            lastStartFrequencyAnalyser = Analysers.Selected.StartFrequency;
            lastStopFrequencyAnalyser = Analysers.Selected.StopFrequency;
            // IsAuto is set before the run starts, because UpdateDataAutoSet reads it to decide
            // where the sweep goes. ButtonsStartStop points the base class at the active group.
            ButtonsStartStopSignal.IsAuto = true;
            ButtonsStartStop = ButtonsStartStopSignal;
            await StartAutoAsync();
        }
        /// <summary>
        /// Начать сбор данных шума
        /// </summary>
        public async Task StartNoiseAsync()
        {
            // The noise start mirrors the signal start. It saves the analyser's start and stop so
            // UpdateSettingsAfterStopAuto can put them back.
            lastStartFrequencyAnalyser = Analysers.Selected.StartFrequency;
            lastStopFrequencyAnalyser = Analysers.Selected.StopFrequency;
            ButtonsStartStopNoise.IsAuto = true;
            ButtonsStartStop = ButtonsStartStopNoise;
            await StartAutoAsync();
        }
        public override void UpdateSettingsAfterStopAuto()
        {
            // The start and stop saved by StartSignalAsync or StartNoiseAsync are written back
            // after the per-range changes.
            Analysers.Selected.StartFrequency = lastStartFrequencyAnalyser;
            Analysers.Selected.StopFrequency = lastStopFrequencyAnalyser;
        }
        /// <summary>
        /// Обновление данных смены диапазонов
        /// </summary>
        public override void UpdateStartSetting()
        {
            // The analyser's centre frequency is shown as the current HF value, and the LF value
            // is reported as zero.
            CurrentFrequencyHF = Analysers.Selected.CentralFrequency;
            CurrentFrequencyLF = 0.0d;
        }
        /// <summary>
        /// Получение характеристик исследоания и записи из таблицы
        /// </summary>
        public List<(double FreqHz, double Usig, double Unois)> GetDataToDetection()
        {
            // A row is used only if the frequency, signal and noise cells all parse. Other rows
            // are skipped, so the result can be empty even when the table has rows.
            List<(double FreqHz, double Usig, double Unois)> dataToDetection = new();
            for (int i = 0; i < TableResult.DataTable.Rows.Count; i++)
            {
                if (TableResult.GetValueCellDouble(Column_F_HF, i, out double frequency) && TableResult.GetValueCellDouble(Column_S_N, i, out double signal) && TableResult.GetValueCellDouble(Column_N, i, out double noise))
                {
                    frequency = frequency * 1E+6d;
                    dataToDetection.Add((frequency, signal, noise));
                }
            }
            return dataToDetection;
        }

        public override void UpdateFullProgress()
        {
            // The total is the sum of the per-range package counts, multiplied by the maximum
            // averaging count when averaging is on. For example, counts 190 and 400 give 590, and
            // averaging by 10 gives 5900.
            FullProgress = 0;
            CurrentProgress = 0;
            FullProgress = countsPackagesInRanges.Sum();
            if (Analysers.Selected is not null && Analysers.Selected.IsEnableAveraging)
            {
                FullProgress = FullProgress * (int)Analysers.Selected.MaximumCountAveraging;
            }
        }
        public override void UpdateCurrentProgress()
        {
            int progress = 0;
            // Progress is the sum of the packages in the ranges already done. The analyser's
            // progress within the current range is added only for a Standard analyser.
            for (int i = 0; i < currentRange; i++)
            {
                progress += countsPackagesInRanges[i];
            }
            if (Analysers.Selected is not null && Analysers.Selected.Type == TypeAnalyser.Standard)
            {
                progress += (int)Analysers.Selected.CurrentProgress;
                // With averaging, the sum is scaled and the current averaging pass is added. For
                // example, 240 done, maximum 10, pass 3 and FullProgress 400 give 2400 + 1200 =
                // 3600.
                if (Analysers.Selected.IsEnableAveraging)
                {
                    if (Analysers.Selected.Type == TypeAnalyser.Standard)
                    {
                        progress = progress * (int)Analysers.Selected.MaximumCountAveraging;
                        progress += (int)Analysers.Selected.FullProgress * (int)Analysers.Selected.CountAveraging;
                    }
                    else
                    {
                        progress = progress * (int)Analysers.Selected.MaximumCountAveraging;
                        progress += countsPackagesInRanges[currentRange] * (int)Analysers.Selected.CountAveraging;
                    }
                }
            }
            CurrentProgress = progress;
        }

        /// <summary>
        /// Показ текстового прогресса
        /// </summary>
        private async Task ShowProgress()
        {
            // The polling runs on a worker thread and blocks only that thread for 100 ms per pass.
            // The elapsed time is updated only when progress moves, and once more after the
            // capture ends.
            await Task.Run(() =>
            {
                UpdateFullProgress();
                StartTimeProgress = DateTime.Now;
                int lastProgress = 0;
                while (isGettingData)
                {
                    UpdateCurrentProgress();
                    if (lastProgress != CurrentProgress)
                    {
                        lastProgress = CurrentProgress;
                        UpdateTimeProgress();
                    }
                    Task.Delay(100).Wait();
                }
                UpdateCurrentProgress();
                UpdateTimeProgress();
            });
        }

        /// <summary>
        /// Получение данных с ВЧ генератор и анализатора спектра
        /// </summary>
        /// <returns></returns>
        private async Task<(double, double)[]> GetData()
        {
            // The flag is set before the first await, so it is already true when ShowProgress
            // starts polling.
            isGettingData = true;
            List<(double, double)>[] valuesRanges = new List<(double, double)>[Ranges.Count];
            for (int i = 0; i < Ranges.Count; i++)
            {
                // UpdateCurrentProgress reads currentRange to know how many ranges are finished.
                currentRange = i;
                double start = Ranges[i].FreqStart;
                double stop = Ranges[i].FreqStop;
                // Each range is resampled onto a fixed grid with a 2000 Hz step, whatever bin size
                // the analyser uses.
                double step = 2000;

                if (Analysers.Selected is not null)
                {
                    Analysers.Selected.FrequencyAssignment = TypeFrequencyAssignment.StartStop;
                    Analysers.Selected.StartFrequency = start;
                    Analysers.Selected.StopFrequency = stop;
                }

                await Analysers.Selected.UpdateParametersAsync();

                // If the analyser read fails, the remaining ranges are skipped and the null result
                // tells UpdateDataAutoSet there is nothing to store.
                if (!await GetDataAnalyser(false))
                {
                    isGettingData = false;
                    fullRangeValues = null;
                    return fullRangeValues;
                }

                List<(double Freq, double Value)> values = new();

                // Bin frequencies are built from the trace start and the bin size, one for each
                // spectrum value.
                double[] freq = ToolsMethodHF.GetFreqs(Analysers.Selected.Spectrum.Count, Analysers.Selected.TraceStartFrequency, Analysers.Selected.TraceBinSize);
                double[] data = Analysers.Selected.Spectrum.ToArray();
                bool isLog = Analysers.Selected.IsLog;
                // Logarithmic readings are converted to volts before interpolation and converted
                // back afterwards, so the interpolation is linear in volts.
                if (isLog)
                {
                    for (int k = 0; k < data.Length; k++)
                    {
                        data[k] = ConverterUnitsMeasure.ConvertToV(data[k], Analysers.Selected.UnitMeasure.Item1, 50d);
                    }
                }

                // InterpolateSorted needs the frequencies in ascending order, which the
                // start-plus-bin-size construction gives.
                MathNet.Numerics.Interpolation.LinearSpline linearSpline = MathNet.Numerics.Interpolation.LinearSpline.InterpolateSorted(freq, data);

                // The grid includes the start but not the stop. For example, (1E+4, 2.1E+5) gives
                // 100 points, from 10000 to 208000.
                for (double j = start; j < stop; j += step)
                {
                    values.Add((j, isLog ? ConverterUnitsMeasure.ConvertFromV(linearSpline.Interpolate(j), Analysers.Selected.UnitMeasure.Item1, 50d) : linearSpline.Interpolate(j)));
                }

                valuesRanges[i] = values;
            }

            // The per-range lists are combined by ToolsMethodHF.MergeVectors into the single array
            // that UpdateDataAutoSet stores as signal or noise.
            fullRangeValues = ToolsMethodHF.MergeVectors(valuesRanges.ToArray());
            isGettingData = false;
            return fullRangeValues;
        }

        /// <summary>
        /// The counts start empty and are replaced per run in UpdateDataAutoSet. fullRangeValues
        /// starts as an empty array and becomes null only after a failed capture.
        /// </summary>
        int[] countsPackagesInRanges = new int[0];
        (double Freq, double Value)[] fullRangeValues = new (double, double)[0];

        #endregion
    }
    public partial class RegisterAEMPViewModel
    {
        /// <summary>
        /// Список диапазонов
        /// </summary>
        private List<(double FreqStart, double FreqStop)> Ranges = new();
        /// <summary>
        /// Для восстановления частоты старт и конец
        /// </summary>
        private double lastStartFrequencyAnalyser;
        /// <summary>
        /// This stop value is paired with the saved start. Both are written by the start methods
        /// and read by UpdateSettingsAfterStopAuto.
        /// </summary>
        private double lastStopFrequencyAnalyser;

        /// <summary>
        /// Была ли проверена смена диапазонов
        /// </summary>
        private bool isCorrectSettingsRangesSwitch = false;
        /// <summary>
        /// Получаются ли данные с анализатора
        /// </summary>
        private bool isGettingData = false;
        /// <summary>
        /// Текущий диапазон
        /// </summary>
        private int currentRange = 0;
        /// <summary>
        /// Данные сигнала
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<(double Freq, double Usig)> dataSignal = new();
        /// <summary>
        /// Данные шума
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<(double Freq, double Unois)> dataNoise = new();
        /// <summary>
        /// Кнопки "Старт" и "Стоп" для измерения сигнала
        /// </summary>
        [ObservableProperty]
        private ButtonsStartStopViewModel buttonsStartStopSignal = new();
        /// <summary>
        /// Кнопки "Старт" и "Стоп" для измерения шума
        /// </summary>
        [ObservableProperty]
        private ButtonsStartStopViewModel buttonsStartStopNoise = new();
        /// <summary>
        /// Extension для записи/чтения данных файлов -> сигнала
        /// </summary>
        public string ExtensionSignalXML = "signal";
        /// <summary>
        /// Extension для записи/чтения данных файлов -> шум
        /// </summary>
        public string ExtensionNoiseXML = "noise";
    }
}

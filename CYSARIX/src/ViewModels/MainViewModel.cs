/*
 * Main window view model that switches the application between an analyser tab, a demodulation tab
 * and the ФСБ/ФСТЭК measurement-method tabs, all driven by one shared selected analyser. Every tab
 * command first awaits HideAllTabs, which disables the UI, hides all tabs, clears every selection
 * flag, routes the switches to Electric and stops every method and the analyser. The command then
 * resets, binds, updates and starts its own method and raises only its own flags. Reset later uses
 * those private selection flags to reapply defaults to whichever tab was opened last. The
 * constructor builds the settings pages, creates every method view model in its static ViewModel
 * slot, seeds default step settings and connects the Research methods to one shared XML file of LF
 * lists.
 */
using Avalonia;
using Avalonia.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using System.IO;

using System.Data;
using CYSARIX.Controls;
using CYSARIX.Controls.Settings;
using System.Collections.ObjectModel;
using AlmeRa;
using ParnasPeripheralDevices;
using ParnasBaseControls;
using Avalonia.Controls;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ParnasData;
using ParnasBaseControls.MessageBox;
using ParnasBaseControls.Extensions;
using System.Diagnostics;
using ParnasAudio;

namespace CYSARIX.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Side panel widths are fixed at 300 and cannot change, so they raise no change
        /// notifications.
        /// </summary>
        public double WidthPanelLeft => 300;
        public double WidthPanelRight => 300;

        /// <summary>
        /// Label column widths inside the side panels start at 70 and can be changed through the
        /// generated observable properties.
        /// </summary>
        [ObservableProperty]
        private double widthLabelPanelLeft = 70;

        [ObservableProperty]
        private double widthLabelPanelRight = 70;

        /// <summary>
        /// Caption of the open tab, built from the Header strings below, for example "ФСТЭК - ВЧП -
        /// Исследование опасных частот" for the ВЧП research tab.
        /// </summary>
        [ObservableProperty]
        private string selectedItemName = "";

        /// <summary>
        /// HideAllTabs sets this to false, and each tab command sets it back to true only inside
        /// its successful branch. If no analyser is selected, or the method's view model slot is
        /// null, the UI stays disabled after the switch.
        /// </summary>
        [ObservableProperty]
        private bool isEnableAll = true;

        /// <summary>
        /// Visibility flags are shared between tabs. The detection flag serves ФСТЭК ВЧО/ВЧН/ВЧП
        /// detection, АЭМП detection and АЭМП registration. The research flag serves the ФСТЭК
        /// research tabs, АЭМП research and both ФСБ research tabs. HideAllTabs clears every one of
        /// these flags.
        /// </summary>
        [ObservableProperty]
        private bool isVisibleTabAnalyser = false;
        [ObservableProperty]
        private bool isEnabledTabAnalyser = true;
        [ObservableProperty]
        private bool isVisibleTabDemodulation = false;
        [ObservableProperty]
        private bool isEnabledTabDemodulation = true;
        [ObservableProperty]
        private bool isVisibleTabDetectionFstek = false;
        [ObservableProperty]
        private bool isVisibleTabResearchFstek = false;
        [ObservableProperty]
        private bool isVisibleTabAutoResearchFstek = false;
        [ObservableProperty]
        private bool isVisibleTabDetectionFsb = false;
        [ObservableProperty]
        private bool isVisibleTabAttenuationPeminFstek = false;
        [ObservableProperty]
        private bool isVisibleTabAttenuationAempFstek = false;


        /// <summary>
        /// These availability flags start false and are changed only by SetAviableMethods. A tab
        /// stays disabled until the available methods have been reported.
        /// </summary>
        [ObservableProperty]
        private bool isEnabledTabFsbVcho = false;
        [ObservableProperty]
        private bool isEnabledTabFsbVchn = false;

        [ObservableProperty]
        private bool isEnabledTabFstekVcho = false;
        [ObservableProperty]
        private bool isEnabledTabFstekVchn = false;
        [ObservableProperty]
        private bool isEnabledTabFstekVchp = false;
        [ObservableProperty]
        private bool isEnabledTabFstekAemp = false;
        [ObservableProperty]
        private bool isEnabledTabFstekPemin = false;

        /// <summary>
        /// Field initialisers run before the constructor body, so these four slots take whatever
        /// the static ViewModel slots hold before the constructor replaces them. Each tab command
        /// later assigns the instance it opens. DetectionFSB starts from the ФСТЭК ВЧО detection
        /// slot and is only replaced when an ФСБ detection tab is opened.
        /// </summary>
        [ObservableProperty]
        public object detection_FSTEK = DetectionVCHO_FSTEK.ViewModel;
        [ObservableProperty]
        public object research_FSTEK = ResearchVCHO_FSTEK.ViewModel;
        [ObservableProperty]
        public object autoResearchFSTEK = AutoResearchVCHO_FSTEK.ViewModel;
        [ObservableProperty]
        public object detectionFSB = DetectionVCHO_FSTEK.ViewModel;
        /// <summary>
        /// Holds whichever ПЭМИН attenuation model (ether or noise) was opened last. It stays unset
        /// until one of those two tabs is selected.
        /// </summary>
        [ObservableProperty]
        public object attenuationPemin;
        /// <summary>
        /// The ether and noise attenuation models are created once with this object and reused by
        /// every selection of their tabs, and by Reset and HideAllTabs.
        /// </summary>
        [ObservableProperty]
        public AttenuationEtherPeminViewModel attenuationPeminEther = new AttenuationEtherPeminViewModel();
        [ObservableProperty]
        public AttenuationNoisePeminViewModel attenuationPeminNoise = new AttenuationNoisePeminViewModel();

        /// <summary>
        /// Bound to AttenuationAempEther when the АЭМП attenuation tab opens, and unset before
        /// that.
        /// </summary>
        [ObservableProperty]
        public object attenuationAemp;
        [ObservableProperty]
        public AttenuationAempViewModel attenuationAempEther = new AttenuationAempViewModel();
        /// <summary>
        /// Shown only for the АЭМП registration, auto-research, detection and research tabs. The
        /// АЭМП attenuation tab leaves it hidden.
        /// </summary>
        [ObservableProperty]
        private bool isVisiblePanelSettingsAEMP = false;

        [ObservableProperty]
        private ManagerPeripheralDevice comDeviceManager;

        /// <summary>
        /// Read by ShutDown and TabSettingsSelected through the current field value, so a manager
        /// assigned after construction is still picked up there.
        /// </summary>
        [ObservableProperty]
        private ManagerGenerators managerGenerators;
        /// <summary>
        /// ShutDown unlocks switches through this property. HideAllTabs instead sets the routing
        /// through App.ManagerSwitches.
        /// </summary>
        [ObservableProperty]
        private ManagerSwitchesViewModel managerSwitches;
        [ObservableProperty]
        private ManagerAudio managerAudio;

        /// <summary>
        /// Set to true in the constructor only when running on Linux. This matches ShutDown, which
        /// does nothing on other systems.
        /// </summary>
        [ObservableProperty]
        private bool allowShutDown = false;

        /// <summary>
        /// Settings window content holding the interface, analyser and high-frequency generator
        /// pages, created once and shown again on every TabSettingsSelected.
        /// </summary>
        private MainSettingsView mainSettingsView;

        private SettingsViewModel settingsInterface;
        private SettingsInterfaceView settingsInterfaceView;

        private SettingsViewModel settingsAnalyser;
        /// <summary>
        /// Analyser page of the settings window. TabSettingsSelected sets its DataContext to the
        /// currently selected analyser each time the window opens.
        /// </summary>
        SettingsRefView settingsAnalyserRefClockView;

        private SettingsViewModel settingsGenerators;
        /// <summary>
        /// Generator page of the settings window. Its DataContext is reassigned from
        /// managerGenerators on every opening.
        /// </summary>
        SettingsRefClockGeneratorView settingsRefClockGeneratorView;

        /// <summary>
        /// Static reference to the most recently constructed MainViewModel, assigned early in the
        /// constructor.
        /// </summary>
        public static MainViewModel Instance;

        /// <summary>
        /// Setup order matters: MainConfig must exist before the analyser section, the interface
        /// settings page and GetPathSettingSteps read it. The LF list store must exist before the
        /// Research view models receive delegates that use it.
        /// </summary>
        public MainViewModel()
        {
            // In-memory copy of listlf.ini. SaveList and LoadList keep one table per Research
            // method name in it.
            dataSetListLF = new DataSet();
            dataSetListLF.DataSetName = "ListLF";
            pathConfigListLF = System.IO.Path.Combine(MainConfig.ConfigsDirectory, "listlf.ini");
            FileTools.CheckExistsFile(pathConfigListLF);

            // Instance is assigned before the settings views and method view models are created,
            // so it already refers to this object while they are being built.
            Instance = this;

            MainConfig = new MainConfig();

            // All analyser-related keys live in the "analysers" section of the main config.
            // saveAutoRefClock writes back into the same section.
            sectionSettingsAnalyser = new SectionMainConfig("analysers", MainConfig);

            // The stored flag is read once here. "1" means on, and any other value, including a
            // missing key, means off.
            string autoRefClock = sectionSettingsAnalyser.GetValue(AutoRefClockKey);

            // Applies the stored flag to an analyser that is already selected when this view model
            // is created.
            if (Analysers.Selected != null)
            {
                Analysers.Selected.IsAutoInputRefClock = autoRefClock == "1";
            }
            // One delegate instance is kept in a variable so that the same reference can be
            // unsubscribed from the old analyser and subscribed to the new one. It stores "1" or
            // "0" whenever the selected analyser reports updated parameters.
            AnalyserViewModel.ParametersUpdatedHandler saveAutoRefClock = () =>
            {
                sectionSettingsAnalyser.SetValue(AutoRefClockKey, Analysers.Selected.IsAutoInputRefClock ? "1" : "0");
            };
            // On every analyser change, the old analyser stops saving the flag. The new selection,
            // read from Analysers.Selected rather than from the handler argument, gets the startup
            // value and starts saving on its own updates.
            Analysers.SelectedAnalyserChanged += (oldAnalyser, newAnalyser) =>
            {
                if (oldAnalyser != null)
                {
                    oldAnalyser.ParametersUpdated -= saveAutoRefClock;
                }
                if (Analysers.Selected != null)
                {
                    Analysers.Selected.IsAutoInputRefClock = autoRefClock == "1";
                    Analysers.Selected.ParametersUpdated += saveAutoRefClock;
                }
            };

            settingsAnalyserRefClockView = new SettingsRefView();
            settingsAnalyser = new SettingsViewModel() { Header = "Анализатор", View = settingsAnalyserRefClockView };

            settingsRefClockGeneratorView = new SettingsRefClockGeneratorView() { DataContext = this.managerGenerators };
            settingsGenerators = new SettingsViewModel() { Header = "Генератор ВЧ", View = settingsRefClockGeneratorView };

            settingsInterfaceView = new SettingsInterfaceView();
            // Scale follows the interface page's ScaleProperty, so a scale chosen in settings
            // reaches every view bound to Scale.
            settingsInterfaceView.GetObservable(SettingsInterfaceView.ScaleProperty).
                Subscribe(value => Scale = value);

            settingsInterfaceView.SetConfig(MainConfig);

            settingsInterface = new SettingsViewModel()
            {

                Header = "Интерфейс",
                View = settingsInterfaceView
            };

            mainSettingsView = new MainSettingsView();
            // Page order in the settings window is interface, analyser, generator. The interface
            // page is selected initially.
            mainSettingsView.AllSettings = new ObservableCollection<SettingsViewModel> { settingsInterface, settingsAnalyser, settingsGenerators };

            mainSettingsView.SelectedSetting = settingsInterface;

            // Power-off from the application is offered only on Linux. ShutDown checks the same
            // condition again.
            if (OperatingSystem.IsLinux())
            {
                AllowShutDown = true;
            }

            // Each detection-type and auto-research model gets a step-settings path under
            // ConfigsDirectory/Steps, and then CheckSettingStep seeds default steps for its method
            // and regulator type if none are stored yet.
            AutoResearchVCHO_FSTEK.ViewModel = new AutoResearchVCHO_FSTEKViewModel();

            AutoResearchVCHO_FSTEK.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("AutoResearchVchoFstek"));
            CheckSettingStep(AutoResearchVCHO_FSTEK.ViewModel, ToolsMethodHF.TypeMethod.VCHO, TypeNMD.FSTEK);

            DetectionVCHO_FSTEK.ViewModel = new DetectionVCHO_FSTEKViewModel();
            DetectionVCHO_FSTEK.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("DetectionVchoFstek"));
            CheckSettingStep(DetectionVCHO_FSTEK.ViewModel, ToolsMethodHF.TypeMethod.VCHO, TypeNMD.FSTEK);


            ResearchVCHO_FSTEK.ViewModel = new ResearchVCHO_FSTEKViewModel();
            // Each Research model gets save/load delegates bound to its own table name, so all
            // Research methods share listlf.ini without overwriting each other's table.
            ResearchVCHO_FSTEK.ViewModel.SaveListLF = (list) => SaveList("ResearchVCHO_FSTEK", list);
            ResearchVCHO_FSTEK.ViewModel.LoadListLF = () => LoadList("ResearchVCHO_FSTEK");


            AutoResearchVCHN_FSTEK.ViewModel = new AutoResearchVCHN_FSTEKViewModel();
            AutoResearchVCHN_FSTEK.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("AutoResearchVchnFstek"));
            CheckSettingStep(AutoResearchVCHN_FSTEK.ViewModel, ToolsMethodHF.TypeMethod.VCHN, TypeNMD.FSTEK);

            DetectionVCHN_FSTEK.ViewModel = new DetectionVCHN_FSTEKViewModel();
            DetectionVCHN_FSTEK.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("DetectionVchnFstek"));
            CheckSettingStep(DetectionVCHN_FSTEK.ViewModel, ToolsMethodHF.TypeMethod.VCHN, TypeNMD.FSTEK);

            ResearchVCHN_FSTEK.ViewModel = new ResearchVCHN_FSTEKViewModel();
            ResearchVCHN_FSTEK.ViewModel.SaveListLF = (list) => SaveList("ResearchVCHN_FSTEK", list);
            ResearchVCHN_FSTEK.ViewModel.LoadListLF = () => LoadList("ResearchVCHN_FSTEK");

            AutoResearchVCHP_FSTEK.ViewModel = new AutoResearchVCHP_FSTEKViewModel();

            AutoResearchVCHP_FSTEK.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("AutoResearchVchpFstek"));
            CheckSettingStep(AutoResearchVCHP_FSTEK.ViewModel, ToolsMethodHF.TypeMethod.VCHP, TypeNMD.FSTEK);


            DetectionVCHP_FSTEK.ViewModel = new DetectionVCHP_FSTEKViewModel();

            DetectionVCHP_FSTEK.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("DetectionVchpFstek"));
            CheckSettingStep(DetectionVCHP_FSTEK.ViewModel, ToolsMethodHF.TypeMethod.VCHP, TypeNMD.FSTEK);

            ResearchVCHP_FSTEK.ViewModel = new ResearchVCHP_FSTEKViewModel();

            ResearchVCHP_FSTEK.ViewModel.SaveListLF = (list) => SaveList("ResearchVCHP_FSTEK", list);
            ResearchVCHP_FSTEK.ViewModel.LoadListLF = () => LoadList("ResearchVCHP_FSTEK");

            // The АЭМП models get no step-settings path and no default steps here. Only
            // ResearchAEMP is connected to the LF list store.
            AutoResearchAEMP.ViewModel = new AutoResearchAEMPViewModel();

            RegisterAEMP.ViewModel = new RegisterAEMPViewModel();

            DetectionAEMP.ViewModel = new DetectionAEMPViewModel();

            ResearchAEMP.ViewModel = new ResearchAEMPViewModel();

            ResearchAEMP.ViewModel.SaveListLF = (list) => SaveList("ResearchAEMP", list);
            ResearchAEMP.ViewModel.LoadListLF = () => LoadList("ResearchAEMP");


            // The ФСБ detection models go through the same step seeding with TypeNMD.FSB, so they
            // receive the ФСБ defaults rather than the ФСТЭК ones.
            DetectionVCHO_FSB.ViewModel = new DetectionVCHO_FSBViewModel();
            DetectionVCHO_FSB.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("DetectionVchoFsb"));
            CheckSettingStep(DetectionVCHO_FSB.ViewModel, ToolsMethodHF.TypeMethod.VCHO, TypeNMD.FSB);

            ResearchVCHO_FSB.ViewModel = new ResearchVCHO_FSBViewModel();
            ResearchVCHO_FSB.ViewModel.SaveListLF = (list) => SaveList("ResearchVCHO_FSB", list);
            ResearchVCHO_FSB.ViewModel.LoadListLF = () => LoadList("ResearchVCHO_FSB");

            DetectionVCHN_FSB.ViewModel = new DetectionVCHN_FSBViewModel();
            DetectionVCHN_FSB.ViewModel.SetPathSaveSettingsSteps(GetPathSettingSteps("DetectionVchnFsb"));
            CheckSettingStep(DetectionVCHN_FSB.ViewModel, ToolsMethodHF.TypeMethod.VCHN, TypeNMD.FSB);

            ResearchVCHN_FSB.ViewModel = new ResearchVCHN_FSBViewModel();
            ResearchVCHN_FSB.ViewModel.SaveListLF = (list) => SaveList("ResearchVCHN_FSB", list);
            ResearchVCHN_FSB.ViewModel.LoadListLF = () => LoadList("ResearchVCHN_FSB");
        }

        /// <summary>
        /// Replaces the named table in the shared dataset with the given values and rewrites the
        /// whole file, including the other methods' tables currently held in memory. For example,
        /// name "ResearchAEMP" with {0.5, 1.2} produces a table ResearchAEMP with two rows in its
        /// single "lf" column.
        /// </summary>
        void SaveList(string name, List<double> list)
        {
            DataTable tableList = new DataTable();
            tableList.TableName = name;
            // A column added by name alone has string type, so each double is stored as its text
            // form. LoadList parses it back.
            tableList.Columns.Add("lf");
            for (int i = 0; i < list.Count; i++)
            {
                tableList.Rows.Add(list[i]);
            }

            // DataTableCollection.Add throws on a duplicate table name, so an older table with
            // this name is removed first. Saving the same method twice therefore replaces its
            // values instead of failing.
            if (dataSetListLF.Tables.Contains(name))
            {
                dataSetListLF.Tables.Remove(name);
            }

            dataSetListLF.Tables.Add(tableList);

            // WriteXml overwrites listlf.ini with every table in the dataset, not only the one
            // just built.
            dataSetListLF.WriteXml(pathConfigListLF);
        }

        /// <summary>
        /// Reloads the whole file and returns the values of the named table. If reading fails, for
        /// example on a missing or malformed file, or the table is absent, the result is an empty
        /// list.
        /// </summary>
        List<double> LoadList(string name)
        {
            var list = new List<double>();
            try
            {
                // ReadXml adds the file's rows to the tables already held, so they are emptied first.
                dataSetListLF.Clear();
                dataSetListLF.ReadXml(pathConfigListLF);
            }
            catch (Exception)
            {
                return list;
            }

            if (dataSetListLF.Tables.Contains(name))
            {
                DataTable tableList = dataSetListLF.Tables[dataSetListLF.Tables.IndexOf(name)];
                for (int i = 0; i < tableList.Rows.Count; i++)
                {
                    // A row whose text does not convert through ValueToDouble is skipped, so the
                    // result can be shorter than the table. Values keep their stored row order.
                    if (tableList.GetTextCell(0, i).ValueToDouble(out var value))
                    {
                        list.Add(value);
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Each tab availability flag becomes true exactly when its method is in the array. An
        /// empty array disables all seven, and duplicates have no effect.
        /// </summary>
        public void SetAviableMethods(TypeMethodHF[] methods)
        {
            IsEnabledTabFsbVcho = methods.Contains(TypeMethodHF.VCHO_FSB);
            IsEnabledTabFsbVchn = methods.Contains(TypeMethodHF.VCHN_FSB);
            IsEnabledTabFstekVcho = methods.Contains(TypeMethodHF.VCHO_FSTEK);
            IsEnabledTabFstekVchn = methods.Contains(TypeMethodHF.VCHN_FSTEK);
            IsEnabledTabFstekVchp = methods.Contains(TypeMethodHF.VCHP_FSTEK);
            IsEnabledTabFstekAemp = methods.Contains(TypeMethodHF.AEMP_FSTEK);
            IsEnabledTabFstekPemin = methods.Contains(TypeMethodHF.PEMIN_FSTEK);
        }

        /// <summary>
        /// Assigned once in the constructor. The private setter keeps other classes from replacing
        /// the configuration.
        /// </summary>
        public MainConfig MainConfig
        {
            get;
            private set;
        }

        /// <summary>
        /// Example: "DetectionVchoFstek" becomes ConfigsDirectory/Steps/DetectionVchoFstek. Each
        /// method has its own file or folder name, so settings never collide.
        /// </summary>
        private string GetPathSettingSteps(string name) => System.IO.Path.Combine(MainConfig.ConfigsDirectory, "Steps", name);

        /// <summary>
        /// Seeds default steps only when the model has no stored range. If GetRange succeeds, the
        /// saved steps are kept untouched and the returned bounds are not used. Every model passed
        /// in is used as a DetectionFSTEKViewModel, including the auto-research and ФСБ ones.
        /// </summary>
        void CheckSettingStep(DetectionFSTEKViewModel method, ToolsMethodHF.TypeMethod typeMethod, TypeNMD typeNMD)
        {
            if (method.SettingsSteps.GetRange(out var min, out var max))
            {
                return;
            }

            // Each default from ToolsMethodHF.GetSteps is scaled down by one million before being
            // stored. For example, an item value of 30000000 is stored as 30.
            var steps = ToolsMethodHF.GetSteps(typeMethod, typeNMD);
            foreach (var item in steps)
            {
                method.SettingsSteps.SetStep(item.Item1 / 1000000, item.Item2 / 1000000, item.Item3 / 1000000);
            }
        }

        /// <summary>
        /// Reapplies defaults to the tab recorded by the selection flags. HideAllTabs clears all of
        /// them and each tab command then sets at most one, so at most one branch below runs.
        /// Nothing happens if no tab completed its opening.
        /// </summary>
        public async Task Reset()
        {
            if (IsSelectedTabAnalyser)
            {
                // The analyser is stopped before its mode and frequencies are changed, and is
                // started again only after all defaults are set. These values must stay identical
                // to the ones in TabAnalyserSelected.
                if (Analysers.Selected != null)
                {
                    await Analysers.Selected.StopAsync();

                    Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                    Analysers.Selected.Span = 1000000;

                    // The centre is the midpoint of the analyser range, rounded to a whole
                    // million. For example, a range of 9000 to 3000000000 gives 1500004500, then
                    // 1500.0045 after division, 1500 after rounding and 1500000000 as the result.
                    // Math.Round uses banker's rounding at exact halves.
                    Analysers.Selected.CentralFrequency = Math.Round(((Analysers.Selected.FrequencyMinimum + Analysers.Selected.FrequencyMaximum) / 2) / 1000000) * 1000000;

                    // For an FSW analyser the computed midpoint is replaced by a fixed 1000000000.
                    if (Analysers.Selected.Type == TypeAnalyser.FSW)
                    {
                        Analysers.Selected.CentralFrequency = 1000000000;
                    }

                    Analysers.Selected.IsAutoAttenuator = true;
                    Analysers.Selected.Preamplifier = TuplePreamplifierAnalyser.AutoOn;

                    Analysers.Selected.IsAutoRBW = true;
                    Analysers.Selected.IsAutoVBW = true;

                    Analysers.Selected.RefLevel = 0;
                    Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;

                    Analysers.Selected.IsAvailableStartFrequency = true;
                    Analysers.Selected.IsAvailableStopFrequency = true;

                    // StartAsync is not awaited, so Reset returns while the analyser start is
                    // still in progress.
                    Analysers.Selected.StartAsync();
                }
            }
            // This if begins the chain of else-if branches, separate from the analyser check
            // above. Only the analyser and demodulation branches stop and restart the analyser.
            // The method branches call only the method's own Reset.
            if (IsSelectedTabDemodulation)
            {
                if (Analysers.Selected != null)
                {
                    await Analysers.Selected.StopAsync();

                    // Same demodulation defaults as TabDemodulationSelected: 1000000 centre and
                    // 20000 span, with start, stop and unit selection locked. HideAllTabs makes
                    // the unit selectable again.
                    Analysers.Selected.Mode = TupleModeAnalyser.Demodulation;

                    Analysers.Selected.CentralFrequency = 1000000;
                    Analysers.Selected.Span = 20000;
                    Analysers.Selected.IsAutoAttenuator = true;
                    Analysers.Selected.Preamplifier = TuplePreamplifierAnalyser.AutoOn;
                    Analysers.Selected.RefLevel = 0;
                    Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;

                    Analysers.Selected.IsAvailableStartFrequency = false;
                    Analysers.Selected.IsAvailableStopFrequency = false;
                    Analysers.Selected.IsAvailableUnitMeasure = false;

                    Analysers.Selected.StartAsync();
                }
            }
            else
            if (IsSelectedTabDetectionFsbVcho)
            {
                if (DetectionVCHO_FSB.ViewModel != null)
                {
                    DetectionVCHO_FSB.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabResearchFsbVcho)
            {
                if (ResearchVCHO_FSB.ViewModel != null)
                {
                    ResearchVCHO_FSB.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabDetectionFsbVchn)
            {
                if (DetectionVCHN_FSB.ViewModel != null)
                {
                    DetectionVCHN_FSB.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabResearchFsbVchn)
            {
                if (ResearchVCHN_FSB.ViewModel != null)
                {
                    ResearchVCHN_FSB.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabDetectionFstekVcho)
            {
                if (DetectionVCHO_FSTEK.ViewModel != null)
                {
                    DetectionVCHO_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabResearchFstekVcho)
            {
                if (ResearchVCHO_FSTEK.ViewModel != null)
                {
                    ResearchVCHO_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabAutoResearchFstekVcho)
            {
                if (AutoResearchVCHO_FSTEK.ViewModel != null)
                {
                    AutoResearchVCHO_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabDetectionFstekVchn)
            {
                if (DetectionVCHN_FSTEK.ViewModel != null)
                {
                    DetectionVCHN_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabResearchFstekVchn)
            {
                if (ResearchVCHN_FSTEK.ViewModel != null)
                {
                    ResearchVCHN_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabAutoResearchFstekVchn)
            {
                if (AutoResearchVCHN_FSTEK.ViewModel != null)
                {
                    AutoResearchVCHN_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabDetectionFstekVchp)
            {
                if (DetectionVCHP_FSTEK.ViewModel != null)
                {
                    DetectionVCHP_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabResearchFstekVchp)
            {
                if (ResearchVCHP_FSTEK.ViewModel != null)
                {
                    ResearchVCHP_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabAutoResearchFstekVchp)
            {
                if (AutoResearchVCHP_FSTEK.ViewModel != null)
                {
                    AutoResearchVCHP_FSTEK.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabDetectionFstekAemp)
            {
                if (DetectionAEMP.ViewModel != null)
                {
                    DetectionAEMP.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabResearchFstekAemp)
            {
                if (ResearchAEMP.ViewModel != null)
                {
                    ResearchAEMP.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabAutoResearchFstekAemp)
            {
                if (AutoResearchAEMP.ViewModel != null)
                {
                    AutoResearchAEMP.ViewModel.Reset();
                }
            }
            else
           if (IsSelectedTabRegisterFstekAemp)
            {
                if (RegisterAEMP.ViewModel != null)
                {
                    RegisterAEMP.ViewModel.Reset();
                }
            }
            else
            if (IsSelectedTabAttenuationFstekAemp)
            {
                if (AttenuationAempEther != null)
                {
                    AttenuationAempEther.Reset();
                }
            }
            else
             if (IsSelectedTabAttenuationPeminEther)
            {
                if (AttenuationPeminEther != null)
                {
                    AttenuationPeminEther.Reset();
                }
            }
            else
            if (IsSelectedTabAttenuationPeminNoise)
            {
                if (AttenuationPeminNoise != null)
                {
                    AttenuationPeminNoise.Reset();
                }
            }
        }

        /// <summary>
        /// Records which tab finished opening. Each flag is set only by its tab command after the
        /// method has been reset and bound, is cleared by HideAllTabs, and is read only by Reset.
        /// </summary>
        private bool IsSelectedTabAnalyser;
        private bool IsSelectedTabDemodulation;
        private bool IsSelectedTabDetectionFsbVcho;
        private bool IsSelectedTabResearchFsbVcho;
        private bool IsSelectedTabDetectionFsbVchn;
        private bool IsSelectedTabResearchFsbVchn;
        private bool IsSelectedTabAutoResearchFstekVcho;
        private bool IsSelectedTabDetectionFstekVcho;
        private bool IsSelectedTabResearchFstekVcho;
        private bool IsSelectedTabAutoResearchFstekVchn;
        private bool IsSelectedTabDetectionFstekVchn;
        private bool IsSelectedTabResearchFstekVchn;
        private bool IsSelectedTabAutoResearchFstekVchp;
        private bool IsSelectedTabDetectionFstekVchp;
        private bool IsSelectedTabResearchFstekVchp;
        private bool IsSelectedTabRegisterFstekAemp;
        private bool IsSelectedTabAutoResearchFstekAemp;
        private bool IsSelectedTabDetectionFstekAemp;
        private bool IsSelectedTabResearchFstekAemp;
        private bool IsSelectedTabAttenuationFstekAemp;
        private bool IsSelectedTabAttenuationPeminEther;
        private bool IsSelectedTabAttenuationPeminNoise;



        /// <summary>
        /// Common teardown that every tab command awaits first. It disables and hides everything,
        /// clears the selection record, routes the switches to Electric, then awaits each method's
        /// StopAsync in turn, so one finishes stopping before the next begins. The analyser is
        /// stopped last.
        /// </summary>
        public async Task HideAllTabs()
        {

            // The whole UI is disabled before the awaits below, so the user cannot open another
            // tab while the methods are stopping.
            IsEnableAll = false;

            IsVisibleTabAnalyser = false;
            IsVisibleTabDemodulation = false;
            IsVisibleTabDetectionFstek = false;
            IsVisibleTabResearchFstek = false;
            IsVisibleTabAutoResearchFstek = false;
            IsVisibleTabDetectionFsb = false;
            IsVisibleTabAttenuationPeminFstek = false;
            IsVisibleTabAttenuationAempFstek = false;

            IsVisiblePanelSettingsAEMP = false;

            IsSelectedTabAnalyser = false;
            IsSelectedTabDemodulation = false;
            IsSelectedTabDetectionFsbVcho = false;
            IsSelectedTabResearchFsbVcho = false;
            IsSelectedTabDetectionFsbVchn = false;
            IsSelectedTabResearchFsbVchn = false;


            IsSelectedTabAutoResearchFstekVcho = false;
            IsSelectedTabDetectionFstekVcho = false;
            IsSelectedTabResearchFstekVcho = false;

            IsSelectedTabAutoResearchFstekVchn = false;
            IsSelectedTabDetectionFstekVchn = false;
            IsSelectedTabResearchFstekVchn = false;

            IsSelectedTabAutoResearchFstekVchp = false;
            IsSelectedTabDetectionFstekVchp = false;
            IsSelectedTabResearchFstekVchp = false;

            IsSelectedTabRegisterFstekAemp = false;
            IsSelectedTabAutoResearchFstekAemp = false;
            IsSelectedTabDetectionFstekAemp = false;
            IsSelectedTabResearchFstekAemp = false;
            IsSelectedTabAttenuationFstekAemp = false;

            IsSelectedTabAttenuationPeminEther = false;
            IsSelectedTabAttenuationPeminNoise = false;



            // Every tab starts with Electric as the input and output measuring tool. Nothing in
            // this class sets any other value.
            App.ManagerSwitches.SelectedInputTypeToolMeasure = TypeToolMeasure.Electric;
            App.ManagerSwitches.SelectedOutputTypeToolMeasure = TypeToolMeasure.Electric;

            if (DetectionVCHO_FSB.ViewModel != null)
            {
                await DetectionVCHO_FSB.ViewModel.StopAsync();
            }
            if (ResearchVCHO_FSB.ViewModel != null)
            {
                await ResearchVCHO_FSB.ViewModel.StopAsync();
            }
            if (DetectionVCHN_FSB.ViewModel != null)
            {
                await DetectionVCHN_FSB.ViewModel.StopAsync();
            }
            if (ResearchVCHN_FSB.ViewModel != null)
            {
                await ResearchVCHN_FSB.ViewModel.StopAsync();
            }


            if (AutoResearchVCHO_FSTEK.ViewModel != null)
            {
                await AutoResearchVCHO_FSTEK.ViewModel.StopAsync();
            }

            if (DetectionVCHO_FSTEK.ViewModel != null)
            {
                await DetectionVCHO_FSTEK.ViewModel.StopAsync();
            }

            if (ResearchVCHO_FSTEK.ViewModel != null)
            {
                await ResearchVCHO_FSTEK.ViewModel.StopAsync();
            }

            if (AutoResearchVCHN_FSTEK.ViewModel != null)
            {
                await AutoResearchVCHN_FSTEK.ViewModel.StopAsync();
            }

            if (DetectionVCHN_FSTEK.ViewModel != null)
            {
                await DetectionVCHN_FSTEK.ViewModel.StopAsync();
            }

            if (ResearchVCHN_FSTEK.ViewModel != null)
            {
                await ResearchVCHN_FSTEK.ViewModel.StopAsync();
            }

            if (AutoResearchVCHP_FSTEK.ViewModel != null)
            {
                await AutoResearchVCHP_FSTEK.ViewModel.StopAsync();
            }

            if (DetectionVCHP_FSTEK.ViewModel != null)
            {
                await DetectionVCHP_FSTEK.ViewModel.StopAsync();
            }
            if (ResearchVCHP_FSTEK.ViewModel != null)
            {
                await ResearchVCHP_FSTEK.ViewModel.StopAsync();
            }

            if (AutoResearchAEMP.ViewModel != null)
            {
                await AutoResearchAEMP.ViewModel.StopAsync();
            }

            if (RegisterAEMP.ViewModel != null)
            {
                await RegisterAEMP.ViewModel.StopAsync();
            }

            if (DetectionAEMP.ViewModel != null)
            {
                await DetectionAEMP.ViewModel.StopAsync();
            }

            if (ResearchAEMP.ViewModel != null)
            {
                await ResearchAEMP.ViewModel.StopAsync();
            }

            if (AttenuationAempEther != null)
            {
                await AttenuationAempEther.StopAsync();
            }

            if (AttenuationPeminEther != null)
            {
                await AttenuationPeminEther.StopAsync();
            }
            if (AttenuationPeminNoise != null)
            {
                await AttenuationPeminNoise.StopAsync();
            }

            // A method stopped by the switch is no longer in automatic mode, so the bottom panel,
            // bound to the methods last shown, is enabled again on the next tab.
            foreach (var method in new[] { Detection_FSTEK, Research_FSTEK, AutoResearchFSTEK, DetectionFSB }.OfType<MethodHFViewModel>())
            {
                method.IsAutoSet = false;
                foreach (var item in method.ButtonsStartStopList)
                {
                    item.IsAuto = false;
                }
            }

            // The analyser's availability and auto-centre flags are reset before it is stopped.
            // The unit selection is made available again after demodulation locked it.
            if (Analysers.Selected != null)
            {
                Analysers.Selected.IsAutoCentralFrequency = false;
                Analysers.Selected.IsAvailableStartFrequency = false;
                Analysers.Selected.IsAvailableStopFrequency = false;
                Analysers.Selected.IsAvailableUnitMeasure = true;
                await Analysers.Selected.StopAsync();

                // For an FSW analyser, automatic output selection is turned off and the output is
                // fixed to ВЧО as the neutral state between tabs.
                if (Analysers.Selected.Type == TypeAnalyser.FSW)
                {
                    Analysers.Selected.IsAutoSelectionOutParnasEHO = false;
                    Analysers.Selected.OutParnasEHO = TupleOutParnasEHO.VCHO;
                }
            }
        }

        /// <summary>
        /// Returns the shared static Analysers instance, read on every access, so a replaced
        /// instance is picked up immediately.
        /// </summary>
        public Analysers Analysers => Analysers.ViewModel;

        /// <summary>
        /// Opens the analyser tab with sweeping defaults that must match the analyser branch of
        /// Reset. The tab is made visible even when no analyser is selected, but the UI then stays
        /// disabled and the tab is not recorded for Reset.
        /// </summary>
        [RelayCommand]
        public async Task TabAnalyserSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Sweeping;
                Analysers.Selected.Span = 1000000;

                Analysers.Selected.CentralFrequency = Math.Round(((Analysers.Selected.FrequencyMinimum + Analysers.Selected.FrequencyMaximum) / 2) / 1000000) * 1000000;

                if (Analysers.Selected.Type == TypeAnalyser.FSW)
                {
                    Analysers.Selected.CentralFrequency = 1000000000;
                }

                Analysers.Selected.IsAutoAttenuator = true;
                Analysers.Selected.Preamplifier = TuplePreamplifierAnalyser.AutoOn;

                Analysers.Selected.IsAutoRBW = true;
                Analysers.Selected.IsAutoVBW = true;

                Analysers.Selected.RefLevel = 0;
                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;

                Analysers.Selected.IsAvailableStartFrequency = true;
                Analysers.Selected.IsAvailableStopFrequency = true;

                SelectedItemName = HeaderAnalyser;

                IsVisibleTabAnalyser = true;
                IsSelectedTabAnalyser = true;

                IsEnableAll = true;

                // Started without awaiting, so the command completes while the analyser is still
                // starting.
                Analysers.Selected.StartAsync();
            }

            // Repeats the visibility outside the check so that the tab shows even without a
            // selected analyser.
            IsVisibleTabAnalyser = true;
        }

        /// <summary>
        /// Opens demodulation at a 1000000 centre and 20000 span with start, stop and unit
        /// selection locked. Without a selected analyser the tab stays hidden and the UI stays
        /// disabled.
        /// </summary>
        [RelayCommand]
        public async Task TabDemodulationSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {
                Analysers.Selected.Mode = TupleModeAnalyser.Demodulation;


                Analysers.Selected.CentralFrequency = 1000000;
                Analysers.Selected.Span = 20000;
                Analysers.Selected.IsAutoAttenuator = true;
                Analysers.Selected.Preamplifier = TuplePreamplifierAnalyser.AutoOn;
                Analysers.Selected.RefLevel = 0;
                Analysers.Selected.UnitMeasure = TupleUnitMeasure.dB_mW;

                Analysers.Selected.IsAvailableStartFrequency = false;
                Analysers.Selected.IsAvailableStopFrequency = false;
                Analysers.Selected.IsAvailableUnitMeasure = false;

                SelectedItemName = HeaderDemodulation;

                IsVisibleTabDemodulation = true;
                IsSelectedTabDemodulation = true;

                IsEnableAll = true;


                Analysers.Selected.StartAsync();
            }
        }

        /// <summary>
        /// Each method command follows the same order: reset the model, bind it into the shared
        /// slot its tab displays, await UpdateAsync, set the caption, enable and show the tab,
        /// record the selection, then await StartAsync. A selected analyser is required even though
        /// the analyser is not used directly here.
        /// </summary>
        [RelayCommand]
        public async Task TabFsbVchoDetectionSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (DetectionVCHO_FSB.ViewModel != null)
                {
                    DetectionVCHO_FSB.ViewModel.Reset();

                    // ФСБ detection is bound into DetectionFSB and shown through its own ФСБ
                    // detection tab.
                    DetectionFSB = DetectionVCHO_FSB.ViewModel;

                    await DetectionVCHO_FSB.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFsb + " - " + HeaderVcho + " - " + HeaderDetection;

                    IsEnableAll = true;

                    IsVisibleTabDetectionFsb = true;
                    IsSelectedTabDetectionFsbVcho = true;

                    await DetectionVCHO_FSB.ViewModel.StartAsync();
                }
            }
        }
        /// <summary>
        /// ФСБ research has no tab of its own. It is bound into Research_FSTEK and shown through
        /// the ФСТЭК research tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFsbVchoResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (ResearchVCHO_FSB.ViewModel != null)
                {
                    ResearchVCHO_FSB.ViewModel.Reset();

                    // Overwrites the ФСТЭК research slot, so the research tab shows the ФСБ ВЧО
                    // model until another research command replaces it.
                    Research_FSTEK = ResearchVCHO_FSB.ViewModel;

                    await ResearchVCHO_FSB.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFsb + " - " + HeaderVcho + " - " + HeaderResearch;

                    IsEnableAll = true;

                    IsVisibleTabResearchFstek = true;
                    IsSelectedTabResearchFsbVcho = true;


                    await ResearchVCHO_FSB.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// Same pattern as ФСБ ВЧО detection, but with the ВЧН model bound into the shared
        /// DetectionFSB slot.
        /// </summary>
        [RelayCommand]
        public async Task TabFsbVchnDetectionSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (DetectionVCHN_FSB.ViewModel != null)
                {
                    DetectionVCHN_FSB.ViewModel.Reset();
                    DetectionFSB = DetectionVCHN_FSB.ViewModel;

                    await DetectionVCHN_FSB.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFsb + " - " + HeaderVchn + " - " + HeaderDetection;

                    IsEnableAll = true;

                    IsVisibleTabDetectionFsb = true;
                    IsSelectedTabDetectionFsbVchn = true;

                    await DetectionVCHN_FSB.ViewModel.StartAsync();
                }
            }
        }
        /// <summary>
        /// Same pattern as ФСБ ВЧО research. The ВЧН model also goes into the shared ФСТЭК research
        /// slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFsbVchnResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (ResearchVCHN_FSB.ViewModel != null)
                {
                    ResearchVCHN_FSB.ViewModel.Reset();

                    Research_FSTEK = ResearchVCHN_FSB.ViewModel;

                    await ResearchVCHN_FSB.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFsb + " - " + HeaderVchn + " - " + HeaderResearch;

                    IsEnableAll = true;

                    IsVisibleTabResearchFstek = true;
                    IsSelectedTabResearchFsbVchn = true;


                    await ResearchVCHN_FSB.ViewModel.StartAsync();
                }
            }
        }



        /// <summary>
        /// Auto-research for ВЧО, ВЧН, ВЧП and АЭМП all use the single AutoResearchFSTEK slot and
        /// tab. Only the bound model, the caption and the recorded flag differ.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchoAutoResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AutoResearchVCHO_FSTEK.ViewModel != null)
                {
                    AutoResearchVCHO_FSTEK.ViewModel.Reset();

                    AutoResearchFSTEK = AutoResearchVCHO_FSTEK.ViewModel;

                    await AutoResearchVCHO_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVcho + " - " + HeaderAutoResearch;

                    IsEnableAll = true;

                    IsVisibleTabAutoResearchFstek = true;
                    IsSelectedTabAutoResearchFstekVcho = true;


                    await AutoResearchVCHO_FSTEK.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// Detection for ФСТЭК ВЧО, ВЧН and ВЧП shares the Detection_FSTEK slot and tab. АЭМП
        /// detection and registration use them too.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchoDetectionSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (DetectionVCHO_FSTEK.ViewModel != null)
                {
                    DetectionVCHO_FSTEK.ViewModel.Reset();
                    Detection_FSTEK = DetectionVCHO_FSTEK.ViewModel;

                    await DetectionVCHO_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVcho + " - " + HeaderDetection;

                    IsEnableAll = true;

                    IsVisibleTabDetectionFstek = true;
                    IsSelectedTabDetectionFstekVcho = true;

                    await DetectionVCHO_FSTEK.ViewModel.StartAsync();
                }
            }
        }
        /// <summary>
        /// Opens ФСТЭК ВЧО research through the shared research slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchoResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (ResearchVCHO_FSTEK.ViewModel != null)
                {
                    ResearchVCHO_FSTEK.ViewModel.Reset();

                    Research_FSTEK = ResearchVCHO_FSTEK.ViewModel;

                    await ResearchVCHO_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVcho + " - " + HeaderResearch;

                    IsEnableAll = true;

                    IsVisibleTabResearchFstek = true;
                    IsSelectedTabResearchFstekVcho = true;


                    await ResearchVCHO_FSTEK.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// Opens ФСТЭК ВЧН auto-research through the shared auto-research slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchnAutoResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AutoResearchVCHN_FSTEK.ViewModel != null)
                {
                    AutoResearchVCHN_FSTEK.ViewModel.Reset();

                    AutoResearchFSTEK = AutoResearchVCHN_FSTEK.ViewModel;

                    await AutoResearchVCHN_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVchn + " - " + HeaderAutoResearch;

                    IsEnableAll = true;

                    IsVisibleTabAutoResearchFstek = true;
                    IsSelectedTabAutoResearchFstekVchn = true;


                    await AutoResearchVCHN_FSTEK.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// Opens ФСТЭК ВЧН detection through the shared detection slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchnDetectionSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (DetectionVCHN_FSTEK.ViewModel != null)
                {
                    DetectionVCHN_FSTEK.ViewModel.Reset();
                    Detection_FSTEK = DetectionVCHN_FSTEK.ViewModel;

                    await DetectionVCHN_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVchn + " - " + HeaderDetection;

                    IsEnableAll = true;

                    IsVisibleTabDetectionFstek = true;
                    IsSelectedTabDetectionFstekVchn = true;

                    await DetectionVCHN_FSTEK.ViewModel.StartAsync();
                }
            }
        }
        /// <summary>
        /// Opens ФСТЭК ВЧН research through the shared research slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchnResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (ResearchVCHN_FSTEK.ViewModel != null)
                {
                    ResearchVCHN_FSTEK.ViewModel.Reset();

                    Research_FSTEK = ResearchVCHN_FSTEK.ViewModel;

                    await ResearchVCHN_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVchn + " - " + HeaderResearch;

                    IsEnableAll = true;

                    IsVisibleTabResearchFstek = true;
                    IsSelectedTabResearchFstekVchn = true;


                    await ResearchVCHN_FSTEK.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// Opens ФСТЭК ВЧП auto-research through the shared auto-research slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchpAutoResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AutoResearchVCHP_FSTEK.ViewModel != null)
                {
                    AutoResearchVCHP_FSTEK.ViewModel.Reset();

                    AutoResearchFSTEK = AutoResearchVCHP_FSTEK.ViewModel;

                    await AutoResearchVCHP_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVchp + " - " + HeaderAutoResearch;

                    IsEnableAll = true;

                    IsVisibleTabAutoResearchFstek = true;
                    IsSelectedTabAutoResearchFstekVchp = true;

                    await AutoResearchVCHP_FSTEK.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// Opens ФСТЭК ВЧП detection through the shared detection slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchpDetectionSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (DetectionVCHP_FSTEK.ViewModel != null)
                {
                    DetectionVCHP_FSTEK.ViewModel.Reset();

                    Detection_FSTEK = DetectionVCHP_FSTEK.ViewModel;

                    await DetectionVCHP_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVchp + " - " + HeaderDetection;

                    IsEnableAll = true;

                    IsVisibleTabDetectionFstek = true;
                    IsSelectedTabDetectionFstekVchp = true;

                    await DetectionVCHP_FSTEK.ViewModel.StartAsync();
                }
            }
        }
        /// <summary>
        /// Opens ФСТЭК ВЧП research through the shared research slot and tab.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekVchpResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (ResearchVCHP_FSTEK.ViewModel != null)
                {
                    ResearchVCHP_FSTEK.ViewModel.Reset();

                    Research_FSTEK = ResearchVCHP_FSTEK.ViewModel;

                    await ResearchVCHP_FSTEK.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderVchp + " - " + HeaderResearch;

                    IsEnableAll = true;

                    IsVisibleTabResearchFstek = true;
                    IsSelectedTabResearchFstekVchp = true;


                    await ResearchVCHP_FSTEK.ViewModel.StartAsync();
                }
            }
        }


        /// <summary>
        /// Registration has no tab of its own. It is bound into Detection_FSTEK, shown through the
        /// detection tab together with the АЭМП settings panel, and recorded under its own flag so
        /// that Reset calls RegisterAEMP.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekAempRegisterSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (RegisterAEMP.ViewModel != null)
                {
                    RegisterAEMP.ViewModel.Reset();

                    Detection_FSTEK = RegisterAEMP.ViewModel;

                    await RegisterAEMP.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderAemp + " - " + HeaderRegister;

                    IsVisibleTabDetectionFstek = true;
                    IsEnableAll = true;

                    IsVisiblePanelSettingsAEMP = true;

                    IsSelectedTabRegisterFstekAemp = true;
                    await RegisterAEMP.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// АЭМП auto-research uses the shared auto-research tab and additionally shows the АЭМП
        /// settings panel.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekAempAutoResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AutoResearchAEMP.ViewModel != null)
                {
                    AutoResearchAEMP.ViewModel.Reset();

                    AutoResearchFSTEK = AutoResearchAEMP.ViewModel;

                    await AutoResearchAEMP.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderAemp + " - " + HeaderAutoResearch;

                    IsEnableAll = true;

                    IsVisiblePanelSettingsAEMP = true;


                    IsVisibleTabAutoResearchFstek = true;
                    IsSelectedTabAutoResearchFstekAemp = true;

                    await AutoResearchAEMP.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// АЭМП detection uses the shared detection tab and additionally shows the АЭМП settings
        /// panel.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekAempDetectionSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (DetectionAEMP.ViewModel != null)
                {
                    DetectionAEMP.ViewModel.Reset();

                    Detection_FSTEK = DetectionAEMP.ViewModel;

                    await DetectionAEMP.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderAemp + " - " + HeaderDetection;

                    IsVisibleTabDetectionFstek = true;
                    IsVisiblePanelSettingsAEMP = true;
                    IsEnableAll = true;

                    IsSelectedTabDetectionFstekAemp = true;

                    await DetectionAEMP.ViewModel.StartAsync();
                }
            }
        }
        /// <summary>
        /// АЭМП research uses the shared research tab and additionally shows the АЭМП settings
        /// panel.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekAempResearchSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (ResearchAEMP.ViewModel != null)
                {
                    ResearchAEMP.ViewModel.Reset();

                    Research_FSTEK = ResearchAEMP.ViewModel;

                    await ResearchAEMP.ViewModel.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderAemp + " - " + HeaderResearch;

                    IsVisibleTabResearchFstek = true;
                    IsVisiblePanelSettingsAEMP = true;
                    IsEnableAll = true;

                    IsSelectedTabResearchFstekAemp = true;

                    await ResearchAEMP.ViewModel.StartAsync();
                }
            }
        }

        /// <summary>
        /// АЭМП attenuation always uses the same AttenuationAempEther instance. It is bound into
        /// AttenuationAemp and, unlike the other АЭМП tabs, leaves the АЭМП settings panel hidden.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekAempAttenuationSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AttenuationAempEther != null)
                {
                    AttenuationAempEther.Reset();

                    AttenuationAemp = AttenuationAempEther;

                    await AttenuationAempEther.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderAemp + " - " + HeaderAttenuation;

                    IsVisibleTabAttenuationAempFstek = true;
                    IsEnableAll = true;

                    IsSelectedTabAttenuationFstekAemp = true;

                    await AttenuationAempEther.StartAsync();
                }
            }
        }


        /// <summary>
        /// The ether and noise ПЭМИН attenuation tabs share the AttenuationPemin slot and one
        /// visibility flag. Only the bound model, the caption and the recorded flag tell them
        /// apart.
        /// </summary>
        [RelayCommand]
        public async Task TabFstekPeminAttenuationEtherSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AttenuationPeminEther != null)
                {
                    AttenuationPeminEther.Reset();

                    AttenuationPemin = AttenuationPeminEther;

                    await AttenuationPeminEther.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderPemin + " - " + HeaderAttenuationPeminEther;

                    IsVisibleTabAttenuationPeminFstek = true;
                    IsEnableAll = true;

                    IsSelectedTabAttenuationPeminEther = true;

                    await AttenuationPeminEther.StartAsync();
                }
            }
        }

        /// <summary>
        /// Binds the noise model into the shared ПЭМИН attenuation slot. Its caption ends with
        /// HeaderAttenuation + " наводок".
        /// </summary>
        [RelayCommand]
        public async Task TabFstekPeminAttenuationNoiseSelected()
        {

            await HideAllTabs();

            if (Analysers.Selected != null)
            {

                if (AttenuationPeminNoise != null)
                {
                    AttenuationPeminNoise.Reset();

                    AttenuationPemin = AttenuationPeminNoise;

                    await AttenuationPeminNoise.UpdateAsync();

                    SelectedItemName = HeaderFstek + " - " + HeaderPemin + " - " + HeaderAttenuationPeminNoise;

                    IsVisibleTabAttenuationPeminFstek = true;
                    IsEnableAll = true;

                    IsSelectedTabAttenuationPeminNoise = true;

                    await AttenuationPeminNoise.StartAsync();
                }
            }
        }
        /// <summary>
        /// Caption parts joined with " - " into SelectedItemName. The attenuation variants extend
        /// HeaderAttenuation, so a change to it also changes both ПЭМИН captions.
        /// </summary>
        public string HeaderAnalyser => "Анализатор";
        public string HeaderDemodulation => "Демодуляция";
        public string HeaderAutoResearch => "Авто (Обнаружение + Исследование)";
        public string HeaderDetection => "Обнаружение опасных частот";
        public string HeaderResearch => "Исследование опасных частот";
        public string HeaderRegister => "Регистрация электромагнитных и электрических сигналов";
        public string HeaderAttenuation => "Измерение трассового затухания";
        public string HeaderAttenuationPeminEther => HeaderAttenuation + " ПЭМИ";
        public string HeaderAttenuationPeminNoise => HeaderAttenuation + " наводок";
        public string HeaderFsb => "ФСБ";
        public string HeaderFstek => "ФСТЭК";
        public string HeaderVcho => "ВЧО";
        public string HeaderVchn => "ВЧН";

        public string HeaderVchp => "ВЧП";
        public string HeaderAemp => "АЭМП";
        public string HeaderPemin => "ПЭМИН";

        /// <summary>
        /// Works only on Linux and only after the user confirms. Generators are disabled and
        /// switches unlocked before the system power-off is launched through sudo. The
        /// null-conditional calls skip a manager that is not set, and on other systems the command
        /// does nothing.
        /// </summary>
        [RelayCommand]
        async Task ShutDown()
        {
            if (OperatingSystem.IsLinux())
            {
                if (await BaseMessages.ShowMessageShutdownAsync())
                {
                    ManagerGenerators?.DisableAll();
                    ManagerSwitches?.UnlockAll();

                    Process.Start("sudo", $"shutdown -h now");
                }
            }
        }

        /// <summary>
        /// The DataContexts are reassigned on every opening, so the analyser and generator pages
        /// show the analyser and generator manager current at that moment. The settings window is a
        /// resizable 1000 by 800 panel.
        /// </summary>
        [RelayCommand]
        async Task TabSettingsSelected()
        {
            settingsAnalyserRefClockView.DataContext = Analysers.Selected;
            settingsRefClockGeneratorView.DataContext = managerGenerators;

            await MessageBoxWindow.ShowPanel(mainSettingsView, "Настройки", width: 1000, height: 800, resizable: true);
        }


        /// <summary>
        /// Interface scale, 1 by default, kept in step with the interface settings page through the
        /// subscription made in the constructor.
        /// </summary>
        [ObservableProperty]
        private double scale = 1;

        /// <summary>
        /// Config section "analysers". It is read at startup for the auto reference clock flag and
        /// written by saveAutoRefClock.
        /// </summary>
        SectionMainConfig sectionSettingsAnalyser;

        /// <summary>
        /// Key under which the auto reference clock flag is stored as "1" or "0".
        /// </summary>
        const string AutoRefClockKey = "autoRefClock";


        /// <summary>
        /// Holds the tables last read or written. SaveList writes all of them to the file, so the
        /// set in memory decides what the file contains after a save.
        /// </summary>
        DataSet dataSetListLF;
        /// <summary>
        /// Full path of listlf.ini in the configs directory, fixed in the constructor and used by
        /// every save and load.
        /// </summary>
        string pathConfigListLF;
    }
}

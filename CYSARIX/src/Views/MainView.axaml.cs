/*
 * Code-behind for the main view that sets up the analysers and the tab navigation once, at
 * construction. Every analyser in Analysers.All gets a fixed span and a centre frequency rounded
 * to a whole million. Each complex then gets delegates that read data from one tab's view model,
 * switch tabs through the shared MainViewModel.Instance, and pass that data to the target tab's
 * view model. A reset request from the bottom info panel is forwarded to the same shared instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using CYSARIX;
using CYSARIX.Tabs;
using CYSARIX.ViewModels;
using AlmeRa;
using ParnasBaseControls.MessageBox;
namespace CYSARIX.Views
{
    public partial class MainView : UserControl
    {
        public TypeCysaRix? typeProgram;
        /// <summary>
        /// Awaits the error box, so callers resume only after it has been shown.
        /// </summary>
        public async Task ShowMessageDeviceNoFound()
        {
            await MessageBoxWindow.ShowError("Прибор не найден!");
        }

        public MainView()
        {
            // Must run first, because the named controls used below, such as bottomInfoPanel and
            // the Detection and Research views, are resolved here.
            InitializeComponent();

            foreach (var analyser in Analysers.All)
            {
                // The span is set in the same units as the frequency limits, since the centre
                // below is computed from them.
                analyser.Span = 5_000_000;
                // The centre is the midpoint of the limits, divided by 1e6, rounded and scaled
                // back. Example: limits 9e3 and 6e9 give 3000004500, then 3000.0045, which rounds
                // to 3000 and gives 3e9. Math.Round rounds halves to even, so limits 100e6 and
                // 105e6 give 102.5, which becomes 102e6.
                analyser.CentralFrequency = Math.Round(((analyser.FrequencyMinimum + analyser.FrequencyMaximum) / 2) / 1e+6) * 1e+6;
                analyser.IsAvailableStartFrequency = true;
                analyser.IsAvailableStopFrequency = true;
            }

            bottomInfoPanel.NameComplex = App.NameComplex;
            bottomInfoPanel.NameTypeComplex = App.NameTypeComplex;

            // +++ Установка делегатов для перехода между вкладками 'Обнаружение' и 'Распознавание' для всех комплексов +++
            // ФСТЭК ВЧО
            if (DetectionVCHO_FSTEK.ViewModel != null && ResearchVCHO_FSTEK.ViewModel != null)
            {
                // Installed only when both view models exist; otherwise ToResearch keeps its
                // previous value. Plain assignment replaces any delegate already set.
                DetectionVCHO_FSTEK.ViewModel.ToResearch = async () =>
                {
                    // The list reference is taken before any awaited tab switch, so the list
                    // handed on is the one held when navigation started.
                    List<double> data = DetectionVCHO_FSTEK.ViewModel.DataToResearch;

                    await MainViewModel.Instance.HideAllTabs();
                    // The data is passed only after the target tab has been selected.
                    await MainViewModel.Instance.TabFstekVchoResearchSelected();

                    ResearchVCHO_FSTEK.ViewModel.SetDataDetection(data);
                };
            }
            //ФСТЭК ВЧН
            if (DetectionVCHN_FSTEK.ViewModel != null && ResearchVCHN_FSTEK.ViewModel != null)
            {
                DetectionVCHN_FSTEK.ViewModel.ToResearch = async () =>
                {
                    var data = DetectionVCHN_FSTEK.ViewModel.DataToResearch;

                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekVchnResearchSelected();

                    ResearchVCHN_FSTEK.ViewModel.SetDataDetection(data);
                };
            }
            //ФСТЭК ВЧП
            if (DetectionVCHP_FSTEK.ViewModel != null && ResearchVCHP_FSTEK.ViewModel != null)
            {
                DetectionVCHP_FSTEK.ViewModel.ToResearch = async () =>
                {
                    // This complex reads DataToResearchVCHP rather than DataToResearch.
                    var data = DetectionVCHP_FSTEK.ViewModel.DataToResearchVCHP;

                    await MainViewModel.Instance.HideAllTabs();
                    // Detection is stopped before the research tab opens, and HideAllTabs is
                    // awaited both before and after the stop.
                    await DetectionVCHP_FSTEK.ViewModel.StopAsync();
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekVchpResearchSelected();

                    ResearchVCHP_FSTEK.ViewModel.SetDataDetection(data);
                };
            }
            // ФСБ ВЧО
            if (DetectionVCHO_FSB.ViewModel != null && ResearchVCHO_FSB.ViewModel != null)
            {
                DetectionVCHO_FSB.ViewModel.ToResearch = async () =>
                {
                    List<double> data = DetectionVCHO_FSB.ViewModel.DataToResearch;

                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFsbVchoResearchSelected();

                    ResearchVCHO_FSB.ViewModel.SetDataDetection(data);
                };
            }
            //ФСБ ВЧН
            if (DetectionVCHN_FSB.ViewModel != null && ResearchVCHN_FSB.ViewModel != null)
            {
                DetectionVCHN_FSB.ViewModel.ToResearch = async () =>
                {
                    var data = DetectionVCHN_FSB.ViewModel.DataToResearch;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFsbVchnResearchSelected();
                    ResearchVCHN_FSB.ViewModel.SetDataDetection(data);
                };
            }

            // АЭМП
            if (RegisterAEMP.ViewModel != null && DetectionAEMP.ViewModel != null)
            {
                // The AEMP register tab has two exits, one to detection and one to auto research.
                // Each is wired under its own null check.
                RegisterAEMP.ViewModel.ToDetection = async () =>
                {
                    var data = RegisterAEMP.ViewModel.DataToResearchAEMP;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekAempDetectionSelected();
                    DetectionAEMP.ViewModel.SetDataRegister(data);
                    // TypeMeasure is copied after the data, so the target view model ends up with
                    // the register tab's measurement type.
                    DetectionAEMP.ViewModel.TypeMeasure = RegisterAEMP.ViewModel.TypeMeasure;
                };
            }

            if (RegisterAEMP.ViewModel != null && AutoResearchAEMP.ViewModel != null)
            {
                RegisterAEMP.ViewModel.ToResearch = async () =>
                {
                    var data = RegisterAEMP.ViewModel.DataToResearchAEMP;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekAempAutoResearchSelected();
                    AutoResearchAEMP.ViewModel.SetDataRegister(data);
                    AutoResearchAEMP.ViewModel.TypeMeasure = RegisterAEMP.ViewModel.TypeMeasure;
                };
            }

            if (DetectionAEMP.ViewModel != null && ResearchAEMP.ViewModel != null)
            {
                DetectionAEMP.ViewModel.ToResearch = async () =>
                {
                    var data = DetectionAEMP.ViewModel.DataToResearchAemp;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekAempResearchSelected();
                    ResearchAEMP.ViewModel.SetDataDetection(data);
                    ResearchAEMP.ViewModel.TypeMeasure = DetectionAEMP.ViewModel.TypeMeasure;
                };
            }

            // - - - Установка делегатов для перехода между вкладками 'Обнаружение' и 'Распознавание' для всех комплексов - - -
            bottomInfoPanel.Reset += async () =>
            {
                // Subscribed with +=, unlike the assigned navigation delegates, so other handlers
                // of Reset stay attached.
                await MainViewModel.Instance.Reset();
            };


        }
    }
}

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
using CYSARIX.Tabs.TabAttenuationPeminFSTEK;
using CYSARIX.Tabs.TabAutoResearchAEMP;
using CYSARIX.Tabs.TabDetectionAEMP;
using CYSARIX.Tabs.TabDetectionFSTEK;
using CYSARIX.Tabs.TabResearchAEMP;
using CYSARIX.Tabs.TabResearchFSB;
using CYSARIX.Tabs.TabResearchFSTEK;
using CYSARIX.ViewModels;
using AlmeRa;
using ParnasBaseControls.MessageBox;
using ReactiveUI;
namespace CYSARIX.Views
{
    public partial class MainView : UserControl
    {
        public TypeCysaRix? typeProgram;
        public async Task ShowMessageDeviceNoFound()
        {
            await MessageBoxWindow.ShowError("Прибор не найден!");
        }

        public MainView()
        {
            // The named controls such as bottomInfoPanel are looked up here, so this call must
            // come before any use of them.
            InitializeComponent();

            foreach (var i in Analysers.All)
            {
                // Span is in Hz, so every analyser starts with a 5 MHz window around that centre.
                i.Span = 5_000_000;
                // Centre is the midpoint of the analyser range, rounded to whole MHz; a range of 9
                // kHz to 3 GHz gives 1 500 004 500 Hz, which becomes 1.5 GHz. Math.Round rounds
                // halves to even, so a 2.5 MHz midpoint becomes 2 MHz.
                i.CentralFrequency = Math.Round(((i.FrequencyMinimum + i.FrequencyMaximum) / 2) / 1e+6) * 1e+6;
                i.IsAvailableStartFrequency = true;
                i.IsAvailableStopFrequency = true;
            }

            bottomInfoPanel.NameComplex = App.NameComplex;
            bottomInfoPanel.NameTypeComplex = App.NameTypeComplex;

            // +++ Установка делегатов для перехода между вкладками 'Обнаружение' и 'Распознавание' для всех комплексов +++
            // ФСТЭК ВЧО
            if (Views.DetectionVCHO_FSTEK.ViewModel != null && Views.ResearchVCHO_FSTEK.ViewModel != null)
            {
                // Each handoff is wired only when both view models exist; otherwise ToResearch
                // stays unassigned.
                Views.DetectionVCHO_FSTEK.ViewModel.ToResearch = async () =>
                {
                    // The data is read before the tab switch, and it is passed on only after the
                    // research tab is selected.
                    List<double> data = Views.DetectionVCHO_FSTEK.ViewModel.DataToResearch;

                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekVchoResearchSelected();

                    Views.ResearchVCHO_FSTEK.ViewModel.SetDataDetection(data);
                };
            }
            //ФСТЭК ВЧН
            if (Views.DetectionVCHN_FSTEK.ViewModel != null && Views.ResearchVCHN_FSTEK.ViewModel != null)
            {
                Views.DetectionVCHN_FSTEK.ViewModel.ToResearch = async () =>
                {
                    var data = Views.DetectionVCHN_FSTEK.ViewModel.DataToResearch;

                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekVchnResearchSelected();

                    Views.ResearchVCHN_FSTEK.ViewModel.SetDataDetection(data);
                };
            }
            //ФСТЭК ВЧП
            if (Views.DetectionVCHP_FSTEK.ViewModel != null && Views.ResearchVCHP_FSTEK.ViewModel != null)
            {
                Views.DetectionVCHP_FSTEK.ViewModel.ToResearch = async () =>
                {
                    var data = Views.DetectionVCHP_FSTEK.ViewModel.DataToResearchVCHP;

                    await MainViewModel.Instance.HideAllTabs();
                    // Only the ВЧП handoff stops the detection measurement before the research tab
                    // is selected.
                    await Views.DetectionVCHP_FSTEK.ViewModel.StopAsync();
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekVchpResearchSelected();

                    Views.ResearchVCHP_FSTEK.ViewModel.SetDataDetection(data);
                };
            }
            // ФСБ ВЧО
            if (Views.DetectionVCHO_FSB.ViewModel != null && Views.ResearchVCHO_FSB.ViewModel != null)
            {
                Views.DetectionVCHO_FSB.ViewModel.ToResearch = async () =>
                {
                    List<double> data = Views.DetectionVCHO_FSB.ViewModel.DataToResearch;

                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFsbVchoResearchSelected();

                    Views.ResearchVCHO_FSB.ViewModel.SetDataDetection(data);
                };
            }
            //ФСБ ВЧН
            if (Views.DetectionVCHN_FSB.ViewModel != null && Views.ResearchVCHN_FSB.ViewModel != null)
            {
                Views.DetectionVCHN_FSB.ViewModel.ToResearch = async () =>
                {
                    var data = Views.DetectionVCHN_FSB.ViewModel.DataToResearch;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFsbVchnResearchSelected();
                    Views.ResearchVCHN_FSB.ViewModel.SetDataDetection(data);
                };
            }

            // АЭМП
            if (Views.RegisterAEMP.ViewModel != null && Views.DetectionAEMP.ViewModel != null)
            {
                // Registration has two routes: this one leads to detection, the next one to
                // auto-research.
                Views.RegisterAEMP.ViewModel.ToDetection = async () =>
                {
                    var data = Views.RegisterAEMP.ViewModel.DataToResearchAEMP;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekAempDetectionSelected();
                    Views.DetectionAEMP.ViewModel.SetDataRegister(data);
                    // The receiving tab takes the measurement type of the tab that sent the data.
                    Views.DetectionAEMP.ViewModel.TypeMeasure = Views.RegisterAEMP.ViewModel.TypeMeasure;
                };
            }

            if (Views.RegisterAEMP.ViewModel != null && Views.AutoResearchAEMP.ViewModel != null)
            {
                // Auto-research receives the same registration data and measurement type as
                // detection does.
                Views.RegisterAEMP.ViewModel.ToResearch = async () =>
                {
                    var data = Views.RegisterAEMP.ViewModel.DataToResearchAEMP;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekAempAutoResearchSelected();
                    Views.AutoResearchAEMP.ViewModel.SetDataRegister(data);
                    Views.AutoResearchAEMP.ViewModel.TypeMeasure = Views.RegisterAEMP.ViewModel.TypeMeasure;
                };
            }

            if (Views.DetectionAEMP.ViewModel != null && Views.ResearchAEMP.ViewModel != null)
            {
                Views.DetectionAEMP.ViewModel.ToResearch = async () =>
                {
                    var data = Views.DetectionAEMP.ViewModel.DataToResearchAemp;
                    await MainViewModel.Instance.HideAllTabs();
                    await MainViewModel.Instance.TabFstekAempResearchSelected();
                    Views.ResearchAEMP.ViewModel.SetDataDetection(data);
                    Views.ResearchAEMP.ViewModel.TypeMeasure = Views.DetectionAEMP.ViewModel.TypeMeasure;
                };
            }

            // - - - Установка делегатов для перехода между вкладками 'Обнаружение' и 'Распознавание' для всех комплексов - - -
            bottomInfoPanel.Reset += async () =>
            {
                // The panel's reset is passed to the shared main view model rather than handled
                // here.
                await MainViewModel.Instance.Reset();
            };


        }
    }
}

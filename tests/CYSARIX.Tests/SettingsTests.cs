using AlmeRa;
using Avalonia.Headless.XUnit;
using CYSARIX.Controls.Settings;
using CYSARIX.ViewModels;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  /// <summary>
  /// Jobs of the main view model around the methods: settings, reset, switching tabs.
  /// </summary>
  public class SettingsTests
  {
    [AvaloniaFact]
    public async Task InterfaceScaleIsAppliedAndKeptForTheNextStart()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      var vm = TestApp.MainViewModel;
      // The interface page of the settings panel, as the user changes it there.
      var page = (SettingsInterfaceView)typeof(MainViewModel)
        .GetField("settingsInterfaceView", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(vm);

      page.Scale = 1.3;
      Assert.Equal(1.3, vm.Scale);

      // The program makes its main view model before anything runs or any analyser is listed.
      await vm.HideAllTabs();
      Analysers.ViewModel.SelectedAnalyser = null;
      try
      {
        var next = new MainViewModel();
        Assert.Equal(1.3, next.Scale);
      }
      finally
      {
        MainViewModel.Instance = vm;
        Analysers.ViewModel.SelectedAnalyser = analyser;
        page.Scale = 1;
      }
    }

    [AvaloniaFact]
    public async Task ResetRestoresTheDefaultsOfTheCurrentMethod()
    {
      await TestApp.StartSimulatorAsync();
      var vm = TestApp.MainViewModel;
      await vm.TabFstekVchoDetectionSelected();
      var detection = DetectionVCHO_FSTEK.ViewModel;
      try
      {
        detection.Limit = 7;
        detection.StartFrequencyDetection = 5e8;

        await vm.Reset();

        Assert.Equal(3, detection.Limit);
        Assert.Equal(1e8, detection.StartFrequencyDetection);
      }
      finally
      {
        await vm.HideAllTabs();
      }
    }

    [AvaloniaFact]
    public async Task SwitchingTabsStopsTheMethodLeftAndStartsTheNew()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      var vm = TestApp.MainViewModel;
      await vm.TabFstekVchoDetectionSelected();
      var detection = DetectionVCHO_FSTEK.ViewModel;
      Assert.True(detection.IsRun);
      Assert.True(vm.IsVisibleTabDetectionFstek);

      await vm.TabAnalyserSelected();

      Assert.False(detection.IsRun);
      Assert.False(vm.IsVisibleTabDetectionFstek);
      Assert.True(vm.IsVisibleTabAnalyser);
      Assert.Equal(vm.HeaderAnalyser, vm.SelectedItemName);
      Assert.Equal(TupleModeAnalyser.Sweeping, analyser.Mode);
      Assert.True(await TestApp.WaitAsync(() => analyser.IsRun));
      await vm.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AnAutomaticRunLeftByASwitchDoesNotResume()
    {
      await TestApp.StartSimulatorAsync();
      var vm = TestApp.MainViewModel;
      await vm.TabFstekVchoDetectionSelected();
      var detection = DetectionVCHO_FSTEK.ViewModel;
      try
      {
        // The automatic run as StartAutoAsync leaves it after its questions.
        detection.IsAutoSet = true;
        detection.ButtonsStartStop.IsAuto = true;
        Assert.True(await TestApp.WaitAsync(() => detection.TableResult.Rows.Count > 0));

        await vm.TabAnalyserSelected();

        // The bottom panel (Сброс) of the new tab is enabled only when no method it watches is
        // in automatic mode.
        Assert.All(new[] { vm.Detection_FSTEK, vm.Research_FSTEK, vm.AutoResearchFSTEK, vm.DetectionFSB },
          method => Assert.False((method as MethodHFViewModel)?.IsAutoSet == true));
        Assert.False(detection.ButtonsStartStop.IsAuto);

        await vm.TabFstekVchoDetectionSelected();

        Assert.False(detection.IsAutoSet);
        Assert.False(detection.ButtonsStartStop.IsAuto);
        Assert.True(detection.IsRun);
      }
      finally
      {
        await vm.HideAllTabs();
      }
    }
  }
}

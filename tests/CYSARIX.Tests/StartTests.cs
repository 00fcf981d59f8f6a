using AlmeRa;
using Avalonia.Headless.XUnit;
using CYSARIX.ViewModels;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  public class StartTests
  {
    [AvaloniaFact]
    public async Task DemoStartBehindTheKeyShowsLiveSpectrum()
    {
      var key = new ControlKeyCysaRix();
      Assert.False(key.IsFindKey);
      Assert.False(key.IsValidate());

      var analyser = await TestApp.StartSimulatorAsync();
      var vm = TestApp.MainViewModel;
      vm.SetAviableMethods([TypeMethodHF.VCHO_FSTEK, TypeMethodHF.VCHN_FSTEK, TypeMethodHF.VCHP_FSTEK,
        TypeMethodHF.AEMP_FSTEK, TypeMethodHF.PEMIN_FSTEK, TypeMethodHF.VCHO_FSB, TypeMethodHF.VCHN_FSB]);
      Assert.True(vm.IsEnabledTabFsbVcho && vm.IsEnabledTabFstekPemin && vm.IsEnabledTabFstekAemp);

      analyser.Spectrum_dBm = null;
      await vm.TabAnalyserSelected();

      Assert.True(vm.IsVisibleTabAnalyser);
      Assert.True(await TestApp.WaitAsync(() => analyser.Spectrum_dBm?.Count > 0));
      // The centre is the middle of the simulator's band, rounded to MHz, with a 1 MHz span.
      Assert.Equal(3000e6, analyser.CentralFrequency, 1);
      Assert.Equal(1e6, analyser.Span, 1);
      await analyser.StopAsync();
    }

    /// <summary>A method whose automatic update waits until the test lets it end, as one awaiting its data does.</summary>
    class GatedMethod : MethodHFViewModel
    {
      public readonly TaskCompletionSource<bool> Gate = new();

      public override Task<bool> UpdateDataAutoSet() => Gate.Task;
    }

    [AvaloniaFact]
    public async Task StopWhileAnAutomaticUpdateIsAwaitedEndsTheRun()
    {
      await TestApp.StartSimulatorAsync();
      var method = new GatedMethod { IsAutoSet = true };
      var start = method.StartAsync();

      var stop = method.StopAsync();
      method.Gate.SetResult(true);

      Assert.True(await TestApp.WaitAsync(() => start.IsCompleted && stop.IsCompleted));
      Assert.False(method.IsRun);
    }

    [AvaloniaFact]
    public async Task MeasuringStartsAndStopsWithNoAnalyserSelected()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      Analysers.ViewModel.SelectedAnalyser = null;
      try
      {
        var method = new MethodHFViewModel();
        var start = method.StartAsync();
        Assert.True(await TestApp.WaitAsync(() => start.IsCompleted));
        Assert.True(method.IsRun);
        var stop = method.StopAsync();
        Assert.True(await TestApp.WaitAsync(() => stop.IsCompleted));
        Assert.False(method.IsRun);
      }
      finally
      {
        Analysers.ViewModel.SelectedAnalyser = analyser;
      }
    }

    /// <summary>A method whose automatic update measures the carrier and its sidebands, as a detection does.</summary>
    class MeasuringMethod : MethodHFViewModel
    {
      public readonly List<Measurement?> Results = new();

      public override async Task<bool> UpdateDataAutoSet()
      {
        Results.Add(await GetMeasurement(CurrentFrequencyHF, CurrentFrequencyLF));
        return Results[^1] != null;
      }
    }

    [AvaloniaFact]
    public async Task CarrierJustAboveTheLowestStartIsMeasuredWithBothSidebands()
    {
      var selected = await TestApp.StartSimulatorAsync();
      // A fresh analyser whose lowest start lies above its lowest frequency (100 kHz, as an SA44B
      // has), with a span too narrow for both 1025 Hz sidebands.
      var analyser = new AnalyserViewModel(TypeAnalyser.Simulator, "Симулятор", "00000001")
      {
        FrequencyAssignment = TypeFrequencyAssignment.CenterSpan,
        StartFrequencyMinimum = 100e3,
        Span = 1000,
      };
      Analysers.ViewModel.SelectedAnalyser = analyser;
      var method = new MeasuringMethod { IsAutoSet = true, CurrentFrequencyHF = 101.3e3, CurrentFrequencyLF = 1025 };
      try
      {
        await method.StartAsync();
        await method.StopAsync();
      }
      finally
      {
        Analysers.ViewModel.SelectedAnalyser = selected;
      }

      // The widened span is laid from the lowest start, so the first pass reads both sidebands.
      var first = method.Results[0];
      Assert.NotNull(first);
      Assert.NotEqual(0, first.Value.ValueCarrierLeft);
      Assert.NotEqual(0, first.Value.ValueCarrierRight);
    }
  }
}
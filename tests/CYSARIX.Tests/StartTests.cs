using AlmeRa;
using Avalonia.Headless.XUnit;
using CYSARIX.ViewModels;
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
  }
}

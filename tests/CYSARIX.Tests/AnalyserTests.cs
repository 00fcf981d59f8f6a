using AlmeRa;
using Avalonia.Headless.XUnit;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  public class AnalyserTests
  {
    [AvaloniaFact]
    public async Task SimulatorSweepCoversCentreAndSpanAndStops()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      await analyser.StopAsync();
      analyser.Mode = TupleModeAnalyser.Sweeping;
      analyser.CentralFrequency = 100e6;
      analyser.Span = 2e6;
      analyser.IsAutoRBW = true;
      analyser.RefLevel = 0;
      analyser.IsAutoRefLevel = false;
      analyser.Spectrum_dBm = null;

      var run = analyser.StartAsync();
      Assert.True(await TestApp.WaitAsync(() => analyser.Spectrum_dBm?.Count > 0));
      var trace = analyser.Spectrum_dBm.ToArray();
      double start = analyser.TraceStartFrequency, bin = analyser.TraceBinSize;

      Assert.Equal(99e6, start, 1);
      Assert.Equal(101e6, start + trace.Length * bin, 1);
      // Noise floor 50..30 dB under the reference level, spikes at most 30 dB above it.
      Assert.All(trace, v => Assert.InRange(v, -50.01, 0.01));
      Assert.InRange(trace.Average(), -45, -30);

      await analyser.StopAsync();
      Assert.True(await TestApp.WaitAsync(() => run.IsCompleted));
    }
  }
}

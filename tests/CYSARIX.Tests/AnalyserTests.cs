using AlmeRa;
using Avalonia.Headless.XUnit;
using System;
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
      // Centre and span entry (only a changed value switches to it, and an earlier test may have
      // left these values in start/stop entry).
      analyser.FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
      analyser.CentralFrequency = 100e6;
      analyser.Span = 2e6;
      analyser.IsAutoRBW = true;
      analyser.RefLevel = 0;
      analyser.IsAutoRefLevel = false;
      analyser.Spectrum_dBm = null;

      var run = analyser.StartAsync();
      // The first trace that covers the new band (a read already under way keeps the band it
      // began with).
      Assert.True(await TestApp.WaitAsync(() => analyser.Spectrum_dBm?.Count * analyser.TraceBinSize == 2e6));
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

    /// <summary>
    /// Makes the change while the analyser runs and waits for the first trace read after the
    /// analyser has applied it (the lists are cleared when ParametersUpdated is raised, just
    /// before that read).
    /// </summary>
    private static async Task<bool> NextTraceAsync(AnalyserViewModel analyser, Action change, Func<bool> hasTrace)
    {
      bool updated = false;
      AnalyserViewModel.ParametersUpdatedHandler handler = () =>
      {
        updated = true;
        analyser.Spectrum_dBm = null;
        analyser.SpectrumDemodulationLF = null;
      };
      analyser.ParametersUpdated += handler;
      change();
      bool done = await TestApp.WaitAsync(() => updated && hasTrace());
      analyser.ParametersUpdated -= handler;
      return done;
    }

    // Each test stops the analyser before its checks, so that a failed check leaves no read
    // loop running into the next test.

    [AvaloniaFact]
    public async Task AnalyserTabSettingReachesNextTrace()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      await TestApp.MainViewModel.TabAnalyserSelected();
      // What the user types in the frequency and amplitude panels.
      bool next = await NextTraceAsync(analyser, () =>
      {
        analyser.CentralFrequency = 100e6;
        analyser.Span = 2e6;
        analyser.RefLevel = -20;
      }, () => analyser.Spectrum_dBm?.Count > 0);
      var trace = analyser.Spectrum_dBm?.ToArray();
      await analyser.StopAsync();

      Assert.True(next);
      Assert.Equal(99e6, analyser.TraceStartFrequency, 1);
      Assert.Equal(101e6, analyser.TraceStartFrequency + trace.Length * analyser.TraceBinSize, 1);
      Assert.InRange(trace.Average(), -65, -50);
    }

    [AvaloniaFact]
    public async Task RmsDetectorKeepsTheTraceUnderTheReferenceLevel()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      await TestApp.MainViewModel.TabAnalyserSelected();
      bool next = await NextTraceAsync(analyser, () => analyser.Detector = TupleDetectorAnalyser.RMS,
        () => analyser.Spectrum_dBm?.Count > 0);
      var trace = analyser.Spectrum_dBm?.ToArray();
      await analyser.StopAsync();
      analyser.Detector = TupleDetectorAnalyser.Average;

      Assert.True(next);
      // The RMS of levels 50..0 dB under the reference level lies in the same range.
      Assert.All(trace, v => Assert.InRange(v, -50.01, 0.01));
    }

    [AvaloniaFact]
    public async Task BandRefusedBySimulatorKeepsReadingAndStops()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      await TestApp.MainViewModel.TabAnalyserSelected();
      bool iq = await NextTraceAsync(analyser, () =>
      {
        analyser.Resolution = 100;
        analyser.Mode = TupleModeAnalyser.IQStream;
      }, () => analyser.Spectrum_dBm?.Count > 0);

      // At the lower band edge the IQ band, and then the sweep band (narrower than the
      // simulator's 1 kHz minimum), do not fit: the simulator keeps its IQ parameters.
      analyser.CentralFrequency = 9000;
      analyser.Span = 1000;
      await Task.Delay(200);
      analyser.Spectrum_dBm = null;
      bool read = await TestApp.WaitAsync(() => analyser.Spectrum_dBm?.Count > 0);
      analyser.Mode = TupleModeAnalyser.Sweeping;
      await Task.Delay(200);

      var stop = analyser.StopAsync();
      bool stopped = await TestApp.WaitAsync(() => stop.IsCompleted, 5000);
      // A read loop that died leaves IsRun set, and every later stop would wait for it.
      if (!stopped) analyser.IsRun = false;
      analyser.Resolution = 1;
      Assert.True(iq);
      Assert.True(read);
      Assert.True(stopped);
    }

    [AvaloniaFact]
    public async Task DemodulationTabAmYieldsTheSimulatorTone()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      analyser.Resolution = 10;
      analyser.TypeDemodulation = TupleDemodulationAnalyser.AM;
      await TestApp.MainViewModel.TabDemodulationSelected();
      // A further update must keep the 20 kHz span (and the 100 kHz sample rate behind it).
      bool next = await NextTraceAsync(analyser, () => analyser.RefLevel = -10,
        () => analyser.SpectrumDemodulationLF?.Count > 0);
      var lf = analyser.SpectrumDemodulationLF?.ToArray();
      await analyser.StopAsync();
      analyser.Resolution = 1;

      Assert.True(next);
      Assert.Equal(20000, analyser.Span, 1);
      // The simulator's IQ tone repeats every 10 samples: 10 kHz at 100 kHz. The peak is sought
      // above 100 Hz: a level step inside the first block after the update rises towards 0 Hz.
      int peak = Enumerable.Range(10, lf.Length - 10).MaxBy(i => lf[i]);
      Assert.InRange(peak * analyser.TraceBinSize, 9980, 10020);
      // The oscillogram: 100 ms of 10 000 samples.
      Assert.Equal(100, analyser.TraceMaxTimeDemodulationLF_ms, 3);
      Assert.Equal(10000, analyser.DemodulationLF.Count);
    }

    // --- IQ spectrum, auto reference level and simulator sweep parameters ---

    [AvaloniaFact]
    public async Task IqSpectrumShowsTheSimulatorToneAndDcInTheMiddleAtAnOddPointCount()
    {
      // An analyser of its own, read directly: no method of the program retunes it.
      // 1 MHz span: 3.125 MHz sample rate, at 1 kHz resolution 3125 points.
      var analyser = new AnalyserViewModel(TypeAnalyser.Simulator, "Симулятор", "00000001")
      {
        FrequencyAssignment = TypeFrequencyAssignment.CenterSpan,
        CentralFrequency = 100e6,
        Span = 1e6,
        RefLevel = 0,
        Resolution = 1000,
        Mode = TupleModeAnalyser.IQStream,
      };
      Assert.True(await analyser.GetDataAsync());
      var trace = analyser.Spectrum_dBm.ToArray();

      Assert.Equal(3125, trace.Length);
      // The simulator's tone turns by -0.1 cycle a sample: 312.5 kHz under the centre.
      int peak = Enumerable.Range(0, trace.Length).MaxBy(i => trace[i]);
      Assert.InRange(analyser.TraceStartFrequency + peak * analyser.TraceBinSize, 100e6 - 314.5e3, 100e6 - 310.5e3);
      // The mean of the simulator's noise is a DC term: the middle point, well above the floor.
      Assert.True(trace[trace.Length / 2] > trace.Average() + 10);
    }

    [AvaloniaFact]
    public async Task StoppingAnAnalyserThatIsNotReadingLeavesTheSelectedOneReading()
    {
      var analyser = await TestApp.StartSimulatorAsync();
      await TestApp.MainViewModel.TabAnalyserSelected();
      bool running = await TestApp.WaitAsync(() => analyser.IsRun);
      var other = new AnalyserViewModel(TypeAnalyser.Simulator, "Симулятор", "00000001");
      var stop = other.StopAsync();
      bool stopped = await TestApp.WaitAsync(() => stop.IsCompleted, 5000);
      running &= analyser.IsRun;
      await analyser.StopAsync();
      Assert.True(stopped);
      Assert.True(running);
    }

    [AvaloniaFact]
    public async Task AutoRefLevelKeepsTheErrorOfAReadRefusedBySimulator()
    {
      // An analyser of its own, read directly: no method of the program retunes it.
      var analyser = new AnalyserViewModel(TypeAnalyser.Simulator, "Симулятор", "00000001")
      {
        FrequencyAssignment = TypeFrequencyAssignment.CenterSpan,
        Resolution = 100,
        Mode = TupleModeAnalyser.IQStream,
      };
      Assert.True(await analyser.GetDataAsync());
      // The sweep band at the lower edge is refused and the simulator stays in IQ mode, so the
      // sweep read ends with an error.
      analyser.CentralFrequency = 9000;
      analyser.Span = 1000;
      analyser.Mode = TupleModeAnalyser.Sweeping;
      analyser.IsAutoRefLevel = true;
      // The trace shown sits 5 dB under the reference level, which auto reference level keeps.
      analyser.RefLevel = 0;
      analyser.Spectrum_dBm = [-5.0];
      await analyser.GetDataAsync();
      Assert.Equal(Errors.ErrorAnalyserInit, analyser.LastError);
      Assert.Equal([-5.0], analyser.Spectrum_dBm);
    }

    [Fact]
    public void SimulatorSweepAtZeroRbwOrBeforeParametersEnds()
    {
      var simulator = new AlmeRa.SpectrumAnalyzerSimulator.SpectrumAnalyzer();
      // Before any parameters there is no sweep, as the read loop expects of a refused band.
      var first = Task.Run(() => Assert.Throws<InvalidOperationException>(() => simulator.GetSweep()));
      Assert.True(first.Wait(5000));
      simulator.SetSweepParameters(new AlmeRa.SpectrumAnalyzerSimulator.SweepParameters { CenterFrequency = 1e9, Bandwidth = 1e5, RBW = 0 });
      var sweep = Task.Run(() => simulator.GetSweep());
      Assert.True(sweep.Wait(5000));
      Assert.Equal(1e5, sweep.Result.Length);
      Assert.Equal(1, simulator.GetSweepTraceBinSize());
    }
  }
}

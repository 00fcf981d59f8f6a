using AlmeRa;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using CYSARIX.ViewModels;
using ParnasBaseControls;
using ParnasData;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  /// <summary>
  /// Detection of dangerous frequencies (FSTEK VCHO/VCHN/VCHP, AEMP, FSB) on the simulator, with the
  /// stand-in devices: no generator, no audio generator (the 1025 Hz tone is assumed), manual switch.
  /// </summary>
  public class DetectionTests : IDisposable
  {
    /// <summary>The dialogs the program opens are answered as a user pressing "OK" / "Да" would.</summary>
    readonly DialogAnswerer dialogs = new();

    public void Dispose() => dialogs.Dispose();

    /// <summary>Opens a tab through its menu command; the method then measures at the analyser centre.</summary>
    async Task<T> OpenAsync<T>(Func<MainViewModel, Task> tabCommand, Func<T> model) where T : MethodHFViewModel
    {
      await TestApp.StartSimulatorAsync();
      dialogs.Texts.Clear();
      await tabCommand(TestApp.MainViewModel);
      var method = model();
      Assert.True(method.IsRun);
      Assert.False(method.IsAutoSet);
      method.MarkerCentral.Value = "";
      Assert.True(await TestApp.WaitAsync(() => method.MarkerCentral.Value != ""));
      Assert.Equal(Analysers.Selected.CentralFrequency, method.MarkerCentral.Position, 1);
      return method;
    }

    /// <summary>
    /// Sets the stop frequency as the user types it, and waits until the manual measurement that
    /// the change restarts has given a new value.
    /// </summary>
    static async Task SetStopAsync(DetectionFSTEKViewModel method, double stop)
    {
      method.MarkerCentral.Value = "";
      method.StopFrequencyDetection = stop;
      Assert.True(await TestApp.WaitAsync(() => method.IsRun && method.MarkerCentral.Value != ""));
    }

    /// <summary>Presses Start (answering its dialogs) and waits until the run is back in manual mode.</summary>
    static async Task RunAsync(MethodHFViewModel method, int rows)
    {
      _ = method.ButtonsStartStop.StartAuto();
      Assert.True(await TestApp.WaitAsync(() => method.IsAutoSet, 5000));
      Assert.True(await TestApp.WaitAsync(() => !method.IsAutoSet && method.IsRun, 30000));
      Assert.Equal(rows, method.TableResult.Rows.Count);
      Assert.Equal(method.FullProgress, method.CurrentProgress);
    }

    static double Cell(MethodHFViewModel method, ColumnTableDataViewModel column, int row)
    {
      Assert.True(method.TableResult.GetValueCellDouble(column, row, out var value));
      return value;
    }

    static List<double> Column(MethodHFViewModel method, ColumnTableDataViewModel column)
      => Enumerable.Range(0, method.TableResult.Rows.Count).Select(i => Cell(method, column, i)).ToList();

    [AvaloniaFact]
    public async Task FstekVchoRunFillsTableExportsItAndThresholdMarksDangerousRows()
    {
      var d = await OpenAsync(vm => vm.TabFstekVchoDetectionSelected(), () => DetectionVCHO_FSTEK.ViewModel);
      Assert.Same(d, TestApp.MainViewModel.Detection_FSTEK);

      // The default step table gives 10 MHz steps here: 100, 110, 120, 130 MHz.
      await SetStopAsync(d, 130e6);
      await RunAsync(d, 4);
      Assert.Equal(new[] { 100.0, 110, 120, 130 }, Column(d, d.Column_F_HF));
      Assert.Equal(4, d.ChartResultValueSNR.Count);

      var snrs = Column(d, d.Column_SNR);
      Assert.All(snrs, s => Assert.True(s >= 0));
      d.Limit = snrs.Max();
      d.FilterWarningIsEnabled = true;
      Assert.Equal(snrs.Select(s => s >= d.Limit), Enumerable.Range(0, 4).Select(i => d.FilterWarning.RowPredicate(i)));
      Assert.Equal(snrs.Where(s => s >= d.Limit).Count(), d.GetFrequenciesToResearch().Count);

      // Export to the .dfstek file, clear, and read it back: rows and charts return.
      var export = d.TableResult.ExtensionsExport.Single();
      Assert.Equal("dfstek", export.Extension);
      var path = Path.Combine(MainConfig.ConfigsDirectory, "run.dfstek");
      using (var file = new FileStream(path, FileMode.Create)) export.Save(file);
      d.TableResult.Clear();
      Assert.Equal(0, d.TableResult.Rows.Count);
      Assert.Equal(0, d.ChartResultValueSNR.Count);
      using (var file = new FileStream(path, FileMode.Open)) d.TableResult.LoadXmlData(file);
      d.TableResult.EndDataImport();
      Assert.Equal(snrs, Column(d, d.Column_SNR));
      Assert.Equal(4, d.ChartResultValueSNR.Count);
      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task FstekManualStepOfZeroMeasuresTheStartOnceAndEnds()
    {
      // Counting the points of a manual step of 0 ends (Start runs it on the UI thread).
      var counted = new DetectionVCHO_FSTEKViewModel { IsAutoStep = false, StepFrequencyDetection = 0 };
      Assert.True(Task.Run(counted.UpdateFullProgress).Wait(10000));

      var d = await OpenAsync(vm => vm.TabFstekVchoDetectionSelected(), () => DetectionVCHO_FSTEK.ViewModel);
      d.IsAutoStep = false;
      d.StepFrequencyDetection = 0;
      await RunAsync(d, 1);
      Assert.Equal(new[] { 100.0 }, Column(d, d.Column_F_HF));
      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task WarningFrequencesOpensAnFsbDetectionFileIntoItsList()
    {
      await TestApp.StartSimulatorAsync();
      var table = new DataTable("VHOTab");
      foreach (var name in new[] { "f", "Un", "UL", "UR", "Ud", "С/Ш" }) table.Columns.Add(name);
      table.Rows.Add("100", "-30", "-40", "-41", "-50", "3");
      table.Rows.Add("200", "-31", "-42", "-43", "-52", "10");
      var path = Path.Combine(MainConfig.ConfigsDirectory, "run.dfsb");
      table.WriteXml(path);
      var control = new WarningFrequences();

      // The limit panel is confirmed with all frequencies chosen.
      Assert.True(await control.LoadListFromDataTable(path));
      Assert.Equal([100e6, 200e6], control.FindControl<FrequencyList>("panelFrequencyList").ListFrequencies);
    }

    [AvaloniaFact]
    public async Task VchpRunMeasuresCarriersThenAsksForTheAntennaThenSignalAndNoise()
    {
      var d = await OpenAsync(vm => vm.TabFstekVchpDetectionSelected(), () => DetectionVCHP_FSTEK.ViewModel);

      // 5 MHz steps from 30 MHz: two passes over 30, 35, 40 MHz, progress 3 per frequency.
      await SetStopAsync(d, 40e6);
      await RunAsync(d, 3);
      Assert.Equal(9, d.FullProgress);
      Assert.Contains(dialogs.Texts, t => t.Contains("токосъёмник"));
      Assert.Contains(dialogs.Texts, t => t.Contains("используйте электрическую антенну"));
      Assert.Equal(new[] { 30.0, 35, 40 }, Column(d, d.Column_F_HF));
      Assert.Equal(3, Column(d, d.Column_Carrier).Count);
      Assert.All(Column(d, d.Column_SNR), s => Assert.True(s >= 0));
      Assert.Equal(3, d.ChartResultValueCarrier.Count);
      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AempRunMeasuresOnlyTheRegisteredCarriers()
    {
      var d = await OpenAsync(vm => vm.TabFstekAempDetectionSelected(), () => DetectionAEMP.ViewModel);
      d.SetDataRegister([(100.5e6, -30, -40), (200e6, -35, -41), (300e6, -33, -42)]);

      await RunAsync(d, 3);
      Assert.Equal(new[] { 100.5, 200, 300 }, Column(d, d.Column_F_HF));
      Assert.Equal(new[] { -30.0, -35, -33 }, Column(d, d.Column_Carrier));
      Assert.Equal(3, Column(d, d.Column_S_N).Count);
      Assert.Equal(3, Column(d, d.Column_SNR).Count);
      Assert.Equal(3, d.ChartResultValueSNR.Count);
      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task FsbVchnRunReadsTheDemodulatedSpectrumDownToTheBandStart()
    {
      var d = await OpenAsync(vm => vm.TabFsbVchnDetectionSelected(), () => DetectionVCHN_FSB.ViewModel);
      Assert.Same(d, TestApp.MainViewModel.DetectionFSB);
      Assert.Equal(TypeModeAnalyser.Demodulation, Analysers.Selected.Mode.Item1);
      Assert.NotEmpty(d.SpectrumDemodulation);

      // The default steps grow with the band: 0.5 MHz from 10 to 100 MHz, 1 MHz above.
      Assert.Equal([0.5e6, 1e6], new[] { 50e6, 200e6 }.Select(d.SettingsSteps.GetStep));
      // 5 kHz steps from the band start: 10, 15, 20 kHz.
      await SetStopAsync(d, 20e3);
      await RunAsync(d, 3);
      Assert.Equal(new[] { 0.01, 0.015, 0.02 }, Column(d, d.Column_F_HF));
      Assert.All(Column(d, d.Column_S_N), v => Assert.True(v < 0));
      Assert.All(Column(d, d.Column_SNR), s => Assert.True(s >= 0));
      // The span set by the method (5 kHz, narrowed at the band edge) is not widened to the
      // analyser's sample rate, and still holds both sidebands.
      Assert.InRange(Analysers.Selected.Span, 2090, 5000);
      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task FsbManualPassAfterTheMarkerMovedStillMeasuresAtTheAnalyserCentre()
    {
      var d = await OpenAsync(vm => vm.TabFsbVchoDetectionSelected(), () => DetectionVCHO_FSB.ViewModel);
      double centre = Analysers.Selected.CentralFrequency;

      // The result chart's marker moved off the analyser centre (a drag, or a click on an F cell).
      d.PositionMarkerOnChartResult = centre + 2e6;
      Assert.True(await TestApp.WaitAsync(() => d.CurrentFrequencyHF == centre + 2e6));
      d.MarkerCentral.Value = "";

      Assert.True(await TestApp.WaitAsync(() => d.MarkerCentral.Value != ""));
      Assert.Equal(centre, d.MarkerCentral.Position, 1);
      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task SnrIsTheBestSidebandAndARowAtTheLimitIsDangerous()
    {
      // dB: the right sideband 10 Hz above wins (S+N -40 over N -50); the left one reads under the
      // noise and counts as 0.
      var sn = new MethodHFViewModel.Measurement { ValueCarrierLeft = -60, ValueCarrierRightR10 = -40, ValueCarrierRight = -47 };
      var n = new MethodHFViewModel.Measurement { ValueCarrierLeft = -55, ValueCarrierRightR10 = -50, ValueCarrierRight = -50 };
      DetectionFSTEKViewModel.CalculateValuesDetection(sn, n, true, out var signal, out var noise, out var snr);
      Assert.Equal((-40, -50, 9.54), (signal, noise, snr));

      await TestApp.StartSimulatorAsync();
      var d = new DetectionVCHO_FSTEKViewModel { Limit = 3 };
      foreach (var (f, value) in new[] { (1e8, 2.99), (2e8, 3.0), (3e8, 0.0), (4e8, 7.5) })
      {
        d.CurrentFrequencyHF = f;
        d.ValueSNR = value;
        d.UpdateChartsAndTable();
      }
      Assert.Equal(2, d.CountDangerousFrequencies);
      Assert.Equal(new[] { 2e8, 4e8 }, d.GetFrequenciesToResearch());
      d.FilterWarningIsEnabled = true;
      Assert.Equal(new[] { false, true, false, true }, Enumerable.Range(0, 4).Select(i => d.FilterWarning.RowPredicate(i)));
    }

    /// <summary>A VCHP detection whose noise reading, the second one of a step in the air, fails.</summary>
    class VchpNoiseReadingFails : DetectionVCHP_FSTEKViewModel
    {
      int readings;
      public override Task<Measurement?> GetMeasurement(double frequencyHF, double frequencyLF, bool isUpdateMarkers = true)
        => Task.FromResult<Measurement?>(++readings == 1 ? new Measurement { ValueCarrierRight = -40 } : null);
    }

    [AvaloniaFact]
    public async Task VchpStepInTheAirWhoseNoiseReadingFailsIsTakenAgain()
    {
      await TestApp.StartSimulatorAsync();
      var d = new VchpNoiseReadingFails { IsAutoSet = true, IsMeasureCarrier = false };
      Assert.False(await d.UpdateDataAutoSet());
    }

    [AvaloniaFact]
    public async Task VchpResearchTakesTheDangerousFrequenciesWithTheirCarriers()
    {
      await TestApp.StartSimulatorAsync();
      dialogs.Texts.Clear();
      var d = new DetectionVCHP_FSTEKViewModel { Limit = 3 };
      foreach (var (f, carrier, snr) in new[] { (30.0, 70.5, 1.0), (35.0, 68.0, 2.9) })
      {
        int row = d.TableResult.Rows.Count;
        d.TableResult.Rows.Add();
        d.TableResult.SetValueCell(d.Column_F_HF, row, f);
        d.TableResult.SetValueCell(d.Column_Carrier, row, carrier);
        d.TableResult.SetValueCell(d.Column_SNR, row, snr);
      }

      Assert.False(await d.IsEnableResearch());
      Assert.Empty(d.DataToResearchVCHP);
      Assert.Contains("Опасных частот не обнаружено!", dialogs.Texts.Single());

      d.TableResult.SetValueCell(d.Column_SNR, 1, 3.0);
      Assert.True(await d.IsEnableResearch());
      Assert.Equal([(35e6, 68.0)], d.DataToResearchVCHP);
      Assert.Contains("режим \"Исследования\"", dialogs.Texts.Last());
    }
  }
}

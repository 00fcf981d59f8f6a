using AlmeRa;
using Avalonia.Headless.XUnit;
using CYSARIX.Views;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  /// <summary>
  /// Research, auto research, the LF tone lists and the detection → research hand-over, on the
  /// simulator. No generator is attached, so the simulator's noise decides the levels.
  /// </summary>
  public class ResearchTests
  {
    private static MainView mainView;

    /// <summary>The main view wires the hand-overs between the tabs in its constructor.</summary>
    private static void EnsureMainView()
    {
      mainView ??= new MainView { DataContext = TestApp.MainViewModel };
    }

    /// <summary>Starting with no generator in use skips the generators dialog, as the program does.</summary>
    private static void NoGenerators(MethodHFViewModel vm)
    {
      vm.IsUsingGeneratorHF = false;
      vm.IsUsingGeneratorLF = false;
    }

    /// <summary>ФСТЭК → ВЧО → Автоисследование, with no generator in use.</summary>
    private static async Task<AutoResearchVCHO_FSTEKViewModel> OpenAutoResearchAsync()
    {
      await TestApp.StartSimulatorAsync();
      await TestApp.MainViewModel.TabFstekVchoAutoResearchSelected();
      var vm = AutoResearchVCHO_FSTEK.ViewModel;
      NoGenerators(vm);
      return vm;
    }

    /// <summary>
    /// A change of the detection range restarts the running loop (UpdateAsync). Starting the
    /// automatic run before that restart is over leaves the old loop running next to the new one.
    /// </summary>
    private static async Task WaitRestart(MethodHFViewModel vm)
    {
      Assert.True(await TestApp.WaitAsync(() => vm.IsRun));
      await Task.Delay(200);
    }

    [AvaloniaFact]
    public async Task ResearchRunsToneListAtEachFrequencyAndFillsTableAndChart()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekVchoResearchSelected();
      var vm = ResearchVCHO_FSTEK.ViewModel;
      Assert.Same(vm, main.Research_FSTEK);
      NoGenerators(vm);
      var tones = ToolsMethodHF.OctaveListLF.Octave_1_1;
      Assert.Equal(tones, vm.ListLF);

      vm.SetDataDetection([101e6, 100e6]);
      // The start sets this range from the table; a change of it restarts the running loop, so
      // it is set, and the restart awaited, first (see WaitRestart).
      vm.StartFrequencyDetection = 100e6;
      vm.StopFrequencyDetection = 101e6;
      await WaitRestart(vm);
      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));

      var rows = new TableDataViewModelRows(vm.TableResult.DataTable);
      Assert.Equal(2 * tones.Length, rows.Count);
      foreach (var f in new[] { 100.0, 101.0 })
      {
        var group = rows.Where("fMHz", f);
        Assert.Equal(tones, group.Values("FHz").OrderBy(x => x));
        // Carrier, S+N, N and S/N are filled in every row.
        foreach (var tag in new[] { DetectionFSTEKViewModel.TagColumn_Carrier, DetectionFSTEKViewModel.TagColumn_S_N,
          DetectionFSTEKViewModel.TagColumn_N, DetectionFSTEKViewModel.TagColumn_SNR })
          Assert.Equal(tones.Length, group.Values(tag).Count);
        Assert.All(group.Values(DetectionFSTEKViewModel.TagColumn_SNR), snr => Assert.True(snr >= 0));
      }
      // The research chart holds the tones of the last HF frequency.
      Assert.Equal(tones, vm.ChartResultResearchValueSignalNoise.GetPoints().Select(p => p.X));
      Assert.Equal(tones.Length, vm.ChartResultResearchValueNoise.Count);
      Assert.Equal(vm.FullProgress, vm.CurrentProgress);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task ResearchWithAnEmptyCustomToneListMeasuresEachFrequencyAtTheStartTone()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekVchoResearchSelected();
      var vm = ResearchVCHO_FSTEK.ViewModel;
      NoGenerators(vm);
      vm.CustomListLF = new();
      vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == TypeListFreuencyLF.Custom);
      Assert.Empty(vm.ListLF);

      vm.SetDataDetection([100e6, 101e6]);
      vm.StartFrequencyDetection = 100e6;
      vm.StopFrequencyDetection = 101e6;
      await WaitRestart(vm);
      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));

      // Each frequency once, at the start tone (1025 Hz with no audio generator).
      var rows = new TableDataViewModelRows(vm.TableResult.DataTable);
      Assert.Equal([100.0, 101.0], rows.Values("fMHz"));
      Assert.Equal([1025.0, 1025.0], rows.Values("FHz"));
      Assert.Equal(2, rows.Values(DetectionFSTEKViewModel.TagColumn_SNR).Count);

      vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == TypeListFreuencyLF.Octave_1_1);
      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AutoResearchRunsToneListAtEveryDangerousFrequency()
    {
      var vm = await OpenAutoResearchAsync();
      var main = TestApp.MainViewModel;
      Assert.Same(vm, main.AutoResearchFSTEK);
      vm.IsAutoStep = false;
      vm.StepFrequencyDetection = 1e6;
      vm.StartFrequencyDetection = 100e6;
      vm.StopFrequencyDetection = 104e6;
      await WaitRestart(vm);
      // At a threshold of 0 every point is dangerous (a point where the noise hides every
      // sideband has S/N 0): each is researched once, and the sweep goes on to the next.
      vm.Limit = 0;
      var chartTabs = new List<bool>();
      vm.PropertyChanged += (_, e) =>
      {
        if (e.PropertyName == nameof(vm.IsSelectedChartsDetection)) chartTabs.Add(vm.IsSelectedChartsDetection);
      };

      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 60000));

      var tones = ToolsMethodHF.OctaveListLF.Octave_1_1;
      var rows = new TableDataViewModelRows(vm.TableResult.DataTable);
      int dangerous = 0;
      foreach (var f in new[] { 100.0, 101.0, 102.0, 103.0, 104.0 })
      {
        // The detection row at the detection tone (1025 Hz); at a dangerous point the other tones
        // of the list follow.
        var group = rows.Where("fMHz", f);
        var detectionRow = group.Where("FHz", 1025);
        Assert.Equal(1, detectionRow.Count);
        bool isDangerous = detectionRow.Values(DetectionFSTEKViewModel.TagColumn_SNR)[0] >= vm.Limit;
        Assert.Equal(isDangerous ? tones : [1025.0], group.Values("FHz").OrderBy(x => x));
        Assert.Equal(group.Count, group.Values(DetectionFSTEKViewModel.TagColumn_SNR).Count);
        if (isDangerous) dangerous++;
      }
      Assert.Equal(5, dangerous);
      Assert.Equal(dangerous, vm.CountDangerousFrequencies);
      Assert.Equal(vm.FullProgress, vm.CurrentProgress);
      // The detection chart has one point per HF frequency; the chart tabs went to research and
      // back at each dangerous point.
      Assert.Equal([100e6, 101e6, 102e6, 103e6, 104e6], vm.ChartResultValueSNR.GetPoints().Select(p => p.X));
      Assert.Equal(Enumerable.Repeat(new[] { false, true }, dangerous).SelectMany(x => x), chartTabs);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AutoResearchWithTheStepTableEndsAtTheUpperBandEdge()
    {
      var vm = await OpenAutoResearchAsync();
      var main = TestApp.MainViewModel;
      // A step table (as edited in "Настроить") of one band, 100 to 120 MHz in 10 MHz steps, the
      // upper edge excluded: no step is defined at the last point.
      vm.SettingsSteps.Table.Rows.Clear();
      vm.SettingsSteps.SetStep(100, 120, 10);
      vm.IsAutoStep = true;
      vm.StartFrequencyDetection = 100e6;
      vm.StopFrequencyDetection = 120e6;
      await WaitRestart(vm);
      vm.Limit = 1000;

      using (new DialogAnswerer()) await vm.StartAutoAsync();
      Assert.Equal(3, vm.CountAllFrequencies);
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));
      Assert.Equal([100.0, 110.0, 120.0], new TableDataViewModelRows(vm.TableResult.DataTable).Values("fMHz"));

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AempAutoResearchRunsAgainFromTheSameCarriers()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekAempAutoResearchSelected();
      var vm = AutoResearchAEMP.ViewModel;
      Assert.Same(vm, main.AutoResearchFSTEK);
      NoGenerators(vm);
      vm.SetDataRegister([(100e6, -30, -40), (150e6, -35, -41)]);
      // A threshold every carrier reaches (the S/N of a carrier may fall below 0): each carrier is
      // swept once through the tone list, and the run ends.
      vm.Limit = -1000;

      using (new DialogAnswerer())
      {
        for (int run = 0; run < 2; run++)
        {
          // Start (enabled by the carriers) clears the last run's measurements, keeping the carriers.
          Assert.True(vm.ButtonsStartStop.IsEnabled);
          await vm.ButtonsStartStop.StartAuto();
          Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 60000));
          await WaitRestart(vm);
          var rows = new TableDataViewModelRows(vm.TableResult.DataTable);
          // At each carrier the detection row at the detection tone (1025 Hz), then every tone of
          // the list.
          foreach (var f in new[] { 100.0, 150.0 })
          {
            Assert.Equal(vm.ListLF.Append(1025).OrderBy(x => x), rows.Where("f", f).Values("F").OrderBy(x => x));
          }
          Assert.Equal(rows.Count, rows.Values(DetectionFSTEKViewModel.TagColumn_SNR).Count);
          Assert.Equal(2, vm.CountDangerousFrequencies);
          Assert.Equal(vm.FullProgress, vm.CurrentProgress);
        }

        // Стоп while a carrier's tones are swept, then a threshold no carrier reaches: each
        // carrier gets its single detection row.
        await vm.ButtonsStartStop.StartAuto();
        Assert.True(await TestApp.WaitAsync(() =>
          new TableDataViewModelRows(vm.TableResult.DataTable).Where("f", 100).Values("F").Count >= 3, 30000));
        await vm.ButtonsStartStop.StopAuto();
        vm.Limit = 1000;
        await vm.ButtonsStartStop.StartAuto();
        Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 60000));
        var last = new TableDataViewModelRows(vm.TableResult.DataTable);
        foreach (var f in new[] { 100.0, 150.0 })
        {
          Assert.Equal([1025.0], last.Where("f", f).Values("F"));
        }
      }
      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AempResearchRestartedDuringTheRunResearchesEachCarrierOnce()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekAempResearchSelected();
      var vm = ResearchAEMP.ViewModel;
      NoGenerators(vm);
      vm.SetDataDetection([(100e6, -30, -40), (150e6, -35, -41)]);
      vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == TypeListFreuencyLF.Octave_1_3);
      await WaitRestart(vm);

      using (new DialogAnswerer())
      {
        await vm.StartAutoAsync();
        Assert.True(await TestApp.WaitAsync(() =>
          new TableDataViewModelRows(vm.TableResult.DataTable).Where("f", 100).Values("F").Count >= 2, 30000));
        // Another tone list chosen during the run restarts it (UpdateAsync), from the carriers
        // of the table that now holds tone rows.
        vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == TypeListFreuencyLF.Octave_1_1);
        Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 60000));
      }

      var rows = new TableDataViewModelRows(vm.TableResult.DataTable);
      foreach (var f in new[] { 100.0, 150.0 })
      {
        Assert.Equal(ToolsMethodHF.OctaveListLF.Octave_1_1, rows.Where("f", f).Values("F").OrderBy(x => x));
      }
      Assert.Equal(2 * ToolsMethodHF.OctaveListLF.Octave_1_1.Length, vm.FullProgress);
      Assert.Equal(vm.FullProgress, vm.CurrentProgress);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task DetectionHandsDangerousFrequenciesToResearch()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      EnsureMainView();
      var detection = DetectionVCHO_FSTEK.ViewModel;
      detection.TableResult.Clear();
      detection.Limit = 10;
      double[][] measured = [[100, 5], [150, 10], [200, 22.5]];
      foreach (var (row, i) in measured.Select((r, i) => (r, i)))
      {
        detection.TableResult.Rows.Add();
        detection.TableResult.SetValueCell(detection.Column_F_HF, i, row[0]);
        detection.TableResult.SetValueCell(detection.Column_SNR, i, row[1]);
      }

      // What "Исследовать" runs once the user has agreed.
      detection.DataToResearch = detection.GetFrequenciesToResearch();
      await detection.ToResearch();

      var research = ResearchVCHO_FSTEK.ViewModel;
      Assert.True(main.IsVisibleTabResearchFstek);
      Assert.Same(research, main.Research_FSTEK);
      var rows = new TableDataViewModelRows(research.TableResult.DataTable);
      Assert.Equal([150.0, 200.0], rows.Values("fMHz"));
      Assert.Equal(2, research.CountAllFrequencies);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task AempHandOverCarriesTheCarrierLevels()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      EnsureMainView();
      var detection = DetectionAEMP.ViewModel;
      // Registered carriers (F, carrier, carrier noise), then one measured at S/N above the limit.
      detection.SetDataRegister([(10e6, -20, -50), (20e6, -25, -55)]);
      detection.Limit = 3;
      foreach (var i in new[] { 0, 1 })
      {
        detection.TableResult.SetValueCell(detection.Column_S_N, i, -40.0);
        detection.TableResult.SetValueCell(detection.Column_N, i, -45.0);
        detection.TableResult.SetValueCell(detection.Column_SNR, i, i == 0 ? 5.0 : 1.0);
      }

      detection.DataToResearchAemp = detection.GetFrequenciesToResearch();
      await detection.ToResearch();

      var rows = new TableDataViewModelRows(ResearchAEMP.ViewModel.TableResult.DataTable);
      Assert.Equal([10.0], rows.Values("f"));
      Assert.Equal([-20.0], rows.Values(DetectionFSTEKViewModel.TagColumn_Carrier));
      Assert.Equal([-50.0], rows.Values("U нес ш"));

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task ResearchImportsDetectionFilesInTheRussianAndADotDecimalCulture()
    {
      await TestApp.StartSimulatorAsync();
      // A detection result file as the program writes it (numbers as text with a decimal point).
      var table = new DataTable("Table");
      foreach (var tag in new[] { "f", DetectionFSTEKViewModel.TagColumn_Carrier, DetectionFSTEKViewModel.TagColumn_SNR })
        table.Columns.Add(tag);
      table.Rows.Add("150.5", "-40.5", "12.5");
      table.Rows.Add("200.25", "-41", "-3.5");
      var path = Path.Combine(Path.GetTempPath(), "cysarix-detection-" + System.Guid.NewGuid().ToString("N") + ".dfstek");
      table.WriteXml(path, XmlWriteMode.WriteSchema);

      var culture = CultureInfo.CurrentCulture;
      try
      {
        foreach (var name in new[] { "ru-RU", "en-US" })
        {
          CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(name);
          // Research (frequency) and ВЧП research (frequency and carrier), at the threshold 0 the
          // dialog offers: only the first row reaches it.
          foreach (var (vm, columns) in new (ResearchFSTEKViewModel, int[])[] { (ResearchVCHO_FSTEK.ViewModel, [0]), (ResearchVCHP_FSTEK.ViewModel, [0, 2]) })
          {
            DataTable data;
            using (new DialogAnswerer())
            using (var stream = File.OpenRead(path))
              data = await vm.TableResult.ExtensionsImport.Single(e => e.Extension == "dfstek").Load(stream);
            Assert.Equal(1, data.Rows.Count);
            Assert.Equal(new[] { 150.5, -40.5 }.Take(columns.Length),
              columns.Select(c => double.Parse((string)data.Rows[0][c], CultureInfo.InvariantCulture)));
          }
        }
      }
      finally
      {
        CultureInfo.CurrentCulture = culture;
        File.Delete(path);
      }
    }

    [AvaloniaFact]
    public async Task ToneListFollowsTheChosenOctaveOrTheCustomList()
    {
      await TestApp.StartSimulatorAsync();
      var vm = ResearchVCHN_FSTEK.ViewModel;
      Assert.False(vm.IsRun);
      var octaves = new Dictionary<TypeListFreuencyLF, double[]>
      {
        [TypeListFreuencyLF.Octave_1_3] = ToolsMethodHF.OctaveListLF.Octave_1_3,
        [TypeListFreuencyLF.Octave_1_6] = ToolsMethodHF.OctaveListLF.Octave_1_6,
        [TypeListFreuencyLF.Octave_1_12] = ToolsMethodHF.OctaveListLF.Octave_1_12,
        [TypeListFreuencyLF.Octave_1_24] = ToolsMethodHF.OctaveListLF.Octave_1_24,
        [TypeListFreuencyLF.Octave_1_1] = ToolsMethodHF.OctaveListLF.Octave_1_1,
      };
      foreach (var (type, list) in octaves)
      {
        vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == type);
        Assert.Equal(list, vm.ListLF);
        Assert.False(vm.IsCustomListLF);
      }

      // The custom list is kept in listlf.ini under the method's name.
      vm.SaveListLF([300, 3000]);
      vm.CustomListLF = vm.LoadListLF();
      vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == TypeListFreuencyLF.Custom);
      Assert.True(vm.IsCustomListLF);
      Assert.Equal([300.0, 3000.0], vm.ListLF);
      // Editing the active list leaves the octave tables alone.
      vm.TypeListLF = vm.ListTypeListLF.First(t => t.Item1 == TypeListFreuencyLF.Octave_1_1);
      vm.ListLF.Clear();
      Assert.Equal(7, ToolsMethodHF.OctaveListLF.Octave_1_1.Length);
      Assert.Equal([300.0, 3000.0], vm.CustomListLF);
    }
  }

  /// <summary>Reads numeric cells of a result table by column name.</summary>
  internal sealed class TableDataViewModelRows
  {
    private readonly List<DataRow> rows;

    public TableDataViewModelRows(DataTable table) : this(table.Rows.Cast<DataRow>().ToList()) { }

    private TableDataViewModelRows(List<DataRow> rows) => this.rows = rows;

    public int Count => rows.Count;

    public TableDataViewModelRows Where(string column, double value) =>
      new(rows.Where(r => ToDouble(r[column]) == value).ToList());

    public List<double> Values(string column) =>
      rows.Select(r => ToDouble(r[column])).Where(v => v.HasValue).Select(v => v.Value).ToList();

    private static double? ToDouble(object cell) =>
      double.TryParse(cell?.ToString(), System.Globalization.NumberStyles.Float,
        System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : null;
  }
}

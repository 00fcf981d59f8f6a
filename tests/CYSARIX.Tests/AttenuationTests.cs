using Avalonia.Headless.XUnit;
using ParnasBaseControls;
using ParnasData;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace CYSARIX.Tests
{
  /// <summary>
  /// AEMP path attenuation and PEMIN attenuation (ether, pickup) on the simulator, without
  /// generators.
  /// </summary>
  public class AttenuationTests
  {
    [AvaloniaFact]
    public async Task AempAttenuationMeasuresEachTypedFrequencyAndItsNeighboursAndClearKeepsF()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      await main.TabFstekAempAttenuationSelected();
      var vm = main.AttenuationAempEther;
      Assert.Same(vm, main.AttenuationAemp);
      vm.IsUsingGeneratorHF = false;
      var table = vm.Table;
      foreach (var f in new[] { 150.0, 5.0 })
      {
        table.Rows.Add();
        Cells.Set(table, AttenuationAempViewModel.TagColumnFrequency, table.Count - 1, f);
      }

      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));

      Assert.Equal(2, table.Count);
      foreach (var tag in new[] { AttenuationAempViewModel.TagColumnSignal, AttenuationAempViewModel.TagColumnSignalLeft,
        AttenuationAempViewModel.TagColumnSignalRight, AttenuationAempViewModel.TagColumnGenerator })
        Assert.All(Enumerable.Range(0, 2), i => Assert.NotNull(Cells.Get(table, tag, i)));
      // The charts run upward whatever the row order.
      Assert.Equal([5e6, 150e6], vm.ChartSignal.GetPoints().Select(p => p.X));
      Assert.Equal(2, vm.ChartSignalLeft.Count);
      Assert.Equal(2, vm.ChartSignalRight.Count);
      Assert.Equal(Cells.Get(table, AttenuationAempViewModel.TagColumnSignal, 1), vm.ChartSignal.GetPoints()[0].Y);

      vm.ClearDataCommand.Execute(null);
      Assert.Equal([150.0, 5.0], Enumerable.Range(0, 2).Select(i => Cells.Get(table, AttenuationAempViewModel.TagColumnFrequency, i).Value));
      Assert.All(Enumerable.Range(0, 2), i => Assert.Null(Cells.Get(table, AttenuationAempViewModel.TagColumnSignal, i)));
      Assert.Equal(0, vm.ChartSignal.Count);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task PeminEtherRunsAtTheReferenceThenTheControlPointOverTheStepTable()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      var vm = main.AttenuationPeminEther;
      // 32.2 and 32.3 MHz times 1e6 are not the Hz values they were written from.
      WriteSteps("configEtherElectric", (32, 33, 0.1, 9));
      vm.LoadSettingsStepsElectric();
      await main.TabFstekPeminAttenuationEtherSelected();
      Assert.Same(vm, main.AttenuationPemin);
      vm.IsUsingGeneratorHF = false;
      Assert.True(vm.IsAutoStep);
      vm.StartFrequencyDetection = 32e6;
      vm.StopFrequencyDetection = 32.5e6;
      await AfterRangeChangeAsync();
      using var dialogs = new DialogAnswerer();

      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));
      var table = vm.Table;
      Assert.Equal([32.0, 32.1, 32.2, 32.3, 32.4, 32.5], Column(table, AttenuationEtherPeminViewModel.TagColumnFrequency));
      Assert.Equal(6, vm.FullProgress);
      Assert.All(Column(table, AttenuationEtherPeminViewModel.TagColumnRBW), rbw => Assert.Equal(9, rbw));
      Assert.Equal(6, Column(table, AttenuationEtherPeminViewModel.TagColumnReferencePoint).Length);
      Assert.Empty(Column(table, AttenuationEtherPeminViewModel.TagColumnControlPoint));
      Assert.Empty(dialogs.Texts);

      vm.TypeLocationMeasureAttenuation = TypeLocationMeasureAttenuation.ControlPoint;
      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));
      // The second run asks before writing into the table and fills the same rows.
      Assert.Equal(["У вас есть данные в таблице. Хотите их заменить?"], dialogs.Texts);
      Assert.Equal(6, table.Count);
      Assert.Equal(6, Column(table, AttenuationEtherPeminViewModel.TagColumnReferencePoint).Length);
      Assert.Equal(6, Column(table, AttenuationEtherPeminViewModel.TagColumnControlPoint).Length);
      Assert.Equal(6, vm.ChartResultReferencePoint.Count);
      Assert.Equal(6, vm.ChartResultControlPoint.Count);

      await main.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task PeminPickupRunFillsTheTableAtTheSteps()
    {
      var vm = await PickupWithStepsAsync();
      // 1.001 MHz times 1e6 is not the Hz value it was written from.
      vm.StartFrequencyDetection = 1.001e6;
      vm.StopFrequencyDetection = 2e6;
      await AfterRangeChangeAsync();
      using var dialogs = new DialogAnswerer();

      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));

      var table = vm.Table;
      Assert.Equal([1.001, 1.501], Column(table, AttenuationNoisePeminViewModel.TagColumnFrequency));
      Assert.Equal([9.0, 9.0], Column(table, AttenuationNoisePeminViewModel.TagColumnRBW));
      Assert.Equal(2, Column(table, AttenuationNoisePeminViewModel.TagColumnReferencePoint).Length);
      Assert.Equal(2, vm.ChartResultReferencePoint.Count);

      // The control pass fills the same rows.
      vm.TypeLocationMeasureAttenuation = TypeLocationMeasureAttenuation.ControlPoint;
      await vm.StartAutoAsync();
      Assert.True(await TestApp.WaitAsync(() => !vm.IsAutoSet, 30000));
      Assert.Equal(2, table.Count);
      Assert.Equal(2, Column(table, AttenuationNoisePeminViewModel.TagColumnControlPoint).Length);

      await TestApp.MainViewModel.HideAllTabs();
    }

    [AvaloniaFact]
    public async Task PeminRunIsRefusedWhenTheStepTableDoesNotCoverTheRange()
    {
      // The pickup default range, 9 kHz to 400 MHz, against steps for 1 to 2 MHz only.
      var vm = await PickupWithStepsAsync();
      using var dialogs = new DialogAnswerer();

      Assert.False(await vm.CheckIsRunAutoSet());

      Assert.Equal(["Список частот, используемых для автошага неверный!"], dialogs.Texts);
      await TestApp.MainViewModel.HideAllTabs();
    }

    /// <summary>A range change restarts the measurement loop; a run starts after that, as a user's would.</summary>
    private static Task AfterRangeChangeAsync() => Task.Delay(1000);

    /// <summary>The pickup tab with the step table 1–2 MHz, step 0.5 MHz, RBW 9 kHz, and no generator.</summary>
    private static async Task<AttenuationNoisePeminViewModel> PickupWithStepsAsync()
    {
      await TestApp.StartSimulatorAsync();
      var main = TestApp.MainViewModel;
      var vm = main.AttenuationPeminNoise;
      WriteSteps("configNoise", (1, 2, 0.5, 9));
      vm.LoadSettingsSteps();
      await main.TabFstekPeminAttenuationNoiseSelected();
      Assert.Same(vm, main.AttenuationPemin);
      vm.IsUsingGeneratorHF = false;
      return vm;
    }

    /// <summary>Writes a PEMIN step file (F1, F2, step in MHz, RBW in kHz) as the steps dialog saves it.</summary>
    private static void WriteSteps(string name, params (double F1, double F2, double Step, double Rbw)[] rows)
    {
      string folder = Path.Combine(ConfigFile.PathMainFolderConfigs, "PEMIN");
      Directory.CreateDirectory(folder);
      string body = string.Concat(rows.Select(r => FormattableString.Invariant(
        $"<Freq><F1>{r.F1}</F1><F2>{r.F2}</F2><Step>{r.Step}</Step><RBW>{r.Rbw}</RBW></Freq>")));
      File.WriteAllText(Path.Combine(folder, name), "<NewDataSet>" + body + "</NewDataSet>");
    }

    /// <summary>The filled cells of one column, top to bottom.</summary>
    private static double[] Column(TableDataViewModel table, string tag) =>
      Enumerable.Range(0, table.Count).Select(i => Cells.Get(table, tag, i)).Where(v => v.HasValue).Select(v => v.Value).ToArray();
  }
}

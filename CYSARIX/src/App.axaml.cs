/*
 * Starts the Avalonia desktop application. It builds the shared device managers and the main view
 * model, shows a splash window, and then, on the UI dispatcher, checks a hardware protection key
 * to choose the analyser family, the device types and the measurement methods to enable.
 * CheckKeyEnableRunAsync must finish before the device registration switch and SetAviableMethods,
 * because it is what fills typeProgram and typesMethods. Handlers wired at startup keep the
 * switches and generators following the selected analyser's centre frequency and the selected
 * generator's frequency. ControlKeyCysaRix reads the type and method flags from fixed key
 * addresses, and LicenseProvider registers the Eremex controls licence when the module loads.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using Eremex.AvaloniaUI.Controls;
using Eremex.AvaloniaUI.Controls.License;
using AlmeRa;
using ParnasAudio;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using ParnasCharts;
using ParnasPeripheralDevices;
using CYSARIX.ViewModels;
using CYSARIX.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace CYSARIX
{
  public partial class App : Application
  {
    /// <summary>
    /// Changed in two places at startup: the demo path appends a suffix, and
    /// OnFrameworkInitializationCompleted wraps it in quotes after handing the plain value to the
    /// splash window, so the main window title shows the quoted form.
    /// </summary>
    public static string NameComplex = "ПАРНАС-ВЧ";
    public static string NameTypeComplex = "ПО";

    /// <summary>
    /// Replaced as a whole by CheckKeyEnableRunAsync and later passed to the view model as the list
    /// of available methods.
    /// </summary>
    private List<TypeMethodHF> typesMethods = new List<TypeMethodHF>();
    private readonly List<Type> TypesGeneratorAutosynchronization = new List<Type>();
    private static TypeAnalyser[] TypesAnalyserAutosynchronization =
    [
        TypeAnalyser.PARNAS_EHO_12E,
        default(TypeAnalyser)
    ];
    public override void Initialize()
    {
      AvaloniaXamlLoader.Load(this);
    }

    private bool IsDemo = false;
    /// <summary>
    /// Stays null until the key check picks a family; the registration switch is skipped while it
    /// is null.
    /// </summary>
    private TypeCysaRix? typeProgram = null;
    /// <summary>
    /// Returns true when startup may continue, showing an error first on most failure paths. With
    /// no key it searches only the simulator and offers a demo with seven fixed methods. With a
    /// validated key, the family and methods come from the key. Otherwise key value 0 must parse as
    /// a serial number, and the connected analyser whose serial matches decides the family. A
    /// failed or empty analyser search returns false.
    /// </summary>
    public async Task<bool> CheckKeyEnableRunAsync()
    {
      ControlKeyCysaRix key = new ControlKeyCysaRix();
      if(!key.IsFindKey)
      {
        await MessageBoxWindow.ShowError("Ключ апаратной защиты не найден");
        // If the simulator search succeeds but finds nothing, startup ends without asking about
        // demo mode.
        if (!await Analysers.UpdateListAnalysers([TypeAnalyser.Simulator]))
          return false;
        if (Analysers.All.Count == 0)
          return false;
        if (await MessageBoxWindow.ShowQuestion("Запустить демо режим?", "Демо"))
        {
          typeProgram = TypeCysaRix.CysaRix;
          NameComplex += " (Демо)";
          typesMethods = new List<TypeMethodHF>() {
            TypeMethodHF.VCHO_FSTEK,
            TypeMethodHF.VCHN_FSTEK,
            TypeMethodHF.VCHP_FSTEK,
            TypeMethodHF.AEMP_FSTEK,
            TypeMethodHF.PEMIN_FSTEK,
            TypeMethodHF.VCHO_FSB,
            TypeMethodHF.VCHN_FSB,
          };
          IsDemo = true;
          return true;
        }
        return false;
      }
      // Filled only on the fallback path below and read only in the Parnas_Unknown search.
      string serialNumber = "";
      if (key.IsValidate())
      {
        typeProgram = key.GetTypeCysaRix();
        typesMethods = key.GetMethods();
      }
      else
      {
        uint serial;
        // Example: a key value "12345" parses and becomes the serial "12345", while a non-numeric
        // value ends startup with an error.
        if (UInt32.TryParse(key.GetValue(0), out serial))
        {
          serialNumber = serial.ToString();
          typeProgram = TypeCysaRix.Parnas_Unknown;
        }
        else
        {
          await MessageBoxWindow.ShowError("Прибор не соответсвует ключу апаратной защиты");
          return false;
        }
      }
      // For CysaRix the search list holds one default-valued entry.
      TypeAnalyser[] types = new TypeAnalyser[1];
      // Maps the family to the analyser types to search for; Parnas_Unknown searches both types
      // because the family is decided only after a device is found.
      if (typeProgram == TypeCysaRix.Parnas_EHO_12E)
        types = [TypeAnalyser.PARNAS_EHO_12E];
      else if(typeProgram == TypeCysaRix.Parnas_Unknown)
        types = [TypeAnalyser.Parnas_Pemin_4,TypeAnalyser.PARNAS_EHO_12E];
      if (!await Analysers.UpdateListAnalysers(types))
        return false;
      if (Analysers.All.Count == 0)
      {
        await MessageBoxWindow.ShowError("Прибор не найден!");
        return false;
      }
      if (typeProgram == TypeCysaRix.Parnas_Unknown)
      {
        // The first analyser whose serial contains the key serial as a substring wins, so a key
        // serial "123" also matches "41230". If that analyser is of neither type below,
        // typeProgram stays Parnas_Unknown and the method still returns true.
        for (int i = 0; i < Analysers.All.Count; i++)
          if (Analysers.All[i].SerialNumber.Contains(serialNumber))
          {
            switch (Analysers.All[i].Type)
            {
              case TypeAnalyser.PARNAS_EHO_12E:
                typeProgram = TypeCysaRix.Parnas_EHO_12E;
                int type;
                // Key value 3 picks the method set. If parsing fails, type is 0, and the check
                // after this block applies the five-method list.
                if (Int32.TryParse(key.GetValue(3), out type))
                {
                  if (type == 666) typesMethods = new List<TypeMethodHF>() {
                    TypeMethodHF.VCHO_FSB,
                    TypeMethodHF.VCHN_FSB,
                  };
                  else if (type == 777) typesMethods = new List<TypeMethodHF>() {
                    TypeMethodHF.VCHO_FSTEK,
                    TypeMethodHF.VCHN_FSTEK,
                    TypeMethodHF.VCHP_FSTEK,
                    TypeMethodHF.VCHO_FSB,
                    TypeMethodHF.VCHN_FSB,
                  };
                  else if (type == 888) typesMethods = new List<TypeMethodHF>() {
                    TypeMethodHF.VCHO_FSTEK,
                    TypeMethodHF.VCHN_FSTEK,
                    TypeMethodHF.VCHP_FSTEK,
                    TypeMethodHF.AEMP_FSTEK,
                    TypeMethodHF.VCHO_FSB,
                    TypeMethodHF.VCHN_FSB,
                  };
                };
                // Runs after the branch above, so every value except 666 and 888 ends with this
                // list, including 777 and values that did not parse.
                if ((type != 666) && (type != 888))
                  typesMethods = new List<TypeMethodHF>()
                  {
                    TypeMethodHF.VCHO_FSTEK,
                    TypeMethodHF.VCHN_FSTEK,
                    TypeMethodHF.VCHP_FSTEK,
                    TypeMethodHF.VCHO_FSB,
                    TypeMethodHF.VCHN_FSB,
                  };
                break;
              case TypeAnalyser.Parnas_Pemin_4:
                typeProgram = TypeCysaRix.Parnas_Pemin;
                typesMethods = new List<TypeMethodHF>()
                  {
                    TypeMethodHF.PEMIN_FSTEK,
                  };
                break;
            }
            return true;
          }
        await MessageBoxWindow.ShowError("Прибор не найден!");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Static so that the lambdas below and other code can reach the same manager instances that
    /// the view model holds.
    /// </summary>
    public static ManagerPeripheralDevice ComDeviceManager;
    public static ManagerGenerators ManagerGenerators;
    public static ManagerSwitchesViewModel ManagerSwitches;
    public static ManagerAudio ManagerAudio;
    public override void OnFrameworkInitializationCompleted()
    {
      if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
      {
        // Built before the view model and the event wiring because the handlers below capture
        // these instances.
        ComDeviceManager = new ManagerPeripheralDevice();
        ManagerGenerators = new ManagerGenerators(ComDeviceManager);
        ManagerSwitches = new ManagerSwitchesViewModel(ComDeviceManager, true);
        ManagerAudio = new ManagerAudio();
        MainViewModel vm = new MainViewModel();
        vm.ComDeviceManager = ComDeviceManager;
        vm.ManagerGenerators = ManagerGenerators;
        vm.ManagerSwitches = ManagerSwitches;
        vm.ManagerAudio = ManagerAudio;
        SplashScreenWindow window = new SplashScreenWindow();
        window.NameComplex = NameComplex;
        // The splash window already holds the unquoted name; only later readers see the quotes.
        NameComplex = "\"" + NameComplex + "\"";
        window.ShowInTaskbar = false;
        desktop.MainWindow = window;
        // Computes the noise marker as a power density in a band centred on the marker. Its width
        // is 2.5% of the span: a 10 MHz span gives 0.025 × 10e6 / 1e6 = 0.25 MHz, so f1 and f2 lie
        // 0.125 MHz on either side.
        ChartSpectrum.GetValueNoiseMarker = (args) =>
        {
          if (Analysers.Selected != null)
          {
            double rbw = Analysers.Selected.RBW;
            double period = args.Period;
            double span = args.Span;
            double frequencyMHz = args.Frequency / 1e6;
            double widthMHz = 25 * Math.Pow(10, -3) * span / 1e6;
            double f1 = frequencyMHz - widthMHz / 2;
            double f2 = frequencyMHz + widthMHz / 2;
            double binsPerRbw = rbw / period;
            double totalPower = 0;
            // Converts the edges back to Hz, subtracts OffsetX and divides by the bin period,
            // truncating toward zero. Example: with OffsetX 0, a 10 kHz period and a band of
            // 99.875–100.125 MHz, firstBin is 9987 and endBin is 10012 + 1 = 10013, so the upper
            // edge bin is included.
            int firstBin = (int)(((f1 * 1E6) - args.OffsetX) / args.Period);
            int endBin = (int)(((f2 * 1E6) - args.OffsetX) / args.Period) + 1;
            // если firstBin и endBin находятся в диапазоне от 0 до размера массива, то идём дальше
            // если endBin > размера массива, прерываемся. 
            for (int i = firstBin; i < endBin; i++)
            {
              // Band edges may fall outside the trace, so indices are clamped here instead of
              // clamping firstBin and endBin.
              if (i < 0) continue;
              if (i >= Analysers.Selected.Spectrum_dBm.Count) break;
              // Each dBm value is turned into linear milliwatts before summing, since powers add
              // only in linear units.
              totalPower = totalPower + Math.Pow(10, (Analysers.Selected.Spectrum_dBm[i] / 10));
            }

            // Dividing by binsPerRbw (rbw/period) scales the sum by the number of bins per RBW, and
            // dividing by the width in Hz gives power per Hz. If no bin falls in the band, totalPower
            // stays 0 and the result is negative infinity.
            return 10 * Math.Log10(totalPower / binsPerRbw / widthMHz / 1e6);
          }
          // With no selected analyser, the marker reads 0.
          return 0;
        };
        // Passes the selected analyser's centre frequency to the switch auto-input selection and
        // to generator synchronisation.
        Action AnalyserParametersUpdated = () =>
        {
          if (Analysers.Selected == null) return;
          ManagerSwitches.UpdateAutoInput(Analysers.Selected.CentralFrequency);
          ManagerGenerators.SynchronizationFrequency(Analysers.Selected.CentralFrequency);
        };
        // A null property name is the INotifyPropertyChanged signal that all properties changed,
        // so it is handled like a Frequency change.
        Action<string> GeneratorParametersUpdated = (string propertyName) =>
        {
          if (propertyName == null || propertyName == nameof(Generator.Frequency))
          {
            if (ManagerGenerators.Selected == null) return;
            ManagerSwitches.UpdateAutoOutput(ManagerGenerators.Selected.Frequency);
          }
        };
        // Detaching from the old analyser keeps only the selected one driving the switches. The
        // direct call applies the new selection at once instead of waiting for its next
        // ParametersUpdated.
        Analysers.SelectedAnalyserChanged += (oldV, newV) =>
        {
          if (oldV != null)
            oldV.ParametersUpdated -= AnalyserParametersUpdated.Invoke;
          if (newV != null)
            newV.ParametersUpdated += AnalyserParametersUpdated.Invoke;
          AnalyserParametersUpdated();
        };
        PropertyChangedEventHandler GeneratorPropertyChanged = (sender, e) => { GeneratorParametersUpdated?.Invoke(e.PropertyName); };
        // Unlike the analyser handler, this one pushes no frequency at selection time; switches
        // follow only the new generator's next property change.
        ManagerGenerators.SelectedChanged += (sender, args) =>
        {
          if (args.OldDevice != null)
            args.OldDevice.PropertyChanged -= GeneratorPropertyChanged;
          if (args.NewDevice != null)
            args.NewDevice.PropertyChanged += GeneratorPropertyChanged;
        };
        // Configuration is applied here, before the posted key check runs and devices are
        // registered.
        ManagerSwitches.SetConfig(vm.MainConfig);
        ManagerSwitches.SetConfigRanges(Path.Combine(MainConfig.ConfigsDirectory, "ranges.ini"));
        ManagerGenerators.SetConfig(vm.MainConfig);
        // When a generator connects and the analyser has automatic reference clock input enabled,
        // the analyser switches its reference clock to In.
        ManagerGenerators.GeneratorConnected += (_, _) =>
        {
          if (Analysers.Selected != null && Analysers.Selected.IsAutoInputRefClock)
            Analysers.Selected.RefClock = TupleRefClockAnalyser.In;
        };
        // Posted at Background priority so the splash window is shown before the key check and its
        // dialogs run.
        Dispatcher.UIThread.Post(async () =>
        {
          if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
          {
            bool isValid = await CheckKeyEnableRunAsync();
            if (isValid)
            {
              if (typeProgram != null)
              {
                // Each family registers its own device types. Parnas_Unknown matches no case, so
                // nothing is registered for it.
                switch (typeProgram.Value)
                {
                  case TypeCysaRix.CysaRix:
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasGS12>();
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<CysaRix>();
                    vm.ManagerGenerators?.RegisterDeviceTypeMonitoring<GParnasGS12>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SCysaRix>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SParnasGS12>();
                    break;
                  case TypeCysaRix.Parnas_EHO_12E:
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasGS12>();
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasEcho12>();
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasEcho12e>();
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasCom2x4>();
                    vm.ManagerGenerators?.RegisterDeviceTypeMonitoring<GParnasGS12>();
                    vm.ManagerGenerators?.RegisterDeviceTypeMonitoring<GParnasEcho12>();
                    vm.ManagerGenerators?.RegisterDeviceTypeMonitoring<GParnasEcho12e>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SParnasCom2x4A>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SParnasCom2x4B>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SParnasGS12>();
                    break;
                  case TypeCysaRix.Parnas_Pemin:
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasGS12>();
                    vm.ComDeviceManager?.RegisterDeviceTypeMonitoring<ParnasCom2x4>();
                    vm.ManagerGenerators?.RegisterDeviceTypeMonitoring<GParnasGS12>();
                    // The input and output type lists are cleared before registering, so only the
                    // listed switch types serve input and output for this family.
                    vm.ManagerSwitches.TypesDeviceInput.Clear();
                    vm.ManagerSwitches.RegisterInputDevice<SParnasCom2x4A>();
                    vm.ManagerSwitches.TypesDeviceOutput.Clear();
                    vm.ManagerSwitches.RegisterOutputDevice<SParnasGS12>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SParnasGS12>();
                    vm.ManagerSwitches.RegisterDeviceTypeMonitoring<SParnasCom2x4A>();

                    break;
                }
              }
              // Monitoring starts only after every device type for the family is registered.
              vm.ComDeviceManager?.StartMonitoring(500);
              CustomMainWindow mainWindow = new CustomMainWindow
              {
                DataContext = vm,
              };

              // The lifetime's main window is switched to the new window before the splash window
              // is closed at the end of this block.
              desktopLifetime.MainWindow = mainWindow;
              mainWindow.mainView.typeProgram = this.typeProgram;
              vm.SetAviableMethods(typesMethods.ToArray());
              await vm.TabAnalyserSelected();
              mainWindow.Title = App.NameTypeComplex + " " + App.NameComplex;
              mainWindow.WindowState = WindowState.Maximized;
              if (OperatingSystem.IsLinux())
              {
                mainWindow.WindowState = WindowState.FullScreen;
              }
              mainWindow.Show();
              // On exit, all generators are disabled and the switches released.
              desktopLifetime.Exit += (_, _) =>
              {
                ManagerGenerators.DisableAll();
                ManagerSwitches.Release();
              };
              window.Close();
            }
            else
              desktopLifetime?.Shutdown();
          }
        },
        DispatcherPriority.Background);

      }

      base.OnFrameworkInitializationCompleted();
    }
  }

  /// <summary>
  /// Reads settings from the protection key at fixed addresses. Each method flag is one character,
  /// and only "1" enables it.
  /// </summary>
  public class ControlKeyCysaRix : ControlKey
  {
    private const string validate_string = "HF";
    private const UInt32 adrr_type_cysarix = 1;
    private const UInt32 adrr_method_fsb_vcho = 2;
    private const UInt32 adrr_method_fsb_vchn = 3;
    private const UInt32 adrr_method_fstek_vcho = 4;
    private const UInt32 adrr_method_fstek_vchn = 5;
    private const UInt32 adrr_method_fstek_vchp = 6;
    private const UInt32 adrr_method_fstek_aemp = 7;
    private const UInt32 adrr_method_fstek_pemin = 8;
    /// <summary>
    /// False when the key was not initialised; otherwise true only if the program type string
    /// contains the marker text.
    /// </summary>
    public bool IsValidate()
    {
      if (!IsInit) return false;
      return GetTypeProgramm().Contains(validate_string);
    }

    public TypeCysaRix GetTypeCysaRix()
    {
      // An 8-character field at address 1. "ЭХО" selects the EHO family and any other content
      // selects CysaRix.
      var str = GetValue(adrr_type_cysarix, 8);
      if (str == "ЭХО")
        return TypeCysaRix.Parnas_EHO_12E;
      else
        return TypeCysaRix.CysaRix;
    }
    /// <summary>
    /// Methods are added in address order 2 to 8, not in enum order, and any value other than "1"
    /// leaves a method out.
    /// </summary>
    public List<TypeMethodHF> GetMethods()
    {
      List<TypeMethodHF> methods = new List<TypeMethodHF>();
      if (GetValue(adrr_method_fsb_vcho, 1) == "1")
        methods.Add(TypeMethodHF.VCHO_FSB);
      if (GetValue(adrr_method_fsb_vchn, 1) == "1")
        methods.Add(TypeMethodHF.VCHN_FSB);
      if (GetValue(adrr_method_fstek_vcho, 1) == "1")
        methods.Add(TypeMethodHF.VCHO_FSTEK);
      if (GetValue(adrr_method_fstek_vchn, 1) == "1")
        methods.Add(TypeMethodHF.VCHN_FSTEK);
      if (GetValue(adrr_method_fstek_vchp, 1) == "1")
        methods.Add(TypeMethodHF.VCHP_FSTEK);
      if (GetValue(adrr_method_fstek_aemp, 1) == "1")
        methods.Add(TypeMethodHF.AEMP_FSTEK);
      if (GetValue(adrr_method_fstek_pemin, 1) == "1")
        methods.Add(TypeMethodHF.PEMIN_FSTEK);
      return methods;
    }
  }

  public class LicenseProvider
  {
    /// <summary>
    /// Runs once when the assembly's module is loaded, so the licence is registered before any
    /// Eremex control is created.
    /// </summary>
    [ModuleInitializer]
    public static void RegisterLicense()
    {
      ControlsLicenseManager.SetRuntimeLicenseOwner(new LicenseProvider(), "ExampleOwner", "LICENSE_KEY_PLACEHOLDER");
    }
  }
}

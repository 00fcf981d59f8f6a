/*
 * Holds one shared list of detected spectrum analysers, finds them by probing each requested
 * device family, and tracks which one is selected. UpdateListAnalysers adds an entry for each
 * matching device, selects the first entry, and shows the list only when there is more than one.
 * The static members Selected, All and ContainsType all read through the single shared ViewModel
 * instance. Changing the selection stops the previous analyser, loads the new one's parameters,
 * restarts it if the old one was running, and then raises SelectedAnalyserChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AlmeRa;

/// <summary>
/// Представляет класс для управления анализаторами.
/// </summary>
public partial class Analysers : ObservableObject
{
    // Поле для хранения выбранного анализатора
    [ObservableProperty]
    private AnalyserViewModel selectedAnalyser;

    // Поле для хранения списка доступных анализаторов

    [ObservableProperty]
    private List<AnalyserViewModel> listAnalysers = new();

    // Поле для хранения флага видимости списка анализаторов
    [ObservableProperty]
    private bool isVisibleListAnalysers;

    /// <summary>
    /// Either argument may be null, for example oldvalue on the first selection.
    /// </summary>
    public delegate void SelectedAnalyserChangedHandler(AnalyserViewModel oldvalue, AnalyserViewModel newvalue);

    /// <summary>
    /// The event is static, so subscribers need no reference to the shared instance; it is raised
    /// only after the new analyser's parameters have been loaded.
    /// </summary>
    public static event SelectedAnalyserChangedHandler SelectedAnalyserChanged;



    /// <summary>
    /// Проверяет, содержит ли список анализаторов заданный тип
    /// </summary>
    /// <param name="type">The type to check.</param>
    /// <returns>True, если тип найден; в противном случае false.</returns>
    public static bool ContainsType(TypeAnalyser type, out AnalyserViewModel analyser)
    {
        // A linear scan in insertion order, so if two SA124B devices were added, the earlier one
        // is returned.
        foreach (var item in All)
        {
            if (item.Type == type)
            {
                analyser = item;
                return true;
            }
        }
        // The out parameter must be assigned on every path; null together with false means no
        // match.
        analyser = null;
        return false;
    }

    /// <summary>
    /// Gets the currently selected analyser.
    /// </summary>
    public static AnalyserViewModel Selected => ViewModel.SelectedAnalyser;

    /// <summary>
    /// Gets the list of all available analysers.
    /// </summary>
    public static List<AnalyserViewModel> All => ViewModel.ListAnalysers;
    #region Analysers

    /// <summary>
    /// Общий экземпляр модели анализаторов
    /// </summary>
    public static readonly Analysers ViewModel = new();


    #endregion
    public Analysers()
    {

    }

    /// <summary>
    /// Used when ASRV initialisation reports status -3.
    /// </summary>
    public static async Task ShowMessageNotFoundFilesCalibration()
    {
        await ParnasBaseControls.MessageBox.MessageBoxWindow.ShowError($"Не найдены файлы калибровки анализатора!");
    }

    public static async Task<bool> UpdateListAnalysers(params TypeAnalyser[] types)
    {

        // A null or empty argument means every TypeAnalyser value is probed.
        if (types == null || types.Length == 0)
        {
            // Enum.GetValues returns an array of the enum's own type, so the cast succeeds.
            types = Enum.GetValues(typeof(TypeAnalyser)) as TypeAnalyser[];
        }

        if (types.Contains(TypeAnalyser.Simulator))
        {
            ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.Simulator, "Симулятор", "00000000"));
        }

        if (types.Contains(TypeAnalyser.ASRV20))
        {
            // Status 0 adds the device, and -3 aborts the whole update with false before anything
            // is selected. Any other status skips this family and probing continues.
            int initStatus = ASRV.InitDevice();
            if (initStatus == 0)
            {
                // The profiles are read only after a successful initialisation.
                ASRV.SweepProfileIn = ASRV.GetProfileInit();
                ASRV.IQProfileIn = ASRV.IQ_GetProfileInit();
                ASRV.IQToSpectrumProfileIn = ASRV.IQToSpectrum_GetProfileInit();
                ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.ASRV20, "АСРВ-20", ASRV.DeviceInfo.DeviceUID.ToString()));
            }
            else if (initStatus == -3)
            {
                await ShowMessageNotFoundFilesCalibration();
                return false;
            }
        }
        // One enumeration of SA devices serves both types, and each device is added only if its
        // own type was requested.
        if (types.Contains(TypeAnalyser.SA124B) || types.Contains(TypeAnalyser.SA44B))
        {
            SA.InitDevices();
            foreach (var item in SA.Devices)
            {
                if (types.Contains(TypeAnalyser.SA124B) && item.deviceType == saDeviceType.saDeviceTypeSA124B)
                {
                    ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.SA124B, "SA124B", item.serialNumber.ToString(), item.handle));
                }
                if (types.Contains(TypeAnalyser.SA44B) && item.deviceType == saDeviceType.saDeviceTypeSA44B)
                {
                    ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.SA44B, "SA44B", item.serialNumber.ToString(), item.handle));
                }
            }
        }

        if (types.Contains(TypeAnalyser.PARNAS_EHO_12E))
        {
            // Builds one composite entry from the first SA124B and the first SA44B found. The
            // serial is the two serials joined in enumeration order, so an SA44B "123" seen before
            // an SA124B "456" gives "123456".
            SA.InitDevices();
            int? device_124b_handle = null;
            int? device_44b_handle = null;
            string serialNumber = "";
            foreach (var item in SA.Devices)
            {
                if (item.deviceType == saDeviceType.saDeviceTypeSA124B && device_124b_handle == null)
                {
                    serialNumber += item.serialNumber;
                    device_124b_handle = item.handle;
                }
                else if (item.deviceType == saDeviceType.saDeviceTypeSA44B && device_44b_handle == null)
                {
                    serialNumber += item.serialNumber;
                    device_44b_handle = item.handle;
                }
            }
            // The composite entry is added only when both devices are present.
            if (device_124b_handle != null && device_44b_handle != null)
            {
                // The handles are passed by position: null first, then the SA124B handle, then the
                // SA44B handle.
                ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.PARNAS_EHO_12E, "ПАРНАС-ЭХО12Е", serialNumber, null, device_124b_handle, device_44b_handle));
            }
        }

        if (types.Contains(TypeAnalyser.BB60C))
        {
            await BB.InitDevices();
            foreach (var item in BB.Devices)
            {
                if (types.Contains(TypeAnalyser.BB60C) && item.deviceType == bb_api.BB_DEVICE_BB60C)
                {
                    ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.BB60C, "BB60C", item.serialNumber.ToString(), item.handle));
                }
            }
        }

        if (types.Contains(TypeAnalyser.SM200B))
        {
            SM.InitDevices();
            foreach (var item in SM.Devices)
            {
                if (types.Contains(TypeAnalyser.SM200B) && item.deviceType == SmDeviceType.smDeviceTypeSM200B)
                {
                    ViewModel.ListAnalysers.Add(new AnalyserViewModel(TypeAnalyser.SM200B, "SM200B", item.serialNumber.ToString(), item.handle));
                }
            }
        }
        // Assigning the first entry runs OnSelectedAnalyserChanged, which loads that analyser's
        // parameters.
        if (ViewModel.ListAnalysers.Count > 0)
        {
            ViewModel.SelectedAnalyser = ViewModel.ListAnalysers[0];
        }
        // The selector is shown only when there are at least two entries.
        ViewModel.IsVisibleListAnalysers = ViewModel.ListAnalysers.Count > 1;
        return true;
    }
    // Метод, вызывающийся при изменении значения поля Analyser.SelectedAnalyser
    async partial void OnSelectedAnalyserChanged(AnalyserViewModel oldValue, AnalyserViewModel newValue)
    {
        // Останавливаем старый анализатор
        bool isRunOld = false;
        // oldValue is null on the first selection, so there is nothing to stop and nothing is
        // restarted.
        if (oldValue != null)
        {
            // The running state is read before StopAsync so that the new analyser can inherit it.
            isRunOld = oldValue.IsRun;
            await oldValue.StopAsync();
        }

        // Получаем данные из нового анализатора
        if (newValue != null)
        {
            // Parameters are loaded before any restart and before subscribers are notified.
            await newValue.UpdateParametersAsync();
            //Run анализатора, если он был запущен до этого
            if (isRunOld)
            {
                // StartAsync is not awaited, so the event below can fire before the new analyser
                // has finished starting.
                newValue.StartAsync();
            }
        }
        // Событие изменения выбранного анализатора
        SelectedAnalyserChanged?.Invoke(oldValue, newValue);
    }

}

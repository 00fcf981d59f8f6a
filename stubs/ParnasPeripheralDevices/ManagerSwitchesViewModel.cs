// Stand-in for the ParnasPeripheralDevices library: the antenna switch manager, with no switch attached.
// No switch is ever found, so the mode stays manual and the Selected* switches stay null.
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;

namespace ParnasPeripheralDevices
{
    /// <summary>
    /// The antenna switches found through a <see cref="ManagerPeripheralDevice"/>. Nothing is attached
    /// here: <see cref="SelectedFromInput"/> and <see cref="SelectedFromOutput"/> stay null and
    /// <see cref="SelectedModeControl"/> stays manual, so the user connects probes by hand.
    /// </summary>
    public class ManagerSwitchesViewModel : ObservableObject
    {
        private readonly List<Type> typesMonitoring = new List<Type>();
        private TypeToolMeasure selectedInputTypeToolMeasure = TypeToolMeasure.Electric;
        private TypeToolMeasure selectedOutputTypeToolMeasure = TypeToolMeasure.Electric;

        /// <param name="manager">Device manager that would report the switches.</param>
        /// <param name="isAutoModeAvailable">Whether the automatic mode may be offered once a switch is found.</param>
        public ManagerSwitchesViewModel(ManagerPeripheralDevice manager, bool isAutoModeAvailable)
        {
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
            IsAutoModeAvailable = isAutoModeAvailable;
        }

        public ManagerPeripheralDevice Manager { get; }

        public bool IsAutoModeAvailable { get; }

        /// <summary>Switch types registered for monitoring.</summary>
        public IReadOnlyList<Type> TypesMonitoring => typesMonitoring;

        /// <summary>Switch types that may serve the analyser input.</summary>
        public List<Type> TypesDeviceInput { get; } = new List<Type>();

        /// <summary>Switch types that may serve the generator output.</summary>
        public List<Type> TypesDeviceOutput { get; } = new List<Type>();

        /// <summary>Control mode: manual, as no switch is attached.</summary>
        public TypeModeControlSwitch SelectedModeControl { get; } = new TypeModeControlSwitch(TypeModeControlSwitch.Types.Manual);

        /// <summary>Switch on the analyser input; null while none is connected.</summary>
        public SwitchDevice SelectedFromInput => null;

        /// <summary>Switch on the generator output; null while none is connected.</summary>
        public SwitchDevice SelectedFromOutput => null;

        /// <summary>Tool (antenna/probe) wanted on the analyser input.</summary>
        public TypeToolMeasure SelectedInputTypeToolMeasure
        {
            get => selectedInputTypeToolMeasure;
            set => SetProperty(ref selectedInputTypeToolMeasure, value);
        }

        /// <summary>Tool (antenna/probe) wanted on the generator output.</summary>
        public TypeToolMeasure SelectedOutputTypeToolMeasure
        {
            get => selectedOutputTypeToolMeasure;
            set => SetProperty(ref selectedOutputTypeToolMeasure, value);
        }

        /// <summary>The settings given by <see cref="SetConfig"/>.</summary>
        public MainConfig Config { get; private set; }

        /// <summary>Path of the ranges file given by <see cref="SetConfigRanges"/>.</summary>
        public string ConfigRangesPath { get; private set; }

        public void RegisterDeviceTypeMonitoring<T>() where T : SwitchDevice
        {
            if (!typesMonitoring.Contains(typeof(T)))
                typesMonitoring.Add(typeof(T));
        }

        public void RegisterInputDevice<T>() where T : SwitchDevice
        {
            if (!TypesDeviceInput.Contains(typeof(T)))
                TypesDeviceInput.Add(typeof(T));
        }

        public void RegisterOutputDevice<T>() where T : SwitchDevice
        {
            if (!TypesDeviceOutput.Contains(typeof(T)))
                TypesDeviceOutput.Add(typeof(T));
        }

        public void SetConfig(MainConfig config)
        {
            Config = config;
        }

        /// <summary>Remembers the ranges file; its ranges belong to switches, and none is attached.</summary>
        public void SetConfigRanges(string iniPath)
        {
            ConfigRangesPath = iniPath;
        }

        /// <summary>Follows the analyser frequency (Hz) in automatic mode. No switch: nothing to switch.</summary>
        public void UpdateAutoInput(double frequency)
        {
        }

        /// <summary>Follows the generator frequency (Hz) in automatic mode. No switch: nothing to switch.</summary>
        public void UpdateAutoOutput(double frequency)
        {
        }

        /// <summary>Releases the switches on exit. None is attached.</summary>
        public void Release()
        {
        }

        /// <summary>Unlocks every switch. None is attached.</summary>
        public void UnlockAll()
        {
        }
    }
}

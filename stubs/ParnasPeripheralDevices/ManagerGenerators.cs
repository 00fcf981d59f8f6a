// Stand-in for the ParnasPeripheralDevices library: the HF generator manager, with no generator attached.
// Its list stays empty and Selected stays null.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using ParnasBaseControls;

namespace ParnasPeripheralDevices
{
    /// <summary>Arguments of <see cref="ManagerGenerators.SelectedChanged"/>.</summary>
    public class SelectedGeneratorChangedEventArgs : EventArgs
    {
        public SelectedGeneratorChangedEventArgs(Generator oldDevice, Generator newDevice)
        {
            OldDevice = oldDevice;
            NewDevice = newDevice;
        }

        public Generator OldDevice { get; }
        public Generator NewDevice { get; }
    }

    /// <summary>
    /// The HF generators found through a <see cref="ManagerPeripheralDevice"/>. Nothing is attached
    /// here, so <see cref="All"/> stays empty and <see cref="Selected"/> stays null.
    /// </summary>
    public class ManagerGenerators : ObservableObject
    {
        private readonly List<Type> typesMonitoring = new List<Type>();
        private Generator selected;
        private bool isSynchronizationFrequency;

        public ManagerGenerators(ManagerPeripheralDevice manager)
        {
            Manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        public ManagerPeripheralDevice Manager { get; }

        /// <summary>Generator types registered for monitoring.</summary>
        public IReadOnlyList<Type> TypesMonitoring => typesMonitoring;

        /// <summary>Connected generators (none).</summary>
        public ObservableCollection<Generator> All { get; } = new ObservableCollection<Generator>();

        /// <summary>The generator in use; null while none is connected.</summary>
        public Generator Selected
        {
            get => selected;
            set
            {
                Generator old = selected;
                if (SetProperty(ref selected, value))
                    SelectedChanged?.Invoke(this, new SelectedGeneratorChangedEventArgs(old, value));
            }
        }

        /// <summary>When set, <see cref="SynchronizationFrequency"/> retunes the selected generator.</summary>
        public bool IsSynchronizationFrequency
        {
            get => isSynchronizationFrequency;
            set => SetProperty(ref isSynchronizationFrequency, value);
        }

        /// <summary>The settings given by <see cref="SetConfig"/>.</summary>
        public MainConfig Config { get; private set; }

        public event EventHandler<SelectedGeneratorChangedEventArgs> SelectedChanged;

#pragma warning disable CS0067 // never raised: no generator is attached to connect
        public event EventHandler GeneratorConnected;
#pragma warning restore CS0067

        public void RegisterDeviceTypeMonitoring<T>() where T : Generator
        {
            if (!typesMonitoring.Contains(typeof(T)))
                typesMonitoring.Add(typeof(T));
        }

        public void SetConfig(MainConfig config)
        {
            Config = config;
        }

        /// <summary>Tunes the selected generator to <paramref name="frequency"/> (Hz) if synchronisation is on.</summary>
        public void SynchronizationFrequency(double frequency)
        {
            if (IsSynchronizationFrequency && Selected != null)
                Selected.Frequency = frequency;
        }

        /// <summary>Switches every connected generator off.</summary>
        public void DisableAll()
        {
            foreach (Generator generator in All)
                generator.Enable = false;
        }
    }
}

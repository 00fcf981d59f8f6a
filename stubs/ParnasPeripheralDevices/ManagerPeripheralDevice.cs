// Stand-in for the ParnasPeripheralDevices library: the COM/USB device manager, with no device attached.
// It only records which device types the program asks it to watch; its monitor never finds a device.
using System;
using System.Collections.Generic;

namespace ParnasPeripheralDevices
{
    /// <summary>
    /// Watches the serial ports for the registered device types. Nothing is attached here, so no device
    /// is ever found.
    /// </summary>
    public class ManagerPeripheralDevice
    {
        private readonly List<Type> typesMonitoring = new List<Type>();

        /// <summary>Device types registered for monitoring.</summary>
        public IReadOnlyList<Type> TypesMonitoring => typesMonitoring;

        /// <summary>Monitoring period in milliseconds, as given to <see cref="StartMonitoring"/>; 0 before it.</summary>
        public int PeriodMonitoring_ms { get; private set; }

        public void RegisterDeviceTypeMonitoring<T>() where T : PeripheralDevice
        {
            if (!typesMonitoring.Contains(typeof(T)))
                typesMonitoring.Add(typeof(T));
        }

        /// <summary>
        /// Starts the monitor. With no device attached there is nothing to poll: the period is only
        /// remembered and no device is ever reported.
        /// </summary>
        public void StartMonitoring(int periodMs)
        {
            if (periodMs <= 0)
                throw new ArgumentOutOfRangeException(nameof(periodMs));
            PeriodMonitoring_ms = periodMs;
        }
    }
}

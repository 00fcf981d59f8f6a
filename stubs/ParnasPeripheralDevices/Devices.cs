// Stand-in for the ParnasPeripheralDevices library: the device types the program registers with the
// managers. Markers only, with no device attached.
namespace ParnasPeripheralDevices
{
    /// <summary>A device found by <see cref="ManagerPeripheralDevice"/> on a serial port.</summary>
    public abstract class PeripheralDevice
    {
    }

    public sealed class ParnasGS12 : PeripheralDevice { }
    public sealed class CysaRix : PeripheralDevice { }
    public sealed class ParnasEcho12 : PeripheralDevice { }
    public sealed class ParnasEcho12e : PeripheralDevice { }
    public sealed class ParnasCom2x4 : PeripheralDevice { }

    // HF generators (ManagerGenerators).
    public sealed class GParnasGS12 : Generator { }
    public sealed class GParnasEcho12 : Generator { }
    public sealed class GParnasEcho12e : Generator { }

    // Antenna switches (ManagerSwitchesViewModel).
    public sealed class SCysaRix : SwitchDevice { }
    public sealed class SParnasCom2x4A : SwitchDevice { }
    public sealed class SParnasCom2x4B : SwitchDevice { }
    public sealed class SParnasGS12 : SwitchDevice { }
}

// Stand-in for the ParnasPeripheralDevices library: the hardware licence key, with no key attached.
// It always reports that no key is found; nothing (setting, variable, date, subclass) changes that.
namespace ParnasPeripheralDevices
{
    /// <summary>
    /// The hardware licence key. No key is attached: <see cref="IsFindKey"/> and <see cref="IsInit"/>
    /// are always false and every value read from the key is empty.
    /// </summary>
    public abstract class ControlKey
    {
        /// <summary>Whether a key was found: never.</summary>
        public bool IsFindKey => false;

        /// <summary>Whether the key's contents were read: never.</summary>
        public bool IsInit => false;

        /// <summary>Program type written in the key: empty, as there is no key.</summary>
        public string GetTypeProgramm() => "";

        /// <summary>Field of <paramref name="length"/> characters at <paramref name="address"/>: empty, as there is no key.</summary>
        public string GetValue(uint address, int length) => "";

        /// <summary>Value number <paramref name="index"/>: empty, as there is no key.</summary>
        public string GetValue(int index) => "";
    }
}

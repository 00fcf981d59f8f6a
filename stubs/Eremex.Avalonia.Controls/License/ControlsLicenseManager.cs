// Stand-in for the Eremex Avalonia UI suite: its licence registration. It only records what it is given.
namespace Eremex.AvaloniaUI.Controls.License
{
    public static class ControlsLicenseManager
    {
        public static object RuntimeLicenseOwner { get; private set; }
        public static string RuntimeLicenseOwnerName { get; private set; }
        public static string RuntimeLicenseKey { get; private set; }

        public static void SetRuntimeLicenseOwner(object owner, string ownerName, string licenseKey)
        {
            RuntimeLicenseOwner = owner;
            RuntimeLicenseOwnerName = ownerName;
            RuntimeLicenseKey = licenseKey;
        }
    }
}

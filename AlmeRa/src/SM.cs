/*
 * Finds attached devices through sm_api and adds an SM, holding the open handle with the device
 * type and serial number read back from it, to the static Devices list for each device that opens.
 */
namespace AlmeRa;

/// <summary>
/// SM- анализатор Сигнальный Хаунд SpikeMod
/// </summary>
public class SM
{
	public static readonly List<SM> Devices = new();
	private static int[] _serials = new int[8];
	private static int _deviceCount = 0;
	private static int _handle = -1;
	private saStatus status;

	public SmDeviceType deviceType;
	public readonly int serialNumber;
	public const int SM_SAMPLE_RATE_NATIVE = 50000000;
	public readonly int handle = -1;

	public static void InitDevices()
	{
		try
		{
			// An exception from the list call is swallowed, so _deviceCount keeps its previous
			// value and decides the check below.
			sm_api.smGetDeviceList(_serials, ref _deviceCount);
		}
		catch { }

		if (_deviceCount < 1)
		{
			Console.WriteLine("No devices found");
			return;
		}

		// Only the serial slots that the list call filled are tried.
		for (int i = 0; i < _deviceCount; i++)
			if ((int)sm_api.smOpenDeviceBySerial(ref _handle, _serials[i]) >= (int)saStatus.saNoError)
				Devices.Add(new SM(_handle));
	}
	public SM(int handle)
	{
		this.handle = handle;
		deviceType = SmDeviceType.smDeviceTypeSM200A;
		serialNumber = default;
		sm_api.smGetDeviceInfo(handle, ref deviceType, ref serialNumber);
	}
}

/*
 * Finds attached devices through bb_api and adds a BB, holding the open handle with its type and
 * serial number, to the static Devices list for each device that opens.
 */
namespace AlmeRa;
public class BB
{
	public static readonly List<BB> Devices = [];
	private static int[] _serials = new int[8];
	private static int _deviceCount = 0;
	private static int _handle = -1;
	private bbStatus status;

	public int deviceType;
	public readonly uint serialNumber;
	public readonly int handle = -1;

	public static async Task InitDevices()
	{
		try
		{
			bb_api.bbGetSerialNumberList(_serials, ref _deviceCount);
		}
		catch { }

		if (_deviceCount < 1)
		{
			Console.WriteLine("No devices found");
			return;
		}

		// Each open writes the shared _handle, which is copied into the new BB before the next
		// iteration overwrites it.
		for (int i = 0; i < _deviceCount; i++)
			if ((int)bb_api.bbOpenDeviceBySerialNumber(ref _handle, _serials[i]) >= (int)bbStatus.bbNoError)
				Devices.Add(new BB(_handle));
	}
	public BB(int handle)
	{
		this.handle = handle;
		deviceType = 0;
		serialNumber = default;
		bb_api.bbGetDeviceType(handle, ref deviceType);
		bb_api.bbGetSerialNumber(handle, ref serialNumber);
	}
}

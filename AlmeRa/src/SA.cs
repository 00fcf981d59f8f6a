namespace AlmeRa;

/// <summary>
/// SA - анализатор Сигнальный Хаунд SpikeSA 
/// </summary>
public class SA
{
	/// <summary>
	/// The serial buffer holds at most eight devices.
	/// </summary>
	public static readonly List<SA> Devices = new();
	private static int[] _serials = new int[8];
	private static int _deviceCount = 0;
	private static int _handle = -1;
	private saStatus status;

	public saDeviceType deviceType;
	public readonly int serialNumber;
	public readonly int handle = -1;

	public static void InitDevices()
	{
		try
		{
			sa_api.saGetSerialNumberList(_serials, ref _deviceCount);
		}
		catch { }

		if (_deviceCount < 1)
		{
			Console.WriteLine("No devices found");
			return;
		}

		// Only the _deviceCount serials that the list call filled are passed to open.
		for (int i = 0; i < _deviceCount; i++)
			if ((int)sa_api.saOpenDeviceBySerialNumber(ref _handle, _serials[i]) >= (int)saStatus.saNoError)
				Devices.Add(new SA(_handle));
	}
	/// <summary>
	/// Device type defaults to SA44 if the query does not overwrite it.
	/// </summary>
	public SA(int handle)
	{
		this.handle = handle;
		deviceType = saDeviceType.saDeviceTypeSA44;
		serialNumber = default;
		sa_api.saGetDeviceType(handle, ref deviceType);
		sa_api.saGetSerialNumber(handle, ref serialNumber);
	}
}

using static htra_api;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace AlmeRa;

/// <summary>
/// ASRV - анализатор, управляемый через библиотеку htra_api
/// </summary>
public static class ASRV
{
	public static int Status = 0;
	public static nint Device = IntPtr.Zero;
	public static int DevNum = 0;
	public const int NATIVE_SAMPLE_RATE = 122880000;
	public const int MAX_DECIMATION = 4096;
	public static htra_api.BootProfile_TypeDef BootProfile;
	public static htra_api.BootInfo_TypeDef BootInfo;
	public static htra_api.DeviceInfo_TypeDef DeviceInfo;
	public static htra_api.DeviceState_TypeDef DeviceState;
	public static htra_api.SWP_Profile_TypeDef SweepProfileIn;
	public static htra_api.SWP_Profile_TypeDef SweepProfileOut;
	public static htra_api.SWP_TraceInfo_TypeDef SweepTraceInfo;
	public static htra_api.MeasAuxInfo_TypeDef MeasAuxInfo;
	public static htra_api.IQStream_TypeDef IQStream;
	public static htra_api.IQS_Profile_TypeDef IQProfileIn;
	public static htra_api.IQS_Profile_TypeDef IQProfileOut;
	public static UInt32 TracePoints = new UInt32();
	public static IQS_StreamInfo_TypeDef StreamInfo;
	public static IQS_StreamInfo_TypeDef IQStreamInfoOut = new();
	public static int SizeIQ = 0;
	public static int SizeIQSpectrum = 0;
	public static DSP_FFT_TypeDef IQToSpectrumProfileIn;
	public static DSP_FFT_TypeDef IQToSpectrumProfileOut;
	public static IntPtr DSP = IntPtr.Zero;
	public static double RBWRatio = 0;

	public static int InitDevice()
	{
		// Boot profile fields must be set before Device_Open; the device is opened over USB with
		// USB and external power.
		BootProfile.DevicePowerSupply = DevicePowerSupply_TypeDef.USBPortAndPowerPort;
		BootProfile.PhysicalInterface = PhysicalInterface_TypeDef.USB;
		Status = htra_api.Device_Open(ref Device, DevNum, ref BootProfile, ref BootInfo);
		// A failed open returns at once, leaving Device unusable for every later call.
		if (Status < 0)
			return Status;

		// Status from these two queries is overwritten without being checked.
		Status = htra_api.Device_QueryDeviceInfo(ref Device, ref DeviceInfo);
		Status = htra_api.Device_QueryDeviceState_Realtime(ref Device, ref DeviceState);

		// Sweep profile is reset to library defaults and forced to center/span before the first
		// configuration; SweepProfileOut and SweepTraceInfo then hold what the device accepted.
		htra_api.SWP_ProfileDeInit(ref Device, ref SweepProfileIn);
		SweepProfileIn.FreqAssignment = htra_api.SWP_FreqAssignment_TypeDef.CenterSpan;

		Status = htra_api.SWP_Configuration(ref Device, ref SweepProfileIn, ref SweepProfileOut, ref SweepTraceInfo); //Конфигурациия собирания спектра для режима свипирования
		if (Status < 0)
			return Status;

		Status = htra_api.IQS_ProfileDeInit(ref Device, ref IQProfileIn);//Деинициализация конфигурации для режима БПФ
		if (Status != 0)
			return Status;
		// IQ capture starts as a fixed-length bus-triggered burst of 32-bit complex samples,
		// 2400000 samples long, with a 10 s bus timeout.
		IQProfileIn.DataFormat = htra_api.DataFormat_TypeDef.Complex32bit;
		IQProfileIn.TriggerMode = htra_api.TriggerMode_TypeDef.FixedPoints;
		IQProfileIn.TriggerSource = htra_api.IQS_TriggerSource_TypeDef.Bus;
		IQProfileIn.BusTimeout_ms = 10000;
		IQProfileIn.TriggerLength = 2400000; // Начальные значения при инициализации конфигурации для блока БПФ
		Status = htra_api.IQS_Configuration(ref Device, ref IQProfileIn, ref IQProfileOut, ref StreamInfo); //Конфигурация режима БПФ
		if (Status < 0)
			return Status;

		// The DSP handle must be open before the FFT profile can be reset and configured; each
		// step stops at the first nonzero status.
		Status = htra_api.DSP_Open(ref DSP);//Инициализация библиотеки преобразования БПФ данных в спектр
		if (Status != 0)
			return Status;
		Status = htra_api.DSP_FFT_DeInit(ref IQToSpectrumProfileIn);
		if (Status != 0)
			return Status;

		Status = htra_api.DSP_FFT_Configuration(ref DSP, ref IQToSpectrumProfileIn, ref IQToSpectrumProfileOut, ref TracePoints, ref RBWRatio);
		if (Status != 0)
			return Status;
		return 0;
	}

	/// <summary>
	/// Получить спектр выборками
	/// </summary>
	/// <param name="spectrum">Массив спекра</param>
	/// <param name="frequency">Массив значений частот спеткра</param>
	/// <returns>Статус ошибки</returns>
	public static int Sweep_GetPartialSpectrum(out float[] spectrum, out double[] frequency, out int hopIndex)
	{
		spectrum = new float[SweepTraceInfo.PartialsweepTracePoints];
		frequency = new double[SweepTraceInfo.PartialsweepTracePoints];
		hopIndex = 0;
		int partialSize = 0;
		Status = htra_api.SWP_GetPartialSweep(ref Device, frequency, spectrum, ref hopIndex, ref partialSize, ref MeasAuxInfo);
		return Status;
	}

	/// <summary>
	/// Получить спектр за одно измерение
	/// </summary>
	/// <param name="spectrum">Массив спекра</param>
	/// <param name="frequency">Массив значений частот спеткра</param>
	/// <returns>Статус ошибки</returns>
	public static int Sweep_GetSpectrum(out float[] spectrum, out double[] frequency)
	{
		spectrum = new float[SweepTraceInfo.FullsweepTracePoints];
		frequency = new double[SweepTraceInfo.FullsweepTracePoints];
		Status = htra_api.SWP_GetFullSweep(ref Device, frequency, spectrum, ref MeasAuxInfo);
		return Status;
	}

	/// <summary>
	/// Обновление данных для режима свипирования
	/// </summary>
	/// <param name="ProfileIn"> Входной профиль</param>
	/// <param name="ProfileOut">Выходной профиль</param>
	/// <param name="InfoTrace">Входной трейс</param>
	/// <returns></returns>
	public static int Sweep_Update(htra_api.SWP_Profile_TypeDef ProfileIn, out htra_api.SWP_Profile_TypeDef ProfileOut, out htra_api.SWP_TraceInfo_TypeDef InfoTrace)
	{
		// The input profile is stored so GetProfileInit returns the last requested profile, not
		// the adjusted one.
		SweepProfileIn = ProfileIn;
		Status = htra_api.SWP_Configuration(ref Device, ref SweepProfileIn, ref SweepProfileOut, ref SweepTraceInfo);
		ProfileOut = SweepProfileOut;
		InfoTrace = SweepTraceInfo;
		return Status;
	}

	/// <summary>
	/// Получить начальный профиль для режима свипирования
	/// </summary>
	/// <returns></returns>
	public static htra_api.SWP_Profile_TypeDef GetProfileInit()
	{
		return SweepProfileIn;
	}

	/// <summary>
	/// Обновление данных для режима БПФ
	/// </summary>
	/// <param name="ProfileIn"></param>
	/// <param name="ProfileToSpectrumIn"></param>
	/// <param name="ProfileOut"></param>
	/// <param name="ProfileToSpectrumOut"></param>
	/// <param name="StreamOut"></param>
	/// <param name="sizeIQ"></param>
	/// <param name="sizeIQSpectrum"></param>
	/// <param name="RBW_Ratio"></param>
	/// <returns></returns>
	public static int IQ_Update(htra_api.IQS_Profile_TypeDef ProfileIn, htra_api.DSP_FFT_TypeDef ProfileToSpectrumIn, out htra_api.IQS_Profile_TypeDef ProfileOut, out htra_api.DSP_FFT_TypeDef ProfileToSpectrumOut, out htra_api.IQS_StreamInfo_TypeDef StreamOut, out int sizeIQ, out int sizeIQSpectrum, out double RBW_Ratio)
	{ 
		IQProfileIn = ProfileIn;
		int status = htra_api.IQS_Configuration(ref Device, ref IQProfileIn, ref IQProfileOut, ref StreamInfo);
		// On failure every output is zeroed so callers never read stale stream sizes.
		if (status != 0)
		{
			ProfileOut = new IQS_Profile_TypeDef();
			ProfileToSpectrumOut = new DSP_FFT_TypeDef();
			StreamOut = new IQS_StreamInfo_TypeDef();
			sizeIQ = 0;
			sizeIQSpectrum = 0;
			RBW_Ratio = 0;
			return status;
		}
		ProfileOut = IQProfileOut;
		StreamOut = StreamInfo;

		// FFT length equals the whole captured stream, so one FFT covers the full burst.
		ProfileToSpectrumIn.FFTSize = (uint)StreamInfo.StreamSamples;
		ProfileToSpectrumIn.SamplePts = (uint)StreamInfo.StreamSamples;
		IQToSpectrumProfileIn = ProfileToSpectrumIn;
		status = htra_api.DSP_FFT_Configuration(ref DSP, ref IQToSpectrumProfileIn, ref IQToSpectrumProfileOut, ref TracePoints, ref RBWRatio);
		ProfileToSpectrumOut = IQToSpectrumProfileOut;

		// Samples are interleaved I,Q, so the raw buffer holds two ints per sample; e.g. 2400000
		// samples give 4800000 values.
		sizeIQ = (int)StreamInfo.StreamSamples * 2;
		sizeIQSpectrum = (int)TracePoints;
		RBW_Ratio = RBWRatio;
		return status;
	}

	/// <summary>
	/// Возвращает начальные профили IQ потока
	/// </summary>
	/// <returns> IQS профиль </returns>
	public static htra_api.IQS_Profile_TypeDef IQ_GetProfileInit() => IQProfileIn;

	/// <summary>
	/// Возвращает начальные профили для получения спектра IQ потока
	/// </summary>
	/// <returns> DSP профиль </returns>
	public static htra_api.DSP_FFT_TypeDef IQToSpectrum_GetProfileInit() => IQToSpectrumProfileIn;

	/// <summary>
	/// Получить I Q спектры.
	/// </summary>
	/// <param name="I"></param>
	/// <param name="Q"></param>
	/// <param name="spectrum"></param>
	/// <param name="frequency"></param>
	/// <returns></returns>
	public static int IQ_GetIQSpectrum(out float[] I, out float[] Q, out float[] spectrum, out double[] frequency)
	{
		float[] scaledIQ = new float[StreamInfo.StreamSamples * 2];

		// Инициализация выходных массивов
		I = new float[StreamInfo.StreamSamples];
		Q = new float[StreamInfo.StreamSamples];
		spectrum = new float[TracePoints];
		frequency = new double[TracePoints];
		List<int> AlternIQStream = new();
		// Each Release by the reading loop lets the copy task take one packet from IQStream; the
		// copy task releases packetCopied once that packet is copied and counted.
		SemaphoreSlim packetRead = new SemaphoreSlim(0);
		SemaphoreSlim packetCopied = new SemaphoreSlim(0);

		int copiedPackets = 0;

		// Начало захвата IQ потока
		int status = htra_api.IQS_BusTriggerStart(ref Device);
		if (status < 0)
			return status;

		Task copyTask = Task.Run(async () =>
		{
			AlternIQStream.Clear();

			// The copy task counts copied packets in copiedPackets, which the read loop also
			// checks; both loops stop once PacketCount packets are copied.
			while (copiedPackets < StreamInfo.PacketCount && status >= 0)
			{
				await packetRead.WaitAsync();

				// Each packet is copied out of native memory right after its signal; the read loop
				// waits for packetCopied before the next read overwrites the same buffer.
				int[] packet = new int[StreamInfo.PacketSamples * 2];
				Marshal.Copy(IQStream.AlternIQStream, packet, 0, packet.Length);

				// Добавляем в выходной буфер
				for (int i = 0; i < StreamInfo.PacketSamples * 2; i++)
					AlternIQStream.Add(packet[i]);
				copiedPackets++;
				packetCopied.Release();
			}
		});

		// Чтение пакетов IQ-данных
		while (copiedPackets < StreamInfo.PacketCount && status >= 0)
		{
			status = htra_api.IQS_GetIQStream_PM1(ref Device, ref IQStream);
			if (status < 0)
				break;
			packetRead.Release();
			packetCopied.Wait();
		}
		// A failed read leaves the copy task awaiting packetRead (it holds no thread); the bus
		// trigger is stopped before returning.
		if (status < 0)
		{
			htra_api.IQS_BusTriggerStop(ref Device);
			return status;
		}

		// Every packet has been copied and counted by now, so the copy task leaves its loop on its
		// own; trigger stop and scaling run only after it has finished filling AlternIQStream.
		copyTask.Wait();

		// Остановка вычисления
		status = htra_api.IQS_BusTriggerStop(ref Device);

		// маштабирование и разделение
		for (int i = 0; i < StreamInfo.StreamSamples * 2; i++)
			scaledIQ[i] = AlternIQStream[i] * IQStream.IQS_ScaleToV;

		for (int i = 0; i < StreamInfo.StreamSamples; i++)
		{
			I[i] = scaledIQ[i * 2];
			Q[i] = scaledIQ[i * 2 + 1];
		}

		return status;
	}
}

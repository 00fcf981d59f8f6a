// Stand-in for the sm_api analyser vendor library (SM200B), written from its callers in
// AlmeRa (SM.cs, AnalyserViewModel.Device/.UpdateParameters/.GetData.cs). No device is attached: the device list is
// empty, opening fails and every other call returns the same error status (-1) without
// touching its ref arguments. AlmeRa compares the open result with saStatus.saNoError (0),
// so the calls return a plain int status. The limits are the values the callers imply;
// nothing reads them while no device is listed.
// Global namespace: AlmeRa names sm_api and the Sm* enums unqualified.

public enum SmDeviceType
{
    smDeviceTypeSM200A,
    smDeviceTypeSM200B
}

public enum SmWindowType
{
    smWindowFlatTop,
    smWindowNutall,
    smWindowGaussian6dB
}

public enum SmDetector
{
    smDetectorAverage,
    smDetectorMinMax
}

public enum SmVideoUnits
{
    smVideoPower
}

public enum SmScale
{
    smScaleLog,
    smScaleLin
}

public enum SmBool
{
    smFalse = 0,
    smTrue = 1
}

public enum SmMode
{
    smModeSweeping,
    smModeIQStreaming
}

public static class sm_api
{
    /// <summary>Status returned by every call that needs a device.</summary>
    private const int NoDevice = -1;

    public const double SM200_MIN_FREQ = 100.0e3;
    /// <summary>AnalyserViewModel.Device.cs starts the SM200B with a 15 GHz stop frequency.</summary>
    public const double SM200_MAX_FREQ = 20.0e9;
    public const double SM_MAX_REF_LEVEL = 20.0;

    public const int SM_AUTO_ATTEN = -1;
    /// <summary>The widest decimation SignalHound.GetMaximumBandwidth lists for SM200B.</summary>
    public const int SM_MAX_IQ_DECIMATION = 4096;

    public static int smGetDeviceList(int[] serials, ref int deviceCount)
    {
        deviceCount = 0;
        return 0;
    }

    public static int smOpenDeviceBySerial(ref int device, int serialNumber) => NoDevice;

    public static int smGetDeviceInfo(int device, ref SmDeviceType deviceType, ref int serialNumber) => NoDevice;

    public static int smSetSweepStartStop(int device, double startFreq, double stopFreq) => NoDevice;

    public static int smSetSweepCenterSpan(int device, double centerFreq, double span) => NoDevice;

    public static int smSetRefLevel(int device, double refLevel) => NoDevice;

    public static int smSetAttenuator(int device, int atten) => NoDevice;

    public static int smSetSweepCoupling(int device, double rbw, double vbw, double sweepTime) => NoDevice;

    public static int smSetSweepWindow(int device, SmWindowType window) => NoDevice;

    public static int smSetSweepDetector(int device, SmDetector detector, SmVideoUnits videoUnits) => NoDevice;

    public static int smSetSweepScale(int device, SmScale scale) => NoDevice;

    public static int smSetSweepSpurReject(int device, SmBool spurReject) => NoDevice;

    public static int smConfigure(int device, SmMode mode) => NoDevice;

    public static int smGetSweepParameters(int device, ref double value1, ref double value2, ref double value3, ref double value4, ref int sweepSize) => NoDevice;

    public static int smSetIQCenterFreq(int device, double centerFreq) => NoDevice;

    public static int smSetIQSampleRate(int device, int decimation) => NoDevice;

    public static int smSetIQBandwidth(int device, SmBool flag, double bandwidth) => NoDevice;

    public static int smGetSweep(int device, float[] trace1, float[] trace2, ref long sweepCount) => NoDevice;

    public static int smGetIQParameters(int device, ref double sampleRate, ref double value) => NoDevice;

    public static int smGetIQ(int device, float[] iqBuf, int iqBufSize, double[] triggers, int triggerBufSize,
                              ref long sweepCount, SmBool purge, ref int triggerSample, ref int samplesRemaining) => NoDevice;
}

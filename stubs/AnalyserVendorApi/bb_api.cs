// Stand-in for the bb_api analyser vendor library (BB60C), written from its callers in
// AlmeRa (BB.cs, BB60C.cs, AnalyserViewModel.Device/.UpdateParameters/.GetData.cs). No device is attached: the
// serial-number list is empty, opening fails with bbDeviceNotFound and every other call
// returns that status without touching its ref arguments. The limits are the values the
// callers imply; nothing reads them while no device is listed.
// Global namespace: AlmeRa names bb_api and bbStatus unqualified.

public enum bbStatus
{
    bbDeviceNotFound = -1,
    bbNoError = 0
}

public static class bb_api
{
    public const double BB_MIN_FREQ = 9.0e3;
    public const double BB_MAX_FREQ = 6.0e9;
    /// <summary>20 Hz (AnalyserViewModel.Device.cs: "a minimum span of 20 Hz").</summary>
    public const double BB_MIN_SPAN = 20.0;
    public const double BB_MAX_SPAN = BB_MAX_FREQ - BB_MIN_FREQ;
    public const double BB_MIN_RBW = 0.1;
    public const double BB_MAX_RBW = 10.0e6;
    public const double BB_MIN_BW = 0.1;
    public const double BB_MAX_BW = 10.0e6;
    public const double BB_IQ_SAMPLE_RATE = 80.0e6;

    public const int BB_AUTO_ATTEN = -1;
    public const int BB_AUTO_GAIN = -1;
    public const int BB_MIN_DECIMATION = 1;
    /// <summary>The widest decimation SignalHound.GetMaximumBandwidth lists for BB60C.</summary>
    public const int BB_MAX_DECIMATION = 8192;
    public const int BB_DEVICE_BB60C = 1;

    public const uint BB_RBW_SHAPE_NUTTALL = 0;
    public const uint BB_RBW_SHAPE_FLATTOP = 1;
    public const uint BB_RBW_SHAPE_CISPR = 2;

    public const uint BB_NO_SPUR_REJECT = 0;
    public const uint BB_SPUR_REJECT = 1;

    public const uint BB_LOG_SCALE = 0;
    public const uint BB_LIN_SCALE = 1;

    public const uint BB_AVERAGE = 0;
    public const uint BB_MIN_AND_MAX = 1;

    public const uint BB_SWEEPING = 0;
    public const uint BB_STREAMING = 1;
    public const uint BB_STREAM_IQ = 0;

    public const uint TG_REF_UNUSED = 0;
    public const uint TG_REF_INTERNAL_OUT = 1;
    public const uint TG_REF_EXTERNAL_IN = 2;

    public static bbStatus bbGetSerialNumberList(int[] serials, ref int deviceCount)
    {
        deviceCount = 0;
        return bbStatus.bbNoError;
    }

    public static bbStatus bbOpenDeviceBySerialNumber(ref int device, int serialNumber) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbGetDeviceType(int device, ref int deviceType) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbGetSerialNumber(int device, ref uint serialNumber) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbSetTgReference(int device, uint reference) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbConfigureCenterSpan(int device, double center, double span) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbConfigureRefLevel(int device, double refLevel) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbConfigureGainAtten(int device, int gain, int atten) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbConfigureSweepCoupling(int device, double rbw, double vbw, double sweepTime, uint rbwShape, uint rejection) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbConfigureAcquisition(int device, uint detector, uint scale) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbConfigureIQ(int device, int decimation, double bandwidth) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbInitiate(int device, uint mode, uint flag) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbQueryTraceInfo(int device, ref uint traceLength, ref double value1, ref double value2) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbFetchTrace(int device, int arraySize, double[] trace1, double[] trace2) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbFetchTrace_32f(int device, int arraySize, float[] trace1, float[] trace2) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbQueryIQParameters(int device, ref double sampleRate, ref double value) => bbStatus.bbDeviceNotFound;

    public static bbStatus bbGetIQUnpacked(int device, float[] iqData, int iqCount, int[] triggers, int triggerCount, int purge,
                                           ref int returnedLength, ref int triggerSample, ref int tookTooLong, ref int nanoseconds) => bbStatus.bbDeviceNotFound;
}

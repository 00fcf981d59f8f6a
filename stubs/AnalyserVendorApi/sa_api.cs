// Stand-in for the sa_api analyser vendor library (SA44B, SA124B), written from its callers
// in AlmeRa (SA.cs, SA124B.cs, SA44B.cs, AnalyserViewModel.Device/.UpdateParameters/.GetData.cs). No device is
// attached: the serial-number list is empty, opening fails with saDeviceNotFound and every
// other call returns that status without touching its ref arguments. The limits are the
// values the callers imply; nothing reads them while no device is listed.
// Global namespace: AlmeRa names sa_api, saStatus and saDeviceType unqualified.

public enum saStatus
{
    saDeviceNotFound = -1,
    saNoError = 0
}

public enum saDeviceType
{
    saDeviceTypeSA44,
    saDeviceTypeSA44B,
    saDeviceTypeSA124B
}

public static class sa_api
{
    /// <summary>SA44B.cs sets a 1 Hz minimum centre and a 4.4 GHz maximum.</summary>
    public const double SA44_MIN_FREQ = 1.0;
    public const double SA44_MAX_FREQ = 4.4e9;
    public const double SA124_MIN_FREQ = 100.0e3;
    public const double SA124_MAX_FREQ = 12.0e9;
    public const double SA_MIN_SPAN = 1.0;
    public const double SA_MAX_REF = 23.0;
    public const double SA_MIN_RBW = 0.1;
    /// <summary>AnalyserViewModel.UpdateParameters.cs snaps RBW above 100 kHz to 100 kHz or 250 kHz.</summary>
    public const double SA_MAX_RBW = 250.0e3;
    /// <summary>AnalyserViewModel.UpdateParameters.cs: "486 111 Hz" for the undecimated IQ rate.</summary>
    public const double SA_IQ_SAMPLE_RATE = 486111.111;

    public const int SA_AUTO_ATTEN = -1;
    public const int SA_AUTO_GAIN = -1;

    public const int SA_REF_UNUSED = 0;
    public const int SA_REF_INTERNAL_OUT = 1;
    public const int SA_REF_EXTERNAL_IN = 2;

    public const int SA_RBW_SHAPE_FLATTOP = 0;
    public const int SA_RBW_SHAPE_CISPR = 1;

    public const int SA_LOG_SCALE = 0;
    public const int SA_LIN_SCALE = 1;

    public const int SA_AVERAGE = 0;
    public const int SA_MIN_MAX = 1;

    public const int SA_SWEEPING = 0;
    public const int SA_IQ = 1;

    /// <summary>The widest decimation SignalHound.GetMaximumBandwidth lists for SA44B/SA124B.</summary>
    public const int SA_MAX_IQ_DECIMATION = 128;
    public const int SA_TRUE = 1;

    public static saStatus saGetSerialNumberList(int[] serials, ref int deviceCount)
    {
        deviceCount = 0;
        return saStatus.saNoError;
    }

    public static saStatus saOpenDeviceBySerialNumber(ref int device, int serialNumber) => saStatus.saDeviceNotFound;

    public static saStatus saGetDeviceType(int device, ref saDeviceType deviceType) => saStatus.saDeviceNotFound;

    public static saStatus saGetSerialNumber(int device, ref int serialNumber) => saStatus.saDeviceNotFound;

    public static saStatus saSetTimebase(int device, int timebase) => saStatus.saDeviceNotFound;

    public static saStatus saConfigCenterSpan(int device, double center, double span) => saStatus.saDeviceNotFound;

    public static saStatus saConfigLevel(int device, double refLevel) => saStatus.saDeviceNotFound;

    public static saStatus saConfigSweepCoupling(int device, double rbw, double vbw, bool reject) => saStatus.saDeviceNotFound;

    public static saStatus saConfigRBWShape(int device, int rbwShape) => saStatus.saDeviceNotFound;

    public static saStatus saConfigAcquisition(int device, int detector, int scale) => saStatus.saDeviceNotFound;

    public static saStatus saConfigGainAtten(int device, int atten, int gain, bool preamp) => saStatus.saDeviceNotFound;

    public static saStatus saConfigIQ(int device, int decimation, double bandwidth) => saStatus.saDeviceNotFound;

    public static saStatus saInitiate(int device, int mode, int flag) => saStatus.saDeviceNotFound;

    public static saStatus saQuerySweepInfo(int device, ref int sweepLength, ref double value1, ref double value2) => saStatus.saDeviceNotFound;

    public static saStatus saGetPartialSweep_32f(int device, float[] trace1, float[] trace2, ref int start, ref int stop) => saStatus.saDeviceNotFound;

    public static saStatus saQueryStreamInfo(int device, ref int returnLength, ref double value, ref double sampleRate) => saStatus.saDeviceNotFound;

    public static saStatus saGetIQDataUnpacked(int device, float[] iqData, int iqCount, int purge,
                                               ref int returnedLength, ref int triggerSample, ref int tookTooLong, ref int sampleLoss) => saStatus.saDeviceNotFound;
}

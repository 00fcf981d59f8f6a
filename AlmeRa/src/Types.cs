// Enums of the analyser library (analyser families, units, modes and errors).
namespace AlmeRa;

/// <summary>
/// Analyser family. The first member is the default value. Enum.GetValues is iterated,
/// so every member is a distinct value (no aliases). The members after Simulator are
/// named only by CYSARIX; AlmeRa has no device for them.
/// </summary>
public enum TypeAnalyser
{
    ASRV20,
    PARNAS_EHO_12E,
    SA124B,
    SA44B,
    BB60C,
    SM200B,
    Simulator,
    Parnas_Pemin_4,
    Parnas_R4_169_AU,
    EMI_RECEIVER,
    FSW,
    R3272Tracking,
    Receiver_Type,
    LORCH_Type,
    EB5354T,
    HFH2Z2Standard,
    Panaromic,
    Parus,
    R469uDP,
    Standard,
    Eco,
    EV4116B1,
    EV4118B17,
    EV2118B,
    R5_4007
}

public enum TypeGainAnalyser
{
    _16_dB_Attenuation,
    Mid_Range,
    _12_dB_Digital_Gain,
    _0dB,
    _5dB,
    _15dB,
    _20dB,
    _30dB,
    _35dB
}

public enum TypeDetectorAnalyser
{
    Sample,
    PosPeak,
    Average,
    NegPeak,
    MaxPower,
    RMS,
    AutoSample,
    Bypass
}

public enum TypeAttenuatorAnalyser
{
    _0dB,
    _5dB,
    _10dB,
    _15dB,
    _20dB,
    _25dB,
    _30dB
}

public enum TypeWindowAnalyser
{
    FlatTop,
    Blackman_Nuttall,
    Nuttall,
    Gaussian_CISPR
}

public enum TypeSpurRejectionAnalyser
{
    ByPass,
    Standard,
    Enhanced,
    Enable
}

public enum TypeRefClockAnalyser
{
    In,
    Out,
    Disable
}

public enum TypePreamplifierAnalyser
{
    AutoOn,
    ForcedOff,
    On
}

public enum TypeModeAnalyser
{
    Sweeping,
    IQStream,
    Demodulation
}

public enum TypeDemodulationAnalyser
{
    AM,
    FM
}

/// <summary>
/// How the frequency band is given: by centre and span, or by start and stop.
/// </summary>
public enum TypeFrequencyAssignment
{
    CenterSpan,
    StartStop
}

/// <summary>
/// Result of a read from the analyser. NoError must be 0.
/// </summary>
public enum Errors
{
    NoError = 0,
    ErrorAnalyserOverflow,
    ErrorAnalyserRefClock,
    ErrorAnalyserInit,
    OtherError
}

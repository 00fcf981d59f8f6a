// Stand-in for the htra_api analyser vendor library (the ASRV-20 driver), written from its
// callers in AlmeRa (ASRV.cs, AnalyserViewModel.UpdateParameters.cs, Asrv20.cs). No device is attached:
// Device_Open fails with a plain error status (-1, never -3, which AlmeRa reads as
// "calibration files missing") and every other call returns the same error status.
// Global namespace: AlmeRa imports it with `using static htra_api;`.
using System;

public static class htra_api
{
    /// <summary>Status returned by every call: no device is attached.</summary>
    private const int NoDevice = -1;

    public enum DevicePowerSupply_TypeDef { USBPortAndPowerPort }

    public enum PhysicalInterface_TypeDef { USB }

    /// <summary>AlmeRa casts 1 for centre/span and 0 for start/stop.</summary>
    public enum SWP_FreqAssignment_TypeDef { StartStop = 0, CenterSpan = 1 }

    public enum ReferenceClockSource_TypeDef { ReferenceClockSource_Internal, ReferenceClockSource_External }

    /// <summary>AlmeRa casts 1 for auto and 0 for manual.</summary>
    public enum RBWMode_TypeDef { RBW_Manual = 0, RBW_Auto = 1 }

    /// <summary>AlmeRa casts 1 for "equal to RBW" and 0 for manual.</summary>
    public enum VBWMode_TypeDef { VBW_Manual = 0, VBW_EqualToRBW = 1 }

    public enum TraceDetectMode_TypeDef { TraceDetectMode_Manual }

    public enum TraceDetector_TypeDef { TraceDetector_Bypass }

    public enum PreamplifierState_TypeDef { AutoOn, ForcedOff }

    public enum Detector_TypeDef
    {
        Detector_Sample,
        Detector_PosPeak,
        Detector_Average,
        Detector_NegPeak,
        Detector_MaxPower,
        Detector_RMS
    }

    public enum Window_TypeDef { FlatTop, Blackman_Nuttall }

    public enum SpurRejection_TypeDef { Bypass, Standard, Enhanced }

    public enum GainStrategy_TypeDef { HighLinearityPreferred }

    public enum DataFormat_TypeDef { Complex32bit }

    public enum TriggerMode_TypeDef { FixedPoints }

    public enum IQS_TriggerSource_TypeDef { Bus }

    public struct BootProfile_TypeDef
    {
        public DevicePowerSupply_TypeDef DevicePowerSupply;
        public PhysicalInterface_TypeDef PhysicalInterface;
    }

    public struct BootInfo_TypeDef { }

    public struct DeviceInfo_TypeDef
    {
        public ulong DeviceUID;
    }

    public struct DeviceState_TypeDef { }

    public struct MeasAuxInfo_TypeDef { }

    public struct SWP_Profile_TypeDef
    {
        public double ReferenceClockFrequency;
        public ReferenceClockSource_TypeDef ReferenceClockSource;
        public byte EnableReferenceClockOut;
        public SWP_FreqAssignment_TypeDef FreqAssignment;
        public double CenterFreq_Hz;
        public double Span_Hz;
        public double StartFreq_Hz;
        public double StopFreq_Hz;
        public double RefLevel_dBm;
        /// <summary>-1 = automatic.</summary>
        public sbyte Atten;
        public RBWMode_TypeDef RBWMode;
        public VBWMode_TypeDef VBWMode;
        public double RBW_Hz;
        public double VBW_Hz;
        public TraceDetectMode_TypeDef TraceDetectMode;
        public TraceDetector_TypeDef TraceDetector;
        public PreamplifierState_TypeDef Preamplifier;
        public Detector_TypeDef Detector;
        public Window_TypeDef Window;
        public SpurRejection_TypeDef SpurRejection;
        public double SweepTime;
    }

    public struct SWP_TraceInfo_TypeDef
    {
        public int PartialsweepTracePoints;
        public int FullsweepTracePoints;
        public int TotalHops;
        public double StartFreq_Hz;
        public double TraceBinBW_Hz;
    }

    public struct IQS_Profile_TypeDef
    {
        public double ReferenceClockFrequency;
        public ReferenceClockSource_TypeDef ReferenceClockSource;
        public byte EnableReferenceClockOut;
        public double CenterFreq_Hz;
        public double RefLevel_dBm;
        /// <summary>-1 = automatic.</summary>
        public sbyte Atten;
        public PreamplifierState_TypeDef Preamplifier;
        public GainStrategy_TypeDef GainStrategy;
        public uint DecimateFactor;
        public DataFormat_TypeDef DataFormat;
        public TriggerMode_TypeDef TriggerMode;
        public IQS_TriggerSource_TypeDef TriggerSource;
        public ulong TriggerLength;
        public uint BusTimeout_ms;
    }

    public struct IQS_StreamInfo_TypeDef
    {
        public uint StreamSamples;
        public uint PacketCount;
        public uint PacketSamples;
        public double IQSampleRate;
    }

    public struct IQStream_TypeDef
    {
        /// <summary>Native buffer of interleaved 32-bit I,Q samples.</summary>
        public IntPtr AlternIQStream;
        public float IQS_ScaleToV;
    }

    public struct DSP_FFT_TypeDef
    {
        public uint FFTSize;
        public uint SamplePts;
        public TraceDetector_TypeDef TraceDetector;
        public Window_TypeDef WindowType;
    }

    /// <summary>
    /// Every argument is ignored, and device and bootInfo keep the values the caller passed in. The
    /// vendor driver fills the handle when it opens a device.
    /// </summary>
    public static int Device_Open(ref IntPtr device, int deviceNum, ref BootProfile_TypeDef bootProfile, ref BootInfo_TypeDef bootInfo) => NoDevice;

    public static int Device_QueryDeviceInfo(ref IntPtr device, ref DeviceInfo_TypeDef deviceInfo) => NoDevice;

    public static int Device_QueryDeviceState_Realtime(ref IntPtr device, ref DeviceState_TypeDef deviceState) => NoDevice;

    public static int SWP_ProfileDeInit(ref IntPtr device, ref SWP_Profile_TypeDef profile) => NoDevice;

    public static int SWP_Configuration(ref IntPtr device, ref SWP_Profile_TypeDef profileIn, ref SWP_Profile_TypeDef profileOut, ref SWP_TraceInfo_TypeDef traceInfo) => NoDevice;

    public static int SWP_GetPartialSweep(ref IntPtr device, double[] frequency, float[] power, ref int hopIndex, ref int partialSize, ref MeasAuxInfo_TypeDef measAuxInfo) => NoDevice;

    public static int SWP_GetFullSweep(ref IntPtr device, double[] frequency, float[] power, ref MeasAuxInfo_TypeDef measAuxInfo) => NoDevice;

    public static int IQS_ProfileDeInit(ref IntPtr device, ref IQS_Profile_TypeDef profile) => NoDevice;

    public static int IQS_Configuration(ref IntPtr device, ref IQS_Profile_TypeDef profileIn, ref IQS_Profile_TypeDef profileOut, ref IQS_StreamInfo_TypeDef streamInfo) => NoDevice;

    public static int IQS_BusTriggerStart(ref IntPtr device) => NoDevice;

    public static int IQS_BusTriggerStop(ref IntPtr device) => NoDevice;

    public static int IQS_GetIQStream_PM1(ref IntPtr device, ref IQStream_TypeDef iqStream) => NoDevice;

    public static int DSP_Open(ref IntPtr dsp) => NoDevice;

    public static int DSP_FFT_DeInit(ref DSP_FFT_TypeDef profile) => NoDevice;

    public static int DSP_FFT_Configuration(ref IntPtr dsp, ref DSP_FFT_TypeDef profileIn, ref DSP_FFT_TypeDef profileOut, ref uint tracePoints, ref double rbwRatio) => NoDevice;
}

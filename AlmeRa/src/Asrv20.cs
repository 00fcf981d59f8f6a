/*
 * Drives one analyser model through the ASRV device object. The constructor sets default values,
 * limits and selectable options. SetParametersAsync turns the current settings into either a sweep
 * profile or an IQ profile, applies it on a worker thread under lockerGetData, and copies the
 * returned values back into the properties. The read methods rely on what it stores: FullProgress
 * fixes how many partial spectra GetSweepData joins into one trace, and GetIQData builds a centred
 * dBm spectrum whose axis begins at TraceStartFrequency.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using MathNet.Numerics.IntegralTransforms;
using ParnasBaseControls;
using ParnasBaseControls.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace AlmeRa;

public class Asrv20 : AnalyserBase
{
    /// <summary>
    /// Sets the starting values and their limits: frequencies from 9 kHz to 20.02 GHz, reference
    /// level from -100 to 23 dBm and attenuator from 0 to 33. Each list holds the options offered
    /// for a setting. The detector list has five entries, although SetParametersAsync also maps
    /// MaxPower.
    /// </summary>
    public Asrv20()
    {
        FrequencyMinimum = 9e3;
        FrequencyMaximum = 20.02e9;
        CentralFrequency = 10e9;
        CentralFrequencyMinimum = 9e3;
        CentralFrequencyMaximum = 20.02e9;
        Span = 1e6;
        SpanMinimum = 1;
        SpanMaximum = 20.02e9;
        StartFrequency = 1e9;
        StartFrequencyMinimum = 9e3;
        StartFrequencyMaximum = 20.02e9;
        StopFrequency = 1e9;
        StopFrequencyMinimum = 9e3;
        StopFrequencyMaximum = 20.02e9;
        RefLevel = 0;
        RefLevelMinimum = -100;
        RefLevelMaximum = 23;
        IsAutoRefLevel = false;
        Attenuator = 0;
        AttenuatorMinimum = 0;
        AttenuatorMaximum = 33;
        IsAutoAttenuator = true;
        RBW = 1e3;
        RBWMinimum = 0.1;
        RBWMaximum = 10e6;
        IsAutoRBW = true;
        VBW = 1e3;
        VBWMinimum = 0.1;
        VBWMaximum = 10e6;
        IsAutoVBW = true;
        Resolution = 1;
        ResolutionMinimum = 0;
        ResolutionMaximum = 1e3;
        IsAvailableGain = false;
        Detector = TupleDetectorAnalyser.Sample;
        DetectorList = new()
        {
            TupleDetectorAnalyser.Sample,
            TupleDetectorAnalyser.PosPeak,
            TupleDetectorAnalyser.Average,
            TupleDetectorAnalyser.NegPeak,
            TupleDetectorAnalyser.RMS
        };

        Window = TupleWindowAnalyser.FlatTop;
        WindowList = new()
        {
            TupleWindowAnalyser.FlatTop,
            TupleWindowAnalyser.Blackman_Nuttall
        };
        SpurRejection = TupleSpurRejectionAnalyser.ByPass;
        SpurRejectionList = new()
        {
            TupleSpurRejectionAnalyser.ByPass,
            TupleSpurRejectionAnalyser.Standard,
            TupleSpurRejectionAnalyser.Enhanced,
        };
        Preamplifier = TuplePreamplifierAnalyser.AutoOn;
        PreamplifierList = new()
        {
            TuplePreamplifierAnalyser.AutoOn,
            TuplePreamplifierAnalyser.ForcedOff,
        };
    }

    /// <summary>
    /// Maps a device status code to an error value: 0 is no error, -12 is overflow and -15 is the
    /// reference clock. Any other code, for example -1, becomes OtherError.
    /// </summary>
    private Errors ErrorFromStatus(int status) => status switch
    {
        0 => Errors.NoError,
        -12 => Errors.ErrorAnalyserOverflow,
        -15 => Errors.ErrorAnalyserRefClock,
        _ => Errors.OtherError,
    };

    /// <summary>
    /// RefClock is reset to Disable before the awaited error box opens, so the setting is already
    /// cleared while the box is shown.
    /// </summary>
    private async Task RefNotFound()
    {
        RefClock = TupleRefClockAnalyser.Disable;
        await MessageBoxWindow.ShowError("Не найден опорный сигнал!");
    }

    /// <summary>
    /// Fills the profile fields from the properties, applies the update, then overwrites the
    /// properties from the returned profile. After the call they hold what Sweep_Update or
    /// IQ_Update returned, not what was requested. A mode that matches no case leaves the clock
    /// flags at internal with no output, so RefClock ends as Disable.
    /// </summary>
    protected async override Task SetParametersAsync()
    {
        htra_api.ReferenceClockSource_TypeDef source = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
        byte referenceClockOut = 0;
        // In selects the external reference with no output. Out keeps the internal reference and
        // enables its output. Disable keeps the internal reference with no output.
        switch (RefClock.Item1)
        {
            case TypeRefClockAnalyser.In:
                source = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_External;
                referenceClockOut = 0;
                break;

            case TypeRefClockAnalyser.Out:
                source = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                referenceClockOut = 1;
                break;

            case TypeRefClockAnalyser.Disable:
                source = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                referenceClockOut = 0;
                break;
        }
        // These defaults hold only if the mode matches no case below; each mode overwrites them
        // from its returned profile.
        bool isClockSource_Internal = true;
        bool isEnableReferenceClockOut = false;
        ASRV.SweepProfileIn.ReferenceClockFrequency = 1e7;
        ASRV.IQProfileIn.ReferenceClockFrequency = 1e7;
        int decimation; double sampleRate;
        int rate; double captureLength;

        switch (Mode.Item1)
        {
            case TypeModeAnalyser.Sweeping:

                ASRV.SweepProfileIn.ReferenceClockSource = source;
                ASRV.SweepProfileIn.EnableReferenceClockOut = referenceClockOut;
                ASRV.SweepProfileIn.ReferenceClockFrequency = 10_000_000.0d;
                ASRV.SweepProfileIn.FreqAssignment = FrequencyAssignment == TypeFrequencyAssignment.CenterSpan
                                                    ? htra_api.SWP_FreqAssignment_TypeDef.CenterSpan
                                                    : htra_api.SWP_FreqAssignment_TypeDef.StartStop;
                ASRV.SweepProfileIn.CenterFreq_Hz = CentralFrequency;
                ASRV.SweepProfileIn.Span_Hz = Span;
                ASRV.SweepProfileIn.StartFreq_Hz = StartFrequency;
                ASRV.SweepProfileIn.StopFreq_Hz = StopFrequency;
                ASRV.SweepProfileIn.RefLevel_dBm = RefLevel;
                // -1 requests automatic attenuation, and the same -1 read back from the returned
                // profile restores IsAutoAttenuator.
                ASRV.SweepProfileIn.Atten = IsAutoAttenuator ? (sbyte)-1 : (sbyte)Attenuator;
                ASRV.SweepProfileIn.RBWMode = IsAutoRBW ? htra_api.RBWMode_TypeDef.RBW_Auto : htra_api.RBWMode_TypeDef.RBW_Manual;
                ASRV.SweepProfileIn.VBWMode = IsAutoVBW ? htra_api.VBWMode_TypeDef.VBW_EqualToRBW : htra_api.VBWMode_TypeDef.VBW_Manual;
                ASRV.SweepProfileIn.RBW_Hz = RBW;
                ASRV.SweepProfileIn.VBW_Hz = VBW;
                // The trace detector is fixed to bypass whatever the settings are; the chosen
                // detector goes into the separate Detector field below.
                ASRV.SweepProfileIn.TraceDetectMode = htra_api.TraceDetectMode_TypeDef.TraceDetectMode_Manual;
                ASRV.SweepProfileIn.TraceDetector = htra_api.TraceDetector_TypeDef.TraceDetector_Bypass;
                // A tuple with no case here, such as TuplePreamplifierAnalyser.On, leaves the
                // profile's previous value in place. The detector, window and spur switches below
                // behave the same way.
                switch (Preamplifier.Item1)
                {
                    case TypePreamplifierAnalyser.AutoOn:
                        ASRV.SweepProfileIn.Preamplifier = htra_api.PreamplifierState_TypeDef.AutoOn;
                        break;
                    case TypePreamplifierAnalyser.ForcedOff:
                        ASRV.SweepProfileIn.Preamplifier = htra_api.PreamplifierState_TypeDef.ForcedOff;
                        break;
                    default:
                        break;
                }
                switch (Detector.Item1)
                {
                    case TypeDetectorAnalyser.Sample:
                        ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_Sample;
                        break;
                    case TypeDetectorAnalyser.PosPeak:
                        ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_PosPeak;
                        break;
                    case TypeDetectorAnalyser.Average:
                        ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_Average;
                        break;
                    case TypeDetectorAnalyser.NegPeak:
                        ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_NegPeak;
                        break;
                    case TypeDetectorAnalyser.MaxPower:
                        ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_MaxPower;
                        break;
                    case TypeDetectorAnalyser.RMS:
                        ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_RMS;
                        break;
                    default:
                        break;
                }
                switch (Window.Item1)
                {
                    case TypeWindowAnalyser.FlatTop:
                        ASRV.SweepProfileIn.Window = htra_api.Window_TypeDef.FlatTop;
                        break;
                    case TypeWindowAnalyser.Blackman_Nuttall:
                        ASRV.SweepProfileIn.Window = htra_api.Window_TypeDef.Blackman_Nuttall;
                        break;
                    default:
                        break;
                }

                // Spur rejection is offered only in sweep mode; the IQ branch turns it off.
                IsAvailableSpurRejection = true;
                switch (SpurRejection.Item1)
                {
                    case TypeSpurRejectionAnalyser.ByPass:
                        ASRV.SweepProfileIn.SpurRejection = htra_api.SpurRejection_TypeDef.Bypass;
                        break;
                    case TypeSpurRejectionAnalyser.Standard:
                        ASRV.SweepProfileIn.SpurRejection = htra_api.SpurRejection_TypeDef.Standard;
                        break;
                    case TypeSpurRejectionAnalyser.Enhanced:
                        ASRV.SweepProfileIn.SpurRejection = htra_api.SpurRejection_TypeDef.Enhanced;
                        break;
                    default:
                        break;
                }
                // The update runs on a worker thread so the awaiting caller is not blocked. It
                // holds lockerGetData so that other code taking that lock does not use ASRV during
                // the change. SweepTraceInfo is replaced with a fresh struct before the call fills
                // it.
                await Task.Run(() =>
                {
                    lock (lockerGetData)
                    {
                        ASRV.SweepTraceInfo = new htra_api.SWP_TraceInfo_TypeDef();
                        ASRV.Sweep_Update(ASRV.SweepProfileIn, out ASRV.SweepProfileOut, out ASRV.SweepTraceInfo);
                    }

                });

                // The clock flags come from the returned profile, so the RefClock logic after the
                // switch sees what the update returned.
                isClockSource_Internal = ASRV.SweepProfileOut.ReferenceClockSource == htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                isEnableReferenceClockOut = ASRV.SweepProfileOut.EnableReferenceClockOut == 1;
                RefLevel = ASRV.SweepProfileOut.RefLevel_dBm;
                // -1 means automatic attenuation. Any other value switches to manual, stores the
                // step and also clears IsAutoRefLevel.
                if (ASRV.SweepProfileOut.Atten == -1)
                    IsAutoAttenuator = true;
                else
                {
                    IsAutoRefLevel = false;
                    IsAutoAttenuator = false;
                    Attenuator = ASRV.SweepProfileOut.Atten;
                }


                RBW = ASRV.SweepProfileOut.RBW_Hz;
                IsAutoRBW = (ASRV.SweepProfileOut.RBWMode == htra_api.RBWMode_TypeDef.RBW_Auto);
                VBW = ASRV.SweepProfileOut.VBW_Hz;
                IsAutoVBW = (ASRV.SweepProfileOut.VBWMode == htra_api.VBWMode_TypeDef.VBW_EqualToRBW);


                CentralFrequency = ASRV.SweepProfileOut.CenterFreq_Hz;
                Span = ASRV.SweepProfileOut.Span_Hz;
                StartFrequency = ASRV.SweepProfileOut.StartFreq_Hz;
                StopFrequency = ASRV.SweepProfileOut.StopFreq_Hz;

                // The trace start and bin width come from the returned trace info, not from the
                // requested start frequency and RBW.
                TraceStartFrequency = ASRV.SweepTraceInfo.StartFreq_Hz;
                TraceBinSize = ASRV.SweepTraceInfo.TraceBinBW_Hz;

                // The progress bar appears only for three or more hops. FullProgress is also the
                // number of partial spectra GetSweepData reads per trace, so 5 hops give five
                // reads.
                IsVisibleProgress = ASRV.SweepTraceInfo.TotalHops >= 3;
                FullProgress = ASRV.SweepTraceInfo.TotalHops;

                // GetSweepData raises this by one per hop, back up to FullProgress.
                CurrentProgress = 0;
                break;

            // Both modes share one setup, and the captured width comes from the decimation below
            // rather than from Span.
            case TypeModeAnalyser.IQStream:
            case TypeModeAnalyser.Demodulation:

                IsAvailableSpurRejection = false;
                ASRV.IQProfileIn.ReferenceClockSource = source;
                ASRV.IQProfileIn.EnableReferenceClockOut = referenceClockOut;
                
                // IQ captures are tuned by centre frequency only; start and stop are derived from
                // the centre and Span after the update.
                FrequencyAssignment = TypeFrequencyAssignment.CenterSpan; //for IQ only CenterSpan

                if (FrequencyAssignment == TypeFrequencyAssignment.CenterSpan)
                    ASRV.IQProfileIn.CenterFreq_Hz = CentralFrequency;


                ASRV.IQProfileIn.RefLevel_dBm = RefLevel;
                ASRV.IQProfileIn.Atten = IsAutoAttenuator ? (sbyte)-1 : (sbyte)Attenuator;
                // The spectrum-from-IQ profile always uses bypass and Blackman-Nuttall, whatever
                // the Detector and Window settings are.
                ASRV.IQToSpectrumProfileIn.TraceDetector = htra_api.TraceDetector_TypeDef.TraceDetector_Bypass;
                ASRV.IQToSpectrumProfileIn.WindowType = htra_api.Window_TypeDef.Blackman_Nuttall;
                switch (Preamplifier.Item1)
                {
                    case TypePreamplifierAnalyser.AutoOn:
                        ASRV.IQProfileIn.Preamplifier = htra_api.PreamplifierState_TypeDef.AutoOn;
                        break;
                    case TypePreamplifierAnalyser.ForcedOff:
                        ASRV.IQProfileIn.Preamplifier = htra_api.PreamplifierState_TypeDef.ForcedOff;
                        break;
                    default:
                        break;
                }

                ASRV.IQProfileIn.GainStrategy = htra_api.GainStrategy_TypeDef.HighLinearityPreferred;

                // Starts from a 122.88 MHz base clock. The loop then doubles the decimation, up to
                // 4096, until the rate divided by Resolution is at most 300000 samples. Example:
                // 122880000 / 128 = 960000 with Resolution 1 gives 960000 samples, so the
                // decimation is doubled twice to 512 and the rate becomes 240000.
                decimation = GetDecimation(ASRV.NATIVE_SAMPLE_RATE, 128, ASRV.MAX_DECIMATION, Span, out sampleRate);

                rate = ASRV.NATIVE_SAMPLE_RATE / decimation;
                captureLength = rate / Resolution;
                while (captureLength > 300_000 && decimation < ASRV.MAX_DECIMATION)
                {
                    decimation *= 2;
                    rate = ASRV.NATIVE_SAMPLE_RATE / decimation;
                    captureLength = rate / Resolution;
                }

                // Both values come from the final loop pass. With N = rate/Resolution samples, an
                // FFT over the capture has bins rate/N = Resolution wide, which is why
                // TraceBinSize is set to Resolution below. For example, a rate of 480000 with
                // Resolution 2 gives 240000 samples in 2 Hz bins.
                ASRV.IQProfileIn.DecimateFactor = (uint)decimation;
                ASRV.IQProfileIn.TriggerLength = (ulong)(rate / Resolution);

                // A complex sample stream at this rate covers a band as wide as the rate, so
                // RealSpan is the width actually captured.
                RealSpan = rate;
                await Task.Run(() =>
                {
                    lock (lockerGetData)
                    {
                        
                        ASRV.IQ_Update(ASRV.IQProfileIn, ASRV.IQToSpectrumProfileIn, out ASRV.IQProfileOut, out ASRV.IQToSpectrumProfileOut, out ASRV.IQStreamInfoOut, out ASRV.SizeIQ, out ASRV.SizeIQSpectrum, out ASRV.RBWRatio);
                    }

                });

                isClockSource_Internal = ASRV.IQProfileOut.ReferenceClockSource == htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                isEnableReferenceClockOut = ASRV.IQProfileOut.EnableReferenceClockOut == 1;

                // The requested span is clamped to the captured band. For example, with RealSpan
                // 240000 a Span of 1e6 becomes 240000, so start and stop become the centre minus
                // and plus 120000.
                if (Span > RealSpan)
                    Span = RealSpan;

                // SamplingRate comes from the stream info returned by IQ_Update, not from the rate
                // computed above.
                SamplingRate = ASRV.IQStreamInfoOut.IQSampleRate;

                CentralFrequency = ASRV.IQProfileOut.CenterFreq_Hz;

                StartFrequency = CentralFrequency - Span / 2;
                StopFrequency = CentralFrequency + Span / 2;

                // The trace axis covers the full captured band rather than the clamped Span, and
                // starts at its lower edge. This matches the half swap in GetIQData, which puts
                // the most negative frequency first.
                TraceStartFrequency = CentralFrequency - RealSpan / 2;
                TraceBinSize = Resolution;
                break;

            default:
                break;
        }

        // An external reference was requested but the returned profile reports the internal one,
        // so the error is shown; RefClock is still rebuilt below.
        if (RefClock.Item1 == TypeRefClockAnalyser.In & isClockSource_Internal)
        {
            await RefNotFound();
        }

        // RefClock is rebuilt from the returned flags. Internal with output gives Out, internal
        // without output gives Disable, external without output gives In, and external with output
        // falls through to Disable.
        if (isClockSource_Internal & isEnableReferenceClockOut)
            RefClock = TupleRefClockAnalyser.Out;
        else if (isClockSource_Internal && !isEnableReferenceClockOut)
            RefClock = TupleRefClockAnalyser.Disable;
        else if (!isClockSource_Internal && !isEnableReferenceClockOut)
            RefClock = TupleRefClockAnalyser.In;
        else
            RefClock = TupleRefClockAnalyser.Disable;
    }

    /// <summary>
    /// Builds one trace by reading FullProgress partial spectra in order and appending each, so hop
    /// i's bins follow those of hop i-1. The frequency and hop index returned with each part are
    /// not used. With FullProgress 0 it returns an empty trace.
    /// </summary>
    protected override SweepData? GetSweepData()
    {
        List<double> valueSpectrum = new List<double>();
        for (int i = 0; i < FullProgress; i++)
        {
            float[] hopSpectrum = new float[0];
            // Cancellation is checked before every hop. Once it is set, stopped() is called and
            // null is returned, so bins already read are dropped.
            if (!cancelReadToken.IsCancellationRequested)
            {
                isGettingData = true;
                int status = ASRV.Sweep_GetPartialSpectrum(out hopSpectrum, out var tempFrequency, out int hopIndex);
                // The first hop sets LastError; a later hop changes it only with an error.
                if (i == 0 || status != 0)
                    LastError = ErrorFromStatus(status);
            }
            else
            {
                stopped();
                return null;
            }
            foreach (var value in hopSpectrum)
            {
                valueSpectrum.Add(value);
            }
            // Progress counts completed hops, so a four-hop sweep reports 1 to 4.
            CurrentProgress = i + 1;
        }

        return new SweepData(valueSpectrum.ToArray());
    }

    /// <summary>
    /// Takes one IQ capture, converts it to double and runs an unscaled forward FFT on copies. Each
    /// bin's magnitude becomes a 50 ohm dBm level, and the halves are swapped so the spectrum runs
    /// from the lowest to the highest frequency. The raw samples stay in Re and Im, and the
    /// spectrum returned by IQ_GetIQSpectrum is not used.
    /// </summary>
    protected override  IQData? GetIQData()
    {
        ASRV.IQ_GetIQSpectrum(out float[] I, out float[] Q, out float[] tempSpectrum, out double[] tempFrequency);

        var size = I.Length;
        IQData iQData = new()
        {
            Re = Array.ConvertAll(I, x => (double)x),
            Im = Array.ConvertAll(Q, x => (double)x),
        };

        // The FFT works in place, so copies are made to keep iQData.Re and Im as raw samples.
        var Ic = new double[size];
        var Qc = new double[size];

        for(int i = 0; i < size; i++)
        {
            Ic[i] = iQData.Re[i];
            Qc[i] = iQData.Im[i];
        }
        // NoScaling leaves each bin as the plain sum over all samples, which the division by size
        // below undoes.
        Fourier.Forward(Ic, Qc, FourierOptions.NoScaling);

        iQData.Spectrum_dBm = new double[size];

        var levels_dBm = new double[size];
        for (int i = 0; i < iQData.Spectrum_dBm.Length; i++) 
        {
            // Dividing the magnitude by size turns the bin sum back into an amplitude. A steady 1
            // V DC input over 4 samples gives bin 0 equal to 4, and 4 / 4 = 1 V. The converter
            // then expresses that voltage as dBm across 50 ohms.
            levels_dBm[i] = Math.Sqrt(Ic[i] * Ic[i] + Qc[i] * Qc[i])/size;
            levels_dBm[i] = ConverterUnitsMeasure.Convert(levels_dBm[i], TypeUnitMeasure.V, TypeUnitMeasure.dBm, 50);
        }

        
        // The halves are swapped so index 0 holds bin size/2, the most negative frequency. For
        // size 8 the output is levels 4..7 followed by levels 0..3, which puts the centre
        // frequency at index 4.
        for(int i = 0; i < iQData.Spectrum_dBm.Length/2; i++) 
        {
            iQData.Spectrum_dBm[i] = levels_dBm[levels_dBm.Length / 2 + i];
            iQData.Spectrum_dBm[levels_dBm.Length / 2 + i] = levels_dBm[i];
        }

        return iQData;
    }
}

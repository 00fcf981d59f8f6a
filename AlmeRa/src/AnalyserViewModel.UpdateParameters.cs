/*
 * Sends the view model's current settings to the selected analyser and reads back the values the
 * device accepted. UpdateParametersAsync raises ParametersUpdating and stops the progress timer.
 * It then branches on Type: the simulator, ASRV20, the sa_api models (PARNAS_EHO_12E among them),
 * BB60C and SM200B. Inside each branch it splits on Mode into sweep or IQ. When a device is
 * present, each branch derives or clamps frequency, bandwidth and level values, configures the
 * device through its API, and writes the trace start and bin size back for drawing. After the
 * branches, the IQ progress timer and the averaging state are reset, isNeedUpdate is cleared and
 * ParametersUpdated is raised; the early returns skip this tail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MathNet.Numerics;
using AlmeRa.SpectrumAnalyzerSimulator;
using ParnasBaseControls;

namespace AlmeRa
{
    public partial class AnalyserViewModel:ObservableObject 
    {
        /// <summary>
        /// Only the ASRV20 branch awaits anything: its driver calls and the missing-reference error
        /// box. Every other branch runs to the end synchronously on the caller's thread. Callers
        /// that await the task see every value the method writes back.
        /// </summary>
        public async Task UpdateParametersAsync()
        {
            ParametersUpdating?.Invoke();
            // Stops the progress timer left by an earlier IQ update. A new timer is created near
            // the end only when an IQ mode is chosen with a fine Resolution.
            timer?.Stop();
            
            // Update and progress stay off while the device is reconfigured. The ASRV20 sweep or
            // the IQ tail may show progress again. An early return leaves both values as they are
            // set here.
            IsEnabledUpdate = false;
            IsVisibleProgress = false;
            // Resolution is offered in every mode except Sweeping, because only the IQ paths
            // derive their bin width from it.
            IsAvailableResolution = Mode.Item1 != TypeModeAnalyser.Sweeping;
            IsSweep = Mode.Item1 == TypeModeAnalyser.Sweeping;

            // The outer switch picks the device API. Types that no case matches fall straight
            // through to the common tail.
            switch (Type)
            {
                case TypeAnalyser.Simulator:

                    if (simulator == null) return;
                    if (FrequencyAssignment == TypeFrequencyAssignment.CenterSpan)
                    {
                        // Center and span are turned into edges, each edge is clamped to the
                        // device range, and center and span are then rebuilt from the clamped
                        // edges. Example with minimum 0: center 5 and span 20 give start -5,
                        // clamped to 0, and stop 15, so the new center is 7.5 and the new span 15.
                        StartFrequency = CentralFrequency - Span / 2;
                        StopFrequency = CentralFrequency + Span / 2;
                        // The inner check handles a band that lies wholly outside the range.
                        // Example with minimum 0: center -10 and span 4 give start -12 and stop
                        // -8. Start is moved to 0, and because stop is now below start, stop
                        // becomes 0 + SpanMinimum.
                        if (StartFrequency < FrequencyMinimum)
                        {
                            StartFrequency = FrequencyMinimum;
                            if (StopFrequency < StartFrequency) StopFrequency = StartFrequency + SpanMinimum;
                        }
                        if (StopFrequency > FrequencyMaximum)
                        {
                            StopFrequency = FrequencyMaximum;
                            if (StopFrequency < StartFrequency) StartFrequency = StopFrequency - SpanMinimum;
                        }
                        CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2;
                        Span = StopFrequency - StartFrequency;
                    }
                    else
                    {
                        // In start/stop mode each edge is clamped on its own. Example with minimum
                        // 10: start 5 and stop 50 become start 10, center 30 and span 40.
                        if (StartFrequency < FrequencyMinimum) StartFrequency = FrequencyMinimum;
                        if (StopFrequency > FrequencyMaximum) StopFrequency = FrequencyMaximum;
                        CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2;
                        Span = StopFrequency - StartFrequency;
                    }
                    switch (Mode.Item1)
                    {
                        case TypeModeAnalyser.Sweeping:


                            // Auto RBW rounds Span/1000 to the nearer power of ten; a tie picks
                            // the upper one. Example: span 3 MHz gives 3000, between 1000 and
                            // 10000, with distances 2000 and 7000, so RBW is 1000. Span 6 MHz
                            // gives 6000, with distances 5000 and 4000, so RBW is 10000. Below
                            // one, the lower power truncates to 0 as a long. Span 500 gives 0.5,
                            // both distances truncate to 0, and RBW becomes 1.
                            if (IsAutoRBW == true)
                            {
                                double RBW_TEMP = Span / 1000.0;
                                int magnitude = (int)Math.Floor(Math.Log10(Math.Abs( RBW_TEMP)));
                                long BelowValue = (long)Math.Pow(10, magnitude);
                                long AboveValue = (long)Math.Pow(10, magnitude + 1);
                                long diffBelow = (long)Math.Abs(RBW_TEMP - BelowValue);
                                long diffAbove = (long)Math.Abs(AboveValue - RBW_TEMP);
                                RBW = diffBelow < diffAbove ? BelowValue : AboveValue;
                            }
                            // With auto VBW on, VBW follows the RBW just computed, or the user's
                            // RBW when auto RBW is off.
                            if (IsAutoVBW == true) VBW = RBW;
                            // The simulator knows fewer options than the UI. Any window other than
                            // Blackman_Nuttall maps to FlatTop. Detectors without a simulator
                            // equivalent, such as NegPeak, fall back to Sample. Attenuator steps
                            // that are not listed, such as 5 dB, become 0. The preamp is on only
                            // for the On choice.
                            SweepParameters sweepParameters = new SweepParameters
                            {
                                CenterFrequency = CentralFrequency,
                                Bandwidth = Span,
                                ReferenceLevel = RefLevel,
                                RBW = RBW,
                                VBW = VBW,
                                Window = Window.Item1 switch
                                {
                                    TypeWindowAnalyser.FlatTop => WindowType.FlatTop,
                                    TypeWindowAnalyser.Blackman_Nuttall => WindowType.Blackman,
                                    _ => WindowType.FlatTop
                                },
                                Detector = Detector.Item1 switch
                                {
                                    TypeDetectorAnalyser.PosPeak => DetectorType.Peak,
                                    TypeDetectorAnalyser.Average => DetectorType.Average,
                                    TypeDetectorAnalyser.Sample => DetectorType.Sample,
                                    TypeDetectorAnalyser.RMS => DetectorType.RMS,
                                    _ => DetectorType.Sample
                                },
                                Attenuator = AttenuatorFromList.Item1 switch
                                {
                                    TypeAttenuatorAnalyser._0dB => 0,
                                    TypeAttenuatorAnalyser._10dB => 10,
                                    TypeAttenuatorAnalyser._20dB => 20,
                                    TypeAttenuatorAnalyser._30dB => 30,
                                    _ => 0
                                },
                                Preamp = Preamplifier.Item1 == TypePreamplifierAnalyser.On
                            };
                            // The simulator refuses a band that does not fit its range and keeps
                            // its previous parameters; the reads go on with them, and the update
                            // is tried again on the next pass, since isNeedUpdate stays set.
                            try
                            {
                                simulator.SetSweepParameters(sweepParameters);
                            }
                            catch (ArgumentException)
                            {
                                return;
                            }
                            // Trace geometry is read back from the simulator after it has accepted
                            // the parameters. The edges are then rebuilt from center and span,
                            // because the earlier clamp could have moved them.
                            TraceBinSize = simulator.GetSweepTraceBinSize();
                            TraceStartFrequency = simulator.GetSweepTraceStartFrequency();
                            StartFrequency = CentralFrequency - Span / 2;
                            StopFrequency = CentralFrequency + Span / 2;

                            break;
                        case TypeModeAnalyser.IQStream:
                        case TypeModeAnalyser.Demodulation:
                            // The simulator IQ path assumes a 100 MHz base rate with decimation
                            // between 1 and 1000. RealSpan is the rate that decimation produces;
                            // the visible Span is only clipped down to it, never widened. As for
                            // BB, the IQ bandwidth is the clipped Span, which lies in the range.
                            int decimationSweep = GetDecimation(SpectrumAnalyzer.SampleRate, SpectrumAnalyzer.MinDecimation, SpectrumAnalyzer.MaxDecimation, Span, out var samplingRateSweep);
                            SamplingRate = samplingRateSweep;
                            RealSpan = SamplingRate;
                            if (RealSpan < Span) Span = RealSpan;
                            // The number of samples is chosen so that the bin width equals
                            // Resolution. Example: a 1 MHz sample rate at 10 Hz resolution gives
                            // 100 000 samples.
                            int samplesCount = (int)(RealSpan / Resolution);
                            var iqParameters = new IQParameters()
                            {
                                CenterFrequency = CentralFrequency,
                                Bandwidth = Span,
                                ReferenceLevel = RefLevel,
                                Decimation = decimationSweep,
                                SamplesCount = samplesCount
                            };

                            // Refused like the sweep parameters above.
                            try
                            {
                                simulator.SetIQParameters(iqParameters);
                            }
                            catch (ArgumentException)
                            {
                                return;
                            }

                            TraceBinSize = Resolution;
                            // The trace starts half the sample rate below the center, so the bins
                            // cover the whole decimated bandwidth.
                            TraceStartFrequency = CentralFrequency - RealSpan / 2;
                            break;
                        default:
                            break;
                    }
                    break;
                case TypeAnalyser.ASRV20:
                    // The requested RefClock becomes a clock source plus an output flag. In
                    // selects the external source with the output off. Out selects the internal
                    // source with the output on. Disable selects the internal source with the
                    // output off.
                    var clockSource = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                    byte enableReferenceClockOut = 0;
                    switch (RefClock.Item1)
                    {
                        case TypeRefClockAnalyser.In:
                            clockSource = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_External;
                            enableReferenceClockOut = 0;
                            break;
                        case TypeRefClockAnalyser.Out:
                            clockSource = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                            enableReferenceClockOut = 1;
                            break;
                        case TypeRefClockAnalyser.Disable:
                            clockSource = htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                            enableReferenceClockOut = 0;
                            break;
                    }

                    // These defaults stand when Mode matches neither case below. They then map
                    // RefClock to Disable, and if In was requested they first trigger the
                    // missing-reference error.
                    bool isClockSource_Internal = true;
                    bool isEnableReferenceClockOut = false;
                    // Both profiles get the 10 MHz reference frequency before the mode switch, so
                    // the reference frequency is set in whichever profile the chosen mode uses.
                    ASRV.SweepProfileIn.ReferenceClockFrequency = 10_000_000.0;
                    ASRV.IQProfileIn.ReferenceClockFrequency = 10_000_000.0;
                    switch (Mode.Item1)
                    {
                        case TypeModeAnalyser.Sweeping:
                            ASRV.SweepProfileIn.ReferenceClockSource = clockSource;
                            ASRV.SweepProfileIn.EnableReferenceClockOut = enableReferenceClockOut;
                            ASRV.SweepProfileIn.ReferenceClockFrequency = 10_000_000.0;
                            // The enum is cast from a number: 1 when CenterSpan is chosen and 0
                            // otherwise. The profile receives both frequency pairs and decides
                            // from this flag which pair applies.
                            ASRV.SweepProfileIn.FreqAssignment = (htra_api.SWP_FreqAssignment_TypeDef)(FrequencyAssignment == TypeFrequencyAssignment.CenterSpan ? 1 : 0);
                            ASRV.SweepProfileIn.CenterFreq_Hz = CentralFrequency;
                            ASRV.SweepProfileIn.Span_Hz = Span;
                            ASRV.SweepProfileIn.StartFreq_Hz = StartFrequency;
                            ASRV.SweepProfileIn.StopFreq_Hz = StopFrequency;
                            ASRV.SweepProfileIn.RefLevel_dBm = RefLevel;
                            // -1 is sent as the signed byte for auto attenuation; otherwise the
                            // manual attenuator value is sent. The same convention is read back
                            // below.
                            ASRV.SweepProfileIn.Atten = (sbyte)(IsAutoAttenuator == true ? -1 : Attenuator);
                            ASRV.SweepProfileIn.RBWMode = (htra_api.RBWMode_TypeDef)(IsAutoRBW == true ? 1 : 0);
                            ASRV.SweepProfileIn.VBWMode = (htra_api.VBWMode_TypeDef)(IsAutoVBW == true ? 1 : 0);
                            ASRV.SweepProfileIn.RBW_Hz = RBW;
                            ASRV.SweepProfileIn.VBW_Hz = VBW;
                            // Trace detection is set to manual with a bypass trace detector. The
                            // per-bin Detector chosen below is therefore the only detection
                            // applied.
                            ASRV.SweepProfileIn.TraceDetectMode = htra_api.TraceDetectMode_TypeDef.TraceDetectMode_Manual;
                            ASRV.SweepProfileIn.TraceDetector = htra_api.TraceDetector_TypeDef.TraceDetector_Bypass;
                            // In this switch and in the detector, window and spur switches below,
                            // a UI choice with no case leaves the profile field at the value it
                            // already held.
                            switch (Preamplifier.Item1)
                            {
                                case TypePreamplifierAnalyser.AutoOn:
                                    ASRV.SweepProfileIn.Preamplifier = htra_api.PreamplifierState_TypeDef.AutoOn;
                                    break;
                                case TypePreamplifierAnalyser.ForcedOff:
                                    ASRV.SweepProfileIn.Preamplifier = htra_api.PreamplifierState_TypeDef.ForcedOff;
                                    break;
                            }
                            switch (Detector.Item1)
                            {
                                case TypeDetectorAnalyser.Sample:
                                    ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_Sample; break;
                                case TypeDetectorAnalyser.PosPeak:
                                    ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_PosPeak; break;
                                case TypeDetectorAnalyser.Average:
                                    ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_Average; break;
                                case TypeDetectorAnalyser.NegPeak:
                                    ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_NegPeak; break;
                                case TypeDetectorAnalyser.MaxPower:
                                    ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_MaxPower; break;
                                case TypeDetectorAnalyser.RMS:
                                    ASRV.SweepProfileIn.Detector = htra_api.Detector_TypeDef.Detector_RMS; break;
                            }
                            switch (Window.Item1)
                            {
                                case TypeWindowAnalyser.FlatTop:
                                    ASRV.SweepProfileIn.Window = htra_api.Window_TypeDef.FlatTop; break;
                                case TypeWindowAnalyser.Blackman_Nuttall:
                                    ASRV.SweepProfileIn.Window = htra_api.Window_TypeDef.Blackman_Nuttall; break;
                            }
                            
                            // Spur rejection is offered only in sweep mode; the IQ case below
                            // turns it off.
                            IsAvailableSpurRejection = true;
                            switch(SpurRejection.Item1)
                            {
                                case TypeSpurRejectionAnalyser.ByPass:
                                    ASRV.SweepProfileIn.SpurRejection = htra_api.SpurRejection_TypeDef.Bypass; break;
                                case TypeSpurRejectionAnalyser.Standard:
                                    ASRV.SweepProfileIn.SpurRejection = htra_api.SpurRejection_TypeDef.Standard; break;
                                case TypeSpurRejectionAnalyser.Enhanced:
                                    ASRV.SweepProfileIn.SpurRejection = htra_api.SpurRejection_TypeDef.Enhanced; break;
                            }

                            // The driver update runs on a pool thread so the UI thread is not
                            // blocked. The lock on lockerGetData keeps it from running at the same
                            // time as any other code that holds that lock.
                            await Task.Run(new Action(() =>
                            {
                                lock (lockerGetData)
                                {
                                    // The trace info is replaced with a fresh struct before the
                                    // out call fills it.
                                    ASRV.SweepTraceInfo = new htra_api.SWP_TraceInfo_TypeDef();
                                    ASRV.Sweep_Update(ASRV.SweepProfileIn, out ASRV.SweepProfileOut, out ASRV.SweepTraceInfo);
                                }
                            }));



                            // The clock state is read from the output profile, which holds what
                            // the device applied. The clock state can therefore differ from the
                            // request, for example when In was asked but the device stayed
                            // internal.
                            isClockSource_Internal = ASRV.SweepProfileOut.ReferenceClockSource == htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                            isEnableReferenceClockOut = ASRV.SweepProfileOut.EnableReferenceClockOut == 1;

                            // Every field comes back from the output profile, so the UI shows the
                            // values the device settled on, which can differ from those typed in.
                            // A manual attenuation also turns off auto reference level.
                            RefLevel = ASRV.SweepProfileOut.RefLevel_dBm;
                            if (ASRV.SweepProfileOut.Atten == -1)
                                IsAutoAttenuator = true;
                            else
                            {
                                IsAutoRefLevel = false;
                                IsAutoAttenuator = false;
                                Attenuator = ASRV.SweepProfileOut.Atten;
                            }
                            RBW = ASRV.SweepProfileOut.RBW_Hz;
                            IsAutoRBW = ASRV.SweepProfileOut.RBWMode == htra_api.RBWMode_TypeDef.RBW_Auto;
                            VBW = ASRV.SweepProfileOut.VBW_Hz;
                            IsAutoVBW = ASRV.SweepProfileOut.VBWMode == htra_api.VBWMode_TypeDef.VBW_EqualToRBW;
                            SweepTime = ASRV.SweepProfileIn.SweepTime;
                            CentralFrequency = ASRV.SweepProfileOut.CenterFreq_Hz;
                            Span = ASRV.SweepProfileOut.Span_Hz;
                            StartFrequency = ASRV.SweepProfileOut.StartFreq_Hz;
                            StopFrequency = ASRV.SweepProfileOut.StopFreq_Hz;
                            TraceStartFrequency = ASRV.SweepTraceInfo.StartFreq_Hz;
                            TraceBinSize = ASRV.SweepTraceInfo.TraceBinBW_Hz;
                            // A hop count is shown as progress only when the sweep has at least
                            // three hops; FullProgress is set to the hop count either way, and
                            // CurrentProgress starts at zero.
                            IsVisibleProgress = ASRV.SweepTraceInfo.TotalHops >= 3;
                            FullProgress = ASRV.SweepTraceInfo.TotalHops;
                            CurrentProgress = 0;
                            break;
                        case TypeModeAnalyser.IQStream:
                        case TypeModeAnalyser.Demodulation:
                            IsAvailableSpurRejection = false;
                            ASRV.IQProfileIn.ReferenceClockSource = clockSource;
                            ASRV.IQProfileIn.EnableReferenceClockOut = enableReferenceClockOut;
                            // IQ mode always uses center/span assignment, so only the center
                            // frequency goes into the IQ profile and the span is fixed by the
                            // decimation.
                            FrequencyAssignment = TypeFrequencyAssignment.CenterSpan;
                            if (FrequencyAssignment == TypeFrequencyAssignment.CenterSpan)
                            {
                                ASRV.IQProfileIn.CenterFreq_Hz = CentralFrequency;
                            }
                            ASRV.IQProfileIn.RefLevel_dBm = RefLevel;
                            ASRV.IQProfileIn.Atten = (sbyte)(IsAutoAttenuator == true ? -1 : Attenuator);
                            // The IQ-to-spectrum conversion always uses a bypass detector and the
                            // Blackman_Nuttall window, whatever Window is chosen in the UI.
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
                            }
                            ASRV.IQProfileIn.GainStrategy = htra_api.GainStrategy_TypeDef.HighLinearityPreferred;
                            // Decimation is taken from a 122.88 MHz base rate, within the range
                            // 128 to 4096, and then doubled, up to 4096, until sample rate divided
                            // by Resolution is at most 300 000 samples. Example: at 122.88 MHz / 128
                            // = 960 kHz and 1 Hz resolution the ratio is 960 000, so it is doubled
                            // twice to 512, giving 240 kHz.
                            int decimation = GetDecimation(ASRV.NATIVE_SAMPLE_RATE, 128, ASRV.MAX_DECIMATION, Span, out var rawSampleRate);
                            // Integer division, so the sample rate is truncated to whole hertz.
                            // Each doubling of decimation halves the sample rate and the capture
                            // length, until the length fits or decimation reaches
                            // ASRV.MAX_DECIMATION.
                            int sampleRate = ASRV.NATIVE_SAMPLE_RATE / decimation;
                            double captureLength = sampleRate / Resolution;
                            while (captureLength > 300_000.0 && decimation < ASRV.MAX_DECIMATION)
                            {
                                decimation *= 2;
                                sampleRate = ASRV.NATIVE_SAMPLE_RATE / decimation;
                                captureLength = sampleRate / Resolution;
                            }
                            ASRV.IQProfileIn.DecimateFactor = (uint)decimation;
                            // The trigger length is the final capture length truncated to whole
                            // samples, so one capture spans 1/Resolution seconds, and the bin
                            // width equals Resolution.
                            ASRV.IQProfileIn.TriggerLength = (ulong)(sampleRate / Resolution);
                            // RealSpan is the decimated sample rate computed here, and it is set
                            // before the driver call. The trace start below is therefore based on
                            // the requested rate, while SamplingRate comes from the device.
                            RealSpan = sampleRate;
                            // Runs on a pool thread under the same lock as the sweep update. It
                            // fills the IQ output profile, the stream info, the buffer sizes and
                            // the RBW ratio that later reads use.
                            await Task.Run(new Action(() =>
                            {
                                lock (lockerGetData)
                                {
                                    ASRV.IQ_Update(ASRV.IQProfileIn, ASRV.IQToSpectrumProfileIn, out ASRV.IQProfileOut,
                                        out ASRV.IQToSpectrumProfileOut, out ASRV.IQStreamInfoOut, out ASRV.SizeIQ,
                                        out ASRV.SizeIQSpectrum, out ASRV.RBWRatio);
                                }
                            }));
                            // The clock state is taken from the IQ output profile, just as in the
                            // sweep case, so that the mapping below treats both modes alike.
                            isClockSource_Internal = ASRV.IQProfileOut.ReferenceClockSource == htra_api.ReferenceClockSource_TypeDef.ReferenceClockSource_Internal;
                            isEnableReferenceClockOut = ASRV.IQProfileOut.EnableReferenceClockOut == 1;
                            // The visible span can only shrink to the decimated rate. The edges
                            // are then recomputed around the center that the device reports.
                            if (Span > RealSpan) Span = RealSpan;
                            SamplingRate = ASRV.IQStreamInfoOut.IQSampleRate;
                            CentralFrequency = ASRV.IQProfileOut.CenterFreq_Hz;
                            StartFrequency = CentralFrequency - Span / 2;
                            StopFrequency = CentralFrequency + Span / 2;
                            // The trace covers the whole decimated band, half of RealSpan on each
                            // side of the center, while StartFrequency and StopFrequency describe
                            // only the visible span.
                            TraceStartFrequency = CentralFrequency - RealSpan / 2;
                            TraceBinSize = Resolution;

                            break;
                    }
                    // When In was requested but the device reports an internal source, the error
                    // box is shown; RefNotFound sets RefClock to Disable, and the mapping below
                    // then overwrites RefClock again.
                    if (RefClock.Item1 == TypeRefClockAnalyser.In && isClockSource_Internal) await RefNotFound();

                    // The device state is mapped back to RefClock. Internal with output on gives
                    // Out. Internal with output off gives Disable. External with output off gives
                    // In. External with output on gives Disable.
                    if (isClockSource_Internal && isEnableReferenceClockOut) RefClock = TupleRefClockAnalyser.Out;
                    else if (isClockSource_Internal && !isEnableReferenceClockOut) RefClock = TupleRefClockAnalyser.Disable;
                    else if (!isClockSource_Internal && !isEnableReferenceClockOut) RefClock = TupleRefClockAnalyser.In;
                    else RefClock = TupleRefClockAnalyser.Disable;

                    break;
                // These three models share the sa_api path. The first clamp uses the range in
                // force before this call; for PARNAS_EHO_12E the range can change below, and the
                // clamp is then repeated.
                case TypeAnalyser.PARNAS_EHO_12E:
                case TypeAnalyser.SA124B:
                case TypeAnalyser.SA44B:
                    if (FrequencyAssignment == TypeFrequencyAssignment.CenterSpan)
                    {
                        StartFrequency = CentralFrequency - Span / 2;
                        StopFrequency = CentralFrequency + Span / 2;
                        if (StartFrequency < FrequencyMinimum)
                        {
                            StartFrequency = FrequencyMinimum;
                            if (StopFrequency < StartFrequency) StopFrequency = StartFrequency + SpanMinimum;
                        }
                        if (StopFrequency > FrequencyMaximum)
                        {
                            StopFrequency = FrequencyMaximum;
                            if (StopFrequency < StartFrequency) StartFrequency = StopFrequency - SpanMinimum;
                        }
                        CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2;
                        Span = StopFrequency - StartFrequency;
                    }
                    else
                    {
                        if (StartFrequency < FrequencyMinimum) StartFrequency = FrequencyMinimum;
                        if (StopFrequency > FrequencyMaximum) StopFrequency = FrequencyMaximum;
                        CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2;
                        Span = StopFrequency - StartFrequency;
                    }
                    // SpanMaximum is the width of the range that applies at this point, before any
                    // PARNAS_EHO_12E range change below.
                    SpanMaximum = FrequencyMaximum - FrequencyMinimum;
                    if (Type == TypeAnalyser.PARNAS_EHO_12E)
                    {
                        // In auto mode the output is chosen by comparing CentralFrequency with
                        // FrequencyVCHOToVCHNParnasEHO: above it VCHO is used, and at or below it
                        // VCHN_VCHP. The range becomes SA44_MIN_FREQ to SA124_MAX_FREQ, and only 0
                        // and 10 dB attenuation are offered.
                        if (IsAutoSelectionOutParnasEHO)
                        {
                            if (CentralFrequency > FrequencyVCHOToVCHNParnasEHO) 
                                OutParnasEHO = TupleOutParnasEHO.VCHO;
                            else OutParnasEHO = TupleOutParnasEHO.VCHN_VCHP;
                            FrequencyMinimum = sa_api.SA44_MIN_FREQ;
                            FrequencyMaximum = sa_api.SA124_MAX_FREQ;
                            AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>> {
                                TupleAttenuatorAnalyser._0dB,
                                TupleAttenuatorAnalyser._10dB
                            };
                        }
                        else
                        {
                            // In manual mode OutParnasEHO carries the analyser type behind the
                            // chosen output, so the range and the attenuation list follow that
                            // model.
                            switch (OutParnasEHO.Item1)
                            {
                                case TypeAnalyser.SA124B:

                                    FrequencyMinimum = sa_api.SA124_MIN_FREQ;
                                    FrequencyMaximum = sa_api.SA124_MAX_FREQ;
                                    AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>> {
                                        TupleAttenuatorAnalyser._0dB,
                                        TupleAttenuatorAnalyser._10dB,
                                        TupleAttenuatorAnalyser._20dB,
                                        TupleAttenuatorAnalyser._30dB
                                    };
                                    break;
                                case TypeAnalyser.SA44B:
                                    FrequencyMinimum = sa_api.SA44_MIN_FREQ;
                                    FrequencyMaximum = sa_api.SA44_MAX_FREQ;
                                    AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>> {
                                        TupleAttenuatorAnalyser._0dB,
                                        TupleAttenuatorAnalyser._5dB,
                                        TupleAttenuatorAnalyser._10dB,
                                        TupleAttenuatorAnalyser._15dB
                                    };
                                    break;
                            }
                            // If the current attenuator choice is not in the list just built, it
                            // falls back to the first entry. Example: 20 dB chosen for SA124B,
                            // then a switch to SA44B, whose list has no 20 dB, gives 0 dB.
                            bool isInList = false;
                            foreach(var att in AttenuatorList)
                            {
                                if(att.Item1 == AttenuatorFromList.Item1)
                                {
                                    isInList = true; break;
                                }
                            }
                            if (!isInList) AttenuatorFromList = AttenuatorList[0];
                        }

                        // The device handle follows the output's analyser type, so all sa_api
                        // calls below go to the instrument behind that output. Any other output
                        // leaves sh_handle unchanged.
                        switch(OutParnasEHO.Item1)
                        {
                            case TypeAnalyser.SA124B:
                                sh_handle = sh_handle_124;
                                break;
                            case TypeAnalyser.SA44B:
                                sh_handle = sh_handle_44;
                                break;
                        }
                    }

                    // Without a handle no device call is made, and control goes on to the common
                    // tail with the values clamped above.
                    if (sh_handle != null)
                    {
                        int id_sh = (int)sh_handle;
                        // The second clamp is needed because the PARNAS_EHO_12E block may have
                        // narrowed FrequencyMinimum and FrequencyMaximum after the first clamp.
                        if (FrequencyAssignment == TypeFrequencyAssignment.CenterSpan)
                        {
                            StartFrequency = CentralFrequency - Span / 2;
                            StopFrequency = CentralFrequency + Span / 2;
                            if (StartFrequency < FrequencyMinimum)
                            {
                                StartFrequency = FrequencyMinimum;
                                if (StopFrequency < StartFrequency) StopFrequency = StartFrequency + SpanMinimum;
                            }
                            if (StopFrequency > FrequencyMaximum)
                            {
                                StopFrequency = FrequencyMaximum;
                                if (StopFrequency < StartFrequency) StartFrequency = StopFrequency - SpanMinimum;
                            }
                            CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2;
                            Span = StopFrequency - StartFrequency;
                        }
                        else
                        {
                            if (StartFrequency < FrequencyMinimum) StartFrequency = FrequencyMinimum;
                            if (StopFrequency > FrequencyMaximum) StopFrequency = FrequencyMaximum;
                            CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2;
                            Span = StopFrequency - StartFrequency;
                        }
                        // RBW and VBW are capped at 250 kHz. The lower limit is raised to 6.5 kHz
                        // for wide or low-starting sweeps. Example: a 300 kHz span from 10 MHz or
                        // a 150 MHz span anywhere gets 6.5 kHz, while a 300 kHz span from 20 MHz
                        // keeps SA_MIN_RBW.
                        RBWMaximum = 250_000.0;
                        VBWMaximum = 250_000.0; 
                        if (Span >= 100_000_000.0 || Span > 200_000.0 && StartFrequency < 16_000_000.0)
                        {
                            VBWMinimum = 6_500.0; RBWMinimum = 6_500.0; 
                        }
                        else 
                        { 
                            RBWMinimum = sa_api.SA_MIN_RBW; VBWMinimum = sa_api.SA_MIN_RBW; 
                        }

                        // A manual attenuation becomes a step index 0 to 3. For SA124B the steps
                        // are 0, 10, 20 and 30 dB; for SA44B they are 0, 5, 10 and 15 dB. Auto
                        // attenuation, or a choice outside the model's list, keeps SA_AUTO_ATTEN.
                        int attenuator = sa_api.SA_AUTO_ATTEN;
                        if (IsAutoAttenuator == false)
                        {
                            if ((this.Type == TypeAnalyser.PARNAS_EHO_12E && OutParnasEHO.Item1 == TypeAnalyser.SA124B) || Type == TypeAnalyser.SA124B)
                            {
                                switch (AttenuatorFromList.Item1)
                                {
                                    case TypeAttenuatorAnalyser._0dB:
                                        attenuator = 0; break;
                                    case TypeAttenuatorAnalyser._10dB:
                                        attenuator = 1; break;
                                    case TypeAttenuatorAnalyser._20dB:
                                        attenuator = 2; break;
                                    case TypeAttenuatorAnalyser._30dB:
                                        attenuator = 3; break;
                                }
                            }
                            else if ((this.Type == TypeAnalyser.PARNAS_EHO_12E && OutParnasEHO.Item1 == TypeAnalyser.SA44B) || Type == TypeAnalyser.SA44B)
                            {
                                switch (AttenuatorFromList.Item1)
                                {
                                    case TypeAttenuatorAnalyser._0dB:
                                        attenuator = 0; break;
                                    case TypeAttenuatorAnalyser._5dB:
                                        attenuator = 1; break;
                                    case TypeAttenuatorAnalyser._10dB:
                                        attenuator = 2; break;
                                    case TypeAttenuatorAnalyser._15dB:
                                        attenuator = 3; break;
                                }
                            }
                        }
                        // The gain choice becomes an index: 16 dB attenuation gives 0, mid range
                        // gives 1, and 12 dB digital gain gives 2. Auto gain, or another choice,
                        // keeps SA_AUTO_GAIN.
                        int gainMode = sa_api.SA_AUTO_GAIN;
                        if (IsAutoGain == false)
                        {
                            switch (Gain.Item1)
                            {
                                case TypeGainAnalyser._16_dB_Attenuation:
                                    gainMode = 0; break;
                                case TypeGainAnalyser.Mid_Range:
                                    gainMode = 1; break;
                                case TypeGainAnalyser._12_dB_Digital_Gain:
                                    gainMode = 2; break;
                            }
                        }

                        // The timebase is set before the mode configuration, so it applies to both
                        // the sweep and the IQ start below.
                        switch (RefClock.Item1)
                        {
                            case TypeRefClockAnalyser.In:
                                sa_api.saSetTimebase(id_sh, sa_api.SA_REF_EXTERNAL_IN); break;
                            case TypeRefClockAnalyser.Out:
                                sa_api.saSetTimebase(id_sh, sa_api.SA_REF_INTERNAL_OUT); break;
                            case TypeRefClockAnalyser.Disable:
                                sa_api.saSetTimebase(id_sh, sa_api.SA_REF_UNUSED); break;
                        }
                        switch (Mode.Item1)
                        {
                            case TypeModeAnalyser.Sweeping:
                                sa_api.saConfigCenterSpan(id_sh, CentralFrequency, Span);
                                sa_api.saConfigLevel(id_sh, RefLevel);
                                if (IsAutoRBW == true)
                                {

                                    // PARNAS_EHO_12E asks for the auto RBW as an SA124B, whichever
                                    // output is selected.
                                    RBW = SignalHound.GetRBWAuto(CentralFrequency, Span,
                                        Type == TypeAnalyser.PARNAS_EHO_12E ? TypeAnalyser.SA124B
                                        : Type);
                                }
                                // RBW and VBW are clamped into the limits chosen above. This
                                // applies even when auto RBW is on.
                                if (RBW > RBWMaximum) RBW = RBWMaximum; if (RBW < RBWMinimum) RBW = RBWMinimum;
                                if (VBW > VBWMaximum) VBW = VBWMaximum; if (VBW < VBWMinimum) VBW = VBWMinimum;
                                // Above 100 kHz, RBW snaps to 100 kHz or 250 kHz, whichever is
                                // nearer; a tie goes to 250 kHz. Example: 150 kHz gives 100 kHz,
                                // and 200 kHz gives 250 kHz.
                                if (RBW > 100000)
                                {
                                    RBW = RBW - 100000 < 250000 - RBW ? 100000 : 250000;
                                }
                                // VBW is copied after the RBW snap, so with auto VBW on the two
                                // are equal even when RBW was moved.
                                if (IsAutoVBW == true) VBW = RBW;
                                IsAvailableSpurRejection = true;
                                // Spur rejection is turned on only by the Enable choice; any other
                                // choice sends false.
                                sa_api.saConfigSweepCoupling(id_sh, RBW, VBW,
                                    SpurRejection.Item1 == TypeSpurRejectionAnalyser.Enable ? true : false);
                                // Only FlatTop and Gaussian_CISPR send a shape, so with any other
                                // window the device keeps its previous shape.
                                switch (Window.Item1)
                                {
                                    case TypeWindowAnalyser.FlatTop:
                                        sa_api.saConfigRBWShape(id_sh, sa_api.SA_RBW_SHAPE_FLATTOP); break;
                                    case TypeWindowAnalyser.Gaussian_CISPR:
                                        sa_api.saConfigRBWShape(id_sh, sa_api.SA_RBW_SHAPE_CISPR); break;
                                }
                                // RMS always uses log scale. Other detectors use log scale for dBm
                                // and dBmV and linear scale for V, mV, µV and W. A unit not listed
                                // leaves the value 0.
                                int log_linear = 0;
                                if (Detector.Item1 != TypeDetectorAnalyser.RMS)
                                {

                                    switch (UnitMeasure.Item1)
                                    {
                                        case TypeUnitMeasure.dBm: log_linear = sa_api.SA_LOG_SCALE; break;
                                        case TypeUnitMeasure.dBmV: log_linear = sa_api.SA_LOG_SCALE; break;
                                        case TypeUnitMeasure.V: log_linear = sa_api.SA_LIN_SCALE; break;
                                        case TypeUnitMeasure.mV: log_linear = sa_api.SA_LIN_SCALE; break;
                                        case TypeUnitMeasure.uV: log_linear = sa_api.SA_LIN_SCALE; break;
                                        case TypeUnitMeasure.W: log_linear = sa_api.SA_LIN_SCALE; break;
                                    }
                                }
                                else
                                {
                                    log_linear = sa_api.SA_LOG_SCALE;
                                }
                                

                                // Sample, Average and RMS share the average acquisition through
                                // case fall-through, and both peak detectors use min/max. Any
                                // other detector makes no acquisition call.
                                switch (Detector.Item1)
                                {
                                    case TypeDetectorAnalyser.Sample:

                                    case TypeDetectorAnalyser.Average:
                                    case TypeDetectorAnalyser.RMS:
                                        sa_api.saConfigAcquisition(id_sh, sa_api.SA_AVERAGE, log_linear);
                                        break;
                                    case TypeDetectorAnalyser.PosPeak:
                                    case TypeDetectorAnalyser.NegPeak:
                                        sa_api.saConfigAcquisition(id_sh, sa_api.SA_MIN_MAX, log_linear); break;
                                }
                                // The preamp flag follows the user's choice only when Type is
                                // SA44B. Every other model here, PARNAS_EHO_12E with an SA44B
                                // output included, passes true.
                                sa_api.saConfigGainAtten(id_sh, attenuator, gainMode, Type == TypeAnalyser.SA44B ? Preamplifier.Item1 == TypePreamplifierAnalyser.On : true);
                                // The sweep info is queried after saInitiate, once the
                                // configuration above has been applied. It gives the trace length,
                                // the start and the bin width used for drawing and for
                                // FullProgress.
                                sa_api.saInitiate(id_sh, sa_api.SA_SWEEPING, 0);
                                int sweepLength = 0;
                                double traceStart = 0, traceBin = 0;
                                sa_api.saQuerySweepInfo(id_sh, ref sweepLength, ref traceStart, ref traceBin);
                                TraceBinSize = traceBin;
                                TraceStartFrequency = traceStart;

                                // The edges are rebuilt from the center and span that were sent,
                                // after both were clamped.
                                StartFrequency = CentralFrequency - Span / 2;
                                StopFrequency = CentralFrequency + Span / 2;
                                FullProgress = sweepLength;

                                break;
                            case TypeModeAnalyser.IQStream:
                            case TypeModeAnalyser.Demodulation:
                                IsAvailableSpurRejection = false;
                                // The decimation comes from the sa_api IQ base rate within 1 to
                                // SA_MAX_IQ_DECIMATION. The visible span is then limited first by
                                // the decimated rate and then by the model's maximum bandwidth for
                                // that decimation.
                                int decimation = GetDecimation(sa_api.SA_IQ_SAMPLE_RATE, 1, sa_api.SA_MAX_IQ_DECIMATION, Span, out var rawSampleRate);
                                SamplingRate = rawSampleRate;
                                RealSpan = SamplingRate;
                                if(RealSpan < Span) Span = RealSpan;
                                if ((Type == TypeAnalyser.PARNAS_EHO_12E && OutParnasEHO.Item1 == TypeAnalyser.SA124B) || Type == TypeAnalyser.SA124B)
                                {
                                    double maximumBandwidth = SignalHound.GetMaximumBandwidth(decimation, TypeAnalyser.SA124B);
                                    if (Span > maximumBandwidth) Span = maximumBandwidth;
                                }
                                else if ((Type == TypeAnalyser.PARNAS_EHO_12E && OutParnasEHO.Item1 == TypeAnalyser.SA44B) || Type == TypeAnalyser.SA44B)
                                {
                                    double maximumBandwidth = SignalHound.GetMaximumBandwidth(decimation, TypeAnalyser.SA44B);
                                    if (Span > maximumBandwidth) Span = maximumBandwidth;
                                }
                                // RealSpan is rounded to a whole multiple of Resolution, so the
                                // trace holds a whole number of bins. Example: 250 000.4 at a
                                // resolution of 10 gives 250 000.
                                RealSpan = Math.Round(RealSpan / Resolution) * Resolution;
                                sa_api.saConfigCenterSpan(id_sh, CentralFrequency, Span);
                                sa_api.saConfigLevel(id_sh, RefLevel);
                                sa_api.saConfigGainAtten(id_sh, attenuator, gainMode, Type == TypeAnalyser.SA44B ? Preamplifier.Item1 == TypePreamplifierAnalyser.On : true); 
                                // The IQ bandwidth sent to the device is the clipped Span, while
                                // the trace start below uses the rounded RealSpan.
                                sa_api.saConfigIQ(id_sh, decimation, Span);
                                sa_api.saInitiate(id_sh, sa_api.SA_IQ, 0);
                                StartFrequency = CentralFrequency - Span / 2;
                                StopFrequency = CentralFrequency + Span / 2;

                                TraceStartFrequency = CentralFrequency - RealSpan / 2;
                                TraceBinSize = Resolution;


                                break;
                        }
                    }

                    break;
                case TypeAnalyser.BB60C:
                    // The BB60C branch does no range clamp of its own. Only the sweep case below
                    // shifts the center, and the IQ case limits the span.
                    if (sh_handle != null)
                    {
                        int id_sh = (int)sh_handle;
                        switch (RefClock.Item1)
                        {
                            case TypeRefClockAnalyser.In:
                                bb_api.bbSetTgReference(id_sh, bb_api.TG_REF_EXTERNAL_IN); break;
                            case TypeRefClockAnalyser.Out:
                                bb_api.bbSetTgReference(id_sh, bb_api.TG_REF_INTERNAL_OUT); break;
                            case TypeRefClockAnalyser.Disable:
                                bb_api.bbSetTgReference(id_sh, bb_api.TG_REF_UNUSED); break;
                        }
                        // Attenuation steps of 0, 10, 20 and 30 dB map to indexes 0 to 3, and gain
                        // steps of 0, 5, 30 and 35 dB map to indexes 0 to 3. Auto, or an unlisted
                        // choice, keeps the BB_AUTO value.
                        int attenuator = bb_api.BB_AUTO_ATTEN;
                        if (IsAutoAttenuator == false)
                        {
                            switch (AttenuatorFromList.Item1)
                            {
                                case TypeAttenuatorAnalyser._0dB:
                                    attenuator = 0; break;
                                case TypeAttenuatorAnalyser._10dB:
                                    attenuator = 1; break;
                                case TypeAttenuatorAnalyser._20dB:
                                    attenuator = 2; break;
                                case TypeAttenuatorAnalyser._30dB:
                                    attenuator = 3; break;
                            }
                        }
                        int gain = bb_api.BB_AUTO_GAIN;
                        if (IsAutoGain == false)
                        {
                            switch (Gain.Item1)
                            {
                                case TypeGainAnalyser._0dB:
                                    gain = 0; break;
                                case TypeGainAnalyser._5dB:
                                    gain = 1; break;
                                case TypeGainAnalyser._30dB:
                                    gain = 2; break;
                                case TypeGainAnalyser._35dB:
                                    gain = 3; break;
                            }
                        }

                        switch (Mode.Item1)
                        {
                            case TypeModeAnalyser.Sweeping:
                                // The center is moved up just enough to keep the lower edge in
                                // range while the span stays the same. Example: minimum 10, center
                                // 100 and span 500 give a start of -150, so the center becomes 10
                                // + 250 = 260. The upper edge is not checked.
                                if (CentralFrequency - Span / 2 < FrequencyMinimum)
                                    CentralFrequency = FrequencyMinimum + Span / 2;
                                bb_api.bbConfigureCenterSpan(id_sh, CentralFrequency, Span);
                                bb_api.bbConfigureRefLevel(id_sh, RefLevel);
                                bb_api.bbConfigureGainAtten(id_sh, gain, attenuator);
                                // Nuttall is the default shape. Any window without a case, such as
                                // Blackman_Nuttall, therefore sweeps with Nuttall.
                                var rbw_shape = bb_api.BB_RBW_SHAPE_NUTTALL;
                                switch (Window.Item1)
                                {
                                    case TypeWindowAnalyser.Nuttall:
                                        rbw_shape = bb_api.BB_RBW_SHAPE_NUTTALL; break;
                                    case TypeWindowAnalyser.FlatTop:
                                        rbw_shape = bb_api.BB_RBW_SHAPE_FLATTOP; break;
                                    case TypeWindowAnalyser.Gaussian_CISPR:
                                        rbw_shape = bb_api.BB_RBW_SHAPE_CISPR; break;


                                }
                                // Spur rejection is off unless Enable is chosen; ByPass and any
                                // unlisted choice keep BB_NO_SPUR_REJECT.
                                var enableSpur = bb_api.BB_NO_SPUR_REJECT;
                                switch (SpurRejection.Item1)
                                {
                                    case TypeSpurRejectionAnalyser.ByPass:
                                        enableSpur = bb_api.BB_NO_SPUR_REJECT; break;
                                    case TypeSpurRejectionAnalyser.Enable:
                                        enableSpur = bb_api.BB_SPUR_REJECT; break;
                                }
                                if (IsAutoRBW == true)
                                {

                                    RBW = SignalHound.GetRBWAuto(CentralFrequency, Span, Type);
                                }
                                if (IsAutoVBW == true) VBW = RBW;
                                IsAvailableSpurRejection = true;


                                bb_api.bbConfigureSweepCoupling(id_sh, RBW, VBW, 0.001, rbw_shape, enableSpur);
                                uint log_linear = 0;
                                
                                // The scale rule is the same as in the sa_api sweep: RMS always
                                // uses log scale, dB units use log scale, and voltage and power
                                // units use linear scale.
                                if (Detector.Item1 != TypeDetectorAnalyser.RMS)
                                {
                                    switch (UnitMeasure.Item1)
                                    {
                                        case TypeUnitMeasure.dBm: log_linear = bb_api.BB_LOG_SCALE; break;
                                        case TypeUnitMeasure.dBmV: log_linear = bb_api.BB_LOG_SCALE; break;
                                        case TypeUnitMeasure.V: log_linear = bb_api.BB_LIN_SCALE; break;
                                        case TypeUnitMeasure.mV: log_linear = bb_api.BB_LIN_SCALE; break;
                                        case TypeUnitMeasure.uV: log_linear = bb_api.BB_LIN_SCALE; break;
                                        case TypeUnitMeasure.W: log_linear = bb_api.BB_LIN_SCALE; break;
                                    }
                                }
                                else
                                {
                                    log_linear = bb_api.BB_LOG_SCALE;
                                }


                                // Unlike the sa_api path, Sample has no case here, so choosing it
                                // makes no acquisition call and leaves the device's previous
                                // acquisition setting.
                                switch (Detector.Item1)
                                {
                                    case TypeDetectorAnalyser.Average:
                                    case TypeDetectorAnalyser.RMS:
                                        bb_api.bbConfigureAcquisition(id_sh, bb_api.BB_AVERAGE, log_linear); break;
                                    case TypeDetectorAnalyser.PosPeak:
                                    case TypeDetectorAnalyser.NegPeak:
                                        bb_api.bbConfigureAcquisition(id_sh, bb_api.BB_MIN_AND_MAX, log_linear); break;
                                }
                                bb_api.bbInitiate(id_sh, bb_api.BB_SWEEPING, 0);
                                uint sweepLength = 0;
                                double traceStart = 0, traceBin = 0;
                                // bbQueryTraceInfo takes the bin width before the start frequency,
                                // in the reverse order of saQuerySweepInfo above. The ref
                                // arguments are ordered to match.
                                bb_api.bbQueryTraceInfo(id_sh, ref sweepLength, ref traceBin, ref traceStart);
                                TraceBinSize = traceBin;
                                TraceStartFrequency = traceStart;
                                StartFrequency = CentralFrequency - Span / 2;
                                StopFrequency = CentralFrequency + Span / 2;
                                break;
                            case TypeModeAnalyser.IQStream:
                            case TypeModeAnalyser.Demodulation:
                                IsAvailableSpurRejection = false;
                                // The same decimation and span limiting as the sa_api IQ path,
                                // with the BB decimation range and the BB model's maximum
                                // bandwidth; RealSpan is not rounded here.
                                int decimation = GetDecimation(bb_api.BB_IQ_SAMPLE_RATE, bb_api.BB_MIN_DECIMATION, bb_api.BB_MAX_DECIMATION, Span, out var rawSampleRate);
                                SamplingRate = rawSampleRate;
                                RealSpan =SamplingRate;
                                if (RealSpan < Span) Span = RealSpan;
                                double maximumBandwidth = SignalHound.GetMaximumBandwidth(decimation, Type);
                                if (Span > maximumBandwidth) Span = maximumBandwidth;
                                bb_api.bbConfigureCenterSpan(id_sh, CentralFrequency, Span);
                                bb_api.bbConfigureRefLevel(id_sh, RefLevel);
                                bb_api.bbConfigureGainAtten(id_sh, gain, attenuator);
                                bb_api.bbConfigureIQ(id_sh, decimation, Span);
                                // Streaming starts in IQ mode, after the center, level, gain and
                                // IQ settings have been configured.
                                bb_api.bbInitiate(id_sh, bb_api.BB_STREAMING, bb_api.BB_STREAM_IQ);
                                StartFrequency = CentralFrequency - Span / 2;
                                StopFrequency = CentralFrequency + Span / 2;

                                TraceStartFrequency = CentralFrequency - RealSpan / 2;
                                TraceBinSize = Resolution;

                                break;
                        }
                    }
                    break;
                case TypeAnalyser.SM200B:
                    // SM200B does no range clamp in this method. The chosen frequency pair is sent
                    // as it is, and the other pair is derived locally.
                    if (sh_handle != null)
                    {
                        int id_sh = (int)sh_handle;
                        switch (Mode.Item1)
                        {
                            case TypeModeAnalyser.Sweeping:
                                IsAvailableSpurRejection = true;
                                if (FrequencyAssignment == TypeFrequencyAssignment.StartStop)
                                {
                                    sm_api.smSetSweepStartStop(id_sh, StartFrequency, StopFrequency);
                                    Span = StopFrequency - StartFrequency; CentralFrequency = StartFrequency + Span / 2;
                                }
                                else
                                {
                                    sm_api.smSetSweepCenterSpan(id_sh, CentralFrequency, Span);
                                    StartFrequency = CentralFrequency - Span / 2; StopFrequency = CentralFrequency + Span / 2;
                                }
                                sm_api.smSetRefLevel(id_sh, RefLevel);
                                // The manual attenuation goes in 5 dB steps from 0 to 30 dB, as
                                // indexes 0 to 6. An unlisted choice makes no call, while auto
                                // sends SM_AUTO_ATTEN.
                                if (IsAutoAttenuator == false)
                                {
                                    switch (AttenuatorFromList.Item1)
                                    {
                                        case TypeAttenuatorAnalyser._0dB:
                                            sm_api.smSetAttenuator(id_sh, 0); break;
                                        case TypeAttenuatorAnalyser._5dB:
                                            sm_api.smSetAttenuator(id_sh, 1); break;
                                        case TypeAttenuatorAnalyser._10dB:
                                            sm_api.smSetAttenuator(id_sh, 2); break;
                                        case TypeAttenuatorAnalyser._15dB:
                                            sm_api.smSetAttenuator(id_sh, 3); break;
                                        case TypeAttenuatorAnalyser._20dB:
                                            sm_api.smSetAttenuator(id_sh, 4); break;
                                        case TypeAttenuatorAnalyser._25dB:
                                            sm_api.smSetAttenuator(id_sh, 5); break;
                                        case TypeAttenuatorAnalyser._30dB:
                                            sm_api.smSetAttenuator(id_sh, 6); break;
                                    }
                                }
                                else
                                    sm_api.smSetAttenuator(id_sh, sm_api.SM_AUTO_ATTEN);

                                if (IsAutoRBW == true)
                                {
                                    RBW = SignalHound.GetRBWAuto(CentralFrequency, Span, Type);
                                }
                                if (IsAutoVBW == true) VBW = RBW;

                                sm_api.smSetSweepCoupling(id_sh, RBW, VBW, 0.001);

                                // FlatTop, Nuttall and Gaussian_CISPR each select a window. Any
                                // other choice sends nothing and leaves the previous window.
                                switch (Window.Item1)
                                {
                                    case TypeWindowAnalyser.FlatTop:
                                        sm_api.smSetSweepWindow(id_sh, SmWindowType.smWindowFlatTop); break;
                                    case TypeWindowAnalyser.Nuttall:
                                        sm_api.smSetSweepWindow(id_sh, SmWindowType.smWindowNutall); break;

                                    case TypeWindowAnalyser.Gaussian_CISPR:
                                        sm_api.smSetSweepWindow(id_sh, SmWindowType.smWindowGaussian6dB); break;


                                }
                                

                                // Average and RMS share the average detector, and both peak
                                // detectors share min/max. Video units are power in both cases;
                                // other detectors send nothing.
                                switch (Detector.Item1)
                                {
                                    case TypeDetectorAnalyser.Average:
                                    case TypeDetectorAnalyser.RMS:
                                        sm_api.smSetSweepDetector(id_sh, SmDetector.smDetectorAverage, SmVideoUnits.smVideoPower); break;
                                    case TypeDetectorAnalyser.PosPeak:
                                    case TypeDetectorAnalyser.NegPeak:
                                        sm_api.smSetSweepDetector(id_sh, SmDetector.smDetectorMinMax, SmVideoUnits.smVideoPower); break;
                                }
                                // The scale follows the same rule as the other sweep paths: RMS
                                // always uses log scale, and the other detectors use log or linear
                                // scale depending on the unit.
                                if (Detector.Item1 != TypeDetectorAnalyser.RMS)
                                {

                                    switch (UnitMeasure.Item1)
                                    {
                                        case TypeUnitMeasure.dBm: sm_api.smSetSweepScale(id_sh, SmScale.smScaleLog); break;
                                        case TypeUnitMeasure.dBmV: sm_api.smSetSweepScale(id_sh, SmScale.smScaleLog); break;
                                        case TypeUnitMeasure.V: sm_api.smSetSweepScale(id_sh, SmScale.smScaleLin); break;
                                        case TypeUnitMeasure.mV: sm_api.smSetSweepScale(id_sh, SmScale.smScaleLin); break;
                                        case TypeUnitMeasure.uV: sm_api.smSetSweepScale(id_sh, SmScale.smScaleLin); break;
                                        case TypeUnitMeasure.W: sm_api.smSetSweepScale(id_sh, SmScale.smScaleLin); break;
                                    }
                                }
                                else
                                {
                                    sm_api.smSetSweepScale(id_sh, SmScale.smScaleLog);
                                }
                                // The configuration takes effect with smConfigure. The sweep
                                // parameters are read back only after that call, and only the
                                // trace start and bin width are kept.
                                sm_api.smSetSweepSpurReject(id_sh, SpurRejection.Item1 == TypeSpurRejectionAnalyser.Enable ? SmBool.smTrue : SmBool.smFalse);
                                sm_api.smConfigure(id_sh, SmMode.smModeSweeping);
                                double start_freq = 0, stop_freq = 0, tbin = 0, tstart = 0; int trace_len = 0;
                                sm_api.smGetSweepParameters(id_sh, ref start_freq, ref stop_freq, ref tstart, ref tbin, ref trace_len);

                                TraceBinSize = tbin;
                                TraceStartFrequency = tstart;
                                break;
                            case TypeModeAnalyser.IQStream:
                            case TypeModeAnalyser.Demodulation:
                                IsAvailableSpurRejection = false;
                                // The decimation comes from the SM native rate within 1 to
                                // SM_MAX_IQ_DECIMATION, and the visible span is clipped to the
                                // decimated rate and to the model's maximum bandwidth.
                                int decimation = GetDecimation(SM.SM_SAMPLE_RATE_NATIVE, 1, sm_api.SM_MAX_IQ_DECIMATION, Span, out var rawSampleRate);
                                sm_api.smSetIQCenterFreq(id_sh, CentralFrequency);



                                SamplingRate = rawSampleRate;
                               
                                RealSpan = SamplingRate;
                                if (RealSpan < Span)  Span = RealSpan;
                                if (RealSpan < Span) Span = RealSpan;
                                double  maximumBandwidth = SignalHound.GetMaximumBandwidth(decimation, Type);
                                if (Span > maximumBandwidth) Span = maximumBandwidth;
                                sm_api.smSetIQSampleRate(id_sh, decimation);
                                // The device gets the full maximum bandwidth for this decimation,
                                // not the clipped Span, so the filter can be wider than the
                                // visible band.
                                sm_api.smSetIQBandwidth(id_sh, SmBool.smFalse, maximumBandwidth);
                                sm_api.smConfigure(id_sh, SmMode.smModeIQStreaming);

                                StartFrequency = CentralFrequency - Span / 2;
                                StopFrequency = CentralFrequency + Span / 2;

                                TraceStartFrequency = CentralFrequency - RealSpan / 2;
                                TraceBinSize = Resolution;

                                break;

                        }
                    }
                    break;
            }
          


            // Both IQ modes share this progress display, whatever device was configured.
            if (Mode.Item1 == TypeModeAnalyser.IQStream || Mode.Item1 == TypeModeAnalyser.Demodulation)
            {
                CurrentProgress = 0;
                // Above 0.5 Hz resolution no progress is shown. At 0.5 or finer, FullProgress is
                // 10/Resolution ticks of 100 ms, which is 1/Resolution seconds, the length of one
                // capture. Example: Resolution 0.1 gives 100 ticks over 10 s.
                if (Resolution > 0.5)
                {
                    IsVisibleProgress = false;
                }
                else
                {
                    IsVisibleProgress = true;
                    FullProgress = 10.0 / Resolution;
                    // A new timer replaces the field on each such update. The one from the
                    // previous update was stopped at the start of this method.
                    timer = new DispatcherTimer();
                    timer.Interval = new TimeSpan(0, 0, 0, 0, 100);

                    timer.Tick += (sender, args) =>
                    {
                        // The tick advances the counter only while the progress bar is visible.
                        if (IsVisibleProgress) CurrentProgress += 1;
                    };
                    timer.Start();
                }
            }


            // Averaging restarts from zero after every parameter change. It is active only when
            // enabled and when MaximumCountAveraging is not zero.
            CountAveraging = 0;
            if (IsEnableAveraging == true
                && MaximumCountAveraging != CountAveraging) IsAveraging = true;
            else IsAveraging = false;


            IsEnabledUpdate = true;
            // The update flag is cleared only after a full pass. Early returns leave it set, so
            // the update is tried again.
            isNeedUpdate = false;
            ParametersUpdated?.Invoke();
        }

    }
}

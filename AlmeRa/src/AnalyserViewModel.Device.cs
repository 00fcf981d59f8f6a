/*
 * Runs the analyser's acquisition loop and sets up each analyser model. StartAsync calls
 * GetDataAsync over and over until StopAsync clears isRun. StopAsync first cancels a read that is
 * under way and waits for GetDataAsync's stopped() to signal cancelReadWaitHandler. It then waits
 * for StartAsync to signal waitHandler once its loop has ended. Update only raises isNeedUpdate,
 * and the next GetDataAsync pass acts on it by calling UpdateParametersAsync. The constructor
 * stores the device handles and, by analyser type, fills in default values, allowed ranges and
 * option lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AlmeRa.SpectrumAnalyzerSimulator;
namespace AlmeRa;

public partial class AnalyserViewModel : ObservableObject
{
    #region methods



    /// <summary>
    /// Stops acquisition with two waits and then rearms the shared handles for a later StartAsync.
    /// Each wait runs inside Task.Run because WaitOne blocks its thread, so only a pool thread
    /// blocks while the loop winds down.
    /// </summary>
    public async Task StopAsync()
    {
        // GetDataAsync sets isGettingData just before its device reads and clears it at the end of
        // a pass or in stopped(). When it is false, no read is pending, so there is no stopped()
        // signal to wait for.
        if (isGettingData)
        {
            // A token that an earlier StopAsync already cancelled is not cancelled again, and this
            // call then does not wait on the read handle.
            if (!cancelReadToken.IsCancellationRequested)
            {
                // GetDataAsync checks the token before its reads and again at the end of the pass.
                // When it sees the cancel it calls stopped(), and that Set ends the wait below.
                cancelReadToken.Cancel();
                await Task.Run(() =>
                {
                    cancelReadWaitHandler.WaitOne();
                });
            }
        }
        // Clearing isRun ends StartAsync's while loop after its current GetDataAsync call.
        // StartAsync then sets waitHandler, which the WaitOne below consumes.
        if (isRun)
        {
            isRun = false;
            await Task.Run(() =>
            {
                waitHandler.WaitOne();
            });
        }
        // The IQ progress timer stops with the loop; the next IQ update makes a new one.
        timer?.Stop();
        // Both events are AutoResetEvent, so each signal releases one WaitOne and is then cleared.
        // Fresh unsignalled events and a fresh token make the next StopAsync wait for signals from
        // the next run, not for leftovers from this one.
        waitHandler = new AutoResetEvent(false);
        cancelReadWaitHandler = new AutoResetEvent(false);
        cancelReadToken = new CancellationTokenSource();
        // Cleared here as well, for the case where the cancel branch was skipped because the token
        // was already cancelled and stopped() has not run yet.
        isGettingData = false;
    }
    /// <summary>
    /// The loop runs on the caller's context. The returned task completes only after StopAsync has
    /// cleared isRun and the current pass has returned. A second call while a loop is running
    /// returns at once, because isRun is already set.
    /// </summary>
    public async Task StartAsync()
    {
        if (!isRun)
        {
            isRun = true;
            // Makes the first pass push the current settings through UpdateParametersAsync before
            // it reads anything.
            isNeedUpdate = true;
            while (isRun)
            {
                // The bool result is ignored: a failed, rejected or cancelled pass is simply
                // followed by the next one for as long as isRun stays true.
                await GetDataAsync();
            }
            // Releases StopAsync, which waits on this handle after it clears isRun.
            waitHandler.Set();
        }
    }
    /// <summary>
    /// Only marks the settings as changed. They reach the device at the start of the next
    /// GetDataAsync pass, not here.
    /// </summary>
    public void Update()
    {
        isNeedUpdate = true;
    }
    #endregion
    /// <summary>
    /// Stores the three optional handles as given and sets up model-specific defaults. Each case
    /// writes values, limits and lists for one TypeAnalyser. A type with no case keeps whatever the
    /// properties already hold. In every case, the default Detector, Window, SpurRejection and any
    /// Gain it sets is an item of the list assigned next to it.
    /// </summary>
    public AnalyserViewModel(TypeAnalyser type, string name = "",string serialNumber = "", int? sh_handle = null, int? sh_handle_124 = null,int? sh_handle_44 = null)
    {
        this.sh_handle = sh_handle;
        this.sh_handle_124 = sh_handle_124;
        this.sh_handle_44 = sh_handle_44;
        Type = type;
        Name = name;
        SerialNumber = serialNumber;
        // The same two modes, sweeping and IQ streaming, are offered whatever the type.
        ModeList = new List<Tuple<TypeModeAnalyser, string>>() { TupleModeAnalyser.Sweeping, TupleModeAnalyser.IQStream };
        switch (type)
        {
            // The limits here are literals, not library constants. Unlike the list-based cases,
            // this one sets a numeric Attenuator from 0 to 33 and assigns no AttenuatorList. Gain
            // is marked unavailable.
            case TypeAnalyser.ASRV20:
                FrequencyMinimum = 9000;
                FrequencyMaximum = 20020000000;
                // 10e+9 equals 1e10, that is 10 GHz, not 1 GHz.
                CentralFrequency = 10e+9;
                CentralFrequencyMinimum = 9000;
                CentralFrequencyMaximum = 20020000000;
                Span = 1000000;
                SpanMinimum = 1;
                SpanMaximum = 20020000000;
                StartFrequency = 1000000000;
                StartFrequencyMinimum = 9000;
                StartFrequencyMaximum = 20020000000;
                StopFrequency = 1000000000;
                StopFrequencyMinimum = 9000;
                StopFrequencyMaximum = 20020000000;
                RefLevel = 0;
                RefLevelMinimum = -100;
                RefLevelMaximum = 23;
                IsAutoRefLevel = false;
                Attenuator = 0;
                AttenuatorMinimum = 0;
                AttenuatorMaximum = 33;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = 0.1;
                RBWMaximum = 10000000;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = 0.1;
                VBWMaximum = 10000000;
                IsAutoVBW = true;
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;
                IsAvailableGain = false;
                Detector = TupleDetectorAnalyser.Sample;
                // Sample appears only in this detector list and in the simulator's; the SA, BB and
                // SM lists leave it out.
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.Sample, TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.FlatTop,TupleWindowAnalyser.Blackman_Nuttall};
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Standard, TupleSpurRejectionAnalyser.Enhanced };
                Preamplifier = TuplePreamplifierAnalyser.AutoOn;
                PreamplifierList = new List<Tuple<TypePreamplifierAnalyser, string>>() { TuplePreamplifierAnalyser.AutoOn, TuplePreamplifierAnalyser.ForcedOff };
                break;

            // Unlike SA124B, the overall range runs from the SA44 minimum to the SA124 maximum,
            // while centre, start and stop stay within the SA124 range. IsAvailableOutParnasEHO is
            // set only in this case.
            case TypeAnalyser.PARNAS_EHO_12E:
                IsAvailableOutParnasEHO = true;
                FrequencyMinimum = sa_api.SA44_MIN_FREQ;
                FrequencyMaximum = sa_api.SA124_MAX_FREQ;
                CentralFrequency = 6.5e+9;
                CentralFrequencyMinimum = sa_api.SA124_MIN_FREQ;
                CentralFrequencyMaximum = sa_api.SA124_MAX_FREQ;
                Span = 1000000;
                SpanMinimum = sa_api.SA_MIN_SPAN;
                // Derived from the two limits just assigned, so this line must stay after them. It
                // equals the full width from FrequencyMinimum to FrequencyMaximum.
                SpanMaximum = FrequencyMaximum - FrequencyMinimum;
                StartFrequency = 5e+9;
                StartFrequencyMinimum = sa_api.SA124_MIN_FREQ;
                StartFrequencyMaximum = sa_api.SA124_MAX_FREQ;
                StopFrequency = 7e+9;
                StopFrequencyMinimum = sa_api.SA124_MIN_FREQ;
                StopFrequencyMaximum = sa_api.SA124_MAX_FREQ;
                RefLevel = 0;
                RefLevelMinimum = -100;
                RefLevelMaximum = sa_api.SA_MAX_REF;
                IsAutoRefLevel = false;
                // The selected attenuator entry is taken from the same set of four steps that the
                // next line assigns as the list.
                AttenuatorFromList = TupleAttenuatorAnalyser._0dB;
                AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>() { TupleAttenuatorAnalyser._0dB, TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._20dB, TupleAttenuatorAnalyser._30dB };
                AttenuatorIsList = true;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = sa_api.SA_MIN_RBW;
                RBWMaximum = sa_api.SA_MAX_RBW;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = 0.1;
                VBWMaximum = 10000000;
                IsAutoVBW = true;
                Gain = TupleGainAnalyser._16_dB_Attenuation;
                GainList = new List<Tuple<TypeGainAnalyser, string>>() { TupleGainAnalyser._16_dB_Attenuation, TupleGainAnalyser.Mid_Range, TupleGainAnalyser._12_dB_Digital_Gain };
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;

                // Average is the default detector; this list has no Sample entry.
                Detector = TupleDetectorAnalyser.Average;
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.FlatTop, TupleWindowAnalyser.Gaussian_CISPR };
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };
                // The preamplifier is marked unavailable, and this case assigns no preamplifier
                // list or selection.
                IsAvailablePreamplifier = false;
                break;
            // Identical to the PARNAS_EHO_12E case except in three ways. FrequencyMinimum is the
            // SA124 minimum. SpanMaximum is the SA124 maximum frequency rather than a difference.
            // IsAvailableOutParnasEHO is not set.
            case TypeAnalyser.SA124B:
                FrequencyMinimum = sa_api.SA124_MIN_FREQ;
                FrequencyMaximum = sa_api.SA124_MAX_FREQ;
                CentralFrequency = 6.5e+9;
                CentralFrequencyMinimum = sa_api.SA124_MIN_FREQ;
                CentralFrequencyMaximum = sa_api.SA124_MAX_FREQ;
                Span = 1000000;
                SpanMinimum = sa_api.SA_MIN_SPAN;
                SpanMaximum = sa_api.SA124_MAX_FREQ;
                StartFrequency = 5e+9;
                StartFrequencyMinimum = sa_api.SA124_MIN_FREQ;
                StartFrequencyMaximum = sa_api.SA124_MAX_FREQ;
                StopFrequency = 7e+9;
                StopFrequencyMinimum = sa_api.SA124_MIN_FREQ;
                StopFrequencyMaximum = sa_api.SA124_MAX_FREQ;
                RefLevel = 0;
                RefLevelMinimum = -100;
                RefLevelMaximum = sa_api.SA_MAX_REF;
                IsAutoRefLevel = false;
                AttenuatorFromList = TupleAttenuatorAnalyser._0dB; 
                AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>() { TupleAttenuatorAnalyser._0dB, TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._20dB, TupleAttenuatorAnalyser._30dB };
                AttenuatorIsList = true;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = sa_api.SA_MIN_RBW;
                RBWMaximum = sa_api.SA_MAX_RBW;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = 0.1;
                VBWMaximum = 10000000;
                IsAutoVBW = true;
                Gain = TupleGainAnalyser._16_dB_Attenuation;
                GainList = new List<Tuple<TypeGainAnalyser, string>>() { TupleGainAnalyser._16_dB_Attenuation, TupleGainAnalyser.Mid_Range, TupleGainAnalyser._12_dB_Digital_Gain };
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;

                Detector = TupleDetectorAnalyser.Average;
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.FlatTop, TupleWindowAnalyser.Gaussian_CISPR };
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };
                IsAvailablePreamplifier = false;
                break;

            // The frequency limits come from sa_api while the view limits are literals. No
            // AttenuatorFromList is set, so the selected entry keeps whatever value it already
            // holds. The attenuator list steps by 5 dB up to 15 dB.
            case TypeAnalyser.SA44B:
                FrequencyMinimum = sa_api.SA44_MIN_FREQ;
                FrequencyMaximum = sa_api.SA44_MAX_FREQ;
                CentralFrequency = 2e+9;
                // These centre, start and stop limits are literals; the start and stop minimum does
                // not match FrequencyMinimum set from sa_api just above.
                CentralFrequencyMinimum = 1;
                CentralFrequencyMaximum = 4400000000;
                Span = 1000000;
                SpanMinimum = 1;
                SpanMaximum = 4400000000;
                StartFrequency = 1000000000;
                StartFrequencyMinimum = 100000;
                StartFrequencyMaximum = 4400000000;
                StopFrequency = 1000000000;
                StopFrequencyMinimum = 100000;
                StopFrequencyMaximum = 4400000000;
                RefLevel = 0;
                RefLevelMinimum = -100;
                // The literal 23 is used here, not sa_api.SA_MAX_REF as in the SA124 cases.
                RefLevelMaximum = 23;
                IsAutoRefLevel = false;
                AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>() { TupleAttenuatorAnalyser._0dB,TupleAttenuatorAnalyser._5dB, TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._15dB };
                AttenuatorIsList = true;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = 0.1;
                RBWMaximum = 10000000;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = 0.1;
                VBWMaximum = 10000000;
                IsAutoVBW = true;
                Gain = TupleGainAnalyser._16_dB_Attenuation;
                GainList = new List<Tuple<TypeGainAnalyser, string>>() { TupleGainAnalyser._16_dB_Attenuation, TupleGainAnalyser.Mid_Range, TupleGainAnalyser._12_dB_Digital_Gain };
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;

                Detector = TupleDetectorAnalyser.Average;
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.FlatTop, TupleWindowAnalyser.Gaussian_CISPR };
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };
                // The preamplifier defaults to On, with ForcedOff as the only alternative.
                Preamplifier = TuplePreamplifierAnalyser.On;
                PreamplifierList = new List<Tuple<TypePreamplifierAnalyser, string>>() { TuplePreamplifierAnalyser.On, TuplePreamplifierAnalyser.ForcedOff };
                break;

            // Every frequency, span, RBW and VBW limit comes from bb_api. VBW therefore does not
            // use the literal 0.1 to 10000000 range of the other non-simulator cases. No
            // AttenuatorFromList is set, and the attenuator list starts at 10 dB.
            case TypeAnalyser.BB60C:
                FrequencyMinimum = bb_api.BB_MIN_FREQ;
                FrequencyMaximum = bb_api.BB_MAX_FREQ;
                CentralFrequency = 1e+9;
                CentralFrequencyMinimum = bb_api.BB_MIN_FREQ;
                CentralFrequencyMaximum = bb_api.BB_MAX_FREQ;
                Span = 1000000;
                SpanMinimum = bb_api.BB_MIN_SPAN;
                SpanMaximum = bb_api.BB_MAX_SPAN;
                StartFrequency = 1000000000;
                // The start and stop limits reach half a minimum span past each band edge, so a
                // minimum-width window centred on an edge still fits. Example: a centre of
                // BB_MIN_FREQ with span BB_MIN_SPAN gives a start of BB_MIN_FREQ - BB_MIN_SPAN/2,
                // exactly this minimum.
                StartFrequencyMinimum = bb_api.BB_MIN_FREQ- bb_api.BB_MIN_SPAN/2;
                StartFrequencyMaximum = bb_api.BB_MAX_FREQ+ bb_api.BB_MIN_SPAN / 2;
                StopFrequency = 1000000000;
                StopFrequencyMinimum = bb_api.BB_MIN_FREQ - bb_api.BB_MIN_SPAN / 2;
                StopFrequencyMaximum = bb_api.BB_MAX_FREQ + bb_api.BB_MIN_SPAN / 2;
                RefLevel = 0;
                RefLevelMinimum = -100;
                RefLevelMaximum = 23;
                IsAutoRefLevel = false;
                AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>() { TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._20dB,TupleAttenuatorAnalyser._30dB };
                AttenuatorIsList = true;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = bb_api.BB_MIN_RBW;
                RBWMaximum = bb_api.BB_MAX_RBW;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = bb_api.BB_MIN_BW;
                VBWMaximum = bb_api.BB_MAX_BW;
                IsAutoVBW = true;
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;
                // Unlike the SA cases, the gain list holds the dB steps _0dB, _5dB, _30dB and
                // _35dB rather than named modes.
                Gain = TupleGainAnalyser._0dB;
                GainList = new List<Tuple<TypeGainAnalyser, string>>() { TupleGainAnalyser._0dB, TupleGainAnalyser._5dB, TupleGainAnalyser._30dB, TupleGainAnalyser._35dB };
                Detector = TupleDetectorAnalyser.Average;
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.FlatTop,TupleWindowAnalyser.Nuttall, TupleWindowAnalyser.Gaussian_CISPR };
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };
                IsAvailablePreamplifier = false;
                break;

            // The reference level goes down to -130, below the -100 used by the other literal
            // cases. The attenuator list covers 0 to 30 dB in 5 dB steps, and Gain is marked
            // unavailable.
            case TypeAnalyser.SM200B:
                FrequencyMinimum = sm_api.SM200_MIN_FREQ;
                FrequencyMaximum = sm_api.SM200_MAX_FREQ;
                CentralFrequency = 1e+10;
                CentralFrequencyMinimum = sm_api.SM200_MIN_FREQ;
                CentralFrequencyMaximum = sm_api.SM200_MAX_FREQ;
                Span = 1000000;
                // SpanMinimum is the literal 10, while the other frequency limits come from
                // sm_api.
                SpanMinimum = 10;
                SpanMaximum = sm_api.SM200_MAX_FREQ;
                StartFrequency = 5e+9;
                StartFrequencyMinimum = sm_api.SM200_MIN_FREQ;
                StartFrequencyMaximum = sm_api.SM200_MAX_FREQ;
                StopFrequency = 15e+9;
                StopFrequencyMinimum = sm_api.SM200_MIN_FREQ;
                StopFrequencyMaximum = sm_api.SM200_MAX_FREQ;
                RefLevel = 0;
                RefLevelMinimum = -130;
                RefLevelMaximum = sm_api.SM_MAX_REF_LEVEL; 
                IsAutoRefLevel = false;
                AttenuatorFromList = TupleAttenuatorAnalyser._0dB;
                AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>() { TupleAttenuatorAnalyser._0dB,TupleAttenuatorAnalyser._5dB,
                    TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._15dB,TupleAttenuatorAnalyser._20dB,TupleAttenuatorAnalyser._25dB, TupleAttenuatorAnalyser._30dB };
                AttenuatorIsList = true;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = 1;
                RBWMaximum = 10000000;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = 0.1;
                VBWMaximum = 10000000;
                IsAutoVBW = true;
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;
                IsAvailableGain = false;
                Detector = TupleDetectorAnalyser.Average;
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.FlatTop,TupleWindowAnalyser.Nuttall, TupleWindowAnalyser.Gaussian_CISPR };
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };
                IsAvailablePreamplifier = false;
                break;

            // simulator is created only in this case. The simulator paths in GetDataAsync and
            // GetIQ check it for null and give false or ErrorAnalyserInit without it. Every range
            // here comes from SpectrumAnalyzer's static values.
            case TypeAnalyser.Simulator:
                simulator = new SpectrumAnalyzer();
                FrequencyMinimum = SpectrumAnalyzer.MinFrequency;
                FrequencyMaximum = SpectrumAnalyzer.MaxFrequency;
                CentralFrequency = 1000000000;
                CentralFrequencyMinimum = SpectrumAnalyzer.MinFrequency;
                CentralFrequencyMaximum = SpectrumAnalyzer.MaxFrequency;
                Span = 1000000;
                SpanMinimum = SpectrumAnalyzer.MinBandwidth;
                SpanMaximum = SpectrumAnalyzer.MaxBandwidth;
                StartFrequency = 5000000000;
                StartFrequencyMinimum = SpectrumAnalyzer.MinFrequency;
                StartFrequencyMaximum = SpectrumAnalyzer.MaxFrequency;
                StopFrequency = 6000000000;
                StopFrequencyMinimum = SpectrumAnalyzer.MinFrequency;
                StopFrequencyMaximum = SpectrumAnalyzer.MaxFrequency;
                RefLevel = 0;
                RefLevelMinimum = SpectrumAnalyzer.MinRefLevel;
                RefLevelMaximum = SpectrumAnalyzer.MaxRefLevel;
                IsAutoRefLevel = false;
                AttenuatorFromList = TupleAttenuatorAnalyser._0dB;
                AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>>() { TupleAttenuatorAnalyser._0dB, TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._20dB, TupleAttenuatorAnalyser._30dB };
                AttenuatorIsList = true;
                IsAutoAttenuator = true;
                RBW = 1000;
                RBWMinimum = SpectrumAnalyzer.MinRBW;
                RBWMaximum = SpectrumAnalyzer.MaxRBW;
                IsAutoRBW = true;
                VBW = 1000;
                VBWMinimum = SpectrumAnalyzer.MinVBW;
                VBWMaximum = SpectrumAnalyzer.MaxVBW;
                IsAutoVBW = true;
                Resolution = 1;
                ResolutionMinimum = 0;
                ResolutionMaximum = 1000;
                IsAvailableGain = false;
                Detector = TupleDetectorAnalyser.Average;
                // This detector list has Sample where the other non-ASRV20 lists have NegPeak.
                DetectorList = new List<Tuple<TypeDetectorAnalyser, string>>() { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.Sample, TupleDetectorAnalyser.RMS };
                Window = TupleWindowAnalyser.FlatTop;
                WindowList = new List<Tuple<TypeWindowAnalyser, string>>() { TupleWindowAnalyser.Blackman_Nuttall, TupleWindowAnalyser.FlatTop };
                SpurRejection = TupleSpurRejectionAnalyser.ByPass;
                SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>>() { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };
                Preamplifier = TuplePreamplifierAnalyser.AutoOn;
                PreamplifierList = new List<Tuple<TypePreamplifierAnalyser, string>>() { TuplePreamplifierAnalyser.On, TuplePreamplifierAnalyser.ForcedOff };
                break;
        }
    }
}

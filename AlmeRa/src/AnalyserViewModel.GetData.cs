/*
 * Acquires one trace per call and turns device samples into the spectra the view model shows.
 * GetDataAsync applies pending settings and copies the current selections. Then, by Mode and Type,
 * it reads a swept trace or an IQ block under lockerGetData and converts it from dBm to the chosen
 * unit, optionally demodulating the same IQ samples. Afterwards it maps errors, steps the
 * reference level in auto mode, and stores or averages the new arrays. StopAsync's cancellation is
 * checked between reads and answered through stopped().
 */
namespace AlmeRa
{
  using Avalonia;
  using Avalonia.Logging;
  using CommunityToolkit.Mvvm.ComponentModel;
  using MathNet.Numerics;
  using MathNet.Numerics.IntegralTransforms;
  using ParnasBaseControls;
  using static ParnasBaseControls.Tools;
  
  public partial class AnalyserViewModel : ObservableObject
  {
    /// <summary>
    /// Picks a power-of-two decimation that leaves the output rate at least twice the span, then
    /// clamps it. The loop counts how many halvings keep the rate at or above span, and the result
    /// is one power of two below the largest that fits. Example: native 80e6 and span 1e6 count 7
    /// (80e6 down to 1.25e6), so decimation is 2^5 = 32 and samplingRate is 2.5e6.
    /// </summary>
    public int GetDecimation(double nativeSampleRate, int minDecimation, int maxDecimation, double span, out double samplingRate)
    {
      int decimation = 0;
      for (double dOut = nativeSampleRate; dOut >= span; dOut/=2)
        decimation++;
      // Subtracting one here and using decimation-1 as the exponent puts the result two below the
      // count. Counts of 0, 1 and 2, meaning span above a quarter of the native rate, all end at
      // 1.
      decimation--;
      if (decimation > 0)
        decimation = (int)Math.Pow(2, decimation-1);
      else
        decimation = 1;
      // minDecimation is applied before maxDecimation, so when the two are inverted the maximum
      // wins.
      if (decimation < minDecimation)
        decimation = minDecimation;
      if (decimation > maxDecimation)
        decimation = maxDecimation;
      samplingRate = nativeSampleRate / decimation;
      return (decimation);
    }

    /// <summary>
    /// Ends a cancelled pass. It clears the busy flag, swaps in an uncancelled token so the next
    /// run is not cancelled at its first check, and releases StopAsync waiting on
    /// cancelReadWaitHandler.
    /// </summary>
    private void stopped()
    {
      isGettingData = false;
      cancelReadToken = new CancellationTokenSource();
      cancelReadWaitHandler.Set();
    }

    /// <summary>
    /// Runs one acquisition pass. It returns false when it was cancelled, when the simulator is
    /// missing in sweep mode, or when the auto reference level rejects the trace. Other outcomes
    /// return true, including a device error left in LastError.
    /// </summary>
    public async Task<bool> GetDataAsync()
    {
      // Pending settings go to the device first, so this pass reads with them. Update and
      // StartAsync raise the flag.
      if (isNeedUpdate)
        await UpdateParametersAsync();
      
      // Gives each pass of StartAsync's loop at least 10 ms before its read.
      await Task.Delay(10);

      // The selections are copied once, so code below that uses these locals sees the values from
      // the start of the pass even if the bound properties change meanwhile.
      TypeUnitMeasure unitMeasure = UnitMeasure.Item1;
      TypeUnitMeasure unitMeasureDemodulation = UnitMeasureDemodulation.Item1;
      TypeDemodulationAnalyser typeDemodulation = TypeDemodulation.Item1; ;
      TypeDetectorAnalyser typeDetector = Detector.Item1;
      double samplingRate = SamplingRate;
      double centralFrequency = CentralFrequency;

      // Every result array starts empty. A branch that reads nothing leaves them empty: the
      // averaging step then skips them by length, while the non-averaging step copies the empty
      // arrays into the properties.
      double[] new_spectrum = new double[] { };
      double[] new_spectrum_dBm = new double[] { };
      double[] new_spectrumDemodulationLF = new double[] {};
      double[] new_spectrumDemodulationLF_mkV = new double[] { };
      double[] new_IData = new double[] {};
      double[] new_QData = new double[] {};
      double[] new_demodulationLF = new double[] { };

      // Reset on each pass so that an error from the previous trace does not steer the checks
      // after the switch.
      LastError = Errors.NoError;

      switch (Mode.Item1) 
      {
        case TypeModeAnalyser.Sweeping: // режим панорамы
          {
            // Collects the ASRV20 chunks in order; the other sweep branches fill fixed-size arrays
            // directly.
            List<double> full_spectrum_dBm = new List<double>();

            switch (Type)
            {
              case TypeAnalyser.Simulator: // анализатор - симулятор
                {
                  // Without a simulator the pass ends with false before any lock or read.
                  if (simulator == null)
                    return false;

                  await Task.Run(() =>
                  {
                    lock (lockerGetData)
                    {
                      float[] spectrum_sim;
                      // Refused parameters leave the simulator in its previous mode (see
                      // UpdateParametersAsync); it then gives no sweep, as GetIQ gives no IQ.
                      try
                      {
                        spectrum_sim = simulator.GetSweep();
                      }
                      catch (InvalidOperationException)
                      {
                        LastError = Errors.ErrorAnalyserInit;
                        // This return leaves only the lambda. The pass carries on with empty
                        // arrays and ErrorAnalyserInit.
                        return;
                      }

                      // Simulator values arrive as dBm floats. They are widened into the dBm array
                      // and then converted to the display unit.
                      new_spectrum_dBm = new double[spectrum_sim.Length];
                      new_spectrum = new double[spectrum_sim.Length];
                      for (int i = 0; i < spectrum_sim.Length; i++)
                      {
                        new_spectrum_dBm[i] = spectrum_sim[i];
                      }
                      for (int i = 0; i < new_spectrum_dBm.Length; i++)
                      {
                        new_spectrum[i] = ConverterUnitsMeasure.Convert(new_spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
                      }
                    }
                  });
                }
                break;
              case TypeAnalyser.ASRV20: // анализатор АСРВ-20
                {
                  // Reads FullProgress chunks one after another. FullProgress is not assigned in
                  // this branch, so the chunk count is whatever it already holds.
                  for (int i = 0; i < FullProgress; i++)
                  {
                    float[] spectrum_asrv = new float[] { };
                    // The token is checked before each chunk. Once the cancel is seen, stopped()
                    // releases StopAsync and the chunks read so far are dropped.
                    if (!cancelReadToken.IsCancellationRequested)
                    {
                      isGettingData = true;
                      await Task.Run(() =>
                      {
                        lock (lockerGetData)
                        {
                          // The first chunk error is kept in LastError for the checks after the
                          // switch; a later chunk that succeeds does not clear it.
                          status = ASRV.Sweep_GetPartialSpectrum(out spectrum_asrv, out double[] frequencies, out int len);
                          if (LastError == Errors.NoError)
                            LastError = ErrorFromStatus(status);
                        }
                      });
                    }
                    else
                    {
                      stopped();
                      return false;
                    }

                    // An empty chunk adds no points but still counts as one pass of the loop.
                    if (spectrum_asrv.Length != 0)
                    {
                      for (int j = 0; j < spectrum_asrv.Length; j++)
                      {
                        full_spectrum_dBm.Add(spectrum_asrv[j]);
                      }
                    }
                    // Progress is the zero-based chunk index, so it tops out at FullProgress - 1
                    // and is reset to 0 after the switch.
                    CurrentProgress = i;
                  }
                  new_spectrum_dBm = full_spectrum_dBm.ToArray();
                  new_spectrum = new double[new_spectrum_dBm.Length];
                  for (int i = 0; i < new_spectrum_dBm.Length; i++)
                  {
                    new_spectrum[i] = ConverterUnitsMeasure.Convert(new_spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
                  }
                }
                break;
              case TypeAnalyser.PARNAS_EHO_12E:
              case TypeAnalyser.SA124B:
              case TypeAnalyser.SA44B:
                {
                  if (sh_handle != null)
                  {
                    int handle = (int)sh_handle;
                    double temp_startFrequency = 0;
                    double temp_stopFrequency = 0;
                    int temp_countPoints = 0;
                    // The device reports the number of points in a sweep, and the arrays are sized
                    // from it so the partial reads below fill them in place.
                    sa_api.saQuerySweepInfo(handle, ref temp_countPoints, ref temp_startFrequency, ref temp_stopFrequency);

                    float[] sweepMin = new float[temp_countPoints];
                    float[] sweepMax = new float[temp_countPoints];
                    new_spectrum = new double[temp_countPoints];
                    new_spectrum_dBm = new double[temp_countPoints];
                    int start = 0;
                    int stop = 0;
                    FullProgress = temp_countPoints;
                    // saGetPartialSweep_32f moves start and stop forward through its ref
                    // arguments, and the loop repeats until stop reaches the point count. Example:
                    // 1000 points with calls returning stop 400, 800 and 1000 take three reads.
                    while (stop != temp_countPoints)
                    {
                      if (!cancelReadToken.IsCancellationRequested)
                      {
                        isGettingData = true;
                        await Task.Run(() =>
                        {
                          lock (lockerGetData)
                          {
                            sa_api.saGetPartialSweep_32f(handle, sweepMin, sweepMax, ref start, ref stop);
                          }
                        });
                      }
                      else
                      {
                        stopped();
                        return false;
                      }

                      CurrentProgress = stop;
                      // IsVisibleProgress is only ever set to true here, and only while the ratio
                      // is at most 0.3.
                      if (!IsVisibleProgress)
                      {
                        if ((CurrentProgress / FullProgress) <= 0.3)
                          IsVisibleProgress = true;
                      }
                    }
                    // RMS takes sweepMin as dBm directly. Other detectors take sweepMax for
                    // PosPeak and sweepMin otherwise. That value is treated as volts and converted
                    // to dBm when the unit is neither dBm nor dBmkVt. Every detector then ends
                    // with the dBm value converted to the chosen unit.
                    for (int i = 0; i < temp_countPoints; i++)
                    {
                      if (typeDetector == TypeDetectorAnalyser.RMS)
                      {
                        new_spectrum_dBm[i] = sweepMin[i];
                      }
                      else 
                      {
                        new_spectrum[i] = typeDetector == TypeDetectorAnalyser.PosPeak ? sweepMax[i] : sweepMin[i];
                        if ((unitMeasure != TypeUnitMeasure.dBm) && (unitMeasure != TypeUnitMeasure.dBmkVt))
                          new_spectrum_dBm[i] = ConverterUnitsMeasure.Convert(new_spectrum[i], TypeUnitMeasure.Volt, TypeUnitMeasure.dBm, 50);
                        else
                          new_spectrum_dBm[i] = new_spectrum[i];
                      }
                      new_spectrum[i] = ConverterUnitsMeasure.Convert(new_spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
                    }
                  }
                }
                break;
              case TypeAnalyser.BB60C: // ОТ BB60C
                {
                  if (sh_handle != null)
                  {
                    int handle = (int)sh_handle;
                    uint temp_countPoints = 0;
                    double temp_startFrequency = 0;
                    double temp_stopFrequency = 0;
                    // The trace info call supplies the point count. Both arrays are sized to it
                    // before bbFetchTrace fills them in one call, with sweepMax passed as the
                    // first array.
                    bb_api.bbQueryTraceInfo(handle, ref temp_countPoints, ref temp_startFrequency, ref temp_stopFrequency);

                    double[] sweepMin = new double[temp_countPoints];
                    double[] sweepMax = new double[temp_countPoints];

                    bb_api.bbFetchTrace(handle, (int)temp_countPoints, sweepMax, sweepMin);

                    new_spectrum = new double[temp_countPoints];
                    new_spectrum_dBm = new double[temp_countPoints];
                    for (int i = 0; i < temp_countPoints; i++)
                    {
                      // This branch reads Detector and UnitMeasure directly rather than the
                      // copies. PosPeak takes sweepMin and the other detectors sweepMax. Volt
                      // units treat that value as volts and convert it to dBm, and a unit with no
                      // case here leaves the dBm value at 0.
                      if (Detector.Item1 != TypeDetectorAnalyser.RMS)
                      {
                        switch (UnitMeasure.Item1)
                        {
                          case TypeUnitMeasure.dBm:
                          case TypeUnitMeasure.dBmkVt:
                            new_spectrum_dBm[i] = typeDetector == TypeDetectorAnalyser.PosPeak ? sweepMin[i] : sweepMax[i];
                            break;
                          case TypeUnitMeasure.nVolt:
                          case TypeUnitMeasure.mkVolt:
                          case TypeUnitMeasure.mVolt:
                          case TypeUnitMeasure.Volt:
                            new_spectrum_dBm[i] = ConverterUnitsMeasure.Convert(typeDetector == TypeDetectorAnalyser.PosPeak ? sweepMin[i] : sweepMax[i], TypeUnitMeasure.Volt, TypeUnitMeasure.dBm, 50);
                            break;
                          default:
                            break;
                        }
                      }
                      else // RMS
                      {
                        new_spectrum_dBm[i] = typeDetector == TypeDetectorAnalyser.PosPeak ? sweepMin[i] : sweepMax[i];
                      }
                      new_spectrum[i] = ConverterUnitsMeasure.Convert(new_spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
                    }
                  }
                }
                break;
              default:
                break;
            }
          }
          break;
        // One IQ block per pass. GetIQ runs on the pool and its result becomes LastError. A bin at
        // negative infinity in the dBm trace is reported as overflow, which the auto reference
        // step below answers.
        case TypeModeAnalyser.IQStream: // Режим потока
          {
            if (!cancelReadToken.IsCancellationRequested)
            {
              isGettingData = true;
              await Task.Run(() => LastError = GetIQ(unitMeasure, out new_IData, out new_QData, out new_spectrum, out new_spectrum_dBm));
              if (new_spectrum_dBm.Contains(Double.NegativeInfinity))
                LastError = Errors.ErrorAnalyserOverflow;
            }
            else
            {
              stopped();
              return false;
            }
          }
          break;
        case TypeModeAnalyser.Demodulation: // Демодуляция
          {
            if (!cancelReadToken.IsCancellationRequested)
            {
              isGettingData = true;
              await Task.Run(() => LastError = GetIQ(unitMeasure, out new_IData, out new_QData, out new_spectrum, out new_spectrum_dBm));
              if (new_spectrum_dBm.Contains(Double.NegativeInfinity))
                LastError = Errors.ErrorAnalyserOverflow;
            }
            else
            {
              stopped();
              return false;
            }

            // Demodulation runs only after a clean IQ read, and the token is checked again between
            // the two steps.
            if (LastError == Errors.NoError)
            {
              if (!cancelReadToken.IsCancellationRequested)
              {
                await Task.Run(() => LastError = IQDemodulation(samplingRate, centralFrequency, typeDemodulation, unitMeasureDemodulation, new_IData, new_QData, out new_demodulationLF, out new_spectrumDemodulationLF, out new_spectrumDemodulationLF_mkV ));
              }
              else
              {
                stopped();
                return false;
              }
            }
          }
          break;
      }

      // A reference clock error is handed to RefNotFound first. LastError stays set, so this trace
      // is not stored.
      if (LastError == Errors.ErrorAnalyserRefClock)
      {
        await RefNotFound();
      }

      // LastRefLevel keeps the last level that gave a clean read, for the overflow step below.
      if (LastError == Errors.NoError)
        LastRefLevel = RefLevel;

      if (IsAutoRefLevel)
      {
        // On overflow, a level unchanged since the last clean read is raised by 5 dB, and a level
        // that has moved goes back to LastRefLevel. Example: clean at 0 then overflow at 0 gives
        // 5; a later overflow at 5, with LastRefLevel still 0, returns RefLevel to 0.
        if (LastError == Errors.ErrorAnalyserOverflow)
        {
          if (RefLevel == LastRefLevel)
          {
            RefLevel = RefLevel + 5;
          }
          else
            RefLevel = LastRefLevel;
        }
        else if (LastError == Errors.NoError)
        {
          // The check uses the new spectrum; a read that ended with an error keeps its error. When
          // AutoRefLevel rejects it, the suggested level is applied and this read is thrown away.
          if (AutoRefLevel(new_spectrum_dBm, RefLevel, RefLevelMinimum, RefLevelMaximum, out double newRefLevel))
            LastError = Errors.NoError;
          else
          {
            RefLevel = newRefLevel;
            return false;
          }
        }
      }

      // Only a clean read reaches the properties; after an error the previous traces stay as they
      // were.
      if (LastError == Errors.NoError)
      {
        DemodulationLF = new_demodulationLF.ToList();
        // With averaging on, the first trace (CountAveraging 0) replaces the stored arrays, and
        // later traces are merged by AveragingArray using the running count and its maximum. Each
        // array is merged only when the new one has data, so sweep and stream passes leave the
        // demodulation spectra untouched.
        if (IsEnableAveraging)
        {
          if (CountAveraging != 0)
          {
            if (new_spectrum.Length != 0)
              Spectrum = AveragingArray(Spectrum, new_spectrum, (int)CountAveraging, (int)MaximumCountAveraging);
            if (new_spectrum_dBm.Length != 0)
              Spectrum_dBm = AveragingArray(Spectrum_dBm, new_spectrum_dBm, (int)CountAveraging, (int)MaximumCountAveraging);
            if (new_spectrumDemodulationLF.Length != 0)
              SpectrumDemodulationLF = AveragingArray(SpectrumDemodulationLF, new_spectrumDemodulationLF, (int)CountAveraging, (int)MaximumCountAveraging);
            if (new_spectrumDemodulationLF_mkV.Length != 0)
              SpectrumDemodulationLF_mkV = AveragingArray(SpectrumDemodulationLF_mkV, new_spectrumDemodulationLF_mkV, (int)CountAveraging, (int)MaximumCountAveraging);
          }
          else 
          {
            Spectrum = new_spectrum.ToList();
            Spectrum_dBm = new_spectrum_dBm.ToList();
            SpectrumDemodulationLF = new_spectrumDemodulationLF.ToList();
            SpectrumDemodulationLF_mkV = new_spectrumDemodulationLF_mkV.ToList();
          }
          // The count grows on every clean averaged pass and is not reset in this method.
          CountAveraging += 1;
        }
        else
        {
          Spectrum = new_spectrum.ToList();
          Spectrum_dBm = new_spectrum_dBm.ToList();
          SpectrumDemodulationLF = new_spectrumDemodulationLF.ToList();
          SpectrumDemodulationLF_mkV = new_spectrumDemodulationLF_mkV.ToList();
        }
      }

      CurrentProgress = 0;
      // IsAveraging stays true while the count is still below MaximumCountAveraging.
      if (IsEnableAveraging)
      {
        if (MaximumCountAveraging > CountAveraging)
          IsAveraging = true;
        else
          IsAveraging = false;
      }
      else
        IsAveraging = false;

      // Only demodulation passes produce LF samples. GetIQ reads samplingRate / Resolution points,
      // which last 1 / Resolution seconds, so the trace spans 1000 / Resolution ms. Example:
      // Resolution 10 and 20000 samples give 100 ms at 0.005 ms per sample.
      if (new_demodulationLF.Length != 0)
      {
        TraceMaxTimeDemodulationLF_ms = 1000.0 / Resolution;
        TraceBinSizeDemodulationLF_ms = TraceMaxTimeDemodulationLF_ms / new_demodulationLF.Length;
      }

      // The frequency axis comes from StartFrequency and StopFrequency in every mode, IQ modes
      // included.
      SpectrumLeftRange = StartFrequency;
      SpectrumRightRange = StopFrequency;

      isGettingData = false;

      // A cancel that arrived during the last read is answered here, after isGettingData is
      // cleared, so StopAsync is released even when the pass ran to its end.
      if (cancelReadToken.IsCancellationRequested)
      {
        stopped();
      }

      return true;
    }
    /// <summary>
    /// Reads one sweep step synchronously under lockerGetData and converts it the way the sweep
    /// branch of GetDataAsync does. Simulator and types without a case give empty arrays. Only the
    /// ASRV20 branch maps a device status; the others return NoError.
    /// </summary>
    private Errors GetPartialSweep(TypeUnitMeasure unitMeasure, TypeDetectorAnalyser typeDetector, out double[] spectrum, out double[] spectrum_dBm)
    {
      lock (lockerGetData)
      {
        spectrum = new double [] { };
        spectrum_dBm = new double [] { };

        switch (Type)
        {
          case TypeAnalyser.Simulator: // Анализатор-симулятор
            break;
          case TypeAnalyser.ASRV20: // Анализатор-АСРВ-20
            {
              status = ASRV.Sweep_GetPartialSpectrum(out float[] spectrum_asrv, out double[] frequencies, out int len);
              spectrum = new double[spectrum_asrv.Length];
              spectrum_dBm = new double[spectrum_asrv.Length];
              for (int i = 0; i < spectrum_asrv.Length; i++)
              {
                spectrum_dBm[i] = spectrum_asrv[i];
                spectrum[i] = ConverterUnitsMeasure.Convert((double)spectrum_asrv[i], TypeUnitMeasure.dBm, unitMeasure, 50);
              }

              return ErrorFromStatus(status);
            }
          case TypeAnalyser.SM200B: // Анализатор-СМ200В
          case TypeAnalyser.SA124B: // Анализатор-SA124B
          case TypeAnalyser.SA44B: // Анализатор-SA44B
          case TypeAnalyser.BB60C: // Анализатор-ОТ
            {
              if (sh_handle != null)
              {
                int handle = (int)sh_handle;
                double temp_startFrequency = 0;
                double temp_stopFrequency = 0;
                int temp_countPoints = 0;
                double temp_binSize = 0;
                double temp_maximumSweeptTime = 0;

                switch (Type)
                {
                  case TypeAnalyser.SA124B:
                  case TypeAnalyser.SA44B:
                    // Here the second and third values land in temp_binSize and
                    // temp_maximumSweeptTime. Neither is read afterwards, so only the point count
                    // is used.
                    sa_api.saQuerySweepInfo(handle, ref temp_countPoints, ref temp_binSize, ref temp_maximumSweeptTime);
                    break;
                  case TypeAnalyser.BB60C:
                    uint uintCountPoints = 0;
                    bb_api.bbQueryTraceInfo(handle, ref uintCountPoints, ref temp_maximumSweeptTime, ref temp_binSize);
                    temp_countPoints = (int)uintCountPoints;
                    break;
                  case TypeAnalyser.SM200B:
                    sm_api.smGetSweepParameters(handle, ref temp_startFrequency, ref temp_stopFrequency, ref temp_binSize, ref temp_maximumSweeptTime, ref temp_countPoints);
                    break;
                }

                float[] sweepMin = new float[temp_countPoints];
                float[] sweepMax = new float[temp_countPoints];

                spectrum = new double[temp_countPoints];
                spectrum_dBm = new double[temp_countPoints];
                int start = 0;
                int stop = 0;

                switch (Type)
                {
                  case TypeAnalyser.SA124B:
                  case TypeAnalyser.SA44B:
                    // At most two partial reads are made; points that neither read delivers stay
                    // at 0.
                    sa_api.saGetPartialSweep_32f(handle, sweepMin, sweepMax, ref start, ref stop);
                    if (stop != temp_countPoints)
                      sa_api.saGetPartialSweep_32f(handle, sweepMin, sweepMax, ref start, ref stop);
                    break;
                  case TypeAnalyser.BB60C:
                    bb_api.bbFetchTrace_32f(handle, temp_countPoints, sweepMin, sweepMax);
                    break;
                  case TypeAnalyser.SM200B:
                    long actualSweepCount1 = 0;
                    sm_api.smGetSweep(handle, sweepMin, sweepMax, ref actualSweepCount1);
                    break;
                }

                // The detector and unit mapping matches the SA branch of GetDataAsync: RMS takes
                // sweepMin as dBm, and the others pick by PosPeak and convert from volts when the
                // unit is not a dBm unit.
                for (int i = 0; i < spectrum.Length; i++)
                {
                  if (typeDetector == TypeDetectorAnalyser.RMS)
                  {
                    spectrum_dBm[i] = sweepMin[i];
                  }
                  else
                  {
                    spectrum[i] = typeDetector == TypeDetectorAnalyser.PosPeak ? sweepMax[i] : sweepMin[i];
                    if ((unitMeasure != TypeUnitMeasure.dBm) && (unitMeasure != TypeUnitMeasure.dBmkVt))
                      spectrum_dBm[i] = ConverterUnitsMeasure.Convert(spectrum[i], TypeUnitMeasure.Volt, TypeUnitMeasure.dBm, 50);
                    else
                      spectrum_dBm[i] = spectrum[i];
                  }
                    spectrum[i] = ConverterUnitsMeasure.Convert(spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
                }
              }  
            }
            break;
          default:
            return Errors.NoError;
        }
        return Errors.NoError;
      }
    }

    /// <summary>
    /// Maps a device status to Errors: -15, -12 and 0 each have their own entry, and any other
    /// value, negative or positive, becomes OtherError.
    /// </summary>
    private Errors ErrorFromStatus(int status)
    {
      if (status == -15)
        return Errors.ErrorAnalyserRefClock;
      else if (status == -12)
        return Errors.ErrorAnalyserOverflow;
      else if (status == 0)
        return Errors.NoError;
      return Errors.OtherError;
    }
    /// <summary>
    /// Fills I, Q and a centred magnitude spectrum from one IQ block, holding lockerGetData for the
    /// whole read. Each branch runs an unscaled forward FFT, divides each magnitude by the point
    /// count and converts it from watts to dBm. It then swaps the halves so zero frequency sits in
    /// the middle and converts to the chosen unit. Only ASRV20 maps a device status.
    /// </summary>
    private Errors GetIQ(TypeUnitMeasure unitMeasure, out double[] IData, out double[] QData, out double[] spectrum, out double[] spectrum_dBm)
    {
      lock (lockerGetData)
      {
        spectrum = new double[] { };
        spectrum_dBm = new double[] { };
        IData = new double[] { };
        QData = new double[] { };

        switch (Type)
        {
          case TypeAnalyser.ASRV20: // анализатор АСРВ-20
            {
              status = ASRV.IQ_GetIQSpectrum(out float[] I_data, out float[] Q_data, out float[] spectrum_asrv, out double[] frequencies);
              int count = I_data.Length;
              IData = Array.ConvertAll<float, double>(I_data, x => x);
              QData = Array.ConvertAll<float, double>(Q_data, x => x);
              // The copies are what gets transformed, because Fourier.Forward works in place and
              // IData and QData must keep the raw samples.
              double[] temp_cos = new double[count];
              double[] temp_sin = new double[count];

              for (int i = 0; i < count; i++)
              {

                temp_cos[i] = IData[i];
                temp_sin[i] = QData[i];
              }

              Fourier.Forward(temp_cos, temp_sin, FourierOptions.Matlab);

              spectrum = new double[count];
              spectrum_dBm = new double[count];
              double[] sp_mod = new double[count];
              for (int i = 0; i < spectrum.Length; i++)
              {
                sp_mod[i] = Math.Sqrt(temp_cos[i] * temp_cos[i] + temp_sin[i] * temp_sin[i]) / count;
                sp_mod[i] = ConverterUnitsMeasure.Convert(sp_mod[i], TypeUnitMeasure.Watt, TypeUnitMeasure.dBm, 50);
              }
              // This swaps the two halves so that DC sits in the middle of the trace. Example:
              // with 8 points, bins 4 to 7 move to 0 to 3; with 5 points, bins 3, 4, 0, 1, 2.
              for (int i = 0; i < spectrum.Length / 2 + spectrum.Length % 2; i++)
              {
                spectrum_dBm[i] = sp_mod[((sp_mod.Length + 1) / 2 + i) % sp_mod.Length];
                spectrum_dBm[sp_mod.Length / 2 + i] = sp_mod[i];
              }
              for (int i = 0; i < spectrum.Length; i++)
              {
                spectrum[i] = ConverterUnitsMeasure.Convert(spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
              }
                return ErrorFromStatus(status);
            }
          case TypeAnalyser.Simulator: // анализатор-симулятор
            {
              if (simulator == null)
              {
                return Errors.ErrorAnalyserInit;
              }
              int count = simulator.GetIQCount()/2;
              float[] iq_sim = new float[count*2];
              spectrum = new double[count];
              spectrum_dBm = new double[count];
              IData = new double[count];
              QData = new double[count];
              // Any exception from the simulator becomes ErrorAnalyserInit, with the arrays
              // already sized to count and left at 0.
              try
              {
                iq_sim = simulator.GetIQ();
              }
              catch
              {
                return Errors.ErrorAnalyserInit;
              }

              double[] I_data = new double[count];
              double[] Q_data = new double[count];

              for (int i = 0; i < count; i++)
              {
                // Each sample goes both into the returned arrays and into the FFT work arrays,
                // which Fourier.Forward then overwrites.
                IData[i] = I_data[i] = iq_sim[i * 2];
                QData[i] = Q_data[i] = iq_sim[i * 2 + 1];
              }

              Fourier.Forward(I_data, Q_data, FourierOptions.Matlab);

              double[] sp_mod = new double[count];
              for (int i = 0; i < spectrum.Length; i++)
              {
                sp_mod[i] = Math.Sqrt(I_data[i] * I_data[i] + Q_data[i] * Q_data[i])/count;
                sp_mod[i] = ConverterUnitsMeasure.Convert(sp_mod[i], TypeUnitMeasure.Watt, TypeUnitMeasure.dBm, 50);
              }

              // The added count % 2 covers odd lengths, where DC goes to the middle index. Example:
              // count 5 gives bins 3, 4, 0, 1, 2.
              for (int i = 0; i < spectrum.Length / 2+ spectrum.Length % 2; i++)
              {
                spectrum_dBm[i] = sp_mod[((sp_mod.Length + 1) / 2 + i) % sp_mod.Length];
                spectrum_dBm[sp_mod.Length / 2 + i] = sp_mod[i];
              }
              for (int i = 0; i < spectrum.Length; i++)
              {
                spectrum[i] = ConverterUnitsMeasure.Convert(spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
              }
            }
            break;
          case TypeAnalyser.PARNAS_EHO_12E: // анализатор Эхо12
          case TypeAnalyser.SM200B: // анализатор CM200В
          case TypeAnalyser.SA124B: // анализатор SA124B
          case TypeAnalyser.SA44B: // анализатор SA44B
          case TypeAnalyser.BB60C: // ОТ BB60C
            {
              if (sh_handle != null)
              {
                int handle = (int)sh_handle;
                double temp_startFrequency = 0;
                double samplingRate = 0;
                int temp_countPoints = 0;

                switch (Type)
                {
                  case TypeAnalyser.PARNAS_EHO_12E:
                  case TypeAnalyser.SA124B:
                  case TypeAnalyser.SA44B:
                    // Only the sample rate from these queries is used below; the other values are
                    // read into locals and not used.
                    sa_api.saQueryStreamInfo(handle, ref temp_countPoints, ref temp_startFrequency, ref samplingRate);
                    break;
                  case TypeAnalyser.BB60C:
                    bb_api.bbQueryIQParameters(handle, ref samplingRate, ref temp_startFrequency);
                    break;
                  case TypeAnalyser.SM200B:
                    sm_api.smGetIQParameters(handle, ref samplingRate, ref temp_startFrequency);
                    break;
                }
                // The block holds one resolution interval of samples, so each FFT bin is
                // Resolution hertz wide. Example: 250000 samples per second at Resolution 10 gives
                // 25000 points, a 0.1 s block.
                int points = (int)(Math.Round(samplingRate / Resolution));
                spectrum = new double[points];
                spectrum_dBm = new double[points];
                IData = new double[points];
                QData = new double[points];

                float[] iq_data = new float[points * 2];
                // These buffers and their lengths are handed to the BB and SM IQ calls; their
                // contents are not read afterwards.
                int temp_countSmWave = 10;
                double[] sm_waves = new double[temp_countSmWave];
                int temp_countBbWave = 16;
                int[] bb_waves = new int[temp_countBbWave];
                long actualSweepCount = 0;
                int triggerSample = 0;
                int temp_samplesRemaining = 0;
                int returnedLen = 0;
                int temp_sampleLoss = 0;
                int temp_tookTooLong = 0;
                int temp_nanoseconds = 0;

                switch (Type)
                {
                  case TypeAnalyser.PARNAS_EHO_12E:
                  case TypeAnalyser.SA124B:
                  case TypeAnalyser.SA44B:
                    // returnedLen and the flags are filled in but not read below, so samples the
                    // device does not deliver stay at 0.
                    sa_api.saGetIQDataUnpacked(handle, iq_data, points, sa_api.SA_TRUE, ref returnedLen, ref triggerSample, ref temp_tookTooLong, ref temp_sampleLoss);
                    break;
                  case TypeAnalyser.BB60C:
                    bb_api.bbGetIQUnpacked(handle, iq_data, points, bb_waves, temp_countBbWave, 1, ref returnedLen, ref triggerSample, ref temp_tookTooLong, ref temp_nanoseconds);
                    break;
                  case TypeAnalyser.SM200B:
                    sm_api.smGetIQ(handle, iq_data, points, sm_waves, temp_countSmWave, ref actualSweepCount, SmBool.smTrue, ref triggerSample, ref temp_samplesRemaining);
                    break;

                  case TypeAnalyser.Simulator:
                    if (simulator == null)
                    {
                      return Errors.ErrorAnalyserInit;
                    }
                    iq_data = simulator.GetIQ();
                    break;
                }


                double[] I_data = new double[points];
                double[] Q_data = new double[points];


                for (int i = 0; i < points; i++)
                {
                  // The samples go into the FFT as they are, the same way the simulator branch
                  // does it.
                  IData[i] = I_data[i] = iq_data[i * 2];
                  QData[i] = Q_data[i] = iq_data[i * 2 + 1];
                }
                Fourier.Forward(I_data, Q_data, FourierOptions.Matlab);

                double[] sp_mod = new double[points];
                for (int i = 0; i < spectrum.Length; i++)
                {
                  sp_mod[i] = Math.Sqrt(I_data[i] * I_data[i] + Q_data[i] * Q_data[i]) / points;
                  sp_mod[i] = ConverterUnitsMeasure.Convert(sp_mod[i], TypeUnitMeasure.Watt, TypeUnitMeasure.dBm, 50);
                }

                // Same centring swap as the other branches. Example: 6 points give output bins 3,
                // 4, 5, 0, 1, 2.
                for (int i = 0; i < spectrum.Length / 2 + spectrum.Length % 2; i++)
                {
                  spectrum_dBm[i] = sp_mod[((sp_mod.Length + 1) / 2 + i) % sp_mod.Length];
                  spectrum_dBm[sp_mod.Length / 2 + i] = sp_mod[i];
                }
                for (int i = 0; i < spectrum.Length; i++)
                {
                  spectrum[i] = ConverterUnitsMeasure.Convert(spectrum_dBm[i], TypeUnitMeasure.dBm, unitMeasure, 50);
                }
              }
            }

            break;
        }
        return Errors.NoError;
      }
    }

    /// <summary>
    /// Demodulates one IQ block into a baseband signal and its one-sided spectrum. AM uses the
    /// instantaneous amplitude minus its mean. FM uses the per-sample phase step, mean removed, in
    /// cycles per sample. Any other type leaves the signal at zeros. The signal is copied to
    /// DemodulationLF before the FFT, which overwrites the selected array in place. NoError is the
    /// only result.
    /// </summary>
    public Errors IQDemodulation(double samplingRate, double centralFrequency,TypeDemodulationAnalyser typeDemodulation, TypeUnitMeasure unitMeasureDemodulation, double[] I_data, double[] Q_data, out double[] DemodulationLF, out double[] spectrumDemodulationLF, out double[] spectrumDemodulationLF_mkV)
    {

      // спектр мгновенной аплитуды
      int count = I_data.Length;
      double[] Am = new double[count];
      double[] Fm = new double[count];

      for (int i = 0; i < count; i++)
      {
        Am[i] = Math.Sqrt(I_data[i] * I_data[i] + Q_data[i] * Q_data[i]);
      }

      // Subtracting the mean amplitude removes the carrier level and leaves only its variation; a
      // constant envelope gives all zeros.
      double Am0 = Am.Sum() / count;

      for (int i = 0; i < count; i++)
      {
        Am[i] = Am[i] - Am0;
      }

      for (int i = 0; i < count; i++)
      {
        if (i == 0)
        {
          // The first sample has no predecessor, so its step is 0.
          Fm[i] = 0;
        }
        else
        {
          // For small steps this is the phase change in radians from sample n-1 to n: the cross
          // product of the previous sample and the step, over the previous magnitude squared.
          // Example: going from 1,0 to 0.995,0.0998 gives 0.0998, close to the true 0.1 rad.
          Fm[i] = (I_data[i - 1] * (Q_data[i] - Q_data[i - 1]) - Q_data[i - 1] * (I_data[i] - I_data[i - 1])) / (Math.Pow(I_data[i - 1], 2) + Math.Pow(Q_data[i - 1], 2));
        }
      }

      double Fm00 = Fm.Sum() / count;
      for (int i = 0; i < count; i++)
      {
        Fm[i] = Fm[i] - Fm00;
        // Dividing by 2π turns radians per sample into cycles per sample, so 0.1 rad becomes about
        // 0.0159; the float cast narrows the value to single precision.
        Fm[i] = (float)(Fm[i] / (2 * Math.PI));
      }

      double[] fft_cos = new double[count];
      double[] fft_sin = new double[count];
      DemodulationLF = new double[count];
      // One-sided output: only the first count / 2 bins are kept, so 8 samples give 4 bins.
      double[] mod_sp_sra = new double[count / 2];

      spectrumDemodulationLF = new double[count / 2];
      spectrumDemodulationLF_mkV = new double[count / 2];
      switch (typeDemodulation)
      {
        case TypeDemodulationAnalyser.AM:
          // This assigns the array itself, not a copy, so the FFT below overwrites Am or Fm.
          fft_cos = Am;
          break;
        case TypeDemodulationAnalyser.FM:
          fft_cos = Fm;
          break;
      }

      // The copy keeps the time-domain signal, which the in-place FFT would otherwise replace; it
      // must stay before Fourier.Forward.
      for (int i = 0; i < count; i++)
      {
        DemodulationLF[i] = fft_cos[i];
      }

      Fourier.Forward(fft_cos, fft_sin, FourierOptions.Matlab);

      for (int i = 0; i < count / 2; i++)
      {
        // Doubling folds in the mirrored negative-frequency half, and dividing by count undoes the
        // FFT gain. Example: a cosine of amplitude 1 over 8 samples at bin 1 has magnitude 4,
        // giving 2·4/8 = 1.
        mod_sp_sra[i] = 2 * Math.Sqrt(fft_cos[i] * fft_cos[i] + fft_sin[i] * fft_sin[i]) / (count);
        // The same amplitude is converted twice, into the chosen unit and into mkVolt, both times
        // treated as watts.
        spectrumDemodulationLF[i] = ConverterUnitsMeasure.Convert(mod_sp_sra[i], TypeUnitMeasure.Watt, unitMeasureDemodulation, 50);
        spectrumDemodulationLF_mkV[i] = ConverterUnitsMeasure.Convert(mod_sp_sra[i], TypeUnitMeasure.Watt, TypeUnitMeasure.mkVolt, 50);
      }
      return Errors.NoError;
    }
  }
}

/*
 * Simulates a spectrum analyzer with two modes, sweep and IQ. Each setter clamps some fields of
 * its parameters into the constant ranges, checks the frequency span, stores the parameters and
 * switches the mode flag. GetSweep and GetIQ check that flag, build random data from the stored
 * parameters, then block the calling thread for a time derived from those parameters. The sweep
 * output also passes through a detector filter. The start-frequency and bin-size getters give the
 * frequency axis of the stored sweep parameters.
 */
using System;

namespace AlmeRa.SpectrumAnalyzerSimulator
{
    public class SpectrumAnalyzer
    {
        public const double MinFrequency = 9e3;
        public const double MaxFrequency = 6e9;
        public const double MinBandwidth = 1e3;
        public const double MaxBandwidth = 1e8;
        public const double MinRBW = 1;
        public const double MaxRBW = 1e7;
        public const double MinVBW = 1;
        public const double MaxVBW = 1e7;
        public const double MinRefLevel = -100;
        public const double MaxRefLevel = 30;
        public const int MinAttenuator = 0;
        public const int MaxAttenuator = 60;
        public const int MinDecimation = 1;
        public const int MaxDecimation = 1000;
        public const int MinSamplesCount = 1;
        public const int MaxSamplesCount = (int)10e6;
        /// <summary>
        /// The sample rate is used only to work out the IQ acquisition delay.
        /// </summary>
        public const int SampleRate = (int)100e6; // 100 MHz

        public void SetSweepParameters(SweepParameters parameters)
        {
            // The struct arrives as a copy, so the clamping edits that copy. If the span check
            // throws, the stored parameters and the mode stay as they were.
            ValidateSweepParameters(ref parameters);
            _sweepParams = parameters;
            _isSweepMode = true;
        }

        public void SetIQParameters(IQParameters parameters)
        {
            ValidateIQParameters(ref parameters);
            _iqParams = parameters;
            _isSweepMode = false;
        }

        public float[] GetSweep()
        {
            // Before any sweep parameters have been set, RBW is still 0 and there is no sweep to
            // take.
            if (!_isSweepMode || _sweepParams.RBW == 0)
            {
                throw new InvalidOperationException("Analyzer is not in Sweep mode");
            }


            // Расчет количества bin's
            int binsCount = (int)(_sweepParams.Bandwidth / _sweepParams.RBW);
            // The bin count is the bandwidth divided by RBW, truncated. For example, a 1e6 Hz
            // bandwidth with a 1e3 Hz RBW gives 1000 bins; an RBW wider than the bandwidth falls
            // back to one bin.
            if (binsCount <= 0) binsCount = 1;

            // Генерация спектра
            float[] spectrum = new float[binsCount];

            for (int i = 0; i < spectrum.Length; i++)
            {
                // Базовый шум
                float noiseLevel = (float)(_sweepParams.ReferenceLevel - 50 + _random.NextDouble() * 20);

                // Добавляем случайные "шипы" (5% вероятность)
                if (_random.NextDouble() < 0.05)
                {
                    noiseLevel += (float)(10 + _random.NextDouble() * 20);
                }

                // Применяем общее ослабление
                noiseLevel -= _sweepParams.Attenuator;

                // Учитываем предусилитель
                if (_sweepParams.Preamp)
                {
                    noiseLevel += 20;
                }

                spectrum[i] = noiseLevel;
            }

            // Имитация времени Sweep
            System.Threading.Thread.Sleep((int)(MinBandwidth / _sweepParams.RBW));

            // Применение детектора
            return ApplyDetector(spectrum, _sweepParams.Detector);
        }

        public double GetSweepTraceStartFrequency()
        {
            // For example, a centre of 1e9 Hz with a 1e6 Hz bandwidth starts at 999.5e6 Hz. Bin i
            // then lies at the start plus i times the bin size.
            return _sweepParams.CenterFrequency - _sweepParams.Bandwidth / 2;
        }

        public double GetSweepTraceBinSize()
        {
            return _sweepParams.RBW;
        }

        public int GetIQCount()
        {
            // This matches the length of the array GetIQ returns.
            return _iqParams.SamplesCount * 2; // I и Q компоненты
        }

        public float[] GetIQ()
        {
            // The mode flag starts in sweep mode, so this throws until SetIQParameters has been
            // called.
            if (_isSweepMode)
            {
                throw new InvalidOperationException("Analyzer is not in IQ mode");
            }

            float[] iqData = new float[_iqParams.SamplesCount * 2];
            // Since t = i / Bandwidth, the phase advances by 2π·0.1 per sample, so the tone
            // repeats every 10 samples whatever the bandwidth.
            double omega = 2 * Math.PI * 0.1 * _iqParams.Bandwidth; // 10% от полосы

            for (int i = 0; i < _iqParams.SamplesCount; i++)
            {
                double t = i / _iqParams.Bandwidth;

                // Генерация синусоидального сигнала
                double iComponent = Math.Sin(omega * t);
                double qComponent = Math.Cos(omega * t);

                // Добавляем шум
                iComponent += _random.NextDouble() * 0.1;
                // This noise lies in [0, 0.1), so it only ever raises the components.
                qComponent += _random.NextDouble() * 0.1;

                // Имитация импульсных помех
                if (_random.NextDouble() < 0.01)
                {
                    iComponent += (_random.NextDouble() * 2 - 1);
                    qComponent += (_random.NextDouble() * 2 - 1);
                }

                // Масштабируем амплитуду согласно reference level
                double ampFactor = Math.Pow(10, (_iqParams.ReferenceLevel - 10) / 20);
                iComponent *= ampFactor;
                qComponent *= ampFactor;

                iqData[2 * i] = (float)iComponent;
                iqData[2 * i + 1] = (float)qComponent;
            }

            // Имитация времени сбора IQ-данных
            System.Threading.Thread.Sleep((int)(_iqParams.SamplesCount * 1000L / SampleRate));

            return iqData;
        }

        private float[] ApplyDetector(float[] spectrum, DetectorType detector)
        {
            float[] result = new float[spectrum.Length];

            switch (detector)
            {
                case DetectorType.Peak:
                    Array.Copy(spectrum, result, spectrum.Length);
                    break;

                case DetectorType.Sample:
                    for (int i = 0; i < spectrum.Length; i++)
                    {
                        // The sample detector adds jitter in [-1.5, 1.5) dB to each bin.
                        result[i] = spectrum[i] + (float)(_random.NextDouble() * 3 - 1.5);
                    }
                    break;

                case DetectorType.Average:
                    for (int i = 0; i < spectrum.Length; i++)
                    {
                        float sum = 0;
                        int count = 0;

                        // The window covers up to five bins centred on i and is cut at the array
                        // edges. For example, at i = 0 it averages bins 0 to 2, so count is 3.
                        for (int j = Math.Max(0, i - 2); j <= Math.Min(spectrum.Length - 1, i + 2); j++)
                        {
                            sum += spectrum[j];
                            count++;
                        }

                        result[i] = sum / count;
                    }
                    break;

                case DetectorType.RMS:
                    for (int i = 0; i < spectrum.Length; i++)
                    {
                        float sumSq = 0;
                        int count = 0;

                        for (int j = Math.Max(0, i - 2); j <= Math.Min(spectrum.Length - 1, i + 2); j++)
                        {
                            // The levels are in dB: the square of the voltage is 10^(level/10),
                            // and the mean square goes back to dB, so the sign of the level stays.
                            sumSq += (float)Math.Pow(10, spectrum[j] / 10);
                            count++;
                        }

                        // For example, a window whose bins are all -40 dB gives back -40 dB.
                        result[i] = (float)(10 * Math.Log10(sumSq / count));
                    }
                    break;
            }

            // A detector value matched by no case returns an array of zeros.
            return result;
        }
        private void ValidateSweepParameters(ref SweepParameters parameters)
        {
            // The span is checked only after clamping. For example, a centre clamped to 9e3 Hz
            // with a 1e3 Hz bandwidth starts at 8.5e3 Hz and throws.
            parameters.CenterFrequency = Math.Max(MinFrequency, Math.Min(MaxFrequency, parameters.CenterFrequency));
            parameters.Bandwidth = Math.Max(MinBandwidth, Math.Min(MaxBandwidth, parameters.Bandwidth));
            parameters.RBW = Math.Max(MinRBW, Math.Min(MaxRBW, parameters.RBW));

            if (parameters.CenterFrequency - parameters.Bandwidth / 2 < MinFrequency ||
                parameters.CenterFrequency + parameters.Bandwidth / 2 > MaxFrequency)
            {
                throw new ArgumentException($"Frequency range {parameters.CenterFrequency - parameters.Bandwidth / 2} Hz to {parameters.CenterFrequency + parameters.Bandwidth / 2} Hz is out of allowed range {MinFrequency} Hz to {MaxFrequency} Hz");
            }
        }

        private void ValidateIQParameters(ref IQParameters parameters)
        {
            parameters.CenterFrequency = Math.Max(MinFrequency, Math.Min(MaxFrequency, parameters.CenterFrequency));
            parameters.Bandwidth = Math.Max(MinBandwidth, Math.Min(MaxBandwidth, parameters.Bandwidth));
            // IQ validation also clamps the reference level, decimation and sample count, which
            // the sweep check leaves as given.
            parameters.ReferenceLevel = Math.Max(MinRefLevel, Math.Min(MaxRefLevel, parameters.ReferenceLevel));
            parameters.Decimation = Math.Max(MinDecimation, Math.Min(MaxDecimation, parameters.Decimation));
            parameters.SamplesCount = Math.Max(MinSamplesCount, Math.Min(MaxSamplesCount, parameters.SamplesCount));

            if (parameters.CenterFrequency - parameters.Bandwidth / 2 < MinFrequency ||
                parameters.CenterFrequency + parameters.Bandwidth / 2 > MaxFrequency)
            {
                throw new ArgumentException($"Frequency range {parameters.CenterFrequency - parameters.Bandwidth / 2} Hz to {parameters.CenterFrequency + parameters.Bandwidth / 2} Hz is out of allowed range {MinFrequency} Hz to {MaxFrequency} Hz");
            }
        }

        private bool _isSweepMode = true; // Режим изначально Sweep
        /// <summary>
        /// Left at its default until the first SetSweepParameters call, so RBW is 0 and GetSweep
        /// refuses to run.
        /// </summary>
        private SweepParameters _sweepParams;
        private IQParameters _iqParams;
        /// <summary>
        /// A single generator feeds all the noise, spikes, jitter and impulses in both modes.
        /// </summary>
        private Random _random = new Random();
    }
}

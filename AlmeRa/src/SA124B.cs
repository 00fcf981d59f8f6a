/*
 * Drives an sa_api device through the stored handle over the SA124 frequency range.
 * SetParametersAsync makes no device calls and only clamps and reconciles the start, stop, centre
 * and span properties. GetSweepData sizes its buffers from a sweep query and then polls partial
 * sweeps until the sweep is complete. It updates progress, stops on cancellation, and picks each
 * point by detector and unit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ParnasBaseControls;

namespace AlmeRa
{
	public class SA124B : AnalyserBase
	{
		#region Fields

		private int sa_handle;

		#endregion

		#region Constructors

		public SA124B(int sa_handle)
		{
			this.sa_handle = sa_handle;

			FrequencyMinimum = sa_api.SA124_MIN_FREQ;
			FrequencyMaximum = sa_api.SA124_MAX_FREQ;

			CentralFrequency = 6.5e9;
			CentralFrequencyMinimum = sa_api.SA124_MIN_FREQ;
			CentralFrequencyMaximum = sa_api.SA124_MAX_FREQ;

			Span = 1e6;
			SpanMinimum = sa_api.SA_MIN_SPAN;
			// SpanMaximum starts at the top frequency and is replaced by the full range width on
			// each SetParametersAsync call.
			SpanMaximum = sa_api.SA124_MAX_FREQ;

			StartFrequency = 5e9;
			StartFrequencyMinimum = sa_api.SA124_MIN_FREQ;
			StartFrequencyMaximum = sa_api.SA124_MAX_FREQ;

			StopFrequency = 7e9;
			StopFrequencyMinimum = sa_api.SA124_MIN_FREQ;
			StopFrequencyMaximum = sa_api.SA124_MAX_FREQ;

			RefLevel = 0.0;
			RefLevelMinimum = -1e2;
			RefLevelMaximum = sa_api.SA_MAX_REF;
			IsAutoRefLevel = false;

			AttenuatorFromList = TupleAttenuatorAnalyser._0dB;
			AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>> { TupleAttenuatorAnalyser._0dB, TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._20dB, TupleAttenuatorAnalyser._30dB };
			AttenuatorIsList = true;
			IsAutoAttenuator = true;

			RBW = 1e3;
			RBWMinimum = sa_api.SA_MIN_RBW;
			RBWMaximum = sa_api.SA_MAX_RBW;
			IsAutoRBW = true;

			VBW = 1e3;
			VBWMinimum = 0.1;
			VBWMaximum = 1e7;
			IsAutoVBW = true;

			//gain
			Gain = TupleGainAnalyser._16_dB_Attenuation;
			GainList = new List<Tuple<TypeGainAnalyser, string>> { TupleGainAnalyser._16_dB_Attenuation, TupleGainAnalyser.Mid_Range, TupleGainAnalyser._12_dB_Digital_Gain };

			//Resolution
			Resolution = 1.0;
			ResolutionMinimum = 0;
			ResolutionMaximum = 1000.0;

			//detector
			Detector = TupleDetectorAnalyser.Average;
			DetectorList = new List<Tuple<TypeDetectorAnalyser, string>> { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };

			//window
			Window = TupleWindowAnalyser.FlatTop;
			WindowList = new List<Tuple<TypeWindowAnalyser, string>> { TupleWindowAnalyser.FlatTop, TupleWindowAnalyser.Gaussian_CISPR };

			//spur rejection
			SpurRejection = TupleSpurRejectionAnalyser.ByPass;
			SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>> { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };

			IsAvailablePreamplifier = false;
		}

		#endregion

		#region Method

		protected override async Task SetParametersAsync()
		{
			switch (FrequencyAssignment)
			{
				// Centre and span give start and stop, which are clamped to the range and then
				// turned back into centre and span. A centre 2e5 above FrequencyMinimum with Span
				// 1e6 clamps start to the minimum, leaving span 7e5 and a centre 1.5e5 higher.
				case TypeFrequencyAssignment.CenterSpan:
					StartFrequency = CentralFrequency - Span / 2;
					StopFrequency = CentralFrequency + Span / 2;
					if (StartFrequency < FrequencyMinimum)
					{
						StartFrequency = FrequencyMinimum;
						// This is reached when the whole window lies below the range, and stop is
						// pushed SpanMinimum above the new start.
						if (StopFrequency < StartFrequency)
						{
							StopFrequency = StartFrequency + SpanMinimum;
						}
					}

					if (StopFrequency > FrequencyMaximum)
					{
						StopFrequency = FrequencyMaximum;
						if (StopFrequency < StartFrequency)
						{
							StartFrequency = StopFrequency - SpanMinimum;
						}
					}

					CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2.0;
					Span = StopFrequency - StartFrequency;
					break;

				default:

					// Start and stop are clamped on their own and then define the centre and span.
					if (StartFrequency < FrequencyMinimum)
					{
						StartFrequency = FrequencyMinimum;
					}
					if (StopFrequency > FrequencyMaximum)
					{
						StopFrequency = FrequencyMaximum;
					}
					CentralFrequency = StartFrequency + (StopFrequency - StartFrequency) / 2.0;
					Span = StopFrequency - StartFrequency;
					break;
			}

			SpanMaximum = FrequencyMaximum - FrequencyMinimum;
		}


		protected override SweepData? GetSweepData()
		{
			int sweepLength = 0;
			double traceStartFrequency = 0, traceBinSize = 0;
			// The sweep length read here sizes all three arrays and is the value the loop waits
			// for.
			sa_api.saQuerySweepInfo(sa_handle, ref sweepLength, ref traceStartFrequency, ref traceBinSize);

			float[] max = new float[sweepLength];
			float[] min = new float[sweepLength];
			double[] data = new double[sweepLength];

			int sweepStart = 0, sweepStop = 0;


			// The progress fraction uses sweepStop out of sweepLength. The loop exits only
			// when the device reports every point as set.
			FullProgress = sweepLength;


			while (sweepStop != sweepLength)
			{
				// Cancellation is checked before each partial read. It calls stopped() and returns
				// null, dropping what was read so far.
				if (cancelReadToken.IsCancellationRequested)
				{
					stopped();
					return null;
				}
				// isGettingData is raised on each pass and is not cleared in this method.
				isGettingData = true;

				// Each call fills more of max and min and moves sweepStop forward, and sweepStop
				// also drives CurrentProgress.
				sa_api.saGetPartialSweep_32f(sa_handle, max, min, ref sweepStart, ref sweepStop);
				CurrentProgress = sweepStop;

				// This only turns the progress indicator on and never off.
				if (!IsVisibleProgress && CurrentProgress / FullProgress <= 0.3)
					IsVisibleProgress = true;

			}


			for (int i = 0; i < sweepLength; i++)
			{
				// RMS takes max as read. Otherwise PosPeak reads min and the other detectors read
				// max, and those values are converted for any unit other than dBm and dBuV_m.
				if (Detector.Item1 == TypeDetectorAnalyser.RMS)
				{
					data[i] = max[i];
				}
				else
				{
					data[i] = Detector.Item1 == TypeDetectorAnalyser.PosPeak ? min[i] : max[i];

					if (UnitMeasure.Item1 != TypeUnitMeasure.dBm && UnitMeasure.Item1 != TypeUnitMeasure.dBuV_m)
					{
						data[i] = ConverterUnitsMeasure.Convert(data[i], TypeUnitMeasure.W, TypeUnitMeasure.dBm, 50);
					}
				}
			}

			return new SweepData(data);
		}

		#endregion
	}
}

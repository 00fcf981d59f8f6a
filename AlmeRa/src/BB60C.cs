/*
 * Configures a bb_api device through the handle given to the constructor, using the settings held
 * by AnalyserBase, and turns the device's traces into SweepData. The constructor sets the limits
 * and option lists. SetParametersAsync maps the chosen clock, attenuator, gain, window, spur
 * rejection, unit and detector to bb_api codes, then starts either a sweep or an IQ stream and
 * writes the trace start and bin size back to shared properties. GetSweepData reads one trace per
 * call, and its min/max choice follows the acquisition chosen there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using ParnasBaseControls;

namespace AlmeRa
{
	public class BB60C : AnalyserBase
	{
		/// <summary>
		/// Lookup table for automatic RBW. Row 0 holds rising span thresholds and row 1 holds the
		/// RBW for each column, so GetRBWAuto needs both rows to be the same length.
		/// </summary>
		private static readonly double[,] valuesSpikeBB = { { 1e2, 35e4, 75e4, 35e5, 75e5, 35e6, 15e7, 75e7 }, { 1e2, 3e2, 1e3, 3e3, 1e4, 3e4, 1e5, 3e5 }, };

		#region Fields

		private int bb_handle;

		#endregion

		#region Constructors

		public BB60C(int bb_handle)
		{
			FrequencyMinimum = bb_api.BB_MIN_FREQ;
			FrequencyMaximum = bb_api.BB_MAX_FREQ;

			//FreqRange
			CentralFrequency = 1e9;
			CentralFrequencyMinimum = bb_api.BB_MIN_FREQ;
			CentralFrequencyMaximum = bb_api.BB_MAX_FREQ;

			Span = 1e6;
			SpanMinimum = bb_api.BB_MIN_SPAN;
			SpanMaximum = bb_api.BB_MAX_SPAN;

			StartFrequency = 1e9;
			// The start and stop limits reach half of BB_MIN_SPAN past the device limits, so a
			// narrowest window centred on either limit ends exactly on these bounds.
			StartFrequencyMinimum = bb_api.BB_MIN_FREQ - bb_api.BB_MIN_SPAN / 2.0;
			StartFrequencyMaximum = bb_api.BB_MAX_FREQ + bb_api.BB_MIN_SPAN / 2.0;

			StopFrequency = 1e9;
			StopFrequencyMinimum = bb_api.BB_MIN_FREQ - bb_api.BB_MIN_SPAN / 2.0;
			StopFrequencyMaximum = bb_api.BB_MAX_FREQ + bb_api.BB_MIN_SPAN / 2.0;

			RefLevel = 0.0;
			RefLevelMinimum = -100.0;
			RefLevelMaximum = 23.0;
			IsAutoRefLevel = false;

			AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>> { TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._20dB, TupleAttenuatorAnalyser._30dB };
			AttenuatorIsList = true;
			IsAutoAttenuator = true;

			RBW = 1e3;
			RBWMinimum = bb_api.BB_MIN_RBW;
			RBWMaximum = bb_api.BB_MAX_RBW;
			IsAutoRBW = true;

			VBW = 1e3;
			VBWMinimum = bb_api.BB_MIN_BW;
			VBWMaximum = bb_api.BB_MAX_BW;
			IsAutoVBW = true;


			Resolution = 1.0;
			ResolutionMinimum = 0;
			ResolutionMaximum = 1000.0;

			//gain
			Gain = TupleGainAnalyser._0dB;
			GainList = new List<Tuple<TypeGainAnalyser, string>> { TupleGainAnalyser._0dB, TupleGainAnalyser._5dB, TupleGainAnalyser._30dB, TupleGainAnalyser._35dB };

			//detector
			Detector = TupleDetectorAnalyser.Average;
			DetectorList = new List<Tuple<TypeDetectorAnalyser, string>> { TupleDetectorAnalyser.PosPeak, TupleDetectorAnalyser.Average, TupleDetectorAnalyser.NegPeak, TupleDetectorAnalyser.RMS };

			//window
			Window = TupleWindowAnalyser.FlatTop;
			WindowList = new List<Tuple<TypeWindowAnalyser, string>> { TupleWindowAnalyser.FlatTop, TupleWindowAnalyser.Nuttall, TupleWindowAnalyser.Gaussian_CISPR };

			//spur rejection
			SpurRejection = TupleSpurRejectionAnalyser.ByPass;
			SpurRejectionList = new List<Tuple<TypeSpurRejectionAnalyser, string>> { TupleSpurRejectionAnalyser.ByPass, TupleSpurRejectionAnalyser.Enable };


			IsAvailablePreamplifier = false;

			this.bb_handle = bb_handle;

		}

		#endregion

		#region Method

		protected override async Task SetParametersAsync()
		{
			// The reference clock is set in both modes. A value outside these three cases makes no
			// call.
			switch (RefClock.Item1)
			{
				case TypeRefClockAnalyser.In:
					bb_api.bbSetTgReference(bb_handle, bb_api.TG_REF_EXTERNAL_IN);
					break;
				case TypeRefClockAnalyser.Out:
					bb_api.bbSetTgReference(bb_handle, bb_api.TG_REF_INTERNAL_OUT);
					break;
				case TypeRefClockAnalyser.Disable:
					bb_api.bbSetTgReference(bb_handle, bb_api.TG_REF_UNUSED);
					break;
			}

			// Auto attenuation sends BB_AUTO_ATTEN. A manual choice is sent as a step index from 0
			// to 3, not in dB, so 20 dB becomes 2.
			int attenuator = bb_api.BB_AUTO_ATTEN;
			if (!IsAutoAttenuator)
			{
				switch (AttenuatorFromList.Item1)
				{
					case TypeAttenuatorAnalyser._0dB:
						attenuator = 0;
						break;
					case TypeAttenuatorAnalyser._10dB:
						attenuator = 1;
						break;
					case TypeAttenuatorAnalyser._20dB:
						attenuator = 2;
						break;
					case TypeAttenuatorAnalyser._30dB:
						attenuator = 3;
						break;
				}
			}

			// Without a manual choice the device picks the gain. In manual mode the 0, 5, 30 and 35 dB
			// steps map to the index 0 to 3.
			int gain = bb_api.BB_AUTO_GAIN;
			if (!IsAutoGain)
			{
				switch (Gain.Item1)
				{
					case TypeGainAnalyser._0dB:
						gain = 0;
						break;
					case TypeGainAnalyser._5dB:
						gain = 1;
						break;
					case TypeGainAnalyser._30dB:
						gain = 2;
						break;
					case TypeGainAnalyser._35dB:
						gain = 3;
						break;
				}
			}

			switch (Mode.Item1)
			{
				case TypeModeAnalyser.Sweeping:

					// The lower edge is kept at or above FrequencyMinimum by moving the centre,
					// not by narrowing the span. With Span 1e6, a centre that is too low becomes
					// FrequencyMinimum + 5e5.
					if (CentralFrequency - Span / 2 < FrequencyMinimum)
					{
						CentralFrequency = FrequencyMinimum + Span / 2;
					}

					bb_api.bbConfigureCenterSpan(bb_handle, CentralFrequency, Span);
					bb_api.bbConfigureRefLevel(bb_handle, RefLevel);
					bb_api.bbConfigureGainAtten(bb_handle, gain, attenuator);

					uint rbwShape = bb_api.BB_RBW_SHAPE_NUTTALL;
					switch (Window.Item1)
					{
						case TypeWindowAnalyser.Nuttall:
							rbwShape = bb_api.BB_RBW_SHAPE_NUTTALL;
							break;
						case TypeWindowAnalyser.FlatTop:
							rbwShape = bb_api.BB_RBW_SHAPE_FLATTOP;
							break;
						case TypeWindowAnalyser.Gaussian_CISPR:
							rbwShape = bb_api.BB_RBW_SHAPE_CISPR;
							break;
					}

					uint spurRej = bb_api.BB_NO_SPUR_REJECT;
					switch (SpurRejection.Item1)
					{
						case TypeSpurRejectionAnalyser.ByPass:
							spurRej = bb_api.BB_NO_SPUR_REJECT;
							break;
						case TypeSpurRejectionAnalyser.Enable:
							spurRej = bb_api.BB_SPUR_REJECT;
							break;
					}


					// Auto RBW is recomputed from the span on each call and written back to RBW,
					// so auto VBW then copies the new value.
					if (IsAutoRBW)
					{
						RBW = GetRBWAuto(CentralFrequency, Span);
					}

					if (IsAutoVBW)
					{
						VBW = RBW;
					}

					IsAvailableSpurRejection = true;
					// Spur rejection is marked available only in sweep mode, and the IQ branch
					// clears it.
					bb_api.bbConfigureSweepCoupling(bb_handle, RBW, VBW, 1e-3, rbwShape, spurRej);


					// The scale follows the unit: dB units use log and linear units use lin, while
					// RMS always uses log. GetSweepData uses the same split to decide whether to
					// convert.
					uint scale = 0;
					if (Detector.Item1 != TypeDetectorAnalyser.RMS)
					{
						switch (UnitMeasure.Item1)
						{
							case TypeUnitMeasure.dBm:
							case TypeUnitMeasure.dBuV_m:
								scale = bb_api.BB_LOG_SCALE;
								break;
							case TypeUnitMeasure.v:
							case TypeUnitMeasure.u:
							case TypeUnitMeasure.m:
							case TypeUnitMeasure.W:
								scale = bb_api.BB_LIN_SCALE;
								break;
						}
					}
					else
					{
						scale = bb_api.BB_LOG_SCALE;
					}


					// Average and RMS share the averaging acquisition, and both peak detectors
					// request the min and max traces.
					switch (Detector.Item1)
					{
						case TypeDetectorAnalyser.Average:
						case TypeDetectorAnalyser.RMS:
							bb_api.bbConfigureAcquisition(bb_handle, bb_api.BB_AVERAGE, scale);
							break;

						case TypeDetectorAnalyser.PosPeak:
						case TypeDetectorAnalyser.NegPeak:
							bb_api.bbConfigureAcquisition(bb_handle, bb_api.BB_MIN_AND_MAX, scale);
							break;
					}


					// Trace info is queried after bbInitiate. The sweep length returned here is
					// dropped and queried again in GetSweepData.
					bb_api.bbInitiate(bb_handle, bb_api.BB_SWEEPING, 0);

					uint sweepLength = 0;
					double binSize = 0, startFrequency = 0;
					bb_api.bbQueryTraceInfo(bb_handle, ref sweepLength, ref binSize, ref startFrequency);
					TraceBinSize = binSize;
					TraceStartFrequency = startFrequency;

					// Start and stop come from the possibly moved centre, so centre 1e9 with span
					// 1e6 gives 9.995e8 to 1.0005e9.
					StartFrequency = CentralFrequency - Span / 2;
					StopFrequency = CentralFrequency + Span / 2;

					break;

				case TypeModeAnalyser.IQStream:
				case TypeModeAnalyser.Demodulation:

					IsAvailableSpurRejection = false;

					// GetDecimation gets the base IQ rate, the decimation limits and Span. It
					// returns a decimation and the sample rate that fills SamplingRate and
					// RealSpan.
					int decimation = GetDecimation(bb_api.BB_IQ_SAMPLE_RATE, bb_api.BB_MIN_DECIMATION, bb_api.BB_MAX_DECIMATION, Span, out double _samplingRate);
					SamplingRate = _samplingRate;
					RealSpan = SamplingRate;

					// Span is capped first by the sample rate and then by the table for that
					// decimation. For example, decimation 4 with Span 1e7 ends at no more than
					// 8e6.
					if (RealSpan < Span)
					{
						Span = RealSpan;
					}

					double maximumSpanAvailable = GetMaximumBandwidth(decimation);
					if (Span > maximumSpanAvailable)
					{
						Span = maximumSpanAvailable;
					}

					bb_api.bbConfigureCenterSpan(bb_handle, CentralFrequency, Span);
					bb_api.bbConfigureRefLevel(bb_handle, RefLevel);
					bb_api.bbConfigureGainAtten(bb_handle, gain, attenuator);
					bb_api.bbConfigureIQ(bb_handle, decimation, Span);
					bb_api.bbInitiate(bb_handle, bb_api.BB_STREAMING, bb_api.BB_STREAM_IQ);

					StartFrequency = CentralFrequency - Span / 2;
					StopFrequency = CentralFrequency + Span / 2;

					// The trace start uses RealSpan, while StartFrequency and StopFrequency use
					// the capped Span.
					TraceStartFrequency = CentralFrequency - RealSpan / 2;
					TraceBinSize = Resolution;


					break;
			}
		}


		/// <summary>
		/// Scans from column 1 and returns the RBW one column before the first threshold above
		/// span. Span 1e6 stops at 35e5 in column 3 and returns 1e3. A span below 35e4 gives 1e2,
		/// and a span of 75e7 or more gets 3e5.
		/// </summary>
		public static double GetRBWAuto(double centralFrequency, double span)
		{
			for (int i = 1; i < valuesSpikeBB.GetLongLength(1); i++)
			{
				if (span < valuesSpikeBB[0, i])
				{
					return valuesSpikeBB[1, i - 1];
				}
			}

			return valuesSpikeBB[1, valuesSpikeBB.GetLongLength(1) - 1];
		}


		/// <summary>
		/// Only powers of two from 1 to 8192 have their own entry. Any other value, including 0,
		/// gets 4000.
		/// </summary>
		public static double GetMaximumBandwidth(int decimation)
		{
			switch (decimation)
			{
				case 1:
					return 2.7e7;
				case 2:
					return 1.78e7;
				case 4:
					return 8e6;
				case 8:
					return 3.75e6;
				case 16:
					return 2e6;
				case 32:
					return 1e6;
				case 64:
					return 500000;
				case 128:
					return 250000;
				case 256:
					return 140000;
				case 512:
					return 65000;
				case 1024:
					return 30000;
				case 2048:
					return 15000;
				case 4096:
					return 8000;
				case 8192:
				default:
					return 4000;
			}
		}


		/// <summary>
		/// Queries the trace size, fetches the min and max arrays of that length and keeps one
		/// value per bin. It never returns null.
		/// </summary>
		protected override SweepData? GetSweepData()
		{
			uint fetchSize = 0;
			double traceBinSize = 0, traceStartFrequency = 0;
			bb_api.bbQueryTraceInfo(bb_handle, ref fetchSize, ref traceBinSize, ref traceStartFrequency);

			double[] minTrace = new double[fetchSize];
			double[] maxTrace = new double[fetchSize];

			bb_api.bbFetchTrace(bb_handle, (int)fetchSize, minTrace, maxTrace);


			double[] data = new double[fetchSize];

			for (int i = 0; i < fetchSize; i++)
			{
				// PosPeak reads the max trace, while Average, NegPeak and RMS read the min trace.
				if (Detector.Item1 != TypeDetectorAnalyser.RMS)
				{
					switch (UnitMeasure.Item1)
					{
						case TypeUnitMeasure.dBm:
						case TypeUnitMeasure.dBuV_m:
							data[i] = Detector.Item1 == TypeDetectorAnalyser.PosPeak ? maxTrace[i] : minTrace[i];
							break;
						case TypeUnitMeasure.v:
						case TypeUnitMeasure.u:
						case TypeUnitMeasure.m:
						case TypeUnitMeasure.W:
							// Linear units were configured with BB_LIN_SCALE, and each point goes
							// through ConverterUnitsMeasure.Convert with W, dBm and 50.
							data[i] = ConverterUnitsMeasure.Convert(Detector.Item1 == TypeDetectorAnalyser.PosPeak ? maxTrace[i] : minTrace[i], TypeUnitMeasure.W, TypeUnitMeasure.dBm, 50);
							break;
					}
				}
				else
				{
					// RMS was configured with the log scale, so its points are kept as read.
					data[i] = Detector.Item1 == TypeDetectorAnalyser.PosPeak ? maxTrace[i] : minTrace[i];
				}
			}

			return new SweepData(data);
		}

		#endregion
	}
}

/*
 * Sets the limits and option lists for an SA44 analyser and adds no methods. Any configuration or
 * sweep behaviour is inherited from AnalyserBase. Unlike the other device classes here, it keeps
 * no device handle.
 */
using System;
using System.Collections.Generic;

namespace AlmeRa
{
	public class SA44B : AnalyserBase
	{
		#region Constructors

		public SA44B()
		{
			// The device limits come from sa_api constants, while the centre, span, start and stop
			// maxima are fixed at 4.4e9.
			FrequencyMinimum = sa_api.SA44_MIN_FREQ;
			FrequencyMaximum = sa_api.SA44_MAX_FREQ;

			CentralFrequency = 2e9;
			CentralFrequencyMinimum = 1-0;
			CentralFrequencyMaximum = 4.4e9;

			Span = 1e6;
			SpanMinimum = 1;
			SpanMaximum = 4.4e9;

			StartFrequency = 1e9;
			StartFrequencyMinimum = 1e5;
			StartFrequencyMaximum = 4.4e9;

			StopFrequency = 1e9;
			StopFrequencyMinimum = 1e5;
			StopFrequencyMaximum = 4.4e9;

			RefLevel = 0.0;
			RefLevelMinimum = -1e2;
			RefLevelMaximum = 23.0;
			IsAutoRefLevel = false;


			// Attenuation steps by 5 dB here, from 0 to 15 dB.
			AttenuatorList = new List<Tuple<TypeAttenuatorAnalyser, string>> { TupleAttenuatorAnalyser._0dB, TupleAttenuatorAnalyser._5dB, TupleAttenuatorAnalyser._10dB, TupleAttenuatorAnalyser._15dB };
			AttenuatorIsList = true;
			IsAutoAttenuator = true;

			// RBW and VBW share the same range, from 0.1 to 1e7.
			RBW = 1e3;
			RBWMinimum = 0.1;
			RBWMaximum = 1e7;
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

			//preamplifier
			Preamplifier = TuplePreamplifierAnalyser.On;
			// This is the only device class here that sets a preamplifier and its list, with On
			// and ForcedOff.
			PreamplifierList = new List<Tuple<TypePreamplifierAnalyser, string>> { TuplePreamplifierAnalyser.On, TuplePreamplifierAnalyser.ForcedOff };
		}

		#endregion
	}
}

/*
 * Pairs gain settings with text labels: three named settings and six plain dB steps, each a static
 * property with a private setter. Asrv20 sets IsAvailableGain to false and fills no gain list.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleGainAnalyser
{
    public static Tuple<TypeGainAnalyser, string> _16_dB_Attenuation { get; private set; } = new(TypeGainAnalyser._16_dB_Attenuation, "16 dB Attenuation");
    public static Tuple<TypeGainAnalyser, string> Mid_Range { get; private set; } = new(TypeGainAnalyser.Mid_Range, "Mid-Range");
    public static Tuple<TypeGainAnalyser, string> _12_dB_Digital_Gain { get; private set; } = new(TypeGainAnalyser._12_dB_Digital_Gain, "12 dB Digital Gain");
    public static Tuple<TypeGainAnalyser, string> _0dB { get; private set; } = new(TypeGainAnalyser._0dB, "0 dB");
    public static Tuple<TypeGainAnalyser, string> _5dB { get; private set; } = new(TypeGainAnalyser._5dB, "5 dB");
    public static Tuple<TypeGainAnalyser, string> _15dB { get; private set; } = new(TypeGainAnalyser._15dB, "15 dB");
    public static Tuple<TypeGainAnalyser, string> _20dB { get; private set; } = new(TypeGainAnalyser._20dB, "20 dB");
    public static Tuple<TypeGainAnalyser, string> _30dB { get; private set; } = new(TypeGainAnalyser._30dB, "30 dB");
    public static Tuple<TypeGainAnalyser, string> _35dB { get; private set; } = new(TypeGainAnalyser._35dB, "35 dB");
}

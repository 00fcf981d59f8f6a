/*
 * Holds seven attenuator options, from 0 to 30 dB in 5 dB steps, each pairing a
 * TypeAttenuatorAnalyser value with its text label. The static properties are created once and
 * have private setters, so outside code can read them but not replace them.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleAttenuatorAnalyser
{
    public static Tuple<TypeAttenuatorAnalyser, string> _0dB { get; private set; } = new(TypeAttenuatorAnalyser._0dB, "0 dB");
    public static Tuple<TypeAttenuatorAnalyser, string> _5dB { get; private set; } = new(TypeAttenuatorAnalyser._5dB, "5 dB");
    public static Tuple<TypeAttenuatorAnalyser, string> _10dB { get; private set; } = new(TypeAttenuatorAnalyser._10dB, "10 dB");
    public static Tuple<TypeAttenuatorAnalyser, string> _15dB { get; private set; } = new(TypeAttenuatorAnalyser._15dB, "15 dB");
    public static Tuple<TypeAttenuatorAnalyser, string> _20dB { get; private set; } = new(TypeAttenuatorAnalyser._20dB, "20 dB");
    public static Tuple<TypeAttenuatorAnalyser, string> _25dB { get; private set; } = new(TypeAttenuatorAnalyser._25dB, "25 dB");
    public static Tuple<TypeAttenuatorAnalyser, string> _30dB { get; private set; } = new(TypeAttenuatorAnalyser._30dB, "30 dB");
}

/*
 * Pairs the AM and FM demodulation types with their text labels, in two static properties that
 * outside code cannot reassign.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleDemodulationAnalyser
{
    public static Tuple<TypeDemodulationAnalyser, string> AM { get; private set; } = new(TypeDemodulationAnalyser.AM, "AM");
    public static Tuple<TypeDemodulationAnalyser, string> FM { get; private set; } = new(TypeDemodulationAnalyser.FM, "FM");
}

/*
 * Pairs the reference clock choices with labels. Asrv20 maps In to the external source, Out to the
 * internal source with output on, and Disable to internal with output off. After each update it
 * rebuilds RefClock from the returned profile.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;

public struct TupleRefClockAnalyser
{
    public static Tuple<TypeRefClockAnalyser, string> In { get; private set; } = new(TypeRefClockAnalyser.In, "Вход");
    public static Tuple<TypeRefClockAnalyser, string> Out { get; private set; } = new(TypeRefClockAnalyser.Out, "Выход");
    public static Tuple<TypeRefClockAnalyser, string> Disable { get; private set; } = new(TypeRefClockAnalyser.Disable, "Выкл.");
}

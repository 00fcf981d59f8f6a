/*
 * Pairs preamplifier states with labels. Asrv20 offers AutoOn and ForcedOff; On has no case in its
 * switches, so choosing it keeps the profile's earlier state.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TuplePreamplifierAnalyser
{
    public static readonly Tuple<TypePreamplifierAnalyser, string> AutoOn = new(TypePreamplifierAnalyser.AutoOn, "Авто вкл.");
    public static readonly Tuple<TypePreamplifierAnalyser, string> ForcedOff = new(TypePreamplifierAnalyser.ForcedOff, "Выкл.");
    public static readonly Tuple<TypePreamplifierAnalyser, string> On = new(TypePreamplifierAnalyser.On, "Вкл.");
}

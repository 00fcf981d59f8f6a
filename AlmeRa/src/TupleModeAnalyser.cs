/*
 * Pairs the three operating modes with text labels as static readonly fields. Asrv20's
 * SetParametersAsync gives IQStream and Demodulation the same setup.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleModeAnalyser
{
    public static readonly Tuple<TypeModeAnalyser, string> Sweeping = new(TypeModeAnalyser.Sweeping, "Sweeping");
    public static readonly Tuple<TypeModeAnalyser, string> IQStream = new(TypeModeAnalyser.IQStream, "IQ поток");
    public static readonly Tuple<TypeModeAnalyser, string> Demodulation = new(TypeModeAnalyser.Demodulation, "Demodulation");
}

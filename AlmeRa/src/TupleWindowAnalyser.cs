/*
 * Pairs window types with labels. Asrv20's sweep switch maps only FlatTop and Blackman_Nuttall,
 * the two it lists. Nuttall and Gaussian_CISPR would leave the sweep profile's window unchanged.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleWindowAnalyser
{
    public static readonly Tuple<TypeWindowAnalyser, string> FlatTop = new(TypeWindowAnalyser.FlatTop, "Плоская вершина");
    public static readonly Tuple<TypeWindowAnalyser, string> Blackman_Nuttall = new(TypeWindowAnalyser.Blackman_Nuttall, "Блэкмана, Наталла");
    public static readonly Tuple<TypeWindowAnalyser, string> Nuttall = new(TypeWindowAnalyser.Nuttall, "Наталла");
    public static readonly Tuple<TypeWindowAnalyser, string> Gaussian_CISPR = new(TypeWindowAnalyser.Gaussian_CISPR, "Гауссов");
}

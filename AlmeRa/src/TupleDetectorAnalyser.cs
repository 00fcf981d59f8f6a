/*
 * Pairs each detector type with a text label, one static property per detector, readable but not
 * replaceable from outside. Asrv20 offers Sample, PosPeak, Average, NegPeak and RMS, and its sweep
 * switch also maps MaxPower. AutoSample and Bypass have no case there, so choosing either leaves
 * the profile's detector unchanged.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleDetectorAnalyser
{
    public static Tuple<TypeDetectorAnalyser, string> Sample { get; private set; } = new(TypeDetectorAnalyser.Sample, "Выборка");
    public static Tuple<TypeDetectorAnalyser, string> PosPeak { get; private set; } = new(TypeDetectorAnalyser.PosPeak, "Максимальный пик");
    public static Tuple<TypeDetectorAnalyser, string> Average { get; private set; } = new(TypeDetectorAnalyser.Average, "Среднее");
    public static Tuple<TypeDetectorAnalyser, string> NegPeak { get; private set; } = new(TypeDetectorAnalyser.NegPeak, "Минимальный пик");
    public static Tuple<TypeDetectorAnalyser, string> MaxPower { get; private set; } = new(TypeDetectorAnalyser.MaxPower, "Максимальная мощность");
    public static Tuple<TypeDetectorAnalyser, string> RMS { get; private set; } = new(TypeDetectorAnalyser.RMS, "СКЗ");
    public static Tuple<TypeDetectorAnalyser, string> AutoSample { get; private set; } = new(TypeDetectorAnalyser.AutoSample, "ПостСэмпл");
    public static Tuple<TypeDetectorAnalyser, string> Bypass { get; private set; } = new(TypeDetectorAnalyser.Bypass, "Пропуск");
}

/*
 * Pairs spur rejection levels with labels as static readonly fields. Asrv20 lists ByPass, Standard
 * and Enhanced and maps only those three in sweep mode. Enable has no case there, so it leaves the
 * profile's previous setting.
 */
using ParnasBaseControls;
using System;

namespace AlmeRa;
public struct TupleSpurRejectionAnalyser
{
    public static readonly Tuple<TypeSpurRejectionAnalyser, string> ByPass = new(TypeSpurRejectionAnalyser.ByPass, "Выкл.");
    public static readonly Tuple<TypeSpurRejectionAnalyser, string> Standard = new(TypeSpurRejectionAnalyser.Standard, "Стандартная");
    public static readonly Tuple<TypeSpurRejectionAnalyser, string> Enhanced = new(TypeSpurRejectionAnalyser.Enhanced, "Расширенная");
    public static readonly Tuple<TypeSpurRejectionAnalyser, string> Enable = new(TypeSpurRejectionAnalyser.Enable, "Вкл.");
}

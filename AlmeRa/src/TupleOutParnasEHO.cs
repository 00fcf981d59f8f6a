namespace AlmeRa;

/// <summary>
/// Нержащая кортеж выхода ВЧО, ВЧН, ВЧП
/// </summary>
public struct TupleOutParnasEHO
{
    /// <summary>
    /// Кортеж выхода ВЧО
    /// </summary>
    public static Tuple<TypeAnalyser, string> VCHO { get; private set; } = new Tuple<TypeAnalyser, string>(TypeAnalyser.SA124B, "ВЧО");
    /// <summary>
    /// Кортеж выхода ВЧН и ВЧП
    /// </summary>
    public static Tuple<TypeAnalyser, string> VCHN_VCHP { get; private set; } = new Tuple<TypeAnalyser, string>(TypeAnalyser.SA44B, "ВЧН/ВЧП");
}

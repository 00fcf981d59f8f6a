// Stand-in for the ParnasBaseControls library: the kind of measuring tool (antenna or probe)
// connected to the analyser or the generator.
namespace ParnasBaseControls;

/// <summary>
/// A measuring tool kind with the label shown for it. Compare kinds through <see cref="Type"/>.
/// </summary>
public readonly struct TypeToolMeasure
{
    public enum Types
    {
        Electric,
        Magnetic,
        Inductor,
        CurrentCollector,
    }

    public Types Type { get; }
    public string Name { get; }

    public TypeToolMeasure(Types type, string name)
    {
        Type = type;
        Name = name;
    }

    /// <summary>The label, so lists and pickers can show the value directly.</summary>
    public override string ToString() => Name;

    public static readonly TypeToolMeasure Electric = new(Types.Electric, "Электрическая антенна");
    public static readonly TypeToolMeasure Magnetic = new(Types.Magnetic, "Магнитная антенна");
    public static readonly TypeToolMeasure Inductor = new(Types.Inductor, "Индуктор");
    public static readonly TypeToolMeasure CurrentCollector = new(Types.CurrentCollector, "Токосъёмник");
}

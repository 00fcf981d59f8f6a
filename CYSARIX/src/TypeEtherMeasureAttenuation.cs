/*
 * Pairs a Types value with a display name and keeps one shared instance for each of the two types.
 * ToString returns the name, so a control listing these values shows that text.
 */
using Avalonia.Controls;
using Eremex.AvaloniaUI.Controls.Common;
using Eremex.AvaloniaUI.Controls.Editors;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.LinearAlgebra.Complex;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.Statistics.Mcmc;
using AlmeRa;
using ParnasBaseControls;
using ParnasCharts;
using System;
using System.Reflection.PortableExecutable;
using System.Runtime;
using static CYSARIX.TypeEtherMeasureAttenuation;

namespace CYSARIX;

public struct TypeEtherMeasureAttenuation
{
    public string Name;
    public enum Types
    {
        Electric,
        Magnetic
    }
    public Types Type;

    public override string ToString()
    {
        return Name;
    }

    public TypeEtherMeasureAttenuation(Types type, string name)
    {
        Type = type;
        Name = name;
    }

    /// <summary>
    /// Being a struct, each read of these fields yields a copy, and two values with the same Type
    /// and Name are equal under the default struct Equals.
    /// </summary>
    public static TypeEtherMeasureAttenuation Electric = new(Types.Electric, "Электрическая компонента");
    public static TypeEtherMeasureAttenuation Magnetic = new(Types.Magnetic, "Магнитная компонента");
}

/*
 * Applies the same value-to-label pairing to two more enums. The kinds of TypeMeasureAEMP
 * measurement and the TypeNMD values each become a static Tuple of the value and its Russian text.
 */
using System;

namespace CYSARIX
{
    public struct  TupleMeasureAEMP
    {
        /// <summary>
        /// These are properties with a private setter, so code outside this struct can read them
        /// but cannot replace them. TupleNMD below uses public fields instead, which any code can
        /// reassign.
        /// </summary>
        public static Tuple<TypeMeasureAEMP, String> ElectricalComponentHF { get; private set; } = new Tuple<TypeMeasureAEMP, String>(TypeMeasureAEMP.ElectricalComponentHF, "Электрическая компонента ВЧ");
        public static Tuple<TypeMeasureAEMP, String> MagneticalComponentHF { get; private set; } = new Tuple<TypeMeasureAEMP, String>(TypeMeasureAEMP.MagneticalComponentHF, "Магнитная компонента ВЧ");
        public static Tuple<TypeMeasureAEMP, String> ElectricalSignal { get; private set; } = new Tuple<TypeMeasureAEMP, String>(TypeMeasureAEMP.ElectricalSignal, "Электрические сигналы");
    }

    public struct TupleNMD
    {
        public static Tuple<TypeNMD, String> FSB = new Tuple<TypeNMD, String>(TypeNMD.FSB, "ФСБ");
        public static Tuple<TypeNMD, String> FSTEK = new Tuple<TypeNMD, String>(TypeNMD.FSTEK, "ФСТЭК");
    }
}

/*
 * Pairs each TypeListFreuencyLF value with a Russian display label as a static tuple. Callers read
 * the enum value from Item1 and the text to show from Item2. Six pairings are defined: five octave
 * fractions and a custom option.
 */
using System;

namespace CYSARIX
{
    /// <summary>
    /// The struct has no instance data. Only its static fields carry meaning, so an instance
    /// created with new holds nothing.
    /// </summary>
    public struct TupleListFreuencyLF 
    {
        public static Tuple<TypeListFreuencyLF, string> Octave_1_1 = new Tuple<TypeListFreuencyLF, string>(TypeListFreuencyLF.Octave_1_1, "1/1 октавные");
        public static Tuple<TypeListFreuencyLF, string> Octave_1_3 = new Tuple<TypeListFreuencyLF, string>(TypeListFreuencyLF.Octave_1_3, "1/3 октавные");
        public static Tuple<TypeListFreuencyLF, string> Octave_1_6 = new Tuple<TypeListFreuencyLF, string>(TypeListFreuencyLF.Octave_1_6, "1/6 октавные");
        public static Tuple<TypeListFreuencyLF, string> Octave_1_12 = new Tuple<TypeListFreuencyLF, string>(TypeListFreuencyLF.Octave_1_12, "1/12 октавные");
        public static Tuple<TypeListFreuencyLF, string> Octave_1_24 = new Tuple<TypeListFreuencyLF, string>(TypeListFreuencyLF.Octave_1_24, "1/24 октавные");
        /// <summary>
        /// Custom is the only pairing whose label is not an octave fraction.
        /// </summary>
        public static Tuple<TypeListFreuencyLF, string> Custom = new Tuple<TypeListFreuencyLF, string>(TypeListFreuencyLF.Custom, "Пользовательский");
    }

}

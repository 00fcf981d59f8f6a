// Sweep and IQ parameters of the simulator. Mutable structs: they are built with
// object initialisers and clamped in place (passed by ref) by SpectrumAnalyzer.
namespace AlmeRa.SpectrumAnalyzerSimulator
{
    public enum DetectorType
    {
        Peak,
        Sample,
        Average,
        RMS
    }

    public enum WindowType
    {
        FlatTop,
        Blackman
    }

    public struct SweepParameters
    {
        public double CenterFrequency;
        public double Bandwidth;
        public double ReferenceLevel;
        public double RBW;
        public double VBW;
        public WindowType Window;
        public DetectorType Detector;
        public int Attenuator;
        public bool Preamp;
    }

    public struct IQParameters
    {
        public double CenterFrequency;
        public double Bandwidth;
        public double ReferenceLevel;
        public int Decimation;
        public int SamplesCount;
    }
}

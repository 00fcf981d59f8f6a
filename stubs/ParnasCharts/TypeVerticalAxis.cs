// Stand-in for the ParnasCharts library: the vertical axis a results series is drawn against.
namespace ParnasCharts
{
    /// <summary>
    /// Axis of a <see cref="SeriesResultsViewModel"/> on <see cref="ChartResults"/>.
    /// The callers' other spellings (Default, Y, Linear, DecibelMicrovolt) all name the left
    /// axis: every such series is a level plotted under the chart's LabelLeft.
    /// </summary>
    public enum TypeVerticalAxis
    {
        Left,
        Right,
        Default = Left,
        Y = Left,
        Linear = Left,
        DecibelMicrovolt = Left
    }
}

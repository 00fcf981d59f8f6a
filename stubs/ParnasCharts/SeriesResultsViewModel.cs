// Stand-in for the ParnasCharts library: one X/Y series of measurement results drawn by ChartResults.
using System;
using System.Collections.Generic;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ParnasCharts
{
    /// <summary>
    /// A line of (x, y) points (x is a frequency in Hz) with its name, colour and axis.
    /// Every change of the points raises <see cref="DataChanged"/>; the chart redraws on it.
    /// Points may be added from any thread.
    /// </summary>
    public partial class SeriesResultsViewModel : ObservableObject
    {
        private readonly List<(double X, double Y)> points = new List<(double X, double Y)>();

        [ObservableProperty]
        private string nameResult = "";

        [ObservableProperty]
        private TypeVerticalAxis typeVerticalAxis = TypeVerticalAxis.Left;

        [ObservableProperty]
        private Color color = Colors.SteelBlue;

        [ObservableProperty]
        private bool isVisible = true;

        /// <summary>Raised after the points change (Add, Clear, SetData).</summary>
        public event EventHandler DataChanged;

        public SeriesResultsViewModel()
        {
        }

        public SeriesResultsViewModel(string name, TypeVerticalAxis axis, Color color)
        {
            nameResult = name;
            typeVerticalAxis = axis;
            this.color = color;
        }

        /// <summary>Number of points.</summary>
        public int Count
        {
            get { lock (points) return points.Count; }
        }

        /// <summary>A copy of the points, in the order they were added.</summary>
        public (double X, double Y)[] GetPoints()
        {
            lock (points) return points.ToArray();
        }

        public void Add(double x, double y)
        {
            lock (points) points.Add((x, y));
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (points) points.Clear();
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Replaces all points with the given ones.</summary>
        public void SetData((double, double)[] data)
        {
            lock (points)
            {
                points.Clear();
                if (data != null)
                {
                    foreach (var p in data)
                        points.Add((p.Item1, p.Item2));
                }
            }
            DataChanged?.Invoke(this, EventArgs.Empty);
        }

        partial void OnIsVisibleChanged(bool value) => DataChanged?.Invoke(this, EventArgs.Empty);
    }
}

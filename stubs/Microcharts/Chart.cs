// Stand-in for Microcharts' charts: a chart is its entries and how to draw them. The app builds a line
// chart (DashboardViewModel.DailyOrderChart) but no view shows one, so nothing here draws.
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public enum LineMode
    {
        Straight,
    }

    public enum PointMode
    {
        Circle,
    }

    /// <summary>One point of a chart: its value and how it is labelled and coloured.</summary>
    public class ChartEntry
    {
        public ChartEntry(float value)
        {
            Value = value;
        }

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; }
        public SKColor TextColor { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }
        public SKColor BackgroundColor { get; set; }
    }

    public class LineChart : Chart
    {
        public LineMode LineMode { get; set; }
        public PointMode PointMode { get; set; }
        public float PointSize { get; set; }
    }
}

// Stand-in for the host's stored project data (LANNOLOR.Amelia.ProjectNodeData): the profile
// plot's appearance as the project keeps it. Plain data holders; nested objects and lists are
// never null. Enum values are kept as their names.
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using LANNOLOR.Amelia.ProjectNodeData.Interface;

namespace LANNOLOR.Amelia.ProjectNodeData.Interface
{
    /// <summary>Data a tool keeps in the project.</summary>
    public interface IProjectData
    {
    }
}

namespace LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon
{
    public class ProfilePlotRootData : IProjectData
    {
    }

    public class ProfilePlotData : IProjectData
    {
        public ProfilePlotData()
        {
            Title = new TextBase();
            SubTitle = new TextBase();
            AxisX = new Axis();
            AxisY = new Axis();
            Series = new List<SeriesAppearance>();
            SeriesXAxisCommon = new List<SeriesAppearance>();
            SeriesXAxisExtra = new List<SeriesAppearance>();
            Labels = new List<Label>();
        }

        public TextBase Title { get; set; }
        public StringAlignment TitleAlignment { get; set; }
        public TextBase SubTitle { get; set; }
        public StringAlignment SubTitleAlignment { get; set; }
        public string SubTitleData { get; set; }
        public bool ShowLegend { get; set; }
        public bool ShowXAxisTitles { get; set; }
        public bool ShowXAxisText { get; set; }
        public string Mode { get; set; }
        public bool ShowNodeAxis { get; set; }
        public bool ShowNodeLabel { get; set; }
        public string NodeLabel { get; set; }
        public bool ShowCriticalLevel { get; set; }
        public List<SeriesAppearance> Series { get; set; }
        public Axis AxisX { get; set; }
        public Axis AxisY { get; set; }
        public List<SeriesAppearance> SeriesXAxisCommon { get; set; }
        public List<SeriesAppearance> SeriesXAxisExtra { get; set; }
        public List<Label> Labels { get; set; }
    }

    public class TextBase
    {
        public bool Visible { get; set; }
        public string Text { get; set; }
        public Color Color { get; set; }
        public float Size { get; set; }
        public string Font { get; set; }
    }

    public class Range
    {
        public bool Auto { get; set; }
        public bool PanOutsideRange { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public bool RatioEnabled { get; set; }
        public double Ratio { get; set; }
    }

    public class Axis
    {
        public Axis()
        {
            Title = new TextBase();
            Unit = new TextBase();
            Label = new TextBase();
            VisualRange = new Range();
        }

        public int Width { get; set; }
        public Color Color { get; set; }
        public TextBase Title { get; set; }
        public TextBase Unit { get; set; }
        public StringAlignment TitleAlignment { get; set; }
        public TextBase Label { get; set; }
        public bool TickmarkVisible { get; set; }
        public int TickmarkLength { get; set; }
        public bool GridVisible { get; set; }
        public Color GridColor { get; set; }
        public int GridWidth { get; set; }
        public DashStyle GridStyle { get; set; }
        public bool AutoSpace { get; set; }
        public double SpaceDistance { get; set; }
        public Range VisualRange { get; set; }
        public string NumericFormat { get; set; }
        public int DecimalPlaces { get; set; }
    }

    public class SeriesAppearance
    {
        public string Name { get; set; }
        public string Title { get; set; }
        public string GroupName { get; set; }
        public string TocSource { get; set; }
        public string TocGroupName { get; set; }
        public bool Visible { get; set; }
        public int SourceIndex { get; set; }
        public int DrawingIndex { get; set; }
        public float Size { get; set; }
        public Color Color { get; set; }
        public string PointStyle { get; set; }
        public float Width { get; set; }
        public Color LineColor { get; set; }
        public DashStyle DashStyle { get; set; }
        public bool ShowMarker { get; set; }
        public int MarkerSize { get; set; }
        public Color MarkerColor { get; set; }
        public string MarkerStyle { get; set; }
        public bool IsExtraXAxis { get; set; }
        public bool ShowXAxisOnTop { get; set; }
    }

    public class Label
    {
        public string ItemType { get; set; }
        public bool Visible { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public double Chainage { get; set; }
        public double ZValue { get; set; }
        public double Angle { get; set; }
        public double ConnectorAngle { get; set; }
        public double ConnectorLength { get; set; }
    }
}

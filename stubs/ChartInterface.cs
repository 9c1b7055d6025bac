// Stand-in for the chart library's interfaces and enums (LANNOLOR.Chart.ProfilePlot.Interface,
// LANNOLOR.Chart.TOC.Interface) that the profile plot panel is written against.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using LANNOLOR.Chart.ProfilePlot;
using LANNOLOR.Chart.TOC.Interface;
using LANNOLOR.ResultPresenter.ResultDataService;

namespace LANNOLOR.Chart.TOC.Interface
{
    public enum PointStyle
    {
        None,
        Square
    }
}

namespace LANNOLOR.Chart.ProfilePlot.Interface
{
    /// <summary>The tables of the profile; each but None has an extra data table.</summary>
    public enum Tables
    {
        None,
        Nodes,
        Links,
        Pumps,
        Orifices,
        Weirs,
        CurbInlets,
        Valves
    }

    public enum MetaData
    {
        ProjectFilePath,
        DatabaseType,
        SQL,
        Scenario
    }

    public enum PlotMode
    {
        YAxis
    }

    public enum PlotType
    {
        Step
    }

    public enum NumericFormat
    {
        General,
        Fixed
    }

    public enum ItemType
    {
        Node,
        Edge
    }

    /// <summary>A view that shows a profile plot.</summary>
    public interface IProfilePlot
    {
        IProfilePlotDataSource ProfilePlotDataSource { get; set; }
        IList<IPlotSeries> Series { get; }
        IList<IPlotSeries> DataSeries { get; set; }
        IList<TsFileProperties> ResultFiles { get; set; }
        IProfilePlotAppearance ProfilePlotAppearance { get; }
        Color SelectionColor { get; set; }
        List<KeyValuePair<Tables, IEnumerable<string>>> Selection { get; set; }
        DateTime TimeStep { get; set; }
        Dictionary<MetaData, string> MetaDataDictionary { get; set; }
        Action ZoomFullExtentAction { get; }
        void BeginUpdate();
        void EndUpdate();
        void SetDefaultSourceName(string sourceName);
        void SetSeriesAppearance(ISeriesAppearance seriesAppearance);
    }

    /// <summary>The network data a profile is drawn from, in NetworkData.</summary>
    public interface IProfilePlotDataSource
    {
        DataSet NetworkData { get; }
        void AddEdge(IEdge edge);
        void AddNode(INode node, IEdge edge);
        void AddNode2(INode node, bool first, bool last);
        void AddNodesAsExpanded(INode node, bool first, bool last, INode toNode, IEdge edge);
        void InitExtraTable(Tables table, List<KeyValuePair<string, Type>> columns);
        void AddExtraData(Tables table, string id, double positionStart, double positionEnd, IList<string> values);
        void AddExtraDataLastGap(Tables table, string id, double positionEnd);
    }

    public interface INetworkItem
    {
        string TableName { get; set; }
        string Id { get; set; }
        string Type { get; set; }
        string Description { get; set; }
        string AssetName { get; set; }
        string DataSource { get; set; }
        string NetworkType { get; set; }
        string ElementStatus { get; set; }
    }

    public interface INode : INetworkItem
    {
        double? Diameter { get; set; }
        double? BottomLevel { get; set; }
        double? GroundLevel { get; set; }
        double? CriticalLevel { get; set; }
        double Position { get; set; }
    }

    public interface IEdge : INetworkItem
    {
        string SubType { get; set; }
        string FromNodeId { get; set; }
        string ToNodeId { get; set; }
        double? Height { get; set; }
        double? Height1 { get; set; }
        double? Height2 { get; set; }
        double? Width { get; set; }
        double? UpstreamLevel { get; set; }
        double? DownstreamLevel { get; set; }
        double? BottomLevel { get; set; }
        double? GroundLevel { get; set; }
        double Length { get; set; }
        double PositionStart { get; set; }
        double PositionEnd { get; set; }
        double? PositionZ { get; set; }
        bool Swapped { get; set; }
        bool CrsOpen { get; set; }
        bool CrsOpenXy { get; set; }
    }

    public interface IText
    {
        bool Visible { get; set; }
        string Text { get; set; }
        Color Color { get; set; }
        float Size { get; set; }
        string Font { get; set; }
    }

    public interface IVisualRange
    {
        bool Auto { get; set; }
        bool PanOutsideRange { get; set; }
        double Min { get; set; }
        double Max { get; set; }
        bool RatioEnabled { get; set; }
        double Ratio { get; set; }
    }

    public interface IAxisAppearance
    {
        int Width { get; set; }
        Color Color { get; set; }
        IText Title { get; }
        IText Unit { get; }
        StringAlignment TitleAlignment { get; set; }
        IText Label { get; }
        bool TickmarkVisible { get; set; }
        int TickmarkLength { get; set; }
        bool GridVisible { get; set; }
        Color GridColor { get; set; }
        int GridWidth { get; set; }
        DashStyle GridStyle { get; set; }
        bool AutoSpace { get; set; }
        double SpaceDistance { get; set; }
        IVisualRange VisualRange { get; }
        NumericFormat NumericFormat { get; set; }
        int DecimalPlaces { get; set; }
    }

    public interface ISeriesAppearance
    {
        string Name { get; set; }
        string Title { get; set; }
        string GroupName { get; set; }
        string TocSource { get; set; }
        string TocGroupName { get; set; }
        bool Visible { get; set; }
        int SourceIndex { get; set; }
        int DrawingIndex { get; set; }
        float Size { get; set; }
        Color Color { get; set; }
        PointStyle PointStyle { get; set; }
        float Width { get; set; }
        Color LineColor { get; set; }
        DashStyle DashStyle { get; set; }
        bool ShowMarker { get; set; }
        int MarkerSize { get; set; }
        Color MarkerColor { get; set; }
        PointStyle MarkerStyle { get; set; }
        bool IsExtraXAxis { get; set; }
        bool ShowXAxisOnTop { get; set; }
        bool AllowContainAnnotations { get; set; }
        IList<Label> Annotations { get; }
    }

    /// <summary>A series drawn from columns of the profile's tables.</summary>
    public interface IPlotSeries : ISeriesAppearance
    {
    }

    public interface IProfilePlotAppearance
    {
        IText ChartTitle { get; }
        StringAlignment TitleAlignment { get; set; }
        IText ChartSubTitle { get; }
        StringAlignment SubTitleAlignment { get; set; }
        MetaData SubTitleData { get; set; }
        bool ShowLegend { get; set; }
        bool ShowXAxisTitles { get; set; }
        bool ShowXAxisText { get; set; }
        PlotMode Mode { get; set; }
        bool ShowNodeAxis { get; set; }
        bool ShowNodeLabel { get; set; }
        string NodeLabel { get; set; }
        bool ShowCriticalLevel { get; set; }
        IList<ISeriesAppearance> SeriesAppearances { get; }
        /// <summary>The series that belong to a group.</summary>
        IEnumerable<ISeriesAppearance> GroupedSeriesAppearances { get; }
        IList<ISeriesAppearance> SeriesXAxisCommon { get; }
        List<ISeriesAppearance> SeriesXAxisExtra { get; set; }
        /// <summary>The labels on all series.</summary>
        IEnumerable<Label> Labels { get; }
        IAxisAppearance XAxisAppearance { get; }
        IAxisAppearance YAxisAppearance { get; }
        void SetData(IProfilePlotAppearance appearance);
    }
}

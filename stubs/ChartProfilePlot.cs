// Stand-in for the chart library's model (LANNOLOR.Chart.ProfilePlot): the profile's network
// items and series, its appearance, and the data source the panel fills. The chart's renderer
// is not rebuilt: ProfilePlotControl shows the data source's tables instead.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using LANNOLOR.Chart.ProfilePlot.Interface;
using LANNOLOR.Chart.TOC.Interface;

namespace LANNOLOR.Chart.ProfilePlot
{
    public abstract class NetworkItem : INetworkItem
    {
        protected NetworkItem()
        {
        }

        protected NetworkItem(INetworkItem item)
        {
            TableName = item.TableName;
            Id = item.Id;
            Type = item.Type;
            Description = item.Description;
            AssetName = item.AssetName;
            DataSource = item.DataSource;
            NetworkType = item.NetworkType;
            ElementStatus = item.ElementStatus;
        }

        public string TableName { get; set; }
        public string Id { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string AssetName { get; set; }
        public string DataSource { get; set; }
        public string NetworkType { get; set; }
        public string ElementStatus { get; set; }
    }

    public class Node : NetworkItem, INode
    {
        public Node()
        {
        }

        public Node(INode node) : base(node)
        {
            Diameter = node.Diameter;
            BottomLevel = node.BottomLevel;
            GroundLevel = node.GroundLevel;
            CriticalLevel = node.CriticalLevel;
            Position = node.Position;
        }

        public double? Diameter { get; set; }
        public double? BottomLevel { get; set; }
        public double? GroundLevel { get; set; }
        public double? CriticalLevel { get; set; }
        public double Position { get; set; }
    }

    public class Edge : NetworkItem, IEdge
    {
        public Edge()
        {
        }

        public Edge(IEdge edge) : base(edge)
        {
            SubType = edge.SubType;
            FromNodeId = edge.FromNodeId;
            ToNodeId = edge.ToNodeId;
            Height = edge.Height;
            Height1 = edge.Height1;
            Height2 = edge.Height2;
            Width = edge.Width;
            UpstreamLevel = edge.UpstreamLevel;
            DownstreamLevel = edge.DownstreamLevel;
            BottomLevel = edge.BottomLevel;
            GroundLevel = edge.GroundLevel;
            Length = edge.Length;
            PositionStart = edge.PositionStart;
            PositionEnd = edge.PositionEnd;
            PositionZ = edge.PositionZ;
            Swapped = edge.Swapped;
            CrsOpen = edge.CrsOpen;
            CrsOpenXy = edge.CrsOpenXy;
        }

        public string SubType { get; set; }
        public string FromNodeId { get; set; }
        public string ToNodeId { get; set; }
        public double? Height { get; set; }
        public double? Height1 { get; set; }
        public double? Height2 { get; set; }
        public double? Width { get; set; }
        public double? UpstreamLevel { get; set; }
        public double? DownstreamLevel { get; set; }
        public double? BottomLevel { get; set; }
        public double? GroundLevel { get; set; }
        public double Length { get; set; }
        public double PositionStart { get; set; }
        public double PositionEnd { get; set; }
        public double? PositionZ { get; set; }
        public bool Swapped { get; set; }
        public bool CrsOpen { get; set; }
        public bool CrsOpenXy { get; set; }
    }

    public class Label
    {
        public ItemType ItemType { get; set; }
        public bool Visible { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public double Chainage { get; set; }
        public double ZValue { get; set; }
        public double Angle { get; set; }
        public double ConnectorAngle { get; set; }
        public double ConnectorLength { get; set; }
    }

    /// <summary>A series drawn from columns of one of the profile's tables.</summary>
    public abstract class PlotSeries : IPlotSeries
    {
        protected PlotSeries()
        {
            Annotations = new List<Label>();
            ColumnNames = new List<string>();
            Visible = true;
            IsVisible = true;
        }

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
        public PointStyle PointStyle { get; set; }
        public float Width { get; set; }
        public Color LineColor { get; set; }
        public DashStyle DashStyle { get; set; }
        public bool ShowMarker { get; set; }
        public int MarkerSize { get; set; }
        public Color MarkerColor { get; set; }
        public PointStyle MarkerStyle { get; set; }
        public bool IsExtraXAxis { get; set; }
        public bool ShowXAxisOnTop { get; set; }
        public bool AllowContainAnnotations { get; set; }
        public IList<Label> Annotations { get; private set; }
        public string TableName { get; set; }
        public string Source { get; set; }
        public List<string> ColumnNames { get; set; }
        public PlotMode Mode { get; set; }
        public PlotType PlotType { get; set; }
        public bool IsId { get; set; }
        public bool IsCrosshair { get; set; }
        public bool IsShowInLegend { get; set; }
        public bool IsVerticalLine { get; set; }
        public bool AllowLabelPooling { get; set; }
        public bool IsVisible { get; set; }
    }

    public class NodeSeries : PlotSeries
    {
    }

    public class EdgeSeries : PlotSeries
    {
    }

    public class TextAppearance : IText
    {
        public bool Visible { get; set; }
        public string Text { get; set; }
        public Color Color { get; set; }
        public float Size { get; set; }
        public string Font { get; set; }
    }

    public class VisualRange : IVisualRange
    {
        public bool Auto { get; set; }
        public bool PanOutsideRange { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public bool RatioEnabled { get; set; }
        public double Ratio { get; set; }
    }

    public class AxisAppearance : IAxisAppearance
    {
        public AxisAppearance()
        {
            Title = new TextAppearance();
            Unit = new TextAppearance();
            Label = new TextAppearance();
            VisualRange = new VisualRange { Auto = true };
        }

        public int Width { get; set; }
        public Color Color { get; set; }
        public IText Title { get; private set; }
        public IText Unit { get; private set; }
        public StringAlignment TitleAlignment { get; set; }
        public IText Label { get; private set; }
        public bool TickmarkVisible { get; set; }
        public int TickmarkLength { get; set; }
        public bool GridVisible { get; set; }
        public Color GridColor { get; set; }
        public int GridWidth { get; set; }
        public DashStyle GridStyle { get; set; }
        public bool AutoSpace { get; set; }
        public double SpaceDistance { get; set; }
        public IVisualRange VisualRange { get; private set; }
        public NumericFormat NumericFormat { get; set; }
        public int DecimalPlaces { get; set; }
    }

    /// <summary>
    /// The profile's appearance: titles, axes and the series of a profile, among them the
    /// "Node Id" and "Edge Id" series that carry the node and edge labels.
    /// </summary>
    public class ProfilePlotAppearance : IProfilePlotAppearance
    {
        public ProfilePlotAppearance()
        {
            ChartTitle = new TextAppearance { Visible = true, Text = "Profile plot" };
            ChartSubTitle = new TextAppearance();
            XAxisAppearance = new AxisAppearance { Title = { Visible = true, Text = "Chainage" } };
            YAxisAppearance = new AxisAppearance { Title = { Visible = true, Text = "Level" } };
            SeriesAppearances = new List<ISeriesAppearance>
            {
                new NodeSeries { Name = "Ground Level", GroupName = "Ground Level", ColumnNames = { "GroundLevel" } },
                new NodeSeries { Name = "Invert Level", GroupName = "Invert Level", ColumnNames = { "BottomLevel" } },
                new NodeSeries { Name = "Critical Level", GroupName = "Critical Level", ColumnNames = { "CriticalLevel" } },
                new EdgeSeries { Name = "Pipe", GroupName = "Pipe", ColumnNames = { "PositionZ", "Height" } },
                new NodeSeries { Name = "Node Id", GroupName = "Node Id", ColumnNames = { "ID" }, IsId = true },
                new EdgeSeries { Name = "Edge Id", GroupName = "Edge Id", ColumnNames = { "ID" }, IsId = true }
            };
            SeriesXAxisCommon = new List<ISeriesAppearance>
            {
                new NodeSeries { Name = "Chainage", Title = "Chainage", ColumnNames = { "Position" }, IsExtraXAxis = true },
                new NodeSeries { Name = "Ground Level", Title = "Ground Level", ColumnNames = { "GroundLevel" }, IsExtraXAxis = true },
                new NodeSeries { Name = "Invert Level", Title = "Invert Level", ColumnNames = { "BottomLevel" }, IsExtraXAxis = true }
            };
            SeriesXAxisExtra = new List<ISeriesAppearance>();
        }

        public IText ChartTitle { get; private set; }
        public StringAlignment TitleAlignment { get; set; }
        public IText ChartSubTitle { get; private set; }
        public StringAlignment SubTitleAlignment { get; set; }
        public MetaData SubTitleData { get; set; }
        public bool ShowLegend { get; set; }
        public bool ShowXAxisTitles { get; set; }
        public bool ShowXAxisText { get; set; }
        public PlotMode Mode { get; set; }
        public bool ShowNodeAxis { get; set; }
        public bool ShowNodeLabel { get; set; }
        public string NodeLabel { get; set; }
        public bool ShowCriticalLevel { get; set; }
        public IList<ISeriesAppearance> SeriesAppearances { get; private set; }
        public IList<ISeriesAppearance> SeriesXAxisCommon { get; private set; }
        public List<ISeriesAppearance> SeriesXAxisExtra { get; set; }
        public IAxisAppearance XAxisAppearance { get; private set; }
        public IAxisAppearance YAxisAppearance { get; private set; }

        public IEnumerable<ISeriesAppearance> GroupedSeriesAppearances
        {
            get { return SeriesAppearances.Where(s => !string.IsNullOrEmpty(s.GroupName)); }
        }

        public IEnumerable<Label> Labels
        {
            get { return SeriesAppearances.SelectMany(s => s.Annotations); }
        }

        /// <summary>
        /// Copies the other appearance's titles, settings, axes and series styles (by series
        /// name) in; the x-axis series lists and the labels stay as they are.
        /// </summary>
        public void SetData(IProfilePlotAppearance appearance)
        {
            Copy(ChartTitle, appearance.ChartTitle);
            Copy(ChartSubTitle, appearance.ChartSubTitle);
            TitleAlignment = appearance.TitleAlignment;
            SubTitleAlignment = appearance.SubTitleAlignment;
            SubTitleData = appearance.SubTitleData;
            ShowLegend = appearance.ShowLegend;
            ShowXAxisTitles = appearance.ShowXAxisTitles;
            ShowXAxisText = appearance.ShowXAxisText;
            Mode = appearance.Mode;
            ShowNodeAxis = appearance.ShowNodeAxis;
            ShowNodeLabel = appearance.ShowNodeLabel;
            NodeLabel = appearance.NodeLabel;
            ShowCriticalLevel = appearance.ShowCriticalLevel;
            Copy(XAxisAppearance, appearance.XAxisAppearance);
            Copy(YAxisAppearance, appearance.YAxisAppearance);
            foreach (var series in SeriesAppearances)
            {
                var source = appearance.SeriesAppearances.FirstOrDefault(s => s.Name == series.Name);
                if (source == null)
                    continue;
                series.Title = source.Title;
                series.TocSource = source.TocSource;
                series.TocGroupName = source.TocGroupName;
                series.Visible = source.Visible;
                series.SourceIndex = source.SourceIndex;
                series.DrawingIndex = source.DrawingIndex;
                series.Size = source.Size;
                series.Color = source.Color;
                series.PointStyle = source.PointStyle;
                series.Width = source.Width;
                series.LineColor = source.LineColor;
                series.DashStyle = source.DashStyle;
                series.ShowMarker = source.ShowMarker;
                series.MarkerSize = source.MarkerSize;
                series.MarkerColor = source.MarkerColor;
                series.MarkerStyle = source.MarkerStyle;
            }
        }

        private static void Copy(IText target, IText source)
        {
            target.Visible = source.Visible;
            target.Text = source.Text;
            target.Color = source.Color;
            target.Size = source.Size;
            target.Font = source.Font;
        }

        private static void Copy(IAxisAppearance target, IAxisAppearance source)
        {
            target.Width = source.Width;
            target.Color = source.Color;
            Copy(target.Title, source.Title);
            Copy(target.Unit, source.Unit);
            target.TitleAlignment = source.TitleAlignment;
            Copy(target.Label, source.Label);
            target.TickmarkVisible = source.TickmarkVisible;
            target.TickmarkLength = source.TickmarkLength;
            target.GridVisible = source.GridVisible;
            target.GridColor = source.GridColor;
            target.GridWidth = source.GridWidth;
            target.GridStyle = source.GridStyle;
            target.AutoSpace = source.AutoSpace;
            target.SpaceDistance = source.SpaceDistance;
            target.VisualRange.Auto = source.VisualRange.Auto;
            target.VisualRange.PanOutsideRange = source.VisualRange.PanOutsideRange;
            target.VisualRange.Min = source.VisualRange.Min;
            target.VisualRange.Max = source.VisualRange.Max;
            target.VisualRange.RatioEnabled = source.VisualRange.RatioEnabled;
            target.VisualRange.Ratio = source.VisualRange.Ratio;
            target.NumericFormat = source.NumericFormat;
            target.DecimalPlaces = source.DecimalPlaces;
        }
    }

    /// <summary>
    /// The profile's data, in NetworkData: BaseNodes (the profile's nodes, from AddNode2),
    /// Points (the points the profile line runs through, from AddNode), Edges (from AddEdge),
    /// ExpandedNodes (one row per edge, from AddNodesAsExpanded) and one extra data table per
    /// Tables value, named after it (from InitExtraTable and AddExtraData).
    /// </summary>
    public class ProfilePlotDataSource : IProfilePlotDataSource
    {
        public ProfilePlotDataSource()
        {
            NetworkData = new DataSet("ProfilePlot");
            AddTable("BaseNodes", "ID", "Type", "NetworkType", "ElementStatus", "Position", "BottomLevel", "GroundLevel", "CriticalLevel", "Diameter", "First", "Last");
            AddTable("Points", "NodeID", "Position", "BottomLevel", "EdgeID");
            AddTable("Edges", "ID", "Type", "SubType", "NetworkType", "ElementStatus", "FromNodeID", "ToNodeID", "PositionStart", "PositionEnd", "PositionZ", "Length", "Height", "UpstreamLevel", "DownstreamLevel", "Swapped");
            AddTable("ExpandedNodes", "EdgeID", "FromNodeID", "ToNodeID", "PositionStart", "PositionEnd", "First", "Last");
        }

        public DataSet NetworkData { get; private set; }

        public void AddEdge(IEdge edge)
        {
            AddRow("Edges", edge.Id, edge.Type, edge.SubType, edge.NetworkType, edge.ElementStatus, edge.FromNodeId, edge.ToNodeId,
                edge.PositionStart, edge.PositionEnd, edge.PositionZ, edge.Length, edge.Height, edge.UpstreamLevel, edge.DownstreamLevel, edge.Swapped);
        }

        public void AddNode(INode node, IEdge edge)
        {
            AddRow("Points", node.Id, node.Position, node.BottomLevel, edge == null ? null : edge.Id);
        }

        public void AddNode2(INode node, bool first, bool last)
        {
            AddRow("BaseNodes", node.Id, node.Type, node.NetworkType, node.ElementStatus, node.Position, node.BottomLevel,
                node.GroundLevel, node.CriticalLevel, node.Diameter, first, last);
        }

        public void AddNodesAsExpanded(INode node, bool first, bool last, INode toNode, IEdge edge)
        {
            AddRow("ExpandedNodes", edge.Id, node == null ? null : node.Id, toNode == null ? null : toNode.Id,
                edge.PositionStart, edge.PositionEnd, first, last);
        }

        /// <summary>Makes the table's extra data table anew: ID, PositionStart, PositionEnd, then the columns.</summary>
        public void InitExtraTable(Tables table, List<KeyValuePair<string, Type>> columns)
        {
            if (NetworkData.Tables.Contains(table.ToString()))
                NetworkData.Tables.Remove(table.ToString());
            var extra = AddTable(table.ToString(), "ID", "PositionStart", "PositionEnd");
            foreach (var column in columns)
                extra.Columns.Add(column.Key, column.Value);
        }

        /// <summary>
        /// One row of extra data: the values, as text, are turned into the columns' types by
        /// position; values past the last column are left out.
        /// </summary>
        public void AddExtraData(Tables table, string id, double positionStart, double positionEnd, IList<string> values)
        {
            DataTable extra = NetworkData.Tables[table.ToString()];
            DataRow row = extra.NewRow();
            row[0] = id;
            row[1] = positionStart;
            row[2] = positionEnd;
            for (int i = 0; i < values.Count && i + 3 < extra.Columns.Count; i++)
            {
                Type type = extra.Columns[i + 3].DataType;
                row[i + 3] = string.IsNullOrEmpty(values[i]) ? DBNull.Value : Convert.ChangeType(values[i], type, CultureInfo.InvariantCulture);
            }
            extra.Rows.Add(row);
        }

        /// <summary>Closes the table's extra data with an empty row at positionEnd.</summary>
        public void AddExtraDataLastGap(Tables table, string id, double positionEnd)
        {
            if (NetworkData.Tables.Contains(table.ToString()))
                AddRow(table.ToString(), id, positionEnd, positionEnd);
        }

        private DataTable AddTable(string name, params string[] columns)
        {
            DataTable table = NetworkData.Tables.Add(name);
            foreach (string column in columns)
                table.Columns.Add(column, column.StartsWith("Position") || column.EndsWith("Level") || column == "Length" || column == "Height" || column == "Diameter"
                    ? typeof(double) : column == "First" || column == "Last" || column == "Swapped" ? typeof(bool) : typeof(string));
            return table;
        }

        private void AddRow(string table, params object[] values)
        {
            NetworkData.Tables[table].Rows.Add(values.Select(v => v ?? DBNull.Value).ToArray());
        }
    }
}

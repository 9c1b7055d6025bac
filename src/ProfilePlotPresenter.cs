/*
 * Builds a longitudinal profile along a flagged route through the drainage network and feeds it to
 * the profile plot chart. ReadData drives the work: when no path is kept it calls CreatePath,
 * which asks the map for flag MUIDs and the data source for a shortest path. ParallelEdges then
 * folds parallel edges into their tallest member, and each edge is oriented so its downstream node
 * meets the next edge. ReadData loads node and edge records, accumulates chainage, assigns
 * elevations and pushes nodes, edges, helper nodes and tabular rows into the
 * IProfilePlotDataSource. _path and _parallelEdges persist between calls so a kept path can be
 * replotted or renamed, and InitPlotProvider with forceInit registers the extra-table columns that
 * SetTabularData later fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.DataModule.Services.DataTables;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon;
using LANNOLOR.Amelia.SharedComponents;
using LANNOLOR.Chart.ProfilePlot;
using LANNOLOR.Chart.ProfilePlot.Interface;
using GeoAPI.Geometries;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;

namespace LANNOLOR.Amelia.Tools.ProfilePlotUI
{
    /// <summary>
    /// Presenter behind the IProfilePlot view. It owns the current path state, turns it into chart
    /// data, and forwards selections from the chart to the map view.
    /// </summary>
    public class ProfilePlotPresenter : Presenter<IProfilePlot>
    {
        /// <summary>
        /// Result of GetCrsHeights for one cross-section. Height is the full vertical span of its
        /// points. HeightLeft and HeightRight are the heights, above the lowest point, of the
        /// points with the smallest and the largest HX.
        /// </summary>
        private class CrsHeights
        {
            public double Height { get; set; }
            public double HeightLeft { get; set; }
            public double HeightRight { get; set; }
        }

        /// <summary>
        /// Maps a path edge that stays in _path to the parallel edges that ParallelEdges removed
        /// from the path beside it. CreatePath fills it, ReadData plots the listed edges at their
        /// key's chainage, and ClearPath empties it.
        /// </summary>
        private Dictionary<EdgeInShortestPath, List<EdgeInShortestPath>> _parallelEdges = new Dictionary<EdgeInShortestPath, List<EdgeInShortestPath>>();
        /// <summary>
        /// Edge count above which ReadData asks the user to confirm before plotting. A path of
        /// exactly 100 edges is plotted without asking.
        /// </summary>
        private int _pathLimit = 100;

        #region Private fields
        
        /// <summary>
        /// Ordered edges of the current profile. Once CreatePath has run, each entry's downstream
        /// node is the next entry's upstream node. A ReadData call with reversePath replaces this
        /// list with a reversed copy, so two reversed calls with keepPath restore the first order.
        /// </summary>
        private List<EdgeInShortestPath> _path = new List<EdgeInShortestPath>();
        /// <summary>
        /// Assigned in OnViewSet. RenamePathNode and UpdateSelection dereference it, so they need
        /// the view to have been set first.
        /// </summary>
        private IMapViewAccessor _mapViewAccessor;
        #endregion

        #region Public properties

        /// <summary>
        /// Static, so every presenter instance shares the same value.
        /// </summary>
        public static Dictionary<string, IProjectData> ProfilePlotInfoData { get; set; }

        /// <summary>
        /// Static, so every presenter instance shares the same value.
        /// </summary>
        public static ProfilePlotRootData ProfilePlotRootData { get; set; }

        /// <summary>
        /// Builds a new list on each read. It holds one hidden step-series descriptor for every
        /// visible column of the node table, followed by every visible column of the six edge
        /// tables in the order of linkNames. Each series is named "&lt;table&gt; &lt;field&gt;", so
        /// a column reappears under the same name on each read. Every series starts invisible and
        /// out of the legend.
        /// </summary>
        public IList<ISeriesAppearance> DataSeries
        {
            get
            {
                var seriesAppearances = new List<ISeriesAppearance>();

                // GetTable resolves the table through the data container on every call, so the
                // current column set is read each time.
                IMUTable table = GetTable("msm_Node");
                for (int i = 0; i < table.Columns.Count; i++)
                {
                    if (!table.Columns[i].IsHiddenColumn)
                    {
                        NodeSeries nodeSeries = new NodeSeries
                            {
                                TableName = "Nodes",
                                Source = table.TableName,
                                Name = string.Format("{0} {1}", table.TableName, table.Columns[i].Field),
                                Title = table.Columns[i].Header,
                                ColumnNames = new List<string> { table.Columns[i].Field },
                                Mode = PlotMode.YAxis,
                                IsId = false,
                                Visible = false,
                                IsCrosshair = false,
                                IsShowInLegend = false,
                                IsExtraXAxis = false,
                                ShowXAxisOnTop = false,
                                IsVerticalLine = false,
                                AllowLabelPooling = false,
                                PlotType = PlotType.Step,
                                IsVisible = false
                            };
                        seriesAppearances.Add(nodeSeries);
                    }
                }

                // The order here sets the order of edge series in the result. A name added here
                // also needs a case in the switch below, or its series keeps no TableName.
                List<string> linkNames = new List<string> { "msm_Link", "msm_Pump", "msm_Orifice", "msm_Weir", "msm_CurbInlet", "msm_Valve" };
                foreach (string tableName in linkNames)
                {
                    table = GetTable(tableName);
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        if (!table.Columns[i].IsHiddenColumn)
                        {
                            EdgeSeries edgeSeries = new EdgeSeries
                                {
                                    Source = table.TableName,
                                    Name = string.Format("{0} {1}", table.TableName, table.Columns[i].Field),
                                    Title = table.Columns[i].Header,
                                    ColumnNames = new List<string> { table.Columns[i].Field },
                                    Mode = PlotMode.YAxis,
                                    IsId = false,
                                    Visible = false,
                                    IsCrosshair = false,
                                    IsShowInLegend = false,
                                    IsExtraXAxis = false,
                                    ShowXAxisOnTop = false,
                                    IsVerticalLine = false,
                                    AllowLabelPooling = false,
                                    PlotType = PlotType.Step,
                                    IsVisible = false
                                };

                            // Maps each database table name to the chart table name. These names
                            // match the Tables members that InitPlotProvider and SetTabularData
                            // use for the same tables.
                            switch (tableName)
                            {
                                case "msm_Link":
                                    edgeSeries.TableName = "Links";
                                    break;
                                case "msm_Pump":
                                    edgeSeries.TableName = "Pumps";
                                    break;
                                case "msm_Orifice":
                                    edgeSeries.TableName = "Orifices";
                                    break;
                                case "msm_Weir":
                                    edgeSeries.TableName = "Weirs";
                                    break;
                                case "msm_CurbInlet":
                                    edgeSeries.TableName = "CurbInlets";
                                    break;
                                case "msm_Valve":
                                    edgeSeries.TableName = "Valves";
                                    break;
                            }
                            seriesAppearances.Add(edgeSeries);
                        }
                    }
                    
                }

                return seriesAppearances;
            }
        }

        /// <summary>
        /// Returns the project file path when one is set. Otherwise it returns the database file
        /// path for SQLite, "server, database" for MSSQL, and an empty string for any other
        /// database type.
        /// </summary>
        public string SourceName
        {
            get
            {
                IProjectFileOperations projFileOprSer = WorkItem.RootWorkItem.Services.Get<IProjectFileOperations>(true);
                if (!string.IsNullOrEmpty(projFileOprSer.ProjectFilePath))
                    return projFileOprSer.ProjectFilePath;

                return projFileOprSer.ProjectRootNodeData.ModuleData.DBType == DBTypes.SQLite ?
                    projFileOprSer.ProjectRootNodeData.ModuleData.DBFilePath :
                    projFileOprSer.ProjectRootNodeData.ModuleData.DBType == DBTypes.MSSQL ? string.Format("{0}, {1}", projFileOprSer.ProjectRootNodeData.ModuleData.ServerName, projFileOprSer.ProjectRootNodeData.ModuleData.DBName) :
                    string.Empty;
            }
        }

        /// <summary>
        /// Builds a new dictionary on each read. ProjectFilePath, SQL and Scenario entries are
        /// always present, and DatabaseType is added only for SQLite and MSSQL. Scenario holds the
        /// Id of the active scenario in the data container.
        /// </summary>
        public Dictionary<MetaData, string> MetaDataDictionary
        {
            get
            {
                var metaDataDict = new Dictionary<MetaData, string>();
                IProjectFileOperations projFileOprSer = WorkItem.RootWorkItem.Services.Get<IProjectFileOperations>(true);
                metaDataDict.Add(MetaData.ProjectFilePath, projFileOprSer.ProjectFilePath);
                if (projFileOprSer.ProjectRootNodeData.ModuleData.DBType == DBTypes.SQLite)
                    metaDataDict.Add(MetaData.DatabaseType, string.Format("{0}, {1}", projFileOprSer.ProjectRootNodeData.ModuleData.DBType, projFileOprSer.ProjectRootNodeData.ModuleData.DBFilePath));
                else if (projFileOprSer.ProjectRootNodeData.ModuleData.DBType == DBTypes.MSSQL)
                    metaDataDict.Add(MetaData.DatabaseType, string.Format("{0}, {1}, {2}", projFileOprSer.ProjectRootNodeData.ModuleData.DBType, projFileOprSer.ProjectRootNodeData.ModuleData.ServerName, projFileOprSer.ProjectRootNodeData.ModuleData.DBName));
                metaDataDict.Add(MetaData.SQL, "still missing");
                var dtc = WorkItem.Services.Get<IDataTableContainer>(true);
                metaDataDict.Add(MetaData.Scenario, dtc.DataSource.ScenarioManager.ActiveScenario.Id);
                return metaDataDict;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Calling ClearData in the provider deletes the data the profile know about. As the profile is using the DataTable column mapping we can't delete the same columns again
        /// Expection: DataTable already has a column named...
        /// Therefore the clearing is done in the profile UI, and a parameter decides whether or not this initialization is necessary
        /// </summary>
        /// <param name="profilePlotDataSource"></param>
        /// <param name="forceInit"></param>
        public void InitPlotProvider(IProfilePlotDataSource profilePlotDataSource, bool forceInit)
        {
            if (!forceInit)
                return;

            // Each of the seven blocks below follows the same rule. It takes the visible columns
            // of one table in table order and registers each one under its field name. Domain
            // columns are typed as string, because SetTabularData swaps their codes for domain
            // texts. All other columns use the type mapped from their database type.
            IDataTableContainer dataContainer = WorkItem.Services.Get<IDataTableContainer>(true);

            var extraColumns = new List<KeyValuePair<string, Type>>();
            // Nodes
            IColumnDefinitions nodeColumns = dataContainer.GetCSTable("msm_Node").Columns;
            for (int i = 0; i < nodeColumns.Count; i++)
            {
                if (!nodeColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(nodeColumns[i].IsDomain ? new KeyValuePair<string, Type>(nodeColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(nodeColumns[i].Field, nodeColumns[i].DbType.AsType()));
                }
            }
            // Tables.Nodes is the key SetTabularData uses when it adds msm_Node rows, so the two
            // must stay paired. The same pairing holds for the other table blocks.
            profilePlotDataSource.InitExtraTable(Tables.Nodes, extraColumns);

            // Links
            extraColumns.Clear();
            IColumnDefinitions linkColumns = dataContainer.GetCSTable("msm_Link").Columns;
            for (int i = 0; i < linkColumns.Count; i++)
            {
                if (!linkColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(linkColumns[i].IsDomain ? new KeyValuePair<string, Type>(linkColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(linkColumns[i].Field, linkColumns[i].DbType.AsType()));
                }
            }
            profilePlotDataSource.InitExtraTable(Tables.Links, extraColumns);

            // Pumps
            extraColumns.Clear();
            IColumnDefinitions pumpColumns = dataContainer.GetCSTable("msm_Pump").Columns;
            for (int i = 0; i < pumpColumns.Count; i++)
            {
                if (!pumpColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(pumpColumns[i].IsDomain ? new KeyValuePair<string, Type>(pumpColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(pumpColumns[i].Field, pumpColumns[i].DbType.AsType()));
                }
            }
            profilePlotDataSource.InitExtraTable(Tables.Pumps, extraColumns);

            // Orifices
            extraColumns.Clear();
            IColumnDefinitions orificeColumns = dataContainer.GetCSTable("msm_Orifice").Columns;
            for (int i = 0; i < orificeColumns.Count; i++)
            {
                if (!orificeColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(orificeColumns[i].IsDomain ? new KeyValuePair<string, Type>(orificeColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(orificeColumns[i].Field, orificeColumns[i].DbType.AsType()));
                }
            }
            profilePlotDataSource.InitExtraTable(Tables.Orifices, extraColumns);

            // Weirs
            extraColumns.Clear();
            IColumnDefinitions weirColumns = dataContainer.GetCSTable("msm_Weir").Columns;
            for (int i = 0; i < weirColumns.Count; i++)
            {
                if (!weirColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(weirColumns[i].IsDomain ? new KeyValuePair<string, Type>(weirColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(weirColumns[i].Field, weirColumns[i].DbType.AsType()));
                }
            }
            profilePlotDataSource.InitExtraTable(Tables.Weirs, extraColumns);

            // CurbInlet
            extraColumns.Clear();
            IColumnDefinitions curbInletColumns = dataContainer.GetCSTable("msm_CurbInlet").Columns;
            for (int i = 0; i < curbInletColumns.Count; i++)
            {
                if (!curbInletColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(curbInletColumns[i].IsDomain ? new KeyValuePair<string, Type>(curbInletColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(curbInletColumns[i].Field, curbInletColumns[i].DbType.AsType()));
                }
            }
            profilePlotDataSource.InitExtraTable(Tables.CurbInlets, extraColumns);

            // Valves
            extraColumns.Clear();
            IColumnDefinitions valveColumns = dataContainer.GetCSTable("msm_Valve").Columns;
            for (int i = 0; i < valveColumns.Count; i++)
            {
                if (!valveColumns[i].IsHiddenColumn)
                {
                    extraColumns.Add(valveColumns[i].IsDomain ? new KeyValuePair<string, Type>(valveColumns[i].Field, typeof(string)) : new KeyValuePair<string, Type>(valveColumns[i].Field, valveColumns[i].DbType.AsType()));
                }
            }
            profilePlotDataSource.InitExtraTable(Tables.Valves, extraColumns);
        }

        /// <summary>
        /// Keeps the stored path valid after a node is renamed, so a later ReadData with keepPath
        /// still finds the node. Both ends of every entry in _path are checked. The map is then
        /// told to move any flag from the old id to the new one.
        /// </summary>
        public void RenamePathNode(string newId, string oldId)
        {
            // rename event driven
            foreach (var edgeInShortestPath in _path.Where(e => e.UpstreamNodeMUID == oldId))
            {
                edgeInShortestPath.UpstreamNodeMUID = newId;
            }

            foreach (var edgeInShortestPath in _path.Where(e => e.DownstreamNodeMUID == oldId))
            {
                edgeInShortestPath.DownstreamNodeMUID = newId;
            }

            _mapViewAccessor.FlagPathRenameNode(newId, oldId);
        }

        /// <summary>
        /// Edge counterpart of RenamePathNode. It rewrites the edge MUID of entries in _path and
        /// makes no call to the map.
        /// </summary>
        public void RenamePathEdge(string newId, string oldId)
        {
            // rename event driven
            foreach (EdgeInShortestPath edgeInShortestPath in _path.Where(e => e.EdgeMUID == oldId))
            {
                edgeInShortestPath.EdgeMUID = newId;
            }
        }

        /// <summary>
        /// Clear the current profile.
        /// </summary>
        public void ClearPath()
        {
            // After this, _path is empty, so the next ReadData rebuilds the path even when
            // keepPath is true.
            _path.Clear();
            _parallelEdges.Clear();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="profilePlotDataSource"></param>
        /// <param name="keepPath"></param>
        /// <param name="reversePath">False for up to down, true for down to up</param>
        public void ReadData(IProfilePlotDataSource profilePlotDataSource, bool keepPath, bool reversePath = false)
        {
            // The path is rebuilt when the caller does not keep it or when none exists. CreatePath
            // replaces _path only after it finds flags and a non-empty path. On its other exits
            // the previous _path is left as it was.
            if ((!keepPath) || (_path == null) || (_path.Count == 0))
            {
                CreatePath();
            }

            if (_path == null)
                return;

            // Builds clones in reverse order with the node ids exchanged and Swapped flipped. For
            // example, e1 A→B followed by e2 B→C becomes e2' C→B followed by e1' B→A. The original
            // objects are not changed, so keys in _parallelEdges are no longer entries of _path.
            // They are later matched to path edges by EdgeMUID instead.
            if (reversePath)
            {
                // reverse path
                List<EdgeInShortestPath> pathReversed = new List<EdgeInShortestPath>();
                foreach (EdgeInShortestPath edge in _path)
                {
                    EdgeInShortestPath clone = new EdgeInShortestPath
                    {
                        EdgeMUID = edge.EdgeMUID,
                        DownstreamNodeMUID = edge.UpstreamNodeMUID,
                        UpstreamNodeMUID = edge.DownstreamNodeMUID,
                        Swapped = !edge.Swapped,
                        TableName = edge.TableName,
                    };
                    pathReversed.Insert(0, clone);
                }
                _path = pathReversed;
            }

            // The message box defaults to No, and any answer but Yes returns before anything is
            // added to the data source.
            if (_path.Count > _pathLimit)
            {
                string queryText = string.Format(Properties.Resources.ProfilePlotLongPathPattern, _path.Count);
                DialogResult result = XtraMessageBox.Show(queryText, Properties.Resources.ProfilePlotToolTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
                if (result != DialogResult.Yes)
                {
                    return;
                }
            }

            // get nodes and edges from the folder structure
            List<string> muids = new List<string>();
            // muids lists each node once, in order of first appearance along the path, while
            // edgeMuids keeps one entry per path edge.
            List<string> edgeMuids = new List<string>();
            foreach (EdgeInShortestPath edgeInShortestPath in _path)
            {
                if (!muids.Contains(edgeInShortestPath.UpstreamNodeMUID))
                {
                    muids.Add(edgeInShortestPath.UpstreamNodeMUID);
                }
                if (!muids.Contains(edgeInShortestPath.DownstreamNodeMUID))
                {
                    muids.Add(edgeInShortestPath.DownstreamNodeMUID);
                }

                edgeMuids.Add(edgeInShortestPath.EdgeMUID);
            }

            // get nodes
            var nodes = new List<INode>();
            foreach (string muid in muids)
            {
                // GetNodeData throws when a node MUID is not found in msm_Node, which aborts the
                // whole read.
                nodes.Add(GetNodeData(muid));
            }

            // get edges
            List<IEdge> edges = new List<IEdge>();

            foreach (var muid in edgeMuids)
            {
                // Find returns the first path entry with this MUID, so that entry's orientation
                // and table name decide how the edge is loaded.
                EdgeInShortestPath line = _path.Find(p => p.EdgeMUID == muid);
                edges.Add(GetEdgeData(line));
            }

            // Chainage is the running sum of edge lengths. For edge lengths 50 and 30, the first
            // edge spans 0–50, the second spans 50–80, and the nodes get 0, 50 and 80.
            double chainage = 0;
            foreach (IEdge edge in edges)
            {
                Node fromNode = nodes.Find(n => n.Id == edge.FromNodeId) as Node;
                if (fromNode != null)
                {
                    // A position below 1 counts as not yet set, so a node shared by two edges
                    // keeps the chainage from the first edge that reaches it. The start node of
                    // the first edge stays at 0 because chainage is 0 then.
                    if (fromNode.Position < 1)
                        fromNode.Position = chainage;
                }
                edge.PositionStart = chainage;
                chainage += edge.Length;

                Node toNode = nodes.Find(n => n.Id == edge.ToNodeId) as Node;
                if (toNode != null)
                {
                    if (toNode.Position < 1)
                        toNode.Position = chainage;
                }

                edge.PositionEnd = chainage;

                // PositionZ is the mean of both end nodes' bottom levels when both are known, so
                // 10.0 and 9.0 give 9.5. Otherwise it uses the one known level, and with neither
                // known it is left untouched. Each continue skips the fallbacks below it.
                if (fromNode != null && toNode != null)
                {
                    if (fromNode.BottomLevel != null && toNode.BottomLevel != null)
                    {
                        edge.PositionZ
                            =
                            ((fromNode.BottomLevel + toNode.BottomLevel)/
                             2);
                        continue;
                    }
                }

                if (fromNode != null && fromNode.BottomLevel != null)
                {
                    edge.PositionZ = fromNode.BottomLevel;
                    continue;
                }

                if (toNode != null && toNode.BottomLevel != null)
                {
                    edge.PositionZ = toNode.BottomLevel;
                }
            }

            // prepare parallel links
            var sortedParallelEdges = new Dictionary<IEdge, List<IEdge>>();
            foreach (EdgeInShortestPath edge in _parallelEdges.Keys)
            {
                var pathEdge = edges.Find(e => e.Id == edge.EdgeMUID);

                sortedParallelEdges[pathEdge] = new List<IEdge>();

                foreach (EdgeInShortestPath parallelEdgeInPath in _parallelEdges[edge])
                {
                    var parallelEdge = GetEdgeData(parallelEdgeInPath);
                    parallelEdge.PositionStart = pathEdge.PositionStart;
                    parallelEdge.PositionEnd = pathEdge.PositionEnd;
                    parallelEdge.Swapped = pathEdge.Swapped;

                    var fromNode = nodes.Find(n => n.Id == pathEdge.FromNodeId) as Node;
                    var toNode = nodes.Find(n => n.Id == pathEdge.ToNodeId) as Node;
                    if (fromNode != null && toNode != null
                        && fromNode.BottomLevel != null && toNode.BottomLevel != null)
                    {
                        parallelEdge.PositionZ
                            =
                            ((fromNode.BottomLevel + toNode.BottomLevel)/
                             2);
                    }
                    else if (fromNode != null && fromNode.BottomLevel != null)
                    {
                        parallelEdge.PositionZ = fromNode.BottomLevel;
                    }
                    else if (toNode != null && toNode.BottomLevel != null)
                    {
                        parallelEdge.PositionZ = toNode.BottomLevel;
                    }

                    sortedParallelEdges[pathEdge].Add(parallelEdge);
                }
            }

            // add nodes and edges to the data source
            DataTable baseNodesTable = profilePlotDataSource.NetworkData.Tables["BaseNodes"];

            // For each edge in path order, the loop first adds the edge and its tabular row, then
            // its parallel edges. It then adds the from-node if that node is not yet in BaseNodes,
            // then the to-node with its helper nodes, and finally calls AddNodesAsExpanded.
            for (int e = 0; e < edges.Count; e++)
            {
                var edge = edges[e];

                profilePlotDataSource.AddEdge(edge);
                SetTabularData(profilePlotDataSource, edge, edge.Id, edge.PositionStart, edge.PositionEnd);

                if (sortedParallelEdges.ContainsKey(edge))
                {
                    foreach (IEdge parallelEdge in sortedParallelEdges[edge])
                    {
                        profilePlotDataSource.AddEdge(parallelEdge);
                        SetTabularData(profilePlotDataSource, parallelEdge, parallelEdge.Id, parallelEdge.PositionStart, parallelEdge.PositionEnd);
                    }
                }

                var node = nodes.Find(n => n.Id == edge.FromNodeId);
                if ((node != null)
                    &&
                    (!baseNodesTable.Select(String.Format("ID = '{0}'", EscapeFilterValue(node.Id))).Any()))
                {
                    profilePlotDataSource.AddNode(node, edge);
                    SetTabularData(profilePlotDataSource, node, node.Id, node.Position, node.Position);

                    // Only the first edge adds a nameless copy of its start node, half a diameter
                    // before it. For diameter 1.2 the copy sits at -0.6, and a null diameter
                    // places it at 0.
                    if (e == 0)
                    {
                        var firstNode = new Node(node) { Id = string.Empty };
                        firstNode.Position = -(firstNode.Diameter ?? 0) / 2;
                        profilePlotDataSource.AddNode2(firstNode, e == 0, false);
                    }

                    // When the edge keeps its stored direction and has a ground level, two copies
                    // of the from-node are added without an edge. One is at the ground level and
                    // one has no bottom level.
                    if (!edge.Swapped && edge.GroundLevel != null)
                    {
                        Node innerNode = new Node(node) { BottomLevel = edge.GroundLevel };
                        profilePlotDataSource.AddNode(innerNode, null);
                        innerNode = new Node(innerNode) { BottomLevel = null };
                        profilePlotDataSource.AddNode(innerNode, null);
                    }

                    profilePlotDataSource.AddNode2(node, e == 0, false);
                }

                var toNode = nodes.Find(n => n.Id == edge.ToNodeId);
                if ((toNode != null)
                    &&
                    (!baseNodesTable.Select(String.Format("ID = '{0}'", EscapeFilterValue(toNode.Id))).Any()))
                {
                    // Add 2 nodes at even distances to the selected edges
                    if (edge != null && edge.UpstreamLevel != null && edge.DownstreamLevel != null)
                    {
                        var innerNode = new Node(toNode) { BottomLevel = edge.DownstreamLevel };
                        var innerEdge = new Edge(edge) { UpstreamLevel = edge.DownstreamLevel, DownstreamLevel = edge.UpstreamLevel };
                        profilePlotDataSource.AddNode(innerNode, innerEdge);
                        innerNode = edge.Swapped ? new Node(toNode) { BottomLevel = edge.UpstreamLevel } : new Node(toNode) { BottomLevel = edge.DownstreamLevel };
                        innerEdge = new Edge(edge) { UpstreamLevel = edge.DownstreamLevel, DownstreamLevel = edge.UpstreamLevel };
                        profilePlotDataSource.AddNode(innerNode, innerEdge);
                    }

                    // Only the upstream level is known. A swapped edge gets a to-node copy at that
                    // level plus a copy with no bottom level. An unswapped edge passes the
                    // from-node record and then its copy at that level, both with an edge copy
                    // marked swapped.
                    if (edge != null && edge.UpstreamLevel != null && edge.DownstreamLevel == null)
                    {
                        // add 2 edges to the current node

                        if (edge.Swapped)
                        {
                            var innerNode = new Node(toNode) { BottomLevel = edge.UpstreamLevel };
                            var innerEdge = new Edge(edge) { BottomLevel = edge.UpstreamLevel };
                            profilePlotDataSource.AddNode(innerNode, innerEdge);
                            innerNode = new Node(innerNode) { BottomLevel = null };
                            profilePlotDataSource.AddNode(innerNode, null);
                        }
                        else
                        {
                            var innerEdge = new Edge(edge) { Swapped = true, BottomLevel = edge.UpstreamLevel };
                            profilePlotDataSource.AddNode(node, innerEdge);
                            var innerNode = new Node(node) { BottomLevel = edge.UpstreamLevel };
                            profilePlotDataSource.AddNode(innerNode, innerEdge);
                        }
                    }

                    // Only the downstream level is known. This mirrors the branch above, with the
                    // swapped and unswapped handling exchanged.
                    if (edge != null && edge.UpstreamLevel == null && edge.DownstreamLevel != null)
                    {
                        // add nodes and edges to the current edge

                        if (edge.Swapped)
                        {
                            var innerEdge = new Edge(edge) { Swapped = false, BottomLevel = edge.DownstreamLevel };
                            profilePlotDataSource.AddNode(node, innerEdge);
                            var innerNode = new Node(node) { BottomLevel = edge.DownstreamLevel };
                            profilePlotDataSource.AddNode(innerNode, innerEdge);
                        }
                        else
                        {
                            var innerNode = new Node(toNode) { BottomLevel = edge.DownstreamLevel };
                            var innerEdge = new Edge(edge) { BottomLevel = edge.DownstreamLevel };
                            profilePlotDataSource.AddNode(innerNode, innerEdge);
                            innerNode = new Node(innerNode) { BottomLevel = null };
                            profilePlotDataSource.AddNode(innerNode, null);
                        }
                    }

                    // The real to-node is added after its helper nodes, with the edge itself and a
                    // tabular row at the node's chainage.
                    profilePlotDataSource.AddNode(toNode, edge);
                    SetTabularData(profilePlotDataSource, toNode, toNode.Id, toNode.Position, toNode.Position);

                    // Every edge except the last adds two more copies of the to-node, one without
                    // an edge and one tied to the next edge, so the join between the two edges is
                    // represented.
                    if (e < edges.Count - 1)
                    {
                        // add dummy nodes and edges between current and next edge
                        profilePlotDataSource.AddNode(toNode, null);
                        profilePlotDataSource.AddNode(toNode, edges[e + 1]);
                    }

                    // add extra nodes in the bottom ensure labels are shown correctly
                    if (edge.GroundLevel != null)
                    {
                        var innerNode = new Node(node) { BottomLevel = edge.GroundLevel };
                        profilePlotDataSource.AddNode(innerNode, null);
                    }

                    // The third argument is true only on the last edge, marking the end of the
                    // profile.
                    profilePlotDataSource.AddNode2(toNode, false, e >= edges.Count - 1);

                    // The last edge mirrors the start: an extra copy sits half a diameter past the
                    // final node, so position 80 with diameter 1.2 gives 80.6. SetTabularDataLast
                    // then records the closing chainage for this edge.
                    if (e >= edges.Count - 1)
                    {
                        Node lastNode = new Node(toNode);
                        lastNode.Position += (lastNode.Diameter ?? 0) / 2;
                        profilePlotDataSource.AddNode2(lastNode, false, e >= edges.Count - 1);
                        ProfilePlotPresenterEx.SetTabularDataLast(profilePlotDataSource, edge.Id, toNode.Position);
                    }
                }

                // This call runs for every edge, including when either node was already present or
                // was not found, in which case it receives null.
                profilePlotDataSource.AddNodesAsExpanded(node, e == 0, e >= edges.Count - 1, toNode, edge);
            }
        }

        /// <summary>
        /// Select path elements on the map
        /// </summary>
        /// <param name="selectedItems">Information of selected items used for smybology on map and user-interface</param>
        public void UpdateSelection(List<KeyValuePair<Tables, IEnumerable<string>>> selectedItems)
        {
            // The map selection is cleared first, so only the given items stay selected. All seven
            // table keys are created up front, so SetSelectionMuids gets an entry for every table
            // even when that entry is empty.
            _mapViewAccessor.ClearSelection();

            var selected = new Dictionary<string, List<string>>();
            selected["msm_Node"] = new List<string>();
            selected["msm_Link"] = new List<string>();
            selected["msm_CurbInlet"] = new List<string>();
            selected["msm_Orifice"] = new List<string>();
            selected["msm_Pump"] = new List<string>();
            selected["msm_Valve"] = new List<string>();
            selected["msm_Weir"] = new List<string>();

            foreach (KeyValuePair<Tables, IEnumerable<string>> selectedItem in selectedItems)
            {
                // Items keyed by a Tables value not listed here are ignored.
                switch (selectedItem.Key)
                {
                    case Tables.Nodes:
                        selected["msm_Node"].AddRange(selectedItem.Value.ToList());
                        break;
                    case Tables.Links:
                        selected["msm_Link"].AddRange(selectedItem.Value.ToList());
                        break;
                    case Tables.CurbInlets:
                        selected["msm_CurbInlet"].AddRange(selectedItem.Value.ToList());
                        break;
                    case Tables.Orifices:
                        selected["msm_Orifice"].AddRange(selectedItem.Value.ToList());
                        break;
                    case Tables.Pumps:
                        selected["msm_Pump"].AddRange(selectedItem.Value.ToList());
                        break;
                    case Tables.Valves:
                        selected["msm_Valve"].AddRange(selectedItem.Value.ToList());
                        break;
                    case Tables.Weirs:
                        selected["msm_Weir"].AddRange(selectedItem.Value.ToList());
                        break;
                }
            }

            _mapViewAccessor.SetSelectionMuids(selected);
            // Publishes the global "UpdateSelection" topic with no event data after the map
            // selection has been replaced.
            WorkItem.EventTopics["UpdateSelection"].Fire(this, null, null, PublicationScope.Global);
        }

        /// <summary>
        /// Creates an instance of the requested type. Only a DockManagerSmartPartInfo is
        /// configured, as an 850×450 floating window at (150,150) titled with the tool name. For
        /// any other type the as-cast yields null, so null is returned.
        /// </summary>
        internal ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            var info = Activator.CreateInstance(smartPartInfoType) as CABDevExpress.SmartPartInfos.DockManagerSmartPartInfo;
            if (info != null)
            {
                info.Title = Properties.Resources.ProfilePlotToolTitle;
                info.Dock = DevExpress.XtraBars.Docking.DockingStyle.Float;
                info.FloatSize = new System.Drawing.Size(850, 450);
                info.FloatLocation = new System.Drawing.Point(150, 150);
            }

            return info;
        }

        #endregion

        #region Private methods

        protected override void OnViewSet()
        {
            // Cached here for RenamePathNode and UpdateSelection.
            _mapViewAccessor = WorkItem.Services.Get<IMapViewAccessor>();

            base.OnViewSet();
        }

        /// <summary>
        /// Each failure leaves _path as it was before the call. A data source that is not a
        /// BaseDataSource returns silently. Missing flags raise a warning and an empty shortest
        /// path raises an error, and each of these returns at once. After a path is found, parallel
        /// edges are folded out of it in place, and the remaining edges are then oriented head to
        /// tail.
        /// </summary>
        private void CreatePath()
        {
            IDataTableContainer dataContainer = WorkItem.Services.Get<IDataTableContainer>(true);
            if (!(dataContainer.DataSource is BaseDataSource))
            {
                return;
            }

            IMapViewAccessor mapViewAccessor = WorkItem.Services.Get<IMapViewAccessor>(true);
            if (
                !mapViewAccessor.GetFlagsMuid().Any())
            {
                XtraMessageBox.Show(Properties.Resources.ProfilePlotNoFlag,
                                    Properties.Resources.ProfilePlotToolTitle,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            List<string> flags = mapViewAccessor.GetFlagsMuid();
            // The shortest path runs through the flagged elements in the order GetFlagsMuid
            // returns them.
            _path = (dataContainer.DataSource as BaseDataSource).GetShortestPath(flags);

            if (_path.Count == 0)
            {
                XtraMessageBox.Show(Properties.Resources.ProfilePlotPathFailure,
                                    Properties.Resources.ProfilePlotToolTitle,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // ParallelEdges removes the folded edges from _path itself, so the orientation loop
            // below sees only the kept edges.
            _parallelEdges = ParallelEdges(_path);

            // Orients each consecutive pair. If an edge's upstream node is shared with the next
            // edge, that edge points backwards and is flipped. Stored B→A followed by B→C becomes
            // A→B, then B→C. Next, if both edges share a downstream node, the next edge is
            // flipped: A→B followed by C→B gives A→B, B→C. A one-edge path skips this loop
            // entirely.
            for (int i = 0; i < _path.Count - 1; i++)
            {
                EdgeInShortestPath edge = _path[i];
                EdgeInShortestPath edgeNext = _path[i + 1];

                if ((edge.UpstreamNodeMUID == edgeNext.UpstreamNodeMUID)
                    ||
                    (edge.UpstreamNodeMUID == edgeNext.DownstreamNodeMUID))
                {
                    // swap edge start-end nodes
                    string tmp = edge.DownstreamNodeMUID;
                    edge.DownstreamNodeMUID = edge.UpstreamNodeMUID;
                    edge.UpstreamNodeMUID = tmp;
                    edge.Swapped = true;
                }

                // Parallel edges take the node ids and Swapped flag of the edge they are folded
                // into, so they are drawn in the same direction.
                if (_parallelEdges.ContainsKey(edge))
                {
                    foreach (EdgeInShortestPath parallelEdge in _parallelEdges[edge])
                    {
                        parallelEdge.UpstreamNodeMUID = edge.UpstreamNodeMUID;
                        parallelEdge.DownstreamNodeMUID = edge.DownstreamNodeMUID;
                        parallelEdge.Swapped = edge.Swapped;
                    }
                }

                if (edge.DownstreamNodeMUID == edgeNext.DownstreamNodeMUID)
                {
                    // swap edgeNext start-end nodes
                    string tmp = edgeNext.DownstreamNodeMUID;
                    edgeNext.DownstreamNodeMUID = edgeNext.UpstreamNodeMUID;
                    edgeNext.UpstreamNodeMUID = tmp;
                    edgeNext.Swapped = true;
                }

                // For the next edge only the node ids are copied here. Its Swapped flag is copied
                // when that edge becomes edge in the following iteration, except when it is the
                // last edge of the path.
                if (_parallelEdges.ContainsKey(edgeNext))
                {
                    foreach (EdgeInShortestPath parallelEdge in _parallelEdges[edgeNext])
                    {
                        parallelEdge.UpstreamNodeMUID = edgeNext.UpstreamNodeMUID;
                        parallelEdge.DownstreamNodeMUID = edgeNext.DownstreamNodeMUID;
                    }
                }
            }
        }

        /// <summary>
        /// Scans the path for runs of consecutive edges that IsParallel reports as parallel to the
        /// run's first edge. In a run of two or more, the edge with the largest Height (null counts
        /// as 0) becomes the key, and the others are listed under it. Their indices are removed
        /// from path. For heights 0.3, 0.5 and 0.4 at indices 2, 3 and 4, the edge at index 3
        /// stays, and the edges at indices 4 and 2 are removed and listed.
        /// </summary>
        private Dictionary<EdgeInShortestPath, List<EdgeInShortestPath>> ParallelEdges(IList<EdgeInShortestPath> path)
        {
            var pathToRemove = new List<int>();

            var parallels = new Dictionary<EdgeInShortestPath, List<EdgeInShortestPath>>();
            var parallelEdges = new List<KeyValuePair<IEdge, int>>();

            EdgeInShortestPath firstEdge = null;
            // The last edge has no edgeNext, so a run that reaches it is closed like any other.
            for (int i = 0; i < path.Count; i++)
            {
                if (firstEdge == null)
                {
                    firstEdge = path[i];
                    parallelEdges.Clear();
                    // Every edge that starts or joins a run is loaded through GetEdgeData, since
                    // its Height is needed to pick the key.
                    parallelEdges.Add(new KeyValuePair<IEdge, int>(GetEdgeData(firstEdge), i));
                }

                EdgeInShortestPath edgeNext = i + 1 < path.Count ? path[i + 1] : null;

                if (edgeNext != null && ProfilePlotPresenterEx.IsParallel(firstEdge, edgeNext))
                {
                    parallelEdges.Add(new KeyValuePair<IEdge, int>(GetEdgeData(edgeNext), i + 1));

                    // When the path's first and last edges share a downstream node, each parallel
                    // pair is recorded at once under firstEdge. That list holds only edgeNext, and
                    // its index is queued for removal.
                    if ((path[0].DownstreamNodeMUID == path[path.Count - 1].DownstreamNodeMUID)
                        ||
                        ((path[0].DownstreamNodeMUID == path[path.Count - 1].UpstreamNodeMUID)))
                    {
                        parallels[firstEdge] = new List<EdgeInShortestPath>{ edgeNext };
                        pathToRemove.Add(parallelEdges.Where(ee => ee.Key.Id == edgeNext.EdgeMUID).ElementAt(0).Value);
                    }
                }
                else
                {
                    if (parallelEdges.Count > 1)
                    {
                        // OrderByDescending is stable, so on equal heights the earliest edge in
                        // the run becomes the key. The query is deferred: ElementAt(0) is
                        // evaluated before RemoveAll, and the foreach below runs after it, so the
                        // loop sees only the non-key edges.
                        var sorted = parallelEdges.OrderByDescending((KeyValuePair<IEdge, int> e) => e.Key.Height ?? 0);

                        EdgeInShortestPath key
                            =
                            path.Where(p => p.EdgeMUID == sorted.ElementAt(0).Key.Id).ElementAt(0);
                        parallelEdges.RemoveAll(e => e.Key.Id == key.EdgeMUID);

                        parallels[key] = new List<EdgeInShortestPath>();
                        foreach (KeyValuePair<IEdge, int> pair in sorted)
                        {
                            parallels[key].AddRange(path.Where(
                                p => p.EdgeMUID == pair.Key.Id));
                            pathToRemove.Add(parallelEdges.Where(ee => ee.Key.Id == pair.Key.Id).ElementAt(0).Value);
                        }
                    }

                    // Resetting firstEdge makes the next iteration start a new run at the current
                    // edge.
                    firstEdge = null;
                }
            }

            // Indices are removed from highest to lowest so that each removal leaves the remaining
            // indices unchanged.
            foreach (var p in pathToRemove.OrderByDescending(i => i))
            {
                path.RemoveAt(p);
            }

            return parallels;
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes for use inside a quoted DataTable filter literal. A null value
            // stays null, which string.Format renders as empty.
            return value == null ? null : value.Replace("'", "''");
        }

        private IMUTable GetTable(string name)
        {
            IDataTableContainer dataContainer = WorkItem.Services.Get<IDataTableContainer>(true);
            return dataContainer.GetCSTable(name);
        }

        /// <summary>
        /// Throws a plain Exception when the MUID is not found or is not an msm_Node row. The
        /// invert level becomes BottomLevel. Convert.ToInt32 turns a null code into 0, so a null
        /// code can still match a domain key 0. The status-code fallback runs only for non-null
        /// codes.
        /// </summary>
        private Node GetNodeData(string muid)
        {
            IMUTable table = GetTable("msm_Node");
            var nodeData = table.Get(muid) as msm_Node;
            if (nodeData == null)
                throw new Exception();

            Node node = new Node
                            {
                                TableName = "msm_Node",
                                Id = nodeData.MUID,
                                Description = nodeData.Description,
                                AssetName = nodeData.AssetName,
                                DataSource = nodeData.DataSource,
                                Diameter = nodeData.Diameter,
                                BottomLevel = nodeData.InvertLevel,
                                GroundLevel = nodeData.GroundLevel,
                                CriticalLevel = nodeData.CriticalLevel
                            };

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "TypeNo");
            if (domain != null)
            {
                if (domain.ContainsKey(Convert.ToInt32(nodeData.TypeNo)))
                {
                    node.Type = domain[Convert.ToInt32(nodeData.TypeNo)];
                }
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(nodeData.NetTypeNo)))
            {
                node.NetworkType = domain[Convert.ToInt32(nodeData.NetTypeNo)];
            }
            else if (nodeData.NetTypeNo != null)
            {
                node.NetworkType = GetNetTypeCodeName(nodeData.NetTypeNo);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(nodeData.Element_S)))
            {
                node.ElementStatus = domain[Convert.ToInt32(nodeData.Element_S)];
            }
            else if (nodeData.Element_S != null)
            {
                node.ElementStatus = GetStatusCodeName(nodeData.Element_S);
            }

            return node;
        }

        /// <summary>
        /// Dispatches on the path entry's table name and throws ArgumentException naming any other
        /// table. Each loader has already used Swapped to exchange the node ids, and the flag is
        /// also copied onto the result for the plotting code.
        /// </summary>
        private IEdge GetEdgeData(EdgeInShortestPath edgeInShortestPath)
        {
            IEdge result;
            switch (edgeInShortestPath.TableName)
            {
                case "msm_Link":
                    result = GetLinkData(edgeInShortestPath);
                    break;

                case "msm_Pump":
                    result = GetPumpData(edgeInShortestPath);
                    break;

                case "msm_Orifice":
                    result = GetOrificeData(edgeInShortestPath);
                    break;

                case "msm_Weir":
                    result = GetWeirData(edgeInShortestPath);
                    break;

                case "msm_CurbInlet":
                    result = GetCurbInletData(edgeInShortestPath);
                    break;

                case "msm_Valve":
                    result = GetValveData(edgeInShortestPath);
                    break;

                default:
                    throw new ArgumentException(edgeInShortestPath.TableName);
            }

            result.Swapped = edgeInShortestPath.Swapped;

            return result;
        }

        /// <summary>
        /// Scans the m_StatusCode rows in category "1" and returns the name of the first row whose
        /// StatusCodeNo equals code. It returns null when nothing matches, and a null code never
        /// matches.
        /// </summary>
        private string GetStatusCodeName(int? code)
        {
            IMUTable table = GetTable("m_StatusCode");
            foreach (string muid in table.GetMUIDs("StatusCodeTypeNo", new List<string>() { "1" }, null))
            {
                var data = table.Get(muid) as m_StatusCode;
                if ((data != null) && (Convert.ToInt32(data.StatusCodeNo) == code))
                    return data.StatusCodeName;
            }
            return null;
        }

        /// <summary>
        /// Same lookup as GetStatusCodeName, but over the m_StatusCode rows in category "4".
        /// </summary>
        private string GetNetTypeCodeName(int? code)
        {
            IMUTable table = GetTable("m_StatusCode");
            foreach (string muid in table.GetMUIDs("StatusCodeTypeNo", new List<string>() { "4" }, null))
            {
                var data = table.Get(muid) as m_StatusCode;
                if ((data != null) && (Convert.ToInt32(data.StatusCodeNo) == code))
                    return data.StatusCodeName;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the cross-section id is not found in ms_CRS.
        /// </summary>
        private int? GetCrsType(string crsId)
        {
            IMUTable table = GetTable("ms_CRS");
            var crsData = table.Get(crsId) as ms_CRS;
            if (crsData == null)
                return null;

            return crsData.TypeNo;
        }

        /// <summary>
        /// A stored Length takes precedence. Without one, the geometry length converted to user
        /// units is used, and with neither, Length keeps its default. Height starts as the
        /// diameter. For TypeNo 2 with a cross-section id, Height becomes the cross-section span,
        /// and the cross-section type sets the open flags.
        /// </summary>
        private Edge GetLinkData(EdgeInShortestPath edgeInShortestPath)
        {
            IMUTable table = GetTable(edgeInShortestPath.TableName);
            var edgeData = table.Get(edgeInShortestPath.EdgeMUID) as msm_Link;
            if (edgeData == null)
                throw new Exception();

            Edge edge = new Edge
                            {
                                TableName = edgeInShortestPath.TableName,
                                Type = "Link",
                                Id = edgeData.MUID,
                                FromNodeId = edgeData._FromNodeID,
                                ToNodeId = edgeData._ToNodeID,
                                DataSource = edgeData.DataSource,
                                AssetName = edgeData.AssetName,
                                Description = edgeData.Description,
                                Height = edgeData.Diameter,
                                DownstreamLevel = edgeData.DwLevel,
                                UpstreamLevel = edgeData.UpLevel,
                            };

            if (edgeInShortestPath.Swapped)
            {
                edge.FromNodeId = edgeData._ToNodeID;
                edge.ToNodeId = edgeData._FromNodeID;
            }

            if (edgeData.Length != null)
            {
                edge.Length = Convert.ToDouble(edgeData.Length);
            }
            else if (edgeData.GeometryWKB != null)
            {
                ILineString lineString = edgeData.GeometryWKB.GetILineStringFromWKB(false);
                edge.Length = GeoAPIHelper.ConvertGeoCoordicateToUserUnit(lineString.Length);
            }

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.Element_S)))
            {
                edge.ElementStatus = domain[Convert.ToInt32(edgeData.Element_S)];
            }
            else if (edgeData.Element_S != null)
            {
                edge.ElementStatus = GetStatusCodeName(edgeData.Element_S);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.NetTypeNo)))
            {
                edge.NetworkType = domain[Convert.ToInt32(edgeData.NetTypeNo)];
            }
            else if (edgeData.NetTypeNo != null)
            {
                edge.NetworkType = GetNetTypeCodeName(edgeData.NetTypeNo);
            }


            domain = Domains.GetDomainForTableColumn(table.TableName, "TypeNo");
            if (domain != null)
            {
                if (domain.ContainsKey(Convert.ToInt32(edgeData.TypeNo)))
                {
                    // SubType reads "Link: <domain text>" and is set only when the TypeNo domain
                    // has an entry for the code.
                    edge.SubType = String.Format("{0}: {1}", edge.Type,
                                                domain[Convert.ToInt32(edgeData.TypeNo)]);
                }
            }

            if (edgeData.TypeNo == 2 && edgeData.TypeNo != null && !string.IsNullOrEmpty(edgeData.CrsID))
            {
                edge.Height = GetCrsHeights(edgeData.CrsID).Height;
                int? crsType = GetCrsType(edgeData.CrsID);
                if (crsType != null)
                {
                    // Types 2, 5 and 7 set CrsOpen, and type 4 sets CrsOpenXy with the left and
                    // right heights. Every other type leaves the flags unset. Each GetCrsHeights
                    // call re-reads the cross-section rows.
                    switch (crsType)
                    {
                        case 2:
                        case 5:
                        case 7:
                            edge.CrsOpen = true;
                            break;
                        case 4:
                            edge.CrsOpenXy = true;
                            edge.Height1 = GetCrsHeights(edgeData.CrsID).HeightLeft;
                            edge.Height2 = GetCrsHeights(edgeData.CrsID).HeightRight;
                            break;
                    }
                }
            }

            return edge;
        }

        /// <summary>
        /// Walks every ms_CRSD row of the cross-section, tracking the lowest and highest WZ and the
        /// WZ at the smallest and largest HX. For rows (HX, WZ) = (0,3), (2,0), (5,2): Height = 3 −
        /// 0 = 3, HeightLeft = |3 − 0| = 3 and HeightRight = |2 − 0| = 2. With no rows, Height
        /// overflows to negative infinity and both side heights equal Double.MaxValue.
        /// </summary>
        private CrsHeights GetCrsHeights(string crsid)
        {
            IMUTable table = GetTable("ms_CRSD");
            double minWz = Double.MaxValue;
            double maxWz = Double.MinValue;
            double minHX = Double.MaxValue;
            double minHXwz = 0;
            double maxHX = Double.MinValue;
            double maxHXwz = 0;

            foreach (string muid in table.GetMUIDs("CrsId", crsid, true, null, false))
            {
                var leveldata = table.Get(muid, true, true, -1) as ms_CRSD;
                if (leveldata != null)
                {
                    // A null WZ is replaced by the extreme that cannot win, so it changes neither
                    // bound.
                    minWz = Math.Min(minWz, leveldata.WZ ?? Double.MaxValue);
                    maxWz = Math.Max(maxWz, leveldata.WZ ?? Double.MinValue);
                    // The strict comparisons keep the first row when two rows share the smallest
                    // or the largest HX.
                    if ((leveldata.HX ?? Double.MaxValue) < minHX)
                    {
                        minHX = leveldata.HX ?? Double.MaxValue;
                        minHXwz = leveldata.WZ ?? 0;
                    }
                    if ((leveldata.HX ?? Double.MinValue) > maxHX)
                    {
                        maxHX = leveldata.HX ?? Double.MinValue;
                        maxHXwz = leveldata.WZ ?? 0;
                    }
                }
            }
            
            return new CrsHeights { Height = maxWz - minWz, HeightLeft = Math.Abs(minHXwz - minWz), HeightRight = Math.Abs(maxHXwz - minWz) };
        }

        /// <summary>
        /// Pumps get no Height or levels. Length comes only from the geometry, and SubType comes
        /// from the CapTypeNo domain instead of TypeNo.
        /// </summary>
        private Edge GetPumpData(EdgeInShortestPath edgeInShortestPath)
        {
            IMUTable table = GetTable(edgeInShortestPath.TableName);
            var edgeData = table.Get(edgeInShortestPath.EdgeMUID) as msm_Pump;
            if (edgeData == null)
                throw new Exception();

            Edge edge = new Edge
                            {
                                TableName = edgeInShortestPath.TableName,
                                Type = "Pump",
                                Id = edgeData.MUID,
                                FromNodeId = edgeData._FromNodeID,
                                ToNodeId = edgeData._ToNodeID,
                                DataSource = edgeData.DataSource,
                                AssetName = edgeData.AssetName,
                                Description = edgeData.Description,
                            };

            if (edgeInShortestPath.Swapped)
            {
                edge.FromNodeId = edgeData._ToNodeID;
                edge.ToNodeId = edgeData._FromNodeID;
            }

            if (edgeData.GeometryWKB != null)
            {
                ILineString lineString = edgeData.GeometryWKB.GetILineStringFromWKB(false);
                edge.Length = GeoAPIHelper.ConvertGeoCoordicateToUserUnit(lineString.Length);
            }

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.Element_S)))
            {
                edge.ElementStatus = domain[Convert.ToInt32(edgeData.Element_S)];
            }
            else if (edgeData.Element_S != null)
            {
                edge.ElementStatus = GetStatusCodeName(edgeData.Element_S);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.NetTypeNo)))
            {
                edge.NetworkType = domain[Convert.ToInt32(edgeData.NetTypeNo)];
            }
            else if (edgeData.NetTypeNo != null)
            {
                edge.NetworkType = GetNetTypeCodeName(edgeData.NetTypeNo);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "CapTypeNo");
            if (domain != null)
            {
                if (domain.ContainsKey(Convert.ToInt32(edgeData.CapTypeNo)))
                {
                    edge.SubType = String.Format("{0}: {1}", edge.Type,
                                                domain[Convert.ToInt32(edgeData.CapTypeNo)]);
                }
            }

            return edge;
        }

        /// <summary>
        /// Orifices carry their invert level as BottomLevel, plus Width and a Height taken from the
        /// diameter. Length comes only from the geometry.
        /// </summary>
        private Edge GetOrificeData(EdgeInShortestPath edgeInShortestPath)
        {
            IMUTable table = GetTable(edgeInShortestPath.TableName);
            var edgeData = table.Get(edgeInShortestPath.EdgeMUID) as msm_Orifice;
            if (edgeData == null)
                throw new Exception();

            Edge edge = new Edge
                            {
                                TableName = edgeInShortestPath.TableName,
                                Type = "Orifice",
                                Id = edgeData.MUID,
                                FromNodeId = edgeData._FromNodeID,
                                ToNodeId = edgeData._ToNodeID,
                                DataSource = edgeData.DataSource,
                                AssetName = edgeData.AssetName,
                                Description = edgeData.Description,
                                BottomLevel = edgeData.InvertLevel,
                                Width = edgeData.Width,
                                Height = edgeData.Diameter,
                            };

            if (edgeInShortestPath.Swapped)
            {
                edge.FromNodeId = edgeData._ToNodeID;
                edge.ToNodeId = edgeData._FromNodeID;
            }

            if (edgeData.GeometryWKB != null)
            {
                ILineString lineString = edgeData.GeometryWKB.GetILineStringFromWKB(false);
                edge.Length = GeoAPIHelper.ConvertGeoCoordicateToUserUnit(lineString.Length);
            }

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "TypeNo");
            if (domain != null)
            {
                if (domain.ContainsKey(Convert.ToInt32(edgeData.TypeNo)))
                {
                    edge.SubType = String.Format("{0}: {1}", edge.Type,
                                                domain[Convert.ToInt32(edgeData.TypeNo)]);
                }
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.Element_S)))
            {
                edge.ElementStatus = domain[Convert.ToInt32(edgeData.Element_S)];
            }
            else if (edgeData.Element_S != null)
            {
                edge.ElementStatus = GetStatusCodeName(edgeData.Element_S);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.NetTypeNo)))
            {
                edge.NetworkType = domain[Convert.ToInt32(edgeData.NetTypeNo)];
            }
            else if (edgeData.NetTypeNo != null)
            {
                edge.NetworkType = GetNetTypeCodeName(edgeData.NetTypeNo);
            }
            return edge;
        }

        /// <summary>
        /// Weirs carry no dimensions or levels, and Length comes only from the geometry.
        /// </summary>
        private Edge GetWeirData(EdgeInShortestPath edgeInShortestPath)
        {
            IMUTable table = GetTable(edgeInShortestPath.TableName);
            var edgeData = table.Get(edgeInShortestPath.EdgeMUID) as msm_Weir;
            if (edgeData == null)
                throw new Exception();

            Edge edge = new Edge
                            {
                                TableName = edgeInShortestPath.TableName,
                                Type = "Weir",
                                Id = edgeData.MUID,
                                FromNodeId = edgeData._FromNodeID,
                                ToNodeId = edgeData._ToNodeID,
                                DataSource = edgeData.DataSource,
                                AssetName = edgeData.AssetName,
                                Description = edgeData.Description,
                            };

            if (edgeInShortestPath.Swapped)
            {
                edge.FromNodeId = edgeData._ToNodeID;
                edge.ToNodeId = edgeData._FromNodeID;
            }

            if (edgeData.GeometryWKB != null)
            {
                ILineString lineString = edgeData.GeometryWKB.GetILineStringFromWKB(false);
                edge.Length = GeoAPIHelper.ConvertGeoCoordicateToUserUnit(lineString.Length);
            }

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "TypeNo");
            if (domain != null)
            {
                if (domain.ContainsKey(Convert.ToInt32(edgeData.TypeNo)))
                {
                    edge.SubType = String.Format("{0}: {1}", edge.Type,
                                                domain[Convert.ToInt32(edgeData.TypeNo)]);
                }
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.Element_S)))
            {
                edge.ElementStatus = domain[Convert.ToInt32(edgeData.Element_S)];
            }
            else if (edgeData.Element_S != null)
            {
                edge.ElementStatus = GetStatusCodeName(edgeData.Element_S);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.NetTypeNo)))
            {
                edge.NetworkType = domain[Convert.ToInt32(edgeData.NetTypeNo)];
            }
            else if (edgeData.NetTypeNo != null)
            {
                edge.NetworkType = GetNetTypeCodeName(edgeData.NetTypeNo);
            }
            return edge;
        }

        /// <summary>
        /// Curb inlets take BottomLevel from the invert level and their dimensions from OriHeight
        /// and OriWidth.
        /// </summary>
        private Edge GetCurbInletData(EdgeInShortestPath edgeInShortestPath)
        {
            IMUTable table = GetTable(edgeInShortestPath.TableName);
            var edgeData = table.Get(edgeInShortestPath.EdgeMUID) as msm_CurbInlet;
            if (edgeData == null)
                throw new Exception();

            Edge edge = new Edge
                            {
                                TableName = edgeInShortestPath.TableName,
                                Type = "CurbInlet",
                                Id = edgeData.MUID,
                                FromNodeId = edgeData._FromNodeID,
                                ToNodeId = edgeData._ToNodeID,
                                DataSource = edgeData.DataSource,
                                AssetName = edgeData.AssetName,
                                Description = edgeData.Description,
                                BottomLevel = edgeData.InvertLevel,
                                Height = edgeData.OriHeight,
                                Width = edgeData.OriWidth,
                            };

            if (edgeInShortestPath.Swapped)
            {
                edge.FromNodeId = edgeData._ToNodeID;
                edge.ToNodeId = edgeData._FromNodeID;
            }

            if (edgeData.GeometryWKB != null)
            {
                ILineString lineString = edgeData.GeometryWKB.GetILineStringFromWKB(false);
                edge.Length = GeoAPIHelper.ConvertGeoCoordicateToUserUnit(lineString.Length);
            }

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "TypeNo");
            if (domain != null)
            {
                if (domain.ContainsKey(Convert.ToInt32(edgeData.TypeNo)))
                {
                    edge.SubType = String.Format("{0}: {1}", edge.Type,
                                                domain[Convert.ToInt32(edgeData.TypeNo)]);
                }
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.Element_S)))
            {
                edge.ElementStatus = domain[Convert.ToInt32(edgeData.Element_S)];
            }
            else if (edgeData.Element_S != null)
            {
                edge.ElementStatus = GetStatusCodeName(edgeData.Element_S);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.NetTypeNo)))
            {
                edge.NetworkType = domain[Convert.ToInt32(edgeData.NetTypeNo)];
            }
            else if (edgeData.NetTypeNo != null)
            {
                edge.NetworkType = GetNetTypeCodeName(edgeData.NetTypeNo);
            }
            return edge;
        }

        /// <summary>
        /// Valves take Height from the diameter and get no SubType.
        /// </summary>
        private Edge GetValveData(EdgeInShortestPath edgeInShortestPath)
        {
            IMUTable table = GetTable(edgeInShortestPath.TableName);
            var edgeData = table.Get(edgeInShortestPath.EdgeMUID) as msm_Valve;
            if (edgeData == null)
                throw new Exception();

            Edge edge = new Edge
                            {
                                TableName = edgeInShortestPath.TableName,
                                Type = "Valve",
                                Id = edgeData.MUID,
                                FromNodeId = edgeData._FromNodeID,
                                ToNodeId = edgeData._ToNodeID,
                                DataSource = edgeData.DataSource,
                                AssetName = edgeData.AssetName,
                                Description = edgeData.Description,
                                Height = edgeData.Diameter,
                            };

            if (edgeInShortestPath.Swapped)
            {
                edge.FromNodeId = edgeData._ToNodeID;
                edge.ToNodeId = edgeData._FromNodeID;
            }

            if (edgeData.GeometryWKB != null)
            {
                ILineString lineString = edgeData.GeometryWKB.GetILineStringFromWKB(false);
                edge.Length = GeoAPIHelper.ConvertGeoCoordicateToUserUnit(lineString.Length);
            }

            Domain domain = Domains.GetDomainForTableColumn(table.TableName, "Element_S");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.Element_S)))
            {
                edge.ElementStatus = domain[Convert.ToInt32(edgeData.Element_S)];
            }
            else if (edgeData.Element_S != null)
            {
                edge.ElementStatus = GetStatusCodeName(edgeData.Element_S);
            }

            domain = Domains.GetDomainForTableColumn(table.TableName, "NetTypeNo");
            if (domain != null && domain.ContainsKey(Convert.ToInt32(edgeData.NetTypeNo)))
            {
                edge.NetworkType = domain[Convert.ToInt32(edgeData.NetTypeNo)];
            }
            else if (edgeData.NetTypeNo != null)
            {
                edge.NetworkType = GetNetTypeCodeName(edgeData.NetTypeNo);
            }
            return edge;
        }

        /// <summary>
        /// Reads the item's full row as strings. Hidden columns stay in the list with their raw
        /// values. Visible domain columns with a non-empty value have their code replaced by the
        /// domain text when the domain knows it, and a non-numeric value there makes
        /// Convert.ToInt32 throw. The row is looked up by networkItem.Id but reported under id.
        /// </summary>
        private void SetTabularData(IProfilePlotDataSource profilePlotDataSource, INetworkItem networkItem, string id, double positionStart, double positionEnd)
        {
            IMUTable table = GetTable(networkItem.TableName);
            List<string> values = table.GetRow(networkItem.Id).Data.ToList();

            for (int i = 0; i < table.Columns.Count; i++)
            {
                IColumnDefinition column = table.Columns[i];
                if (!column.IsHiddenColumn)
                {
                    if (column.IsDomain)
                    {
                        if (!string.IsNullOrEmpty(values[i]))
                        {
                            Domain domain = Domains.GetDomainForTableColumn(table.TableName, column.Field);
                            if ((domain != null) && (domain.ContainsKey(Convert.ToInt32(values[i]))))
                            {
                                values[i] = domain[Convert.ToInt32(values[i])];
                            }
                        }
                    }
                }
            }

            switch (networkItem.TableName)
            {
                case "msm_Node":
                    // A node row covers a single point, so positionStart is passed as both its
                    // start and its end.
                    profilePlotDataSource.AddExtraData(Tables.Nodes, id, positionStart, positionStart, values);
                    break;

                case "msm_Link":
                    profilePlotDataSource.AddExtraData(Tables.Links, id, positionStart, positionEnd, values);
                    break;

                case "msm_Pump":
                    profilePlotDataSource.AddExtraData(Tables.Pumps, id, positionStart, positionEnd, values);
                    break;

                case "msm_Orifice":
                    profilePlotDataSource.AddExtraData(Tables.Orifices, id, positionStart, positionEnd, values);
                    break;

                case "msm_Weir":
                    profilePlotDataSource.AddExtraData(Tables.Weirs, id, positionStart, positionEnd, values);
                    break;

                case "msm_CurbInlet":
                    profilePlotDataSource.AddExtraData(Tables.CurbInlets, id, positionStart, positionEnd, values);
                    break;

                case "msm_Valve":
                    profilePlotDataSource.AddExtraData(Tables.Valves, id, positionStart, positionEnd, values);
                    break;

                default:
                    // Any table outside the seven handled here throws a plain Exception.
                    throw new Exception();
            }
        }

        #endregion
    }
}

// Stand-in for the host program's data module (LANNOLOR.Amelia.DataModule): the model database's
// tables, their typed records, the coded-value domains and the network's shortest path. The
// model database is replaced by a network file: a DataSet XML file (see example/network.xml)
// with one element per row of msm_Node, msm_Link, msm_Pump, msm_Orifice, msm_Weir,
// msm_CurbInlet, msm_Valve, m_StatusCode, ms_CRS and ms_CRSD, the domains' code/text pairs
// (m_Domain) and the scenarios (m_Scenario). The columns of each table are the properties of its
// typed record.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes;
using LANNOLOR.Amelia.DataModule.Services.DataTables;

namespace LANNOLOR.Amelia.DataModule.Interface.Services
{
    public interface IDataTableContainer
    {
        BaseDataSource DataSource { get; }

        IMUTable GetCSTable(string tableName);
    }

    public interface IMUTable
    {
        string TableName { get; }

        IColumnDefinitions Columns { get; }

        /// <summary>The typed record of the row, or null when there is no such row.</summary>
        object Get(string muid);

        object Get(string muid, bool useCache, bool includeGeometry, int scenarioIndex);

        /// <summary>The row's values as text, one per column, in column order.</summary>
        MURow GetRow(string muid);

        /// <summary>The MUIDs whose field has one of the values, among subset (null: all rows).</summary>
        IEnumerable<string> GetMUIDs(string field, List<string> values, IEnumerable<string> subset);

        IEnumerable<string> GetMUIDs(string field, string value, bool exactMatch, IEnumerable<string> subset, bool ignoreCase);
    }

    public interface IColumnDefinitions
    {
        int Count { get; }

        IColumnDefinition this[int index] { get; }
    }

    public interface IColumnDefinition
    {
        string Field { get; }

        string Header { get; }

        DbType DbType { get; }

        bool IsDomain { get; }

        bool IsHiddenColumn { get; }
    }

    public class MURow
    {
        public MURow(IEnumerable<string> data)
        {
            Data = data.ToArray();
        }

        public string[] Data { get; private set; }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services
{
    /// <summary>
    /// The host's table container, loaded from a network file. Loading also fills the domains.
    /// </summary>
    public class DataTableContainer : IDataTableContainer
    {
        private static readonly Type[] RecordTypes =
        {
            typeof(msm_Node), typeof(msm_Link), typeof(msm_Pump), typeof(msm_Orifice), typeof(msm_Weir),
            typeof(msm_CurbInlet), typeof(msm_Valve), typeof(m_StatusCode), typeof(ms_CRS), typeof(ms_CRSD)
        };

        private readonly Dictionary<string, MUTable> _tables = new Dictionary<string, MUTable>();

        public DataTableContainer(string networkFile)
        {
            var data = new DataSet("Network");
            var domainTable = data.Tables.Add("m_Domain");
            domainTable.Columns.Add("TableName");
            domainTable.Columns.Add("ColumnName");
            domainTable.Columns.Add("Code", typeof(int));
            domainTable.Columns.Add("Text");
            data.Tables.Add("m_Scenario").Columns.Add("MUID");
            var properties = RecordTypes.ToDictionary(t => t, MUTable.ColumnProperties);
            foreach (var type in RecordTypes)
            {
                var table = data.Tables.Add(type.Name);
                foreach (var property in properties[type])
                    table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
            }
            data.ReadXml(networkFile, XmlReadMode.IgnoreSchema);

            Domains.Clear();
            foreach (DataRow row in domainTable.Rows)
                Domains.Add((string)row["TableName"], (string)row["ColumnName"], (int)row["Code"], (string)row["Text"]);
            foreach (var type in RecordTypes)
                _tables[type.Name] = new MUTable(data.Tables[type.Name], type, properties[type]);

            var scenarios = data.Tables["m_Scenario"].Rows;
            DataSource = new BaseDataSource(data, scenarios.Count > 0 ? (string)scenarios[0]["MUID"] : string.Empty);
        }

        public BaseDataSource DataSource { get; private set; }

        public IMUTable GetCSTable(string tableName)
        {
            return _tables[tableName];
        }
    }

    /// <summary>One table of the network file, read through its typed record.</summary>
    public class MUTable : IMUTable, IColumnDefinitions
    {
        private readonly DataTable _table;
        private readonly Type _recordType;
        private readonly List<PropertyInfo> _properties;
        private readonly List<IColumnDefinition> _columns;

        internal MUTable(DataTable table, Type recordType, List<PropertyInfo> properties)
        {
            _table = table;
            _recordType = recordType;
            _properties = properties;
            _columns = properties.Select(p => (IColumnDefinition)new ColumnDefinition
            {
                Field = p.Name,
                Header = p.Name,
                DbType = AsDbType(table.Columns[p.Name].DataType),
                IsDomain = Domains.GetDomainForTableColumn(table.TableName, p.Name) != null,
                IsHiddenColumn = p.PropertyType == typeof(byte[])
            }).ToList();
        }

        /// <summary>
        /// The record's properties in column order: base class first, hidden (geometry) columns
        /// last, as the host lists them.
        /// </summary>
        internal static List<PropertyInfo> ColumnProperties(Type recordType)
        {
            return recordType.GetProperties()
                .OrderBy(p => p.PropertyType == typeof(byte[]))
                .ThenBy(p => Depth(p.DeclaringType))
                .ToList();
        }

        private static int Depth(Type type)
        {
            return type.BaseType == null ? 0 : 1 + Depth(type.BaseType);
        }

        private static DbType AsDbType(Type type)
        {
            if (type == typeof(double)) return DbType.Double;
            if (type == typeof(int)) return DbType.Int32;
            if (type == typeof(DateTime)) return DbType.DateTime;
            if (type == typeof(byte[])) return DbType.Binary;
            return DbType.String;
        }

        public string TableName
        {
            get { return _table.TableName; }
        }

        public IColumnDefinitions Columns
        {
            get { return this; }
        }

        public int Count
        {
            get { return _columns.Count; }
        }

        public IColumnDefinition this[int index]
        {
            get { return _columns[index]; }
        }

        public object Get(string muid)
        {
            DataRow row = Find(muid);
            if (row == null)
                return null;
            object record = Activator.CreateInstance(_recordType);
            foreach (var property in _properties)
                property.SetValue(record, row.IsNull(property.Name) ? null : row[property.Name]);
            return record;
        }

        public object Get(string muid, bool useCache, bool includeGeometry, int scenarioIndex)
        {
            return Get(muid);
        }

        public MURow GetRow(string muid)
        {
            DataRow row = Find(muid);
            return row == null ? null : new MURow(_properties.Select(p => Text(row[p.Name])));
        }

        public IEnumerable<string> GetMUIDs(string field, List<string> values, IEnumerable<string> subset)
        {
            return Select(field, values.Contains, subset);
        }

        public IEnumerable<string> GetMUIDs(string field, string value, bool exactMatch, IEnumerable<string> subset, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return Select(field, text => exactMatch ? string.Equals(text, value, comparison) : text.IndexOf(value, comparison) >= 0, subset);
        }

        private IEnumerable<string> Select(string field, Func<string, bool> match, IEnumerable<string> subset)
        {
            return _table.Rows.Cast<DataRow>()
                .Where(r => match(Text(r[field])) && (subset == null || subset.Contains((string)r["MUID"])))
                .Select(r => (string)r["MUID"])
                .ToList();
        }

        private DataRow Find(string muid)
        {
            return _table.Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["MUID"] == muid);
        }

        private static string Text(object value)
        {
            return value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private class ColumnDefinition : IColumnDefinition
        {
            public string Field { get; set; }
            public string Header { get; set; }
            public DbType DbType { get; set; }
            public bool IsDomain { get; set; }
            public bool IsHiddenColumn { get; set; }
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataTables
{
    /// <summary>The code/text pairs of one coded column.</summary>
    public class Domain : Dictionary<int, string>
    {
    }

    /// <summary>The coded-value domains of the loaded network, by table and column.</summary>
    public static class Domains
    {
        private static readonly Dictionary<string, Domain> AllDomains = new Dictionary<string, Domain>();

        public static Domain GetDomainForTableColumn(string tableName, string columnName)
        {
            Domain domain;
            return AllDomains.TryGetValue(tableName + "." + columnName, out domain) ? domain : null;
        }

        internal static void Clear()
        {
            AllDomains.Clear();
        }

        internal static void Add(string tableName, string columnName, int code, string text)
        {
            string key = tableName + "." + columnName;
            if (!AllDomains.ContainsKey(key))
                AllDomains[key] = new Domain();
            AllDomains[key][code] = text;
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataSource
{
    public class EdgeInShortestPath
    {
        public string EdgeMUID { get; set; }

        public string TableName { get; set; }

        public string UpstreamNodeMUID { get; set; }

        public string DownstreamNodeMUID { get; set; }

        public bool Swapped { get; set; }
    }

    public class Scenario
    {
        public string Id { get; set; }
    }

    public class ScenarioManager
    {
        public Scenario ActiveScenario { get; set; }
    }

    /// <summary>The model data source: the network's tables and routes through them.</summary>
    public class BaseDataSource
    {
        private static readonly string[] EdgeTables = { "msm_Link", "msm_Pump", "msm_Orifice", "msm_Weir", "msm_CurbInlet", "msm_Valve" };

        private readonly DataSet _data;

        public BaseDataSource(DataSet data, string activeScenarioId)
        {
            _data = data;
            ScenarioManager = new ScenarioManager { ActiveScenario = new Scenario { Id = activeScenarioId } };
        }

        public ScenarioManager ScenarioManager { get; private set; }

        /// <summary>
        /// The route with the fewest edges, taken undirected over all edge tables, from the first
        /// flag through each next one, in walk order. Each edge keeps its stored from and to
        /// nodes; all edges joining two consecutive route nodes stand next to each other. Fewer
        /// than two flags, or a flag no route reaches, give an empty list.
        /// </summary>
        public List<EdgeInShortestPath> GetShortestPath(List<string> flags)
        {
            var edges = EdgeTables.SelectMany(t => _data.Tables[t].Rows.Cast<DataRow>()).ToList();
            var path = new List<EdgeInShortestPath>();
            for (int i = 0; i + 1 < flags.Count; i++)
            {
                var previous = new Dictionary<string, string> { { flags[i], null } };
                var queue = new Queue<string>(new[] { flags[i] });
                while (queue.Count > 0 && !previous.ContainsKey(flags[i + 1]))
                {
                    string node = queue.Dequeue();
                    foreach (DataRow edge in edges)
                    {
                        string other = Equals(edge["_FromNodeID"], node) ? edge["_ToNodeID"] as string
                            : Equals(edge["_ToNodeID"], node) ? edge["_FromNodeID"] as string : null;
                        if (other != null && !previous.ContainsKey(other))
                        {
                            previous[other] = node;
                            queue.Enqueue(other);
                        }
                    }
                }
                if (!previous.ContainsKey(flags[i + 1]))
                    return new List<EdgeInShortestPath>();

                var leg = new List<EdgeInShortestPath>();
                for (string node = flags[i + 1]; previous[node] != null; node = previous[node])
                {
                    string from = previous[node], to = node;
                    leg.InsertRange(0, edges
                        .Where(e => (Equals(e["_FromNodeID"], from) && Equals(e["_ToNodeID"], to)) || (Equals(e["_FromNodeID"], to) && Equals(e["_ToNodeID"], from)))
                        .Select(e => new EdgeInShortestPath
                        {
                            EdgeMUID = (string)e["MUID"],
                            TableName = e.Table.TableName,
                            UpstreamNodeMUID = (string)e["_FromNodeID"],
                            DownstreamNodeMUID = (string)e["_ToNodeID"]
                        }));
                }
                path.AddRange(leg);
            }
            return path;
        }
    }
}

namespace LANNOLOR.Amelia.DataModule.Services.DataSource.DataTypes
{
    /// <summary>The columns every table of the network file has.</summary>
    public abstract class MURecord
    {
        public string MUID { get; set; }
    }

    /// <summary>The columns the node and edge tables share.</summary>
    public abstract class NetworkRecord : MURecord
    {
        public int? NetTypeNo { get; set; }
        public int? Element_S { get; set; }
        public string Description { get; set; }
        public string AssetName { get; set; }
        public string DataSource { get; set; }
    }

    /// <summary>The columns the edge tables share.</summary>
    public abstract class EdgeRecord : NetworkRecord
    {
        public string _FromNodeID { get; set; }
        public string _ToNodeID { get; set; }
        public byte[] GeometryWKB { get; set; }
    }

    public class msm_Node : NetworkRecord
    {
        public int? TypeNo { get; set; }
        public double? Diameter { get; set; }
        public double? InvertLevel { get; set; }
        public double? GroundLevel { get; set; }
        public double? CriticalLevel { get; set; }
    }

    public class msm_Link : EdgeRecord
    {
        public int? TypeNo { get; set; }
        public double? Diameter { get; set; }
        public double? UpLevel { get; set; }
        public double? DwLevel { get; set; }
        public double? Length { get; set; }
        public string CrsID { get; set; }
    }

    public class msm_Pump : EdgeRecord
    {
        public int? CapTypeNo { get; set; }
    }

    public class msm_Orifice : EdgeRecord
    {
        public int? TypeNo { get; set; }
        public double? InvertLevel { get; set; }
        public double? Width { get; set; }
        public double? Diameter { get; set; }
    }

    public class msm_Weir : EdgeRecord
    {
        public int? TypeNo { get; set; }
    }

    public class msm_CurbInlet : EdgeRecord
    {
        public int? TypeNo { get; set; }
        public double? InvertLevel { get; set; }
        public double? OriHeight { get; set; }
        public double? OriWidth { get; set; }
    }

    public class msm_Valve : EdgeRecord
    {
        public double? Diameter { get; set; }
    }

    public class m_StatusCode : MURecord
    {
        public int? StatusCodeTypeNo { get; set; }
        public int? StatusCodeNo { get; set; }
        public string StatusCodeName { get; set; }
    }

    public class ms_CRS : MURecord
    {
        public int? TypeNo { get; set; }
    }

    public class ms_CRSD : MURecord
    {
        public string CrsId { get; set; }
        public double? HX { get; set; }
        public double? WZ { get; set; }
    }
}

namespace LANNOLOR.Amelia.DataModule.Interface.EventArgs
{
    public enum DbViewOperation
    {
        Select
    }

    /// <summary>A view operation on the map, with the MUIDs it concerns per table.</summary>
    public class DbViewOpEventArgs : System.EventArgs
    {
        public DbViewOpEventArgs(DbViewOperation operation, Dictionary<string, List<string>> tableMuids)
        {
            Operation = operation;
            TableMuids = tableMuids;
        }

        public DbViewOperation Operation { get; private set; }

        public Dictionary<string, List<string>> TableMuids { get; private set; }
    }

    public enum DbAction
    {
        Modified
    }

    public class CommandResultInfo
    {
        public DbAction Action { get; set; }

        /// <summary>The row's MUID; for a renamed row "old;new".</summary>
        public string Muid { get; set; }
    }

    /// <summary>The rows a database command changed, per table.</summary>
    public class DbCmdEventArgs : System.EventArgs
    {
        public DbCmdEventArgs(Dictionary<string, List<CommandResultInfo>> tableActionMuids)
        {
            TableActionMuids = tableActionMuids;
        }

        public Dictionary<string, List<CommandResultInfo>> TableActionMuids { get; private set; }
    }
}

// Stand-ins for the host program's map view and project loader services
// (LANNOLOR.Amelia.MapView, LANNOLOR.Amelia.ProjectLoaderPFS): the flags and selection the map
// holds, and the project and database the host opened.
using System.Collections.Generic;
using System.Linq;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;

namespace LANNOLOR.Amelia.MapView.Interface.Services
{
    public interface IMapViewAccessor
    {
        /// <summary>The node MUIDs of the flags set on the map, in the order they were set.</summary>
        List<string> GetFlagsMuid();

        List<string> GetSelectedMuids(string tableName);

        void SetSelectionMuids(Dictionary<string, List<string>> tableMuids);

        void ClearSelection();

        void FlagPathRenameNode(string newId, string oldId);
    }
}

namespace LANNOLOR.Amelia.MapView
{
    /// <summary>The map's flags and its selection per table; the map itself is not drawn.</summary>
    public class MapViewAccessor : IMapViewAccessor
    {
        private readonly List<string> _flags;
        private readonly Dictionary<string, List<string>> _selection = new Dictionary<string, List<string>>();

        public MapViewAccessor(IEnumerable<string> flags)
        {
            _flags = flags.ToList();
        }

        public List<string> GetFlagsMuid()
        {
            return _flags.ToList();
        }

        public List<string> GetSelectedMuids(string tableName)
        {
            List<string> muids;
            return _selection.TryGetValue(tableName, out muids) ? muids.ToList() : new List<string>();
        }

        public void SetSelectionMuids(Dictionary<string, List<string>> tableMuids)
        {
            foreach (var pair in tableMuids)
                _selection[pair.Key] = pair.Value.ToList();
        }

        public void ClearSelection()
        {
            _selection.Clear();
        }

        public void FlagPathRenameNode(string newId, string oldId)
        {
            for (int i = 0; i < _flags.Count; i++)
            {
                if (_flags[i] == oldId)
                    _flags[i] = newId;
            }
        }
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS.Interface
{
    public enum DBTypes
    {
        SQLite,
        MSSQL
    }

    public class ModuleData
    {
        public DBTypes DBType { get; set; }

        public string DBFilePath { get; set; }

        public string ServerName { get; set; }

        public string DBName { get; set; }
    }

    public class ProjectRootNodeData
    {
        public ProjectRootNodeData()
        {
            ModuleData = new ModuleData();
        }

        public ModuleData ModuleData { get; private set; }
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service
{
    public interface IProjectFileOperations
    {
        string ProjectFilePath { get; }

        ProjectRootNodeData ProjectRootNodeData { get; }
    }
}

namespace LANNOLOR.Amelia.ProjectLoaderPFS
{
    /// <summary>The project the host opened: its file, if any, and its model database.</summary>
    public class ProjectFileOperations : IProjectFileOperations
    {
        public ProjectFileOperations()
        {
            ProjectRootNodeData = new ProjectRootNodeData();
        }

        public string ProjectFilePath { get; set; }

        public ProjectRootNodeData ProjectRootNodeData { get; private set; }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CABDevExpress.Workspaces;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services;
using LANNOLOR.Amelia.MapView;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectLoaderPFS;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface;
using LANNOLOR.Amelia.ProjectLoaderPFS.Interface.Service;
using LANNOLOR.Amelia.Tools.ProfilePlotUI;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using Microsoft.Practices.CompositeUI;

namespace ProfilePlotExample
{
    /// <summary>
    /// The example host: does the host program's part for the profile plot panel and no more.
    /// Usage: ProfilePlotExample.exe NETWORK_FILE [FLAG_NODE_ID ...] [--result RESULT_FILE ...]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("Usage: ProfilePlotExample.exe NETWORK_FILE [FLAG_NODE_ID ...] [--result RESULT_FILE ...]");
                Environment.Exit(2);
            }
            var flags = new List<string>();
            var resultFiles = new List<string>();
            for (int i = 1; i < args.Length; i++)
            {
                if (args[i] == "--result" && i + 1 < args.Length)
                    resultFiles.Add(args[++i]);
                else
                    flags.Add(args[i]);
            }

            Application.EnableVisualStyles();
            WorkItem root = CreateHost(args[0], flags, resultFiles);
            ShowPanel(root);
            var timer = new Timer { Interval = 250 };
            timer.Tick += (sender, e) =>
            {
                if (Application.OpenForms.Count == 0)
                    Application.ExitThread();
            };
            timer.Start();
            Application.Run();
        }

        /// <summary>
        /// The root work item with the host's services: the network's tables, the map with its
        /// flags, the open result files and the project, whose database is the network file.
        /// </summary>
        public static WorkItem CreateHost(string networkFile, IEnumerable<string> flags, IEnumerable<string> resultFiles)
        {
            var root = new WorkItem();
            root.Services.Add<IDataTableContainer>(new DataTableContainer(networkFile));
            root.Services.Add<IMapViewAccessor>(new MapViewAccessor(flags));
            var resultManager = new ResultManagerService();
            foreach (string file in resultFiles)
                resultManager.Open(file);
            root.Services.Add<IResultManagerService>(resultManager);
            var project = new ProjectFileOperations();
            project.ProjectRootNodeData.ModuleData.DBType = DBTypes.SQLite;
            project.ProjectRootNodeData.ModuleData.DBFilePath = Path.GetFullPath(networkFile);
            root.Services.Add<IProjectFileOperations>(project);
            root.Workspaces.Add("DockManagerWorkspace", new DockManagerWorkspace());
            return root;
        }

        /// <summary>Creates the first profile plot panel and shows it in the dock manager workspace.</summary>
        public static ProfilePlotForm ShowPanel(WorkItem root)
        {
            var panel = root.SmartParts.AddNew<ProfilePlotForm>("ProfilePlot_1");
            root.Workspaces["DockManagerWorkspace"].Show(panel);
            return panel;
        }
    }
}

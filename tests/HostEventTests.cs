/*
 * Tests that the panel follows what the host announces on its event topics. Each test builds a
 * Host with the flags N1 and N10 and usually makes a first plot. The tests cover map and view
 * selections, renames of nodes and links, loading and unloading result files, and a newly opened
 * project. Each one drives the host through its buttons, its map and its fired topics, then checks
 * the panel's data tables, grids, Selection, ResultFiles and the dialogs shown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LANNOLOR.Amelia.DataModule.Interface.EventArgs;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Infrastructure.Interface.Enum;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Chart.ProfilePlot.Interface;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using Xunit;

namespace ProfilePlotUI.Tests
{
    /// <summary>The panel following what the host announces through its event topics.</summary>
    public class HostEventTests
    {
        /// <summary>
        /// Builds a notification for one table with a single Modified command whose Muid is
        /// "old;new"; Renamed("msm_Node", "N10", "N10x") gives the Muid "N10;N10x".
        /// </summary>
        private static DbCmdEventArgs Renamed(string table, string oldId, string newId)
        {
            return new DbCmdEventArgs(new Dictionary<string, List<CommandResultInfo>>
            {
                { table, new List<CommandResultInfo> { new CommandResultInfo { Action = DbAction.Modified, Muid = oldId + ";" + newId } } }
            });
        }

        [Fact]
        public void AMapSelectionSelectsInTheChart()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");
                // N2 is set only in the map's stored selection, and V1 only in the event below.
                // Both showing up in Selection checks that the panel combines the two sources.
                host.Map.SetSelectionMuids(new Dictionary<string, List<string>> { { "msm_Node", new List<string> { "N2" } } });

                host.Fire("DbViewOperationNotification", new DbViewOpEventArgs(DbViewOperation.Select,
                    new Dictionary<string, List<string>> { { "msm_Valve", new List<string> { "V1" } } }));

                Assert.Equal(new[] { "N2" }, host.Panel.Selection.Single(s => s.Key == Tables.Nodes).Value);
                Assert.Equal(new[] { "V1" }, host.Panel.Selection.Single(s => s.Key == Tables.Valves).Value);
                Assert.Equal(new[] { "V1" }, host.Grid("Valves").SelectedRows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => r.Cells["ID"].Value).Distinct());
                Assert.Equal(new[] { "N2" }, host.Grid("Nodes").SelectedRows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => r.Cells["ID"].Value).Distinct());
            }
        }

        /// <summary>
        /// Update empties the plot before drawing it again. The stub's ClearChart sets
        /// _settingSelection while it clears, so grid rows disappearing are not taken as a pick
        /// that would drop the selection of L1 and L4.
        /// </summary>
        [Fact]
        public void ClearingAPlotWithSeveralSelectedLinksDrawsItAgain()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");
                var links = new Dictionary<string, List<string>> { { "msm_Link", new List<string> { "L1", "L4" } } };
                host.Map.SetSelectionMuids(links);
                host.Fire("DbViewOperationNotification", new DbViewOpEventArgs(DbViewOperation.Select, links));

                host.Click("Update");

                Assert.Contains("L4", host.Column("Edges", "ID"));
                Assert.Equal(new[] { "L1", "L4" }, host.Map.GetSelectedMuids("msm_Link"));
                // Sorted before comparing, because the grid can list the selected rows in another
                // order.
                Assert.Equal(new[] { "L1", "L4" }, host.Grid("Links").SelectedRows.Cast<System.Windows.Forms.DataGridViewRow>().Select(r => r.Cells["ID"].Value).OrderBy(id => id));
            }
        }

        [Fact]
        public void ARenamedNodeOrLinkIsFollowed()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");

                // Each rename rewrites the database first and then fires the notification, so the
                // network the panel reads again already has the new id.
                host.RenameInDatabase("N10", "N10x");
                host.Fire("DbTableSynchronizing", Renamed("msm_Node", "N10", "N10x"));
                host.RenameInDatabase("L4", "L4x");
                host.Fire("DbTableSynchronizing", Renamed("msm_Link", "L4", "L4x"));
                host.Click("Update");

                Assert.Empty(host.Dialogs);
                // The flag on N10 follows the rename to N10x. No dialog was shown, and N10x, the
                // end flag, is the last base node of the new plot.
                Assert.Equal(new[] { "N1", "N10x" }, host.Map.GetFlagsMuid());
                Assert.Equal("N10x", host.Column("BaseNodes", "ID").Last());
                Assert.Contains("L4x", host.Column("Edges", "ID"));
            }
        }

        [Fact]
        public void ResultFilesFollowTheResultTree()
        {
            using (var host = new Host("N1", "N10"))
            {
                string file = Path.GetTempFileName();
                // The two time steps are written out of order (01:00, then 00:00); the assertion
                // below expects hours 0 then 1, so the loaded file's times come out sorted.
                File.WriteAllLines(file, new[] { "time 2026-02-01T01:00:00", "time 2026-02-01T00:00:00", "itemset Depth N1 N2" });

                // Only FilePath is filled in, so the item sets (here Depth) must be read from the
                // file itself.
                host.Fire("topic://ResultView/ResultTreeNodeChanging", new TsFileTreeNodeEventArgs(TsNodeAction.Loaded, new TsFileProperties { FilePath = file }));
                var loaded = host.Panel.ResultFiles.Last();
                Assert.Equal(new[] { Host.Results, file }, host.Panel.ResultFiles.Select(f => f.FilePath));
                Assert.Equal(new[] { 0, 1 }, loaded.DateTimes.Select(t => t.Hour));
                Assert.Equal(new[] { "Depth" }, loaded.DataTypesContained.Keys.Select(k => k.Name));

                // A new TsFileProperties carrying only the path unloads the sample file, so
                // unloading matches on the path, not on the object.
                host.Fire("topic://ResultView/ResultTreeNodeChanging", new TsFileTreeNodeEventArgs(TsNodeAction.UnLoaded, new TsFileProperties { FilePath = Host.Results }));
                Assert.Equal(new[] { file }, host.Panel.ResultFiles.Select(f => f.FilePath));

                ((ResultManagerService)host.Root.Services.Get<IResultManagerService>()).Open(file);
                // A reload carries no file. The panel's list then matches the manager's list,
                // which has both files once Open adds the temporary one.
                host.Fire("topic://ResultView/ResultTreeNodeChanging", new TsFileTreeNodeEventArgs(TsNodeAction.Reload, null));
                Assert.Equal(new[] { Host.Results, file }, host.Panel.ResultFiles.Select(f => f.FilePath));
            }
        }

        [Fact]
        public void AProjectChangeResetsThePanel()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");

                // Opening a project empties both tables of the last plot.
                host.Fire("MapInitialized", new EventArgs<InvokeReason>(InvokeReason.ProjectOpened));

                Assert.Empty(host.Column("BaseNodes", "ID"));
                Assert.Empty(host.Column("Edges", "ID"));
                // After this change to the map's flags, Update plots from the flags as they are
                // now, so the last base node is N5.
                host.Map.FlagPathRenameNode("N5", "N10");
                host.Click("Update");
                Assert.Equal("N5", host.Column("BaseNodes", "ID").Last());
            }
        }

        [Fact]
        public void AProjectChangeOrARenameBeforeTheFirstPlotLeavesThePanelWorking()
        {
            using (var host = new Host("N1", "N10"))
            {
                // Everything here happens before any plot. The link rename to L1x is only
                // announced; the database is not rewritten for it.
                host.Fire("MapInitialized", new EventArgs<InvokeReason>(InvokeReason.ProjectOpened));
                host.RenameInDatabase("N10", "N10x");
                host.Fire("DbTableSynchronizing", Renamed("msm_Node", "N10", "N10x"));
                host.Fire("DbTableSynchronizing", Renamed("msm_Link", "L1", "L1x"));

                Assert.Empty(host.Column("BaseNodes", "ID"));
                // The first plot still works: no dialog is shown, and the node renamed earlier
                // ends the path as N10x.
                host.Click("New plot");
                Assert.Empty(host.Dialogs);
                Assert.Equal("N10x", host.Column("BaseNodes", "ID").Last());
            }
        }
    }
}

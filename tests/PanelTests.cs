/*
 * Drives the profile plot panel end to end through `Host`, which is built from flag node IDs, so
 * each test clicks commands and reads back the windows, grids, dialogs, map selection and smart
 * parts they produce. The tests cover opening a panel, drawing a new plot, redrawing and reversing
 * it, picking in a grid and opening a second window. The last test stores an appearance through
 * the static `ProfilePlotPresenter.ProfilePlotInfoData` and checks that the next panel picks it
 * up. Each test disposes its host before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CABDevExpress.SmartPartInfos;
using DevExpress.XtraBars.Docking;
using LANNOLOR.Amelia.Tools.ProfilePlotUI;
using LANNOLOR.Amelia.ProjectNodeData.Interface;
using LANNOLOR.Chart.ProfilePlot.Interface;
using LANNOLOR.Chart.TOC.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;
using Xunit;

namespace ProfilePlotUI.Tests
{
    public class PanelTests
    {
        /// <summary>
        /// Opening a panel with flags on N1 and N10 is enough to get the floating 850 by 450 window
        /// at 150,150, the status and metadata built from `Host.Network`, and the single result
        /// file.
        /// </summary>
        [Fact]
        public void OpeningAPanelShowsTheSourceTheResultFilesAndTheFloatingLayout()
        {
            using (var host = new Host("N1", "N10"))
            {
                var window = host.Panel.FindForm();
                Assert.Equal(LANNOLOR.Amelia.Tools.ProfilePlotUI.Properties.Resources.ProfilePlotToolTitle, window.Text);
                Assert.Equal(new Size(850, 450), window.Size);
                Assert.Equal(new Point(150, 150), window.Location);
                var info = (DockManagerSmartPartInfo)host.Panel.GetSmartPartInfo(typeof(DockManagerSmartPartInfo));
                Assert.Equal(DockingStyle.Float, info.Dock);
                // A smart part info type the panel does not handle gives null rather than
                // throwing.
                Assert.Null(host.Panel.GetSmartPartInfo(typeof(object)));

                Assert.Contains(Host.Controls(host.Panel).OfType<StatusStrip>().Single().Items.Cast<ToolStripItem>(), i => i.Text == Host.Network);
                Assert.Equal("SQLite, " + Host.Network, host.Panel.MetaDataDictionary[MetaData.DatabaseType]);
                Assert.Equal("Base", host.Panel.MetaDataDictionary[MetaData.Scenario]);
                var resultFile = host.Panel.ResultFiles.Single();
                Assert.Equal(Host.Results, resultFile.FilePath);
                // The result file carries three time steps.
                Assert.Equal(3, resultFile.DateTimes.Length);
            }
        }

        [Fact]
        public void NewPlotDrawsThePathBetweenTheFlags()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");

                // No dialog means the path was found and drawn without a warning.
                Assert.Empty(host.Dialogs);
                // The first row has an empty ID and the last row repeats N10, so the node table
                // has two more rows than the ten nodes on the path.
                Assert.Equal(new[] { "", "N1", "N2", "N3", "N4", "N5", "N6", "N7", "N8", "N9", "N10", "N10" }, host.Column("BaseNodes", "ID"));
                // Positions add up along the path: L1 takes N1 to N2 from 0 to 50, and L2 takes N2
                // to N3 from 50 to 90, a span of 40. The edge rows below check these same values.
                // The padding rows sit at -0.6 before the start and at 166.5 after the end.
                Assert.Equal(new[] { "-0.6", "0", "50", "90", "115", "145", "150", "160", "162", "165", "166", "166.5" }, host.Column("BaseNodes", "Position"));
                // L3a and L3b join N3 and N4: L3b, the lower, is drawn with L3a, over its span.
                Assert.Equal(new[] { "L1", "L2", "L3a", "L3b", "L4", "P1", "W1", "O1", "C1", "V1" }, host.Column("Edges", "ID"));
                var l2 = host.Row("Edges", "L2");
                // L2 is listed from N2 to N3 in path order and has Swapped set.
                Assert.Equal(new object[] { "N2", "N3", true, 50.0, 90.0 }, new[] { l2["FromNodeID"], l2["ToNodeID"], l2["Swapped"], l2["PositionStart"], l2["PositionEnd"] });
                // L3b takes the same 90 to 115 span as L3a rather than one that follows it.
                Assert.Equal(new object[] { 90.0, 115.0 }, new[] { host.Row("Edges", "L3b")["PositionStart"], host.Row("Edges", "L3b")["PositionEnd"] });
                // For L1 the expected value is the mean of 10 and 9.5, which is 9.75.
                Assert.Equal((10.0 + 9.5) / 2, host.Row("Edges", "L1")["PositionZ"]);
                Assert.Equal(9.4, host.Row("Edges", "L2")["UpstreamLevel"]);
                Assert.Equal(5.0, host.Row("Edges", "P1")["Length"]);
                // Height is compared to six decimal places so that floating point rounding does
                // not fail the test.
                Assert.Equal(1.6, (double)host.Row("Edges", "L4")["Height"], 6);
                Assert.Equal("Link: Circular", host.Row("Edges", "L1")["SubType"]);
                Assert.Equal("Pump: Constant speed", host.Row("Edges", "P1")["SubType"]);
                Assert.Equal("Abandoned", host.Row("Edges", "L2")["ElementStatus"]);
                Assert.Equal("Combined", host.Row("BaseNodes", "N3")["NetworkType"]);
                Assert.Equal("Planned", host.Row("BaseNodes", "N3")["ElementStatus"]);
                Assert.Equal("Circular", host.Row("Links", "L1")["TypeNo"]);
                Assert.Equal(50.0, host.Row("Links", "L1")["Length"]);
                // Only L1 to L4 and V1 of the ten edges appear in the Links table.
                Assert.Equal(new[] { "L1", "L2", "L3a", "L3b", "L4", "V1" }, host.Column("Links", "ID"));
            }
        }

        [Fact]
        public void UpdateDrawsTheSamePathAgain()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");
                var edges = host.Column("Edges", "ID");
                // This changes the map's flag path after the first plot is drawn. Update must
                // still draw the same edges, and the last node must stay N10.
                host.Map.FlagPathRenameNode("N5", "N10");

                host.Click("Update");

                Assert.Empty(host.Dialogs);
                Assert.Equal(edges, host.Column("Edges", "ID"));
                Assert.Equal("N10", host.Column("BaseNodes", "ID").Last());
            }
        }

        [Fact]
        public void ReverseDrawsThePathFromTheOtherEnd()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New plot");

                host.Click("Reverse");

                // Reversing gives the edges in the opposite order. The parallel pair stays as L3a
                // then L3b, and is not flipped along with the rest.
                Assert.Equal(new[] { "V1", "C1", "O1", "W1", "P1", "L4", "L3a", "L3b", "L2", "L1" }, host.Column("Edges", "ID"));
                Assert.Equal(new[] { "", "N10", "N9", "N8", "N7", "N6", "N5", "N4", "N3", "N2", "N1", "N1" }, host.Column("BaseNodes", "ID"));
                // Index 10 is N1, which now sits at the far end, 166, because the total length is
                // the same in either direction.
                Assert.Equal("166", host.Column("BaseNodes", "Position")[10]);
            }
        }

        [Fact]
        public void PickingInTheChartSelectsOnTheMap()
        {
            using (var host = new Host("N1", "N10"))
            {
                // The listener is added through `AddNew` so that the event broker picks up its
                // `EventSubscription`.
                var listener = host.Root.SmartParts.AddNew<SelectionListener>("listener");
                host.Click("New plot");

                var grid = host.Grid("Valves");
                grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells["ID"].Value == "V1").Selected = true;
                // The message loop is pumped so the grid's selection handling runs before the map
                // and the listener are checked.
                Application.DoEvents();

                Assert.Equal(new[] { "V1" }, host.Map.GetSelectedMuids("msm_Valve"));
                Assert.Empty(host.Map.GetSelectedMuids("msm_Node"));
                // A single row selection raises `UpdateSelection` exactly once.
                Assert.Equal(1, listener.Calls);
            }
        }

        [Fact]
        public void NewWindowAddsAPanelAndClosingItRemovesIt()
        {
            using (var host = new Host("N1", "N10"))
            {
                host.Click("New window");

                // Panels are found by walking the controls of every open form, since the second
                // window is not reachable through the host.
                var panels = Application.OpenForms.Cast<Form>().SelectMany(Host.Controls).OfType<ProfilePlotForm>().ToList();
                Assert.Equal(2, panels.Count);
                // The root work item holds one smart part per open panel.
                Assert.Equal(2, host.Root.SmartParts.Count);
                var second = panels.Single(p => p != host.Panel);
                Assert.Equal(new Size(850, 450), second.FindForm().Size);

                second.FindForm().Close();
                // The message loop is pumped so the close is processed and the second panel is
                // removed from `SmartParts`.
                Application.DoEvents();

                Assert.Equal(1, host.Root.SmartParts.Count);
            }
        }

        [Fact]
        public void AStoredAppearanceComesBackOnTheNextPanel()
        {
            // The stored appearance is held in a static property, so the `finally` block clears it
            // and later tests do not see it.
            try
            {
                using (var first = new Host("N1", "N10"))
                {
                    var appearance = first.Panel.ProfilePlotAppearance;
                    appearance.ChartTitle.Text = "Trunk sewer";
                    appearance.XAxisAppearance.Title.Text = "Station";
                    appearance.YAxisAppearance.VisualRange.Max = 14;
                    appearance.YAxisAppearance.NumericFormat = NumericFormat.Fixed;
                    var ground = appearance.SeriesAppearances.First(s => s.Name == "Ground Level");
                    ground.Color = Color.Brown;
                    ground.PointStyle = PointStyle.Square;
                    appearance.SeriesAppearances.First(s => s.Name == "Node Id").Annotations.Add(new LANNOLOR.Chart.ProfilePlot.Label { ItemType = ItemType.Node, Name = "N3", Text = "Overflow", Chainage = 90 });
                    appearance.SeriesXAxisCommon.First(s => s.Name == "Chainage").Title = "Station";
                    appearance.SeriesXAxisExtra.First(s => s.Name == "msm_Node MUID").Title = "Manhole";
                    // The edited appearance is converted to the form the presenter reads from
                    // `ProfilePlotInfoData` under the key `ProfilePlot_1`.
                    var stored = appearance.AsProfilePlotData();
                    // a series the chart no longer has is skipped
                    stored.SeriesXAxisExtra.Insert(0, new LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon.SeriesAppearance { Name = "msm_Gone MUID", Title = "Gone" });
                    ProfilePlotPresenter.ProfilePlotInfoData = new Dictionary<string, IProjectData> { { "ProfilePlot_1", stored } };
                }

                // A fresh host builds a new panel, which must restore every edited setting from
                // the stored data.
                using (var second = new Host("N1", "N10"))
                {
                    var appearance = second.Panel.ProfilePlotAppearance;
                    Assert.Equal("Trunk sewer", appearance.ChartTitle.Text);
                    Assert.Equal("Station", appearance.XAxisAppearance.Title.Text);
                    Assert.Equal(14, appearance.YAxisAppearance.VisualRange.Max);
                    Assert.Equal(NumericFormat.Fixed, appearance.YAxisAppearance.NumericFormat);
                    var ground = appearance.SeriesAppearances.First(s => s.Name == "Ground Level");
                    Assert.Equal(Color.Brown, ground.Color);
                    Assert.Equal(PointStyle.Square, ground.PointStyle);
                    var label = appearance.SeriesAppearances.First(s => s.Name == "Node Id").Annotations.Single();
                    Assert.Equal(new object[] { ItemType.Node, "N3", "Overflow", 90.0 }, new object[] { label.ItemType, label.Name, label.Text, label.Chainage });
                    Assert.Equal("Station", appearance.SeriesXAxisCommon.First(s => s.Name == "Chainage").Title);
                    Assert.Equal("Manhole", appearance.SeriesXAxisExtra.First(s => s.Name == "msm_Node MUID").Title);
                }
            }
            finally
            {
                ProfilePlotPresenter.ProfilePlotInfoData = null;
            }
        }
    }

    /// <summary>
    /// Counts the `UpdateSelection` events it receives. `ThreadOption.UserInterface` makes the
    /// broker deliver them on the UI thread.
    /// </summary>
    public class SelectionListener
    {
        public int Calls;

        [EventSubscription("UpdateSelection", ThreadOption.UserInterface)]
        public void OnUpdateSelection(object sender, EventArgs e)
        {
            Calls++;
        }
    }
}

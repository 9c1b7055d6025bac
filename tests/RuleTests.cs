/*
 * Checks the cases where drawing a plot stops or branches, and two helper rules used by the plot
 * code. These cover no flags, flags that no route joins, a path that needs the user's consent, and
 * parallel links at the end of a path. The helpers are `AsType` on `DbType` and
 * `ProfilePlotPresenterEx.IsParallel`. Some tests write a small network to a temp file and pass it
 * to `Host` with the flag IDs.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using LANNOLOR.Amelia.DataModule.Services.DataSource;
using LANNOLOR.Amelia.Tools.ProfilePlotUI;
using LANNOLOR.Amelia.Tools.ProfilePlotUI.Properties;
using Xunit;

namespace ProfilePlotUI.Tests
{
    /// <summary>The branches and error paths the plot jobs rest on.</summary>
    public class RuleTests
    {
        [Fact]
        public void NoFlagWarnsAndDrawsNothing()
        {
            using (var host = new Host())
            {
                host.Click("New plot");

                // With no flags given, the only dialog is the no flag warning, and the node table
                // stays empty.
                Assert.Equal(new[] { Resources.ProfilePlotNoFlag }, host.Dialogs);
                Assert.Empty(host.Column("BaseNodes", "ID"));
            }
        }

        [Fact]
        public void FlagsNoRouteJoinsReportAFailure()
        {
            using (var host = new Host("N1", "N11"))
            {
                host.Click("New plot");

                // N11 is not joined to N1 by any route, so the only dialog is the path failure
                // message.
                Assert.Equal(new[] { Resources.ProfilePlotPathFailure }, host.Dialogs);
                Assert.Empty(host.Column("BaseNodes", "ID"));
            }
        }

        [Fact]
        public void APathOverTheLimitIsDrawnOnlyWhenTheUserAgrees()
        {
            var network = new StringBuilder("<Network><msm_Node><MUID>N0</MUID></msm_Node>");
            // This builds a chain N0 to N101 of 101 links, each of length 1, so the path from N0
            // to N101 has 101 links.
            for (int i = 1; i <= 101; i++)
                network.AppendFormat("<msm_Node><MUID>N{0}</MUID></msm_Node><msm_Link><MUID>L{0}</MUID><_FromNodeID>N{1}</_FromNodeID><_ToNodeID>N{0}</_ToNodeID><Length>1</Length></msm_Link>", i, i - 1);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, network + "</Network>");

            // `Answer` set to `No` declines the long path prompt, so the plot must be left empty.
            using (var host = new Host(new[] { "N0", "N101" }, file) { Answer = "No" })
            {
                host.Click("New plot");

                // The prompt shows the link count, 101, formatted into the resource pattern.
                Assert.Equal(new[] { string.Format(Resources.ProfilePlotLongPathPattern, 101) }, host.Dialogs);
                Assert.Empty(host.Column("BaseNodes", "ID"));
            }
        }

        [Fact]
        public void ParallelLinksThatEndThePathAreGroupedInBothDirections()
        {
            var network = new StringBuilder("<Network>");
            for (int i = 1; i <= 6; i++)
                network.AppendFormat("<msm_Node><MUID>A{0}</MUID><Diameter>1</Diameter></msm_Node>", i);
            // Each entry is ID, from node, to node, length and diameter. K5b and K5a both join A5
            // and A6, and K5b is written first.
            foreach (var link in new[] { "K1 A1 A2 40 0.5", "K2 A2 A3 30 0.5", "K3 A3 A4 31 0.5", "K4 A4 A5 30 0.5", "K5b A5 A6 20 0.3", "K5a A5 A6 20 0.6" })
                network.AppendFormat("<msm_Link><MUID>{0}</MUID><_FromNodeID>{1}</_FromNodeID><_ToNodeID>{2}</_ToNodeID><Length>{3}</Length><Diameter>{4}</Diameter></msm_Link>", link.Split(' '));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, network + "</Network>");

            using (var host = new Host(new[] { "A1", "A6" }, file))
            {
                host.Click("New plot");

                Assert.Equal(new[] { "", "A1", "A2", "A3", "A4", "A5", "A6", "A6" }, host.Column("BaseNodes", "ID"));
                // The lengths 40, 30, 31, 30 and 20 add up to node positions 0, 40, 70, 101, 131
                // and 151.
                Assert.Equal(new[] { "-0.5", "0", "40", "70", "101", "131", "151", "151.5" }, host.Column("BaseNodes", "Position"));
                // K5a comes before K5b even though K5b is written first in the network.
                Assert.Equal(new[] { "K1", "K2", "K3", "K4", "K5a", "K5b" }, host.Column("Edges", "ID"));
                foreach (var id in new[] { "K5a", "K5b" })
                {
                    var row = host.Row("Edges", id);
                    Assert.Equal(new object[] { "A5", "A6", 131.0, 151.0 }, new[] { row["FromNodeID"], row["ToNodeID"], row["PositionStart"], row["PositionEnd"] });
                }

                host.Click("Reverse");

                Assert.Equal(new[] { "", "A6", "A5", "A4", "A3", "A2", "A1", "A1" }, host.Column("BaseNodes", "ID"));
                // In reverse the lengths run 20, 30, 31, 30, 40, giving 0, 20, 50, 81, 111, 151.
                // The pair comes first and keeps the order K5a, K5b.
                Assert.Equal(new[] { "-0.5", "0", "20", "50", "81", "111", "151", "151.5" }, host.Column("BaseNodes", "Position"));
                Assert.Equal(new[] { "K5a", "K5b", "K4", "K3", "K2", "K1" }, host.Column("Edges", "ID"));
            }
        }

        [Fact]
        public void AsTypeRefusesAnUnsupportedColumnType()
        {
            Assert.Equal(typeof(DateTime), DbType.Time.AsType());
            // Unmapped types throw a plain `Exception` with this message.
            Assert.Equal("type is unsupported", Assert.Throws<Exception>(() => DbType.Binary.AsType()).Message);
        }

        [Fact]
        public void EdgesAreParallelWhenTheyJoinTheSameTwoNodesEitherWay()
        {
            var edge = new EdgeInShortestPath { UpstreamNodeMUID = "N3", DownstreamNodeMUID = "N4" };

            // Edges count as parallel when they have the same two end nodes in either order. A
            // shared node alone is not enough.
            Assert.True(ProfilePlotPresenterEx.IsParallel(edge, new EdgeInShortestPath { UpstreamNodeMUID = "N4", DownstreamNodeMUID = "N3" }));
            Assert.False(ProfilePlotPresenterEx.IsParallel(edge, new EdgeInShortestPath { UpstreamNodeMUID = "N4", DownstreamNodeMUID = "N5" }));
        }
    }
}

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

                Assert.Equal(new[] { Resources.ProfilePlotPathFailure }, host.Dialogs);
                Assert.Empty(host.Column("BaseNodes", "ID"));
            }
        }

        [Fact]
        public void APathOverTheLimitIsDrawnOnlyWhenTheUserAgrees()
        {
            var network = new StringBuilder("<Network><msm_Node><MUID>N0</MUID></msm_Node>");
            for (int i = 1; i <= 101; i++)
                network.AppendFormat("<msm_Node><MUID>N{0}</MUID></msm_Node><msm_Link><MUID>L{0}</MUID><_FromNodeID>N{1}</_FromNodeID><_ToNodeID>N{0}</_ToNodeID><Length>1</Length></msm_Link>", i, i - 1);
            string file = Path.GetTempFileName();
            File.WriteAllText(file, network + "</Network>");

            using (var host = new Host(new[] { "N0", "N101" }, file) { Answer = "No" })
            {
                host.Click("New plot");

                Assert.Equal(new[] { string.Format(Resources.ProfilePlotLongPathPattern, 101) }, host.Dialogs);
                Assert.Empty(host.Column("BaseNodes", "ID"));
            }
        }

        [Fact]
        public void AsTypeRefusesAnUnsupportedColumnType()
        {
            Assert.Equal(typeof(DateTime), DbType.Time.AsType());
            Assert.Equal("type is unsupported", Assert.Throws<Exception>(() => DbType.Binary.AsType()).Message);
        }

        [Fact]
        public void EdgesAreParallelWhenTheyJoinTheSameTwoNodesEitherWay()
        {
            var edge = new EdgeInShortestPath { UpstreamNodeMUID = "N3", DownstreamNodeMUID = "N4" };

            Assert.True(ProfilePlotPresenterEx.IsParallel(edge, new EdgeInShortestPath { UpstreamNodeMUID = "N4", DownstreamNodeMUID = "N3" }));
            Assert.False(ProfilePlotPresenterEx.IsParallel(edge, new EdgeInShortestPath { UpstreamNodeMUID = "N4", DownstreamNodeMUID = "N5" }));
        }
    }
}

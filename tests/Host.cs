/*
 * Runs the example host in the test process. Program.CreateHost builds the root work item on a
 * network file, the given flags and the sample result file, and Program.ShowPanel shows one
 * ProfilePlotForm. A WinForms timer answers each message box with the button named by Answer and
 * records its text in Dialogs. The timer only ticks while messages are pumped: during
 * Application.DoEvents, or inside a modal dialog's own message loop. That is why a box opened by a
 * click is still answered. Click and Fire pump messages afterwards, so the panel's handlers have
 * run before a test asserts; Dispose closes every open form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LANNOLOR.Amelia.DataModule.Interface.Services;
using LANNOLOR.Amelia.DataModule.Services;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.Tools.ProfilePlotUI;
using Microsoft.Practices.CompositeUI;
using ProfilePlotExample;

namespace ProfilePlotUI.Tests
{
    /// <summary>
    /// The example host on the sample network with one panel shown, driven as a user does: its
    /// buttons, its grids and the dialogs it opens, which are answered with Answer.
    /// </summary>
    internal sealed class Host : IDisposable
    {
        /// <summary>
        /// Three folders up from the test assembly's folder, then "example"; this depends on where
        /// the build puts the test assembly.
        /// </summary>
        public static readonly string Samples = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "..", "..", "..", "example");
        /// <summary>
        /// Network and Results are made full paths so they compare equal, as strings, to the
        /// FilePath values the tests assert on.
        /// </summary>
        public static readonly string Network = Path.GetFullPath(Path.Combine(Samples, "network.xml"));
        public static readonly string Results = Path.GetFullPath(Path.Combine(Samples, "results.txt"));

        /// <summary>
        /// A System.Windows.Forms timer, so each tick runs on the UI thread, where the dialogs
        /// live.
        /// </summary>
        private readonly Timer _dialogWatch = new Timer { Interval = 50 };
        /// <summary>
        /// The network file the host reads now. Each RenameInDatabase replaces it with a new
        /// temporary copy, so a second rename is made on top of the first.
        /// </summary>
        private string _database;

        /// <summary>
        /// For example, new Host("N1", "N10") opens the sample network with those two flags.
        /// </summary>
        public Host(params string[] flags) : this(flags, Network)
        {
        }

        public Host(IEnumerable<string> flags, string network)
        {
            _database = network;
            // Only the sample result file is opened at start; the result-tree tests rely on this.
            Root = Program.CreateHost(network, flags, new[] { Results });
            Panel = Program.ShowPanel(Root);
            _dialogWatch.Tick += (s, e) => AnswerDialogs();
            _dialogWatch.Start();
            // Lets the newly shown panel handle its pending messages before the test acts.
            Application.DoEvents();
        }

        public WorkItem Root { get; private set; }

        public ProfilePlotForm Panel { get; private set; }

        public IMapViewAccessor Map
        {
            get { return Root.Services.Get<IMapViewAccessor>(); }
        }

        /// <summary>The button a dialog is answered with.</summary>
        public string Answer = "OK";

        /// <summary>The texts of the dialogs answered so far.</summary>
        public readonly List<string> Dialogs = new List<string>();

        /// <summary>
        /// StatusStrip derives from ToolStrip, so it is excluded; otherwise the status bar could be
        /// taken instead of the button strip. Pass panel to press buttons in a second window.
        /// </summary>
        public void Click(string button, ProfilePlotForm panel = null)
        {
            var toolStrip = Controls(panel ?? Panel).OfType<ToolStrip>().First(t => !(t is StatusStrip));
            toolStrip.Items.Cast<ToolStripItem>().First(i => i.Text == button).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Reads the panel's DataSet directly, not a grid. A name that is not in it gives null, so
        /// Column and Row then throw.
        /// </summary>
        public DataTable Table(string name)
        {
            return Panel.ProfilePlotDataSource.NetworkData.Tables[name];
        }

        /// <summary>
        /// Convert.ToString turns DBNull into an empty string, so cells with no value still give
        /// one entry per row.
        /// </summary>
        public List<string> Column(string table, string column)
        {
            return Table(table).Rows.Cast<DataRow>().Select(r => Convert.ToString(r[column])).ToList();
        }

        /// <summary>
        /// The id must be in the table's first column, as a string.
        /// </summary>
        public DataRow Row(string table, string id)
        {
            return Table(table).Rows.Cast<DataRow>().First(r => (string)r[0] == id);
        }

        /// <summary>
        /// Matches on the name of the bound DataTable. Every grid checked before the match must
        /// already have a DataSource.
        /// </summary>
        public DataGridView Grid(string table)
        {
            return Controls(Panel).OfType<DataGridView>().First(g => ((DataTable)g.DataSource).TableName == table);
        }

        /// <summary>
        /// Depth first, each control before its children, so deeply nested tool strips and grids
        /// are found.
        /// </summary>
        public static IEnumerable<Control> Controls(Control control)
        {
            return control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
        }

        /// <summary>
        /// Fires at global scope with the Host as sender. DoEvents then runs the UI work the
        /// subscribers posted.
        /// </summary>
        public void Fire(string topic, EventArgs e)
        {
            Root.EventTopics[topic].Fire(this, e, Root, Microsoft.Practices.CompositeUI.EventBroker.PublicationScope.Global);
            Application.DoEvents();
        }

        /// <summary>The host renames a row in its database: the network is read again with the new name.</summary>
        public void RenameInDatabase(string oldId, string newId)
        {
            // The copy goes to a new temporary file; the file the host read before stays
            // unchanged.
            string file = Path.GetTempFileName();
            // Only element text exactly equal to the id is replaced. For example, ">N1<" does not
            // match ">N10<".
            File.WriteAllText(file, File.ReadAllText(_database).Replace(">" + oldId + "<", ">" + newId + "<"));
            // The host reads the network again through this new container; a test fires the rename
            // notification only after this.
            Root.Services.Add<IDataTableContainer>(new DataTableContainer(_database = file));
        }

        private void AnswerDialogs()
        {
            // Copied with ToList first, because clicking closes the dialog and changes OpenForms
            // while it would be enumerated.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                // The text is read from the dialog's private field msgbox_text before the click
                // closes the dialog.
                Dialogs.Add((string)dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog));
                Controls(dialog).OfType<Button>().First(b => b.Text == Answer).PerformClick();
            }
        }

        public void Dispose()
        {
            _dialogWatch.Dispose();
            // Closes every open form, not only the panel, so no window is left over for the next
            // test; ToList guards against OpenForms changing as each form closes.
            foreach (var window in Application.OpenForms.Cast<Form>().ToList())
                window.Close();
            Application.DoEvents();
        }
    }
}

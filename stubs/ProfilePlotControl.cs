// Stand-in for the chart library's profile plot control (LANNOLOR.Chart.ProfilePlot.UI). The
// chart's renderer is not rebuilt: the control shows the source name, the open result files and
// each table of its data source in a grid, and its tool strip raises the plot events. Picking
// rows in an extra data table's grid selects those elements.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LANNOLOR.Chart.ProfilePlot.Interface;
using LANNOLOR.ResultPresenter.ResultDataService;

namespace LANNOLOR.Chart.ProfilePlot.UI
{
    public class ProfilePlotControl : UserControl
    {
        private readonly ToolStripStatusLabel _titleLabel = new ToolStripStatusLabel();
        private readonly ToolStripStatusLabel _sourceLabel = new ToolStripStatusLabel();
        private readonly ToolStripComboBox _resultFilesBox = new ToolStripComboBox { DropDownStyle = ComboBoxStyle.DropDownList, ToolTipText = "Result files" };
        private readonly TabControl _tables = new TabControl { Dock = DockStyle.Fill };
        private IList<TsFileProperties> _resultFiles = new List<TsFileProperties>();
        private List<KeyValuePair<Tables, IEnumerable<string>>> _selection = new List<KeyValuePair<Tables, IEnumerable<string>>>();
        private Color _selectionColor = SystemColors.Highlight;
        private bool _settingSelection;

        public ProfilePlotControl()
        {
            ProfilePlotAppearance = new ProfilePlotAppearance();
            DataSeries = new List<IPlotSeries>();
            var toolStrip = new ToolStrip { Dock = DockStyle.Top };
            toolStrip.Items.Add(new ToolStripButton("New plot", null, (s, e) => RaisePlotEvent(OnNewPlot)));
            toolStrip.Items.Add(new ToolStripButton("Update", null, (s, e) => RaisePlotEvent(OnPlotUpdate)));
            toolStrip.Items.Add(new ToolStripButton("Reverse", null, (s, e) => RaisePlotEvent(OnReversePlot)));
            toolStrip.Items.Add(new ToolStripButton("New window", null, (s, e) => Raise(CreatePlotDocument)));
            toolStrip.Items.Add(new ToolStripButton("Zoom full extent", null, (s, e) => ZoomFullExtentAction()));
            toolStrip.Items.Add(_resultFilesBox);
            _resultFilesBox.DropDown += (s, e) => ShowResultFiles();
            var statusStrip = new StatusStrip { Dock = DockStyle.Bottom, SizingGrip = false };
            statusStrip.Items.Add(_titleLabel);
            statusStrip.Items.Add(_sourceLabel);
            Controls.Add(_tables);
            Controls.Add(toolStrip);
            Controls.Add(statusStrip);
        }

        public event EventHandler CreatePlotDocument;
        public event EventHandler OnNewPlot;
        public event EventHandler OnPlotUpdate;
        public event EventHandler OnReversePlot;
        public event EventHandler OnSelectionChanged;

        public IProfilePlotDataSource ProfilePlotDataSource { get; set; }

        public IProfilePlotAppearance ProfilePlotAppearance { get; private set; }

        /// <summary>All series: the appearance's and the data series.</summary>
        public IList<IPlotSeries> Series
        {
            get { return ProfilePlotAppearance.SeriesAppearances.OfType<IPlotSeries>().Concat(DataSeries).ToList(); }
        }

        public IList<IPlotSeries> DataSeries { get; set; }

        public IList<TsFileProperties> ResultFiles
        {
            get { return _resultFiles; }
            set
            {
                _resultFiles = value;
                ShowResultFiles();
            }
        }

        public Color SelectionColor
        {
            get { return _selectionColor; }
            set
            {
                _selectionColor = value;
                foreach (var grid in Grids())
                    grid.DefaultCellStyle.SelectionBackColor = value;
            }
        }

        /// <summary>The selected elements per table; setting it selects their rows.</summary>
        public List<KeyValuePair<Tables, IEnumerable<string>>> Selection
        {
            get { return _selection; }
            set
            {
                _selection = value;
                ShowSelection();
            }
        }

        public DateTime TimeStep { get; set; }

        public Dictionary<MetaData, string> MetaDataDictionary { get; set; }

        /// <summary>Fits every grid's columns to their contents, so the whole profile shows.</summary>
        public Action ZoomFullExtentAction
        {
            get { return () => { foreach (var grid in Grids()) grid.AutoResizeColumns(); }; }
        }

        public void SetDefaultSourceName(string sourceName)
        {
            _sourceLabel.Text = sourceName;
            _sourceLabel.ToolTipText = MetaDataDictionary == null ? sourceName
                : string.Join(Environment.NewLine, MetaDataDictionary.Select(m => m.Key + ": " + m.Value));
        }

        public void BeginUpdate()
        {
            SuspendLayout();
        }

        /// <summary>Shows the data source's tables as they are now.</summary>
        public void EndUpdate()
        {
            ShowTables();
            ResumeLayout();
        }

        /// <summary>Applies the appearance: the chart title is shown when it is visible.</summary>
        public void UpdateAllAppearances(bool redraw)
        {
            _titleLabel.Text = ProfilePlotAppearance.ChartTitle.Visible ? ProfilePlotAppearance.ChartTitle.Text : string.Empty;
            if (redraw)
                ShowTables();
        }

        /// <summary>Empties the plot; clearSelection also forgets the selection. Emptying is not a pick.</summary>
        public void ClearChart(bool clearSelection)
        {
            _settingSelection = true;
            if (ProfilePlotDataSource != null)
                ProfilePlotDataSource.NetworkData.Clear();
            _settingSelection = false;
            if (clearSelection)
                Selection = new List<KeyValuePair<Tables, IEnumerable<string>>>();
        }

        private void Raise(EventHandler handler)
        {
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>A plot starts from an empty data source, so no row of the last plot is found again.</summary>
        private void RaisePlotEvent(EventHandler handler)
        {
            ClearChart(false);
            Raise(handler);
        }

        private void ShowResultFiles()
        {
            _resultFilesBox.Items.Clear();
            foreach (var file in _resultFiles)
                _resultFilesBox.Items.Add(System.IO.Path.GetFileName(file.FilePath));
            if (_resultFilesBox.Items.Count > 0)
                _resultFilesBox.SelectedIndex = 0;
        }

        private IEnumerable<DataGridView> Grids()
        {
            return _tables.TabPages.Cast<TabPage>().Select(p => (DataGridView)p.Controls[0]);
        }

        private void ShowTables()
        {
            if (ProfilePlotDataSource == null)
                return;
            _settingSelection = true;
            var tables = ProfilePlotDataSource.NetworkData.Tables.Cast<DataTable>().ToList();
            foreach (var page in _tables.TabPages.Cast<TabPage>().Where(p => !tables.Any(t => t.TableName == p.Text)).ToList())
                _tables.TabPages.Remove(page);
            foreach (var table in tables)
            {
                var page = _tables.TabPages.Cast<TabPage>().FirstOrDefault(p => p.Text == table.TableName);
                if (page == null)
                {
                    page = new TabPage(table.TableName);
                    var grid = new DataGridView
                    {
                        Dock = DockStyle.Fill,
                        ReadOnly = true,
                        AllowUserToAddRows = false,
                        SelectionMode = DataGridViewSelectionMode.FullRowSelect
                    };
                    grid.DefaultCellStyle.SelectionBackColor = _selectionColor;
                    grid.SelectionChanged += (s, e) => PickRows((DataGridView)s);
                    grid.DataBindingComplete += (s, e) => ShowSelection();
                    page.Controls.Add(grid);
                    _tables.TabPages.Add(page);
                }
                var view = (DataGridView)page.Controls[0];
                if (view.DataSource != table)
                    view.DataSource = table;
            }
            _settingSelection = false;
            ShowSelection();
        }

        private void ShowSelection()
        {
            bool settingSelection = _settingSelection;
            _settingSelection = true;
            foreach (var grid in Grids())
            {
                Tables table;
                if (!Enum.TryParse(((DataTable)grid.DataSource).TableName, out table))
                    continue;
                var ids = _selection.Where(s => s.Key == table).SelectMany(s => s.Value).ToList();
                grid.ClearSelection();
                foreach (DataGridViewRow row in grid.Rows)
                    row.Selected = ids.Contains(((DataRowView)row.DataBoundItem)["ID"] as string);
            }
            _settingSelection = settingSelection;
        }

        private void PickRows(DataGridView grid)
        {
            Tables table;
            if (_settingSelection || !Enum.TryParse(((DataTable)grid.DataSource).TableName, out table))
                return;
            var ids = grid.SelectedRows.Cast<DataGridViewRow>()
                .Select(r => ((DataRowView)r.DataBoundItem)["ID"] as string)
                .Where(id => id != null).Distinct().ToList();
            _selection = new List<KeyValuePair<Tables, IEnumerable<string>>> { new KeyValuePair<Tables, IEnumerable<string>>(table, ids) };
            Raise(OnSelectionChanged);
        }
    }
}

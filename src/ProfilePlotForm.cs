using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using LANNOLOR.Amelia.DataModule.Interface.EventArgs;
using LANNOLOR.Amelia.Infrastructure.Interface;
using LANNOLOR.Amelia.Infrastructure.Interface.Enum;
using LANNOLOR.Amelia.MapView.Interface.Services;
using LANNOLOR.Amelia.ProjectNodeData.ProfilePlotCommon;
using LANNOLOR.Amelia.ResultView.Interface;
using LANNOLOR.Chart.ProfilePlot;
using LANNOLOR.Chart.ProfilePlot.Interface;
using LANNOLOR.ResultPresenter.ResultDataService;
using LANNOLOR.ResultPresenter.ResultDataService.Interface;
using LANNOLOR.ResultPresenter.ResultTocControl.Interface;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using Microsoft.Practices.ObjectBuilder;

namespace LANNOLOR.Amelia.Tools.ProfilePlotUI
{
    /// <summary>
    /// Class ProfilePlotForm.
    /// Main View class
    /// </summary>
    /// <seealso cref="System.Windows.Forms.UserControl" />
    /// <seealso cref="IProfilePlot" />
    [SmartPart]
    public class ProfilePlotForm : UserControl, IProfilePlot, ISmartPartInfoProvider
    {
        #region Private fields

        private ProfilePlotPresenter _presenter;

        #endregion

        #region Constructor

        /// <summary>
        ///   Initializes a new instance of the ProfilePlotForm class.
        /// </summary>
        public ProfilePlotForm()
        {
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// Gets the zoom full extent action.
        /// </summary>
        /// <value>The zoom full extent action.</value>
        /// <exception cref="System.NotSupportedException"></exception>
        public Action ZoomFullExtentAction
        {
            // The panel does not offer this action; callers must use the control's own
            // ZoomFullExtentAction, as the new-plot handler does.
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Sets the presenter.
        /// </summary>
        /// <value>The presenter.</value>
        [CreateNew]
        public ProfilePlotPresenter Presenter
        {
            // Runs when ObjectBuilder injects the [CreateNew] presenter, after the constructor, so
            // the control already exists here.
            set
            {
                _presenter = value;
                _presenter.View = this;

                SetDefaultSourceName(_presenter.SourceName);

                MetaDataDictionary = _presenter.MetaDataDictionary;

                // Must come after MetaDataDictionary is set and before the result files and event
                // handlers are attached, because the control's handlers all assume a data source
                // exists.
                InitDataSource();

                ProfilePlotData data;
                // Stored appearance is restored only for the key "ProfilePlot_1", so every panel
                // built through this setter, including ones opened later, takes the same stored
                // data. InitDataSource must run first so SeriesXAxisExtra is set before the stored
                // data is injected.
                if (ProfilePlotPresenter.ProfilePlotInfoData != null && ProfilePlotPresenter.ProfilePlotInfoData.ContainsKey("ProfilePlot_1"))
                {
                    data = (ProfilePlotData)ProfilePlotPresenter.ProfilePlotInfoData["ProfilePlot_1"];
                    //History data
                    ProfilePlotPresenterEx.InjectStoredData(ProfilePlotAppearance, data);
                    ProfilePlotAppearance.SetData(ProfilePlotPresenterEx.AsProfilePlotAppearance(data));
                }

                var resultManagerService = _presenter.WorkItem.Services.Get<IResultManagerService>();
                ResultFiles = resultManagerService.GetAllTsFilesOpened();

                //Events
                profilePlotControl1.CreatePlotDocument += ProfilePlotControl1_CreatePlotDocument;
                profilePlotControl1.OnNewPlot += ProfilePlotControl1_OnNewPlot;
                profilePlotControl1.OnPlotUpdate += ProfilePlotControl1_OnPlotUpdate;
                profilePlotControl1.OnReversePlot += ProfilePlotControl1_OnReversePlot;
                profilePlotControl1.OnSelectionChanged += ProfilePlotControl1_OnSelectionChanged;
            }
            
        }

        #region IProfilePlot Members

        /// <summary>
        ///  Define the IProfilePlotDataSource used to create ProfilePlotModel instances.
        /// </summary>
        public IProfilePlotDataSource ProfilePlotDataSource
        {
            get { return profilePlotControl1.ProfilePlotDataSource; }
            set { profilePlotControl1.ProfilePlotDataSource = value; }
        }
        
        /// <summary>
        /// List of all series
        /// </summary>
        public IList<IPlotSeries> Series
        {
            get { return profilePlotControl1.Series; }
        }

        /// <summary>
        /// List of only data series (excluding depth series)
        /// </summary>
        public IList<IPlotSeries> DataSeries
        {
            get { return profilePlotControl1.DataSeries; }
            set { profilePlotControl1.DataSeries = value; }
        }

        /// <summary>
        /// List of all result files opened
        /// </summary>
        public IList<TsFileProperties> ResultFiles
        {
            get { return profilePlotControl1.ResultFiles; }
            set { profilePlotControl1.ResultFiles = value; }
        }

        /// <summary>
        /// The ProfilePlot Appearance
        /// </summary>
        public IProfilePlotAppearance ProfilePlotAppearance
        {
            get { return profilePlotControl1.ProfilePlotAppearance; }
        }

        /// <summary>
        /// Selection Color
        /// </summary>
        public Color SelectionColor
        {
            get { return profilePlotControl1.SelectionColor; }
            set { profilePlotControl1.SelectionColor = value; }
        }

        /// <summary>
        /// selected items
        /// - Tables is the type of the table
        /// - IEnumerable<string> is a list of names
        /// names should be the same as the name of the corresponding name of the series
        /// </summary>
        public List<KeyValuePair<Tables, IEnumerable<string>>> Selection
        {
            get { return profilePlotControl1.Selection; }
            set { profilePlotControl1.Selection = value; }
        }

        /// <summary>
        /// Time Step is the time step the plot is validate for
        /// </summary>
        public DateTime TimeStep
        {
            get { return profilePlotControl1.TimeStep; }
            set { profilePlotControl1.TimeStep = value; }
        }

        /// <summary>
        /// Indicated the Metadata and the value of the source
        /// </summary>
        public Dictionary<MetaData, string> MetaDataDictionary
        {
            get { return profilePlotControl1.MetaDataDictionary; }
            set { profilePlotControl1.MetaDataDictionary = value; }
        }

        #endregion

        /// <summary>
        /// Gets the ts file properties.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>TsFileProperties.</returns>
        public static TsFileProperties GetTsFileProperties(string file)
        {
            // Builds the properties straight from the file rather than from the result manager.
            // Every item set in the file starts marked as contained (true).
            IResultDataset resultDataset = new ResultDatasetRes1D(file);
            TsFileProperties tsFileProperties = new TsFileProperties()
            {
                FilePath =  file,
                DateTimes = resultDataset.GetDateTimes(true),
            };
            tsFileProperties.Initilize(null);
            // Cleared after Initilize so only the file's own item sets remain.
            tsFileProperties.DataTypesContained.Clear();
            IList<TsItemSet> tsItemSets = resultDataset.GetTsItemSet();
            foreach (TsItemSet tsItemSet in tsItemSets)
            {
                tsFileProperties.DataTypesContained.Add(tsItemSet, true);
            }
            return tsFileProperties;
        }

        /// <summary>
        /// Gets the smart part information.
        /// </summary>
        /// <param name="smartPartInfoType">Type of the smart part information.</param>
        /// <returns>ISmartPartInfo.</returns>
        public ISmartPartInfo GetSmartPartInfo(Type smartPartInfoType)
        {
            // Forwards to the presenter, so this is only valid once the Presenter setter has run;
            // before injection _presenter is null and this throws.
            return _presenter.GetSmartPartInfo(smartPartInfoType);
        }

        #region Event subscription methods

        /// <summary>
        /// handle DbViewOperationNotification event. this updates the selection and plots.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DbViewOpEventArgs"/> instance containing the event data.</param>
        [EventSubscription("DbViewOperationNotification", ThreadOption.UserInterface)]
        public void OnUpdateSelection(object sender, DbViewOpEventArgs e)
        {
            if (e.Operation == DbViewOperation.Select)
            {
                var mapViewAccessor = _presenter.WorkItem.Services.Get<IMapViewAccessor>();

                //initialize to the data in the database
                List<string> nodeMuids = mapViewAccessor.GetSelectedMuids("msm_Node");
                List<string> linkMuids = mapViewAccessor.GetSelectedMuids("msm_Link");
                List<string> pumpMuids = mapViewAccessor.GetSelectedMuids("msm_Pump");
                List<string> orificeMuids = mapViewAccessor.GetSelectedMuids("msm_Orifice");
                List<string> weirMuids = mapViewAccessor.GetSelectedMuids("msm_Weir");
                List<string> curbInletMuids = mapViewAccessor.GetSelectedMuids("msm_CurbInlet");
                List<string> valveMuids = mapViewAccessor.GetSelectedMuids("msm_Valve");

                //here is an indication that an element is selected in the view.
                foreach (var tableMuids in e.TableMuids)
                {
                    if (tableMuids.Key == "msm_Node")
                        nodeMuids = tableMuids.Value;
                    if (tableMuids.Key == "msm_Link")
                        linkMuids = tableMuids.Value;
                    if (tableMuids.Key == "msm_Pump")
                        pumpMuids = tableMuids.Value;
                    if (tableMuids.Key == "msm_Orifice")
                        orificeMuids = tableMuids.Value;
                    if (tableMuids.Key == "msm_Weir")
                        weirMuids = tableMuids.Value;
                    if (tableMuids.Key == "msm_CurbInlet")
                        curbInletMuids = tableMuids.Value;
                    if (tableMuids.Key == "msm_Valve")
                        valveMuids = tableMuids.Value;
                }
                // Order and keys must match the Tables values the control expects, and each name
                // must equal the name of its plotted series.
                Selection = new List<KeyValuePair<Tables, IEnumerable<string>>>()
                    {
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.Nodes, nodeMuids),
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.Links, linkMuids),
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.Pumps, pumpMuids),
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.Orifices, orificeMuids),
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.Weirs, weirMuids),
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.CurbInlets, curbInletMuids),
                        new KeyValuePair<Tables, IEnumerable<string>>(Tables.Valves, valveMuids)
                    };
            }
        }
        
        [EventSubscription("DbTableSynchronizing", ThreadOption.UserInterface)]
        public void OnDbTableValidationUpdated(object sender, DbCmdEventArgs args)
        {
            List<CommandResultInfo> cmdInfos = new List<CommandResultInfo>();
            // A node change is handled on its own and then returns, so an event that carries both
            // node and edge changes renames only the node. A node key with no modified rows also
            // returns without looking at the edge tables.
            if (args.TableActionMuids.ContainsKey("msm_Node"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_Node"].Where(a => a.Action == DbAction.Modified)
                        .ToList();

                if (cmdInfos.Any())
                {
                    // The Muid of a modified row carries the old and new names joined by ';', so
                    // ids[0] is the old name and ids[1] the new one. Only the first modified row
                    // is used, and a Muid without ';' makes ids[1] throw IndexOutOfRangeException.
                    var ids = cmdInfos.ElementAt(0).Muid.Split(';');
                    _presenter.RenamePathNode(ids[1], ids[0]);
                }
                return;
            }
            // Only the first edge table found, in this order, is checked; modified rows in later
            // tables of the same event are ignored. All edge kinds go through RenamePathEdge.
            if (args.TableActionMuids.ContainsKey("msm_Link"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_Link"].Where(a => a.Action == DbAction.Modified)
                        .ToList();
            }
            else if (args.TableActionMuids.ContainsKey("msm_Pump"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_Pump"].Where(a => a.Action == DbAction.Modified)
                        .ToList();
            }
            else if (args.TableActionMuids.ContainsKey("msm_Orifice"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_Orifice"].Where(a => a.Action == DbAction.Modified)
                        .ToList();
            }
            else if (args.TableActionMuids.ContainsKey("msm_Weir"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_Weir"].Where(a => a.Action == DbAction.Modified)
                        .ToList();
            }
            else if (args.TableActionMuids.ContainsKey("msm_Valve"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_Valve"].Where(a => a.Action == DbAction.Modified)
                        .ToList();
            }
            else if (args.TableActionMuids.ContainsKey("msm_CurbInlet"))
            {
                cmdInfos =
                    args.TableActionMuids["msm_CurbInlet"].Where(a => a.Action == DbAction.Modified)
                        .ToList();
            }
            if (cmdInfos.Any())
            {
                var ids = cmdInfos.ElementAt(0).Muid.Split(';');
                _presenter.RenamePathEdge(ids[1], ids[0]);
            }
        }

        [EventSubscription("topic://ResultView/ResultTreeNodeChanging", ThreadOption.UserInterface)]
        public void OnResultTreeNodeChanging(object sender, TsFileTreeNodeEventArgs e)
        {
            switch (e.Action)
            {
                case TsNodeAction.Loaded:
                    // A file already in the list is added again; the reload case rebuilds the
                    // whole list from the result manager instead.
                    ResultFiles.Add(GetTsFileProperties(e.TsFile.FilePath));
                    break;
                case TsNodeAction.UnLoaded:
                    // Works on a copy so items can be removed from ResultFiles while looping.
                    // Every entry with the same path is removed, duplicates included.
                    List<TsFileProperties> list = ResultFiles.ToList();
                    List<TsFileProperties> filteredList = list.FindAll(f => f.FilePath == e.TsFile.FilePath);
                    foreach (TsFileProperties t in filteredList)
                    {
                        ResultFiles.Remove(t);
                    }
                    break;
                case TsNodeAction.Reload:
                    var resultManagerService = _presenter.WorkItem.Services.Get<IResultManagerService>();
                    ResultFiles = resultManagerService.GetAllTsFilesOpened();
                    break;
                default:
                    break;
            }
            
        }

        [EventSubscription("MapInitialized", ThreadOption.UserInterface)]
        public void OnProjectChanged(object sender, EventArgs<InvokeReason> e)
        {
            SetDefaultSourceName(_presenter.SourceName);

            MetaDataDictionary = _presenter.MetaDataDictionary;
            
            // Series and path are cleared before the chart so nothing from the previous project is
            // drawn again. The result list is then rebuilt from the files open now.
            _presenter.DataSeries.Clear();
            _presenter.ClearPath();
            profilePlotControl1.ClearChart(true);
            var resultManagerService = _presenter.WorkItem.Services.Get<IResultManagerService>();
            ResultFiles = resultManagerService.GetAllTsFilesOpened();
        }

        #endregion

        /// <summary>
        /// Methods that mark the start of a batch of changes to this ProfilePlot control
        /// </summary>
        public void BeginUpdate()
        {
            profilePlotControl1.BeginUpdate();
        }

        /// <summary>
        /// Methods that mark the end of a batch of changes to this ProfilePlot control
        /// </summary>
        public void EndUpdate()
        {
            profilePlotControl1.EndUpdate();
        }

        public void SetDefaultSourceName(string sourceName)
        {
            profilePlotControl1.SetDefaultSourceName(sourceName);
        }

        #region IProfilePlot Members

        public void SetSeriesAppearance(ISeriesAppearance seriesAppearance)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Event handler methods

        /// <summary>
        /// Handles the CreatePlotDocument event of the ProfilePlotControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ProfilePlotControl1_CreatePlotDocument(object sender, EventArgs e)
        {
            // Each new panel gets a unique smart part id from a GUID in "N" form (32 hex digits,
            // no dashes), e.g. "ProfilePlot_3f2a...". The new form gets its own presenter through
            // the same injection.
            object profilePlot = _presenter.WorkItem.SmartParts.AddNew<ProfilePlotForm>(string.Format("{0}_{1}",
                "ProfilePlot", System.Guid.NewGuid().ToString("N")));
            _presenter.WorkItem.Workspaces["DockManagerWorkspace"].Show(profilePlot);
            // Each panel that opens new panels keeps one SmartPartClosing handler on the shared
            // workspace, however many panels it opens.
            _presenter.WorkItem.Workspaces["DockManagerWorkspace"].SmartPartClosing -= ProfilePlotForm_SmartPartClosing;
            _presenter.WorkItem.Workspaces["DockManagerWorkspace"].SmartPartClosing += ProfilePlotForm_SmartPartClosing;
        }

        private void ProfilePlotForm_SmartPartClosing(object sender, WorkspaceCancelEventArgs e)
        {
            // The workspace raises this for any closing smart part; only profile plot forms are
            // removed from the work item.
            ProfilePlotForm control = e.SmartPart as ProfilePlotForm;
            if (control != null) _presenter.WorkItem.SmartParts.Remove(control);
        }

        /// <summary>
        /// Handles the OnNewPlot event of the ProfilePlotControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ProfilePlotControl1_OnNewPlot(object sender, EventArgs e)
        {
            BeginUpdate();
            InitDataSource();
            // true here and false in the update and reverse handlers is the only difference in
            // provider setup between a new plot and a refresh.
            _presenter.InitPlotProvider(ProfilePlotDataSource, true);
            _presenter.ReadData(ProfilePlotDataSource, false, false);
            // An empty table map makes OnUpdateSelection take the current map selection for every
            // table, so a new plot starts from what is picked on the map.
            OnUpdateSelection(this, new DbViewOpEventArgs(DbViewOperation.Select, new Dictionary<string, List<string>>()));
            // Reassigns the selection just built so the control is updated even though the
            // Selection setter already wrote it.
            profilePlotControl1.Selection = Selection;
            // The order is data source, plot provider, data, selection, appearance, zoom; zooming
            // to full extent last fits the axes to the series just read. BeginUpdate/EndUpdate
            // bracket it so the chart redraws once.
            profilePlotControl1.UpdateAllAppearances(false);
            profilePlotControl1.ZoomFullExtentAction();
            EndUpdate();
        }

        /// <summary>
        /// Handles the OnPlotUpdate event of the ProfilePlotControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ProfilePlotControl1_OnPlotUpdate(object sender, EventArgs e)
        {
            BeginUpdate();
            InitDataSource();
            _presenter.InitPlotProvider(ProfilePlotDataSource, false);
            // The last two flags separate a refresh (true, false) from a reverse (true, true); a
            // new plot passes (false, false).
            _presenter.ReadData(ProfilePlotDataSource, true, false);
            EndUpdate();
        }

        /// <summary>
        /// Handles the OnReversePlot event of the ProfilePlotControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ProfilePlotControl1_OnReversePlot(object sender, EventArgs e)
        {
            BeginUpdate();
            InitDataSource();
            _presenter.InitPlotProvider(ProfilePlotDataSource, false);
            _presenter.ReadData(ProfilePlotDataSource, true, true);
            EndUpdate();
        }

        /// <summary>
        /// Handles the OnSelectionChanged event of the ProfilePlotControl1 control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void ProfilePlotControl1_OnSelectionChanged(object sender, EventArgs e)
        {
            // Passes the control's current selection back so the presenter's path follows picks
            // made in the chart.
            this._presenter.UpdateSelection(Selection);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Inits the data source.
        /// </summary>
        private void InitDataSource()
        {
            if (ProfilePlotDataSource == null)
            {
                ProfilePlotDataSource = new ProfilePlotDataSource();
            }
            // The presenter's data series are given as the extra x-axis series only when none are
            // set, so series the user already has are kept. The cast throws InvalidCastException if
            // DataSeries is not actually a List<ISeriesAppearance>.
            if (ProfilePlotAppearance.SeriesXAxisExtra == null || ProfilePlotAppearance.SeriesXAxisExtra.Count < 1)
            {
                ProfilePlotAppearance.SeriesXAxisExtra = (List<ISeriesAppearance>)_presenter.DataSeries;
            }
        }

        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.profilePlotControl1 = new LANNOLOR.Chart.ProfilePlot.UI.ProfilePlotControl();
            this.SuspendLayout();
            // 
            // profilePlotControl1
            // 
            this.profilePlotControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.profilePlotControl1.Location = new System.Drawing.Point(0, 0);
            this.profilePlotControl1.Name = "profilePlotControl1";
            this.profilePlotControl1.Size = new System.Drawing.Size(888, 529);
            this.profilePlotControl1.TabIndex = 0;
            // 
            // ProfilePlotForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.profilePlotControl1);
            this.Name = "ProfilePlotForm";
            this.Size = new System.Drawing.Size(888, 529);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// The profile plot control
        /// </summary>
        private LANNOLOR.Chart.ProfilePlot.UI.ProfilePlotControl profilePlotControl1;
    }
}

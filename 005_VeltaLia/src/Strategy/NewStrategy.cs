/*
 * Shows a sorted drop-down of strategy types and a property grid that edits a clone of the chosen
 * one. Init runs on Load and again after a custom assembly compiles. It resolves a default
 * account, instrument, fill type and optimization settings, and builds one template instance per
 * eligible StrategyBase subclass into name2Strategy, keyed by type Name. It also drops templates
 * whose types no longer exist. Selecting a name puts a clone of its template into the grid, and
 * the Strategy setter pushes the wizard flags onto the given strategy and every template.
 */
#region Import
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia;
using VeltaLia.Gui.Chart;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
using Wilson.ORMapper;
using Provider = VeltaLia.Cbi.Provider;
#endregion

namespace VeltaLia.Strategy
{
    /// <summary>
    /// This class is used to hold information about available strategies.
    /// </summary>
    internal class NewStrategy : UserControl
    {
	#region Variables
	/// <summary>
	/// Holds the strategy being edited; the Strategy getter returns its SelectedObject, so whatever
	/// sits here is the wizard's result.
	/// </summary>
	internal PropertyGrid grdProperties;
	
	private Label lblStrategies;
	private ComboBox cboStrategies;
	private  Container components = null;
	
	/// <summary>
	/// Set together with the grid in OnSelectedIndexChanged and cleared in Dispose.
	/// </summary>
	private StrategyBase selectedStrategy;
	// wizard properties
	internal bool propertyBacktest;
	internal bool propertyOnChart;
	internal bool propertyOptimize;
	internal int propertySelectedInstruments;
	internal bool propertyUp2CurrentDate;
	internal bool propertyWalkForward;
	
	/// <summary>
	/// Static, so every instance shares it; Init restores it as the combo text and clears it when
	/// its type disappears.
	/// </summary>
	private static string lastSelectedStrategy = string.Empty;
	private bool isStrategySelectable = true;
	
	/// <summary>
	/// Maps a simple type Name (not FullName) to its template instance; the combo items mirror
	/// these keys.
	/// </summary>
	internal Hashtable name2Strategy = new Hashtable();
	
	internal bool propertyBacktestAccount = true;
	/// <summary>
	/// When false, Init takes the backtest or replay account from the database instead of the
	/// connected accounts.
	/// </summary>
	internal bool propertySelectAccount = true;

	#endregion

	#region Constructor
	public NewStrategy()
	{
	    InitializeComponent();
	    // Returns early when the process path contains devenv.exe, so no global subscription is
	    // made there.
	    if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
		return;
	    
	    // Removed again in Dispose, so the global event does not call Init on a disposed control.
	    VeltaLia.Gui.Globals.CustomAssemblyCompiled += OnCustomAssemblyCompiled;
	    if (Parent is Form)
		(Parent as Form).FormClosing += OnParentFormClosing;
	}
	
	/// <summary>
	/// Clean up any resources being used.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
	    // Each template's Dispose is guarded separately, so one failure is logged and the rest are
	    // still disposed.
	    foreach (StrategyBase strategy in name2Strategy.Values)
	    {
		try { strategy.Dispose(); } 
		catch (Exception dispose) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + dispose.Message, LogLevel.Error, LogCategory.Strategy));}
	    }
	    name2Strategy.Clear();

	    selectedStrategy = null;
	    
	    VeltaLia.Gui.Globals.CustomAssemblyCompiled -= OnCustomAssemblyCompiled;
	    if (disposing && components != null)
		components.Dispose();
	    base.Dispose(disposing);
	}
		
	private void InitializeComponent()
	{
	    grdProperties = new PropertyGrid();
	    lblStrategies = new System.Windows.Forms.Label();
	    cboStrategies = new System.Windows.Forms.ComboBox();
	    SuspendLayout();
	    // 
	    // grdProperties
	    // 
	    this.grdProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
	        | System.Windows.Forms.AnchorStyles.Left) 
	        | System.Windows.Forms.AnchorStyles.Right)));
	    this.grdProperties.LineColor = System.Drawing.SystemColors.ScrollBar;
	    this.grdProperties.Location = new System.Drawing.Point(0, 40);
	    this.grdProperties.Name = "grdProperties";
	    this.grdProperties.Size = new System.Drawing.Size(353, 304);
	    this.grdProperties.TabIndex = 2;
	    this.grdProperties.ToolbarVisible = false;
	    this.grdProperties.PropertyValueChanged += OnPropertyValueChanged;
	    // 
	    // lblStrategies
	    // 
	    this.lblStrategies.Location = new System.Drawing.Point(3, 8);
	    this.lblStrategies.Name = "lblStrategies";
	    this.lblStrategies.Size = new System.Drawing.Size(71, 23);
	    this.lblStrategies.TabIndex = 9;
	    this.lblStrategies.Text = "Strategy:";
	    this.lblStrategies.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
	    // 
	    // cboStrategies
	    // 
	    this.cboStrategies.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
	        | System.Windows.Forms.AnchorStyles.Left) 
	        | System.Windows.Forms.AnchorStyles.Right)));
	    this.cboStrategies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
	    this.cboStrategies.Location = new System.Drawing.Point(80, 8);
	    this.cboStrategies.MaxDropDownItems = 16;
	    this.cboStrategies.Name = "cboStrategies";
	    this.cboStrategies.Size = new System.Drawing.Size(257, 24);
	    this.cboStrategies.Sorted = true;
	    this.cboStrategies.TabIndex = 1;
	    this.cboStrategies.SelectedIndexChanged += OnSelectedIndexChanged;
	    // 
	    // NewStrategy
	    // 
	    this.Controls.Add(this.cboStrategies);
	    this.Controls.Add(this.lblStrategies);
	    this.Controls.Add(this.grdProperties);
	    this.Name = "NewStrategy";
	    this.Size = new System.Drawing.Size(353, 344);
	    this.Load += OnLoad;
	    this.ResumeLayout(false);
	}
	#endregion
	
	#region Methods
	private void Init()
	{
	    AccountCollection accounts = VeltaLia.Cbi.Globals.Accounts;
	    // Without a Default list holding at least one instrument, Init returns before touching the
	    // combo, leaving its previous items and templates in place.
	    InstrumentList instrumentList = InstrumentList.GetObject("Default");
	    
	    // Initialize default instrument and account
	    if (instrumentList == null || instrumentList.Instruments.Count == 0)
		return;
		
	    // Trace.Assert only reports a missing type and does not stop execution; the null type then
	    // fails inside the per-strategy try block below.
	    Type defaultFillType = VeltaLia.Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultFillType");
	    Trace.Assert(defaultFillType != null, "'VeltaLia.Strategy.DefaultFillType' not found");
	    Type defaultOptimizationMethod = VeltaLia.Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.DefaultOptimizationMethod");
	    Trace.Assert(defaultOptimizationMethod != null, "'VeltaLia.Strategy.DefaultOptimizationMethod' not found");
	    Type defaultOptimizationType = VeltaLia.Cbi.Globals.Assemblies.GetType("VeltaLia.Strategy.MaxProfitFactor");
	    Trace.Assert(defaultOptimizationType != null, "'VeltaLia.Strategy.MaxProfitFactor' not found");
	    
	    Account account = null;
	    if (!propertySelectAccount)
	    {
		// The replay account name is used only when a replay connection exists and
		// propertyBacktest is false; otherwise the backtest account name is used, limited to the
		// simulator provider in simulation mode.
		IList backtestAccounts = VeltaLia.Db.Globals.Engine.GetObjectSet(new ObjectQuery(typeof(Account), "name = '" + ((VeltaLia.Cbi.Globals.ReplayConnection == null || propertyBacktest) ? VeltaLia.Cbi.Connection.BacktestAccountName : VeltaLia.Cbi.Connection.ReplayAccountName) + "' and provider = " + (int)Provider.Simulator + " and mode = " + (int)Mode.Simulation, ""));
		Trace.Assert(backtestAccounts.Count == 1, "backtest/replay account not found");
		// Re-reads the matched account by Id to get the stored object rather than the query-set
		// row.
		account = (Account)VeltaLia.Db.Globals.Engine.GetObject(typeof(Account), ((Account)backtestAccounts[0]).Id);
	    }
	    else if (accounts.Count > 0)
	    {
		// In global simulation mode without replay, the account named SimulationAccountName is
		// used; otherwise the first connected account is.
		if (VeltaLia.Gui.Globals.GlobalSimulationMode && VeltaLia.Cbi.Globals.ReplayConnection == null)
		{
		    foreach (Account acc in accounts)
			if (acc.Name == VeltaLia.Cbi.Connection.SimulationAccountName)
			{
			    account = acc;
			    break;
			}
		}
		else
		    account = accounts[0];
		Trace.Assert(account != null, 
		    "Strategy.NewStrategy.OnLoad: account not found");
	    }
	    else
	    {
		// With no connected accounts, the simulation account is loaded from the database instead.
		IList loginAccounts = VeltaLia.Db.Globals.Engine.GetObjectSet(new ObjectQuery(typeof(Account), "name = '" + VeltaLia.Cbi.Connection.SimulationAccountName + "'", ""));
		Trace.Assert(loginAccounts.Count > 0, "'" + VeltaLia.Cbi.Connection.SimulationAccountName + "' account not found");
		account = (Account)VeltaLia.Db.Globals.Engine.GetObject(typeof(Account), ((Account)loginAccounts[0]).Id);
	    }

	    // Snapshot of the current names; each name matched by a found type is removed, so what
	    // remains afterwards are stale entries for types that no longer exist.
	    ArrayList strategies = new ArrayList();
	    foreach (string strategy in cboStrategies.Items)
		strategies.Add(strategy);
	    cboStrategies.Items.Clear();
	    name2Strategy.Clear();

	    foreach (Type strategy in VeltaLia.Cbi.Globals.Assemblies.GetTypes(typeof(StrategyBase)))
	    {
		// Skips abstract types, the base class, the built-in order-handling strategies and any
		// type named Strategy.
		if (strategy.IsAbstract ||
		    strategy == typeof(StrategyBase) ||
		    strategy == typeof(AutoChase) || 
		    strategy == typeof(AutoTrail) ||
		    strategy == typeof(MarketAfterTime) ||
		    strategy == typeof(AtmStrategy) ||
		    strategy == typeof(SimulatedStop) ||
		    strategy == typeof(SubmitIfTouched) ||
		    strategy.Name == "Strategy")
		    continue;
		    
		if (strategies.Contains(strategy.Name))
		    strategies.Remove(strategy.Name);
		
		StrategyBase newStrategy = null;

		try
		{
		    // Stored defaults for the name are preferred; the parameterless constructor is the
		    // fallback.
		    newStrategy = StrategyBase.GetDefault(strategy.Name);
		    if (newStrategy == null)
			newStrategy = (StrategyBase)strategy.Assembly.CreateInstance(strategy.FullName);
		    if (newStrategy.FillType == null)
			newStrategy.FillType = (FillType)defaultFillType.Assembly.CreateInstance(defaultFillType.FullName);
		    if (newStrategy.OptimizationMethod == null)
			newStrategy.OptimizationMethod = (OptimizationMethod)defaultOptimizationMethod.Assembly.CreateInstance(defaultOptimizationMethod.FullName);
		    if (newStrategy.OptimizationType == null)
			newStrategy.OptimizationType = (OptimizationType)defaultOptimizationType.Assembly.CreateInstance(defaultOptimizationType.FullName);
		    // The resolved account replaces the template's account when the template has none, has
		    // an empty name, or when the resolved one is the replay or backtest account. Replay
		    // and backtest runs therefore always use that account.
		    if (newStrategy.Account == null || newStrategy.Account.Name.Length == 0 || account.Name == VeltaLia.Cbi.Connection.ReplayAccountName || account.Name == VeltaLia.Cbi.Connection.BacktestAccountName)
			newStrategy.Account = account;
		    newStrategy.Instrument = (Instrument)instrumentList.Instruments[0];
		    newStrategy.propertyBacktest = propertyBacktest;
		    newStrategy.propertyOnChart = propertyOnChart;
		    newStrategy.propertyOptimize = propertyOptimize;
		    newStrategy.propertySelectAccount = propertySelectAccount;
		    newStrategy.propertySelectedInstruments = propertySelectedInstruments;
		    newStrategy.propertyUp2CurrentDate = propertyUp2CurrentDate;
		    newStrategy.propertyWalkForward = propertyWalkForward;
		    // SetUp runs only after the account, instrument and all wizard flags are assigned.
		    newStrategy.SetUp();
		}
		catch (Exception exc) 
		{
		    // A failing type is reported and skipped, so it gets neither a combo item nor a
		    // template.
		    MessageBox.Show("Unable to create instance of strategy '" + strategy.FullName + "'. Most likely there is no default constructor defined, or the default constructor does not work correctly: " + exc.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
		    continue;
		}
		// The combo is Sorted, so the order in which types are found does not matter.
		cboStrategies.Items.Add(newStrategy.GetType().Name);
		name2Strategy.Add(newStrategy.GetType().Name, newStrategy);
	    }
	    
	    // Stale names are removed from the combo and the map, and their templates are disposed.
	    foreach (string strategy in strategies)
	    {
		cboStrategies.Items.Remove(strategy);
		StrategyBase deleteStrategy = (StrategyBase)name2Strategy[strategy];
		if (deleteStrategy != null)
		    try { deleteStrategy.Dispose(); }
		    catch (Exception dispose) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + deleteStrategy.GetType().Name + "': " + dispose.Message, LogLevel.Error, LogCategory.Strategy));}
		name2Strategy.Remove(strategy);
		if (lastSelectedStrategy == strategy)
		    lastSelectedStrategy = string.Empty;
	    }
	    
	    // Assigning Text on a DropDownList selects the matching item and raises
	    // SelectedIndexChanged. For example, with lastSelectedStrategy "X" and an empty combo, "X"
	    // is reselected; with nothing remembered, item 0 is chosen.
	    if (lastSelectedStrategy.Length > 0 && cboStrategies.Text != lastSelectedStrategy)
		cboStrategies.Text = lastSelectedStrategy;
	    else if (cboStrategies.Text.Length == 0 && cboStrategies.Items.Count > 0)
		cboStrategies.SelectedIndex = 0;
	}
	#endregion
	
	#region Properties
	internal bool IsStrategySelectable
	{
	    get { return isStrategySelectable; }
	    // Hides or shows the label and combo together; OnSelectedIndexChanged ignores changes
	    // while this is false.
	    set { lblStrategies.Visible = cboStrategies.Visible = isStrategySelectable = value; }
	}
	#endregion
	
	#region Events
	/// <summary>
	/// After a recompile, keeps the edited strategy's settings and reruns Init. Init may put a
	/// fresh clone into the grid, so the old settings are then copied onto whatever object the grid
	/// holds.
	/// </summary>
	internal void OnCustomAssemblyCompiled(object sender, EventArgs e)
	{
	    StrategyBase strat = (StrategyBase)grdProperties.SelectedObject;
	    if (strat == null)
		return;
	    // Cloned before Init because the grid object's OptimizationMethod is disposed below; the
	    // clone replaces it.
	    OptimizationMethod om = (OptimizationMethod)strat.OptimizationMethod.Clone();
	    Init();
	    if (strat == null)
		return;
	    (grdProperties.SelectedObject as StrategyBase).BarsPeriodParameter = (Parameter)strat.BarsPeriodParameter.Clone();
	    (grdProperties.SelectedObject as StrategyBase).BackTestFrom = strat.BackTestFrom;
	    (grdProperties.SelectedObject as StrategyBase).BackTestTo = strat.BackTestTo;
	    (grdProperties.SelectedObject as StrategyBase).BarsPeriods[0] = (Period)(strat.BarsPeriod.Clone());
	    (grdProperties.SelectedObject as StrategyBase).FillTypeSerializable = strat.FillTypeSerializable;
	    (grdProperties.SelectedObject as StrategyBase).KeepBestResults = strat.KeepBestResults;
	    (grdProperties.SelectedObject as StrategyBase).OptimizeDataSeries = strat.OptimizeDataSeries;
	    (grdProperties.SelectedObject as StrategyBase).OptimizationTypeSerializable = strat.OptimizationTypeSerializable;
	    (grdProperties.SelectedObject as StrategyBase).SessionData = strat.SessionData;
	    (grdProperties.SelectedObject as StrategyBase).OptimizationMethod.Dispose();
	    (grdProperties.SelectedObject as StrategyBase).OptimizationMethod = om;
	    
	    // Reassigning the same object makes the grid re-read all property values.
	    grdProperties.SelectedObject = grdProperties.SelectedObject;
	}

        private void OnLoad(object sender, EventArgs e)
        {
	    if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
		return;
	    Init();
        }
	
	/// <summary>
	/// Unsubscribes first, then disposes every template when the parent form closes, logging
	/// individual failures.
	/// </summary>
	private void OnParentFormClosing(object sender, FormClosingEventArgs e)
	{
	    (Parent as Form).FormClosing -= OnParentFormClosing;
	    foreach (StrategyBase strategy in name2Strategy.Values)
	    {
		try { strategy.Dispose(); } 
		catch (Exception dispose) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on calling 'Dispose' method for strategy '" + strategy.GetType().Name + "': " + dispose.Message, LogLevel.Error, LogCategory.Strategy));}
	    }
	}
	
	private void OnPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
	{
	    // check if it's necessary to reload the strategy
	    Attribute attrib = e.ChangedItem.PropertyDescriptor.Attributes[typeof(RefreshPropertiesAttribute)];
	    // Only properties marked with RefreshPropertiesAttribute can trigger the reset below.
	    if (attrib == null)
		return;
		
	    // re-apply default settings to the default BarsData
	    bool keepBaseType;
	    // A change of BasePeriodType or Id resets the first bars period to default settings; for
	    // BasePeriodType, the user's new base type is put back after the defaults are applied.
	    if ((keepBaseType = e.ChangedItem.PropertyDescriptor.Name == "BasePeriodType") || e.ChangedItem.PropertyDescriptor.Name == "Id")
	    {
		BarsData barsData = new BarsData();
		barsData.Period = (grdProperties.SelectedObject as StrategyBase).BarsPeriods[0];
		PeriodType basePeriodType = barsData.Period.BasePeriodType;
		BarsData.ApplyDefaultSettings(barsData, true);
		if (keepBaseType)
		    barsData.Period.BasePeriodType = basePeriodType;
		(grdProperties.SelectedObject as StrategyBase).BarsPeriods[0] = barsData.Period;
		(grdProperties.SelectedObject as StrategyBase).Days2Load = barsData.DaysBack;
		grdProperties.SelectedObject = grdProperties.SelectedObject;
	    }
	}

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
	    // Templates flagged with hadException cannot be selected, and the grid keeps its previous
	    // object. Otherwise the grid gets a clone, so edits never reach the template.
	    if (IsStrategySelectable && !((StrategyBase)name2Strategy[cboStrategies.SelectedItem]).hadException)
	    {
		StrategyBase newStrategy = (StrategyBase)((StrategyBase)name2Strategy[cboStrategies.SelectedItem]).Clone();
		if (newStrategy == null)
		    return;
		    
		InstrumentList instrumentList = InstrumentList.GetObject("Default");
		if (instrumentList != null && instrumentList.Instruments.Count > 0)
		{
		    // Outside backtests in global simulation mode without replay, the clone is switched to
		    // the simulation account; Accounts is locked while it is enumerated.
		    if (!propertyBacktest)
			lock (VeltaLia.Cbi.Globals.Accounts)
			    if (VeltaLia.Gui.Globals.GlobalSimulationMode && VeltaLia.Cbi.Globals.ReplayConnection == null)
				foreach (Account acc in VeltaLia.Cbi.Globals.Accounts)
				    if (acc.Name == VeltaLia.Cbi.Connection.SimulationAccountName)
				    {
					newStrategy.Account = acc;
					break;
				    }
		    newStrategy.InstrumentOrInstrumentList = ((Instrument)instrumentList.Instruments[0]).FullName;
		    // A failure while the grid reads properties is logged, and lastSelectedStrategy is
		    // still updated.
		    try { grdProperties.SelectedObject = selectedStrategy = newStrategy; }
		    catch (Exception e2) { LogEventArgs.ProcessEventArgs(new LogEventArgs("Error on reading properties for strategy '" + newStrategy.GetType().Name + "': " + e2.Message, LogLevel.Error)); }
		    lastSelectedStrategy = cboStrategies.Text;
		}
	    }
        }
	
	#endregion
	
	#region Wizard properties
	/// <summary>
	/// Getter returns the grid's object. Setter stamps the current wizard flags onto the given
	/// strategy and onto all templates, so later selections carry them too; null just clears the
	/// grid.
	/// </summary>
	public StrategyBase Strategy
	{
	    get { return (StrategyBase)grdProperties.SelectedObject; }
	    set
	    {
		if (value != null)
		{
		    value.propertyBacktest = propertyBacktest;
		    value.propertyOnChart = propertyOnChart;
		    value.propertyOptimize = propertyOptimize;
		    value.propertySelectAccount = propertySelectAccount;
		    value.propertySelectedInstruments = propertySelectedInstruments;
		    value.propertyUp2CurrentDate = propertyUp2CurrentDate;
		    value.propertyWalkForward = propertyWalkForward;
		    foreach (StrategyBase strategy in name2Strategy.Values)
		    {
			strategy.propertyBacktest = propertyBacktest;
			strategy.propertyOnChart = propertyOnChart;
			strategy.propertyOptimize = propertyOptimize;
			strategy.propertySelectAccount = propertySelectAccount;
			strategy.propertySelectedInstruments = propertySelectedInstruments;
			strategy.propertyUp2CurrentDate = propertyUp2CurrentDate;
			strategy.propertyWalkForward = propertyWalkForward;
		    }
		}
		grdProperties.SelectedObject = value;
		// the flags above change the rows: Mono's grid shows the same object again only on Refresh
		grdProperties.Refresh();
	    }
	}
	#endregion
    }

}

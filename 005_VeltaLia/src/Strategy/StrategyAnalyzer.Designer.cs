#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Collections;
using Infragistics.Win.UltraWinGrid;
using VeltaLia.Data;
using VeltaLia.Gui;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using Infragistics.Win.UltraWinTree;
using Infragistics.Win.UltraWinDock;
using System.Collections.Generic;
using Infragistics.Win;

#endregion


namespace VeltaLia.Strategy
{
	public partial class StrategyAnalyzer : System.Windows.Forms.Form, IWorkspacePersistance, IMessageFilter, IHotKeyProcessor, IPerformanceUnitProvider
	{
		/// <summary>
		/// Designer-built layout; every SuspendLayout or BeginInit here is paired with a
		/// ResumeLayout or EndInit at the end, so layout and grid init run once.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StrategyAnalyzer));
			Infragistics.Win.Appearance _appearance1 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance5 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance7 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance8 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance9 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance10 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance11 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance12 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance13 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance14 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance15 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance16 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance17 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance _appearance18 = new Infragistics.Win.Appearance();
			Infragistics.Win.UltraWinDock.DockAreaPane dockAreaPane1 = new Infragistics.Win.UltraWinDock.DockAreaPane(Infragistics.Win.UltraWinDock.DockedLocation.DockedRight, new System.Guid("256a0861-13da-4270-b5f0-ff56e233b662"));
			Infragistics.Win.UltraWinDock.DockableControlPane dockableControlPane1 = new Infragistics.Win.UltraWinDock.DockableControlPane(new System.Guid("8052754f-622b-4127-bde8-73bf74f392c1"), new System.Guid("00000000-0000-0000-0000-000000000000"), -1, new System.Guid("256a0861-13da-4270-b5f0-ff56e233b662"), -1);
			this.pnlStrategyProperties = new System.Windows.Forms.Panel();
			this.newStrategy = new NewStrategy();
			this.btnOk = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.toolStrip = new System.Windows.Forms.ToolStrip();
			this.btnFileOpen = new System.Windows.Forms.ToolStripButton();
			this.btnFileSave = new System.Windows.Forms.ToolStripButton();
			this.btnOutput = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.btnRunBackTest = new System.Windows.Forms.ToolStripButton();
			this.btnRunOptimizer = new System.Windows.Forms.ToolStripButton();
			this.btnWalkForward = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnNew = new System.Windows.Forms.ToolStripButton();
			this.btnEdit = new System.Windows.Forms.ToolStripButton();
			this.btnDelete = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.cbxUnit = new System.Windows.Forms.ToolStripComboBox();
			this.splVertical = new System.Windows.Forms.Splitter();
			this.pnlReport = new System.Windows.Forms.Panel();
			this.performanceViewerControl = new VeltaLia.Gui.PerformanceViewerControl();
			this.splHorizontal = new System.Windows.Forms.Splitter();
			this.tbcSummary = new System.Windows.Forms.TabControl();
			this.tbpInstruments = new System.Windows.Forms.TabPage();
			this.panel1 = new System.Windows.Forms.Panel();
			this.grdInstruments = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.tbpOptimzer = new System.Windows.Forms.TabPage();
			this.panel2 = new System.Windows.Forms.Panel();
			this.grdOptimizer = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.tbpWalkForward = new System.Windows.Forms.TabPage();
			this.panel3 = new System.Windows.Forms.Panel();
			this.grdWalkForward = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.trvItems = new System.Windows.Forms.TreeView();
			this.lblProcessing = new System.Windows.Forms.Label();
			this.ultraDockManager = new Infragistics.Win.UltraWinDock.UltraDockManager(this.components);
			this._StrategyAnalyzerUnpinnedTabAreaLeft = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._StrategyAnalyzerUnpinnedTabAreaRight = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._StrategyAnalyzerUnpinnedTabAreaTop = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._StrategyAnalyzerUnpinnedTabAreaBottom = new Infragistics.Win.UltraWinDock.UnpinnedTabArea();
			this._StrategyAnalyzerAutoHideControl = new Infragistics.Win.UltraWinDock.AutoHideControl();
			this.dockableWindow1 = new Infragistics.Win.UltraWinDock.DockableWindow();
			this.windowDockingArea1 = new Infragistics.Win.UltraWinDock.WindowDockingArea();
			this.mnuContext = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.setDefaultToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.pnlStrategyProperties.SuspendLayout();
			this.toolStrip.SuspendLayout();
			this.pnlReport.SuspendLayout();
			this.tbcSummary.SuspendLayout();
			this.tbpInstruments.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdInstruments)).BeginInit();
			this.tbpOptimzer.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdOptimizer)).BeginInit();
			this.tbpWalkForward.SuspendLayout();
			this.panel3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdWalkForward)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraDockManager)).BeginInit();
			this._StrategyAnalyzerAutoHideControl.SuspendLayout();
			this.dockableWindow1.SuspendLayout();
			this.mnuContext.SuspendLayout();
			this.SuspendLayout();
			// 
			// pnlStrategyProperties
			// 
			this.pnlStrategyProperties.Controls.Add(this.newStrategy);
			this.pnlStrategyProperties.Controls.Add(this.btnOk);
			this.pnlStrategyProperties.Location = new System.Drawing.Point(0, 19);
			this.pnlStrategyProperties.Name = "pnlStrategyProperties";
			this.pnlStrategyProperties.Size = new System.Drawing.Size(300, 526);
			this.pnlStrategyProperties.TabIndex = 17;
			// 
			// newStrategy
			// 
			this.newStrategy.Dock = System.Windows.Forms.DockStyle.Fill;
			this.newStrategy.Location = new System.Drawing.Point(0, 0);
			this.newStrategy.Name = "newStrategy";
			this.newStrategy.Size = new System.Drawing.Size(300, 500);
			this.newStrategy.Strategy = null;
			this.newStrategy.TabIndex = 2;
			// 
			// btnOk
			// 
			this.btnOk.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.btnOk.Location = new System.Drawing.Point(0, 500);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(300, 26);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "OK";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.OnStrategiesPropertiesClick);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			this.imageList.Images.SetKeyName(2, "");
			this.imageList.Images.SetKeyName(3, "");
			this.imageList.Images.SetKeyName(4, "");
			this.imageList.Images.SetKeyName(5, "");
			this.imageList.Images.SetKeyName(6, "");
			this.imageList.Images.SetKeyName(7, "");
			this.imageList.Images.SetKeyName(8, "strategyDoc.png");
			this.imageList.Images.SetKeyName(9, "");
			this.imageList.Images.SetKeyName(10, "editNinjaScript3.png");
			this.imageList.Images.SetKeyName(11, "deleteNinjaScript.png");
			this.imageList.Images.SetKeyName(12, "newNinjaScript3.png");
			this.imageList.Images.SetKeyName(13, "systemStrategy4.png");
			this.imageList.Images.SetKeyName(14, "address_book.png");
			this.imageList.Images.SetKeyName(15, "chest.png");
			// 
			// toolStrip
			// 
			this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFileOpen,
            this.btnFileSave,
            this.btnOutput,
            this.toolStripSeparator1,
            this.btnRunBackTest,
            this.btnRunOptimizer,
            this.btnWalkForward,
            this.toolStripSeparator2,
            this.btnNew,
            this.btnEdit,
            this.btnDelete,
            this.toolStripSeparator3,
            this.cbxUnit});
			this.toolStrip.Location = new System.Drawing.Point(0, 0);
			this.toolStrip.Name = "toolStrip";
			this.toolStrip.Size = new System.Drawing.Size(936, 28);
			this.toolStrip.TabIndex = 16;
			// 
			// btnFileOpen
			// 
			this.btnFileOpen.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFileOpen.Image = ((System.Drawing.Image)(resources.GetObject("btnFileOpen.Image")));
			this.btnFileOpen.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFileOpen.Name = "btnFileOpen";
			this.btnFileOpen.Size = new System.Drawing.Size(23, 25);
			this.btnFileOpen.ToolTipText = "Load backtest results";
			this.btnFileOpen.Click += new System.EventHandler(this.OnLoadResults1);
			// 
			// btnFileSave
			// 
			this.btnFileSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFileSave.Image = ((System.Drawing.Image)(resources.GetObject("btnFileSave.Image")));
			this.btnFileSave.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFileSave.Name = "btnFileSave";
			this.btnFileSave.Size = new System.Drawing.Size(23, 25);
			this.btnFileSave.ToolTipText = "Save backtest results";
			this.btnFileSave.Click += new System.EventHandler(this.OnSaveResults);
			// 
			// btnOutput
			// 
			this.btnOutput.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOutput.Image = ((System.Drawing.Image)(resources.GetObject("btnOutput.Image")));
			this.btnOutput.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOutput.Name = "btnOutput";
			this.btnOutput.Size = new System.Drawing.Size(23, 25);
			this.btnOutput.ToolTipText = "Open output window";
			this.btnOutput.Click += new System.EventHandler(this.OnOutputWindow);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
			// 
			// btnRunBackTest
			// 
			this.btnRunBackTest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnRunBackTest.Image = ((System.Drawing.Image)(resources.GetObject("btnRunBackTest.Image")));
			this.btnRunBackTest.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRunBackTest.Name = "btnRunBackTest";
			this.btnRunBackTest.Size = new System.Drawing.Size(23, 25);
			this.btnRunBackTest.ToolTipText = "Run backtest";
			this.btnRunBackTest.Click += new System.EventHandler(this.OnBackTestButton);
			// 
			// btnRunOptimizer
			// 
			this.btnRunOptimizer.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnRunOptimizer.Image = ((System.Drawing.Image)(resources.GetObject("btnRunOptimizer.Image")));
			this.btnRunOptimizer.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRunOptimizer.Name = "btnRunOptimizer";
			this.btnRunOptimizer.Size = new System.Drawing.Size(23, 25);
			this.btnRunOptimizer.ToolTipText = "Run optimizer";
			this.btnRunOptimizer.Click += new System.EventHandler(this.OnOptimizerButton);
			// 
			// btnWalkForward
			// 
			this.btnWalkForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnWalkForward.Image = ((System.Drawing.Image)(resources.GetObject("btnWalkForward.Image")));
			this.btnWalkForward.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnWalkForward.Name = "btnWalkForward";
			this.btnWalkForward.Size = new System.Drawing.Size(23, 25);
			this.btnWalkForward.ToolTipText = "Run walk forward optimization";
			this.btnWalkForward.Click += new System.EventHandler(this.OnWalkForwardButton);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
			// 
			// btnNew
			// 
			this.btnNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnNew.Image = ((System.Drawing.Image)(resources.GetObject("btnNew.Image")));
			this.btnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnNew.Name = "btnNew";
			this.btnNew.Size = new System.Drawing.Size(23, 25);
			this.btnNew.ToolTipText = "New strategy";
			this.btnNew.Click += new System.EventHandler(this.OnNew);
			// 
			// btnEdit
			// 
			this.btnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
			this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnEdit.Name = "btnEdit";
			this.btnEdit.Size = new System.Drawing.Size(23, 25);
			this.btnEdit.ToolTipText = "Edit";
			this.btnEdit.Click += new System.EventHandler(this.OnEdit);
			// 
			// btnDelete
			// 
			this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
			this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnDelete.Name = "btnDelete";
			this.btnDelete.Size = new System.Drawing.Size(23, 25);
			this.btnDelete.ToolTipText = "Delete";
			this.btnDelete.Click += new System.EventHandler(this.OnDelete);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
			// 
			// cbxUnit
			// 
			this.cbxUnit.Name = "cbxUnit";
			this.cbxUnit.Size = new System.Drawing.Size(121, 28);
			this.cbxUnit.Sorted = true;
			this.cbxUnit.SelectedIndexChanged += new System.EventHandler(this.OnUnitSelectedIndexChanged);
			// 
			// splVertical
			// 
			this.splVertical.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splVertical.Location = new System.Drawing.Point(216, 28);
			this.splVertical.MinExtra = 100;
			this.splVertical.MinSize = 100;
			this.splVertical.Name = "splVertical";
			this.splVertical.Size = new System.Drawing.Size(7, 543);
			this.splVertical.TabIndex = 12;
			this.splVertical.TabStop = false;
			// 
			// pnlReport
			// 
			this.pnlReport.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlReport.Controls.Add(this.performanceViewerControl);
			this.pnlReport.Controls.Add(this.splHorizontal);
			this.pnlReport.Controls.Add(this.tbcSummary);
			this.pnlReport.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlReport.Location = new System.Drawing.Point(223, 28);
			this.pnlReport.Name = "pnlReport";
			this.pnlReport.Size = new System.Drawing.Size(691, 543);
			this.pnlReport.TabIndex = 15;
			// 
			// performanceViewerControl
			// 
			this.performanceViewerControl.AxisColor = System.Drawing.Color.Black;
			this.performanceViewerControl.ColorAllTrades = System.Drawing.Color.Blue;
			this.performanceViewerControl.ColorLosingTrades = System.Drawing.Color.Crimson;
			this.performanceViewerControl.ColorWinningTrades = System.Drawing.Color.DarkGreen;
			this.performanceViewerControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.performanceViewerControl.EndDate = new System.DateTime(2006, 4, 13, 0, 0, 0, 0);
			this.performanceViewerControl.HorizontalGridLines = true;
			this.performanceViewerControl.Location = new System.Drawing.Point(0, 205);
			this.performanceViewerControl.Name = "performanceViewerControl";
			this.performanceViewerControl.PerformanceUnit = PerformanceUnit.Percent;
			this.performanceViewerControl.Size = new System.Drawing.Size(687, 334);
			this.performanceViewerControl.StartDate = new System.DateTime(2006, 4, 13, 0, 0, 0, 0);
			this.performanceViewerControl.TabIndex = 2;
			this.performanceViewerControl.VerticalGridLines = true;
			// 
			// splHorizontal
			// 
			this.splHorizontal.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splHorizontal.Dock = System.Windows.Forms.DockStyle.Top;
			this.splHorizontal.Location = new System.Drawing.Point(0, 200);
			this.splHorizontal.Name = "splHorizontal";
			this.splHorizontal.Size = new System.Drawing.Size(687, 5);
			this.splHorizontal.TabIndex = 1;
			this.splHorizontal.TabStop = false;
			// 
			// tbcSummary
			// 
			this.tbcSummary.Controls.Add(this.tbpInstruments);
			this.tbcSummary.Controls.Add(this.tbpOptimzer);
			this.tbcSummary.Controls.Add(this.tbpWalkForward);
			this.tbcSummary.Dock = System.Windows.Forms.DockStyle.Top;
			this.tbcSummary.Location = new System.Drawing.Point(0, 0);
			this.tbcSummary.Name = "tbcSummary";
			this.tbcSummary.SelectedIndex = 0;
			this.tbcSummary.Size = new System.Drawing.Size(687, 200);
			this.tbcSummary.TabIndex = 0;
			this.tbcSummary.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChangedSummary);
			// 
			// tbpInstruments
			// 
			this.tbpInstruments.Controls.Add(this.panel1);
			this.tbpInstruments.Location = new System.Drawing.Point(4, 25);
			this.tbpInstruments.Name = "tbpInstruments";
			this.tbpInstruments.Size = new System.Drawing.Size(679, 171);
			this.tbpInstruments.TabIndex = 0;
			this.tbpInstruments.Text = "Instruments";
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.grdInstruments);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(679, 171);
			this.panel1.TabIndex = 0;
			// 
			// grdInstruments
			// 
			this.grdInstruments.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdInstruments.ColumnRatios")));
			_appearance1.BackColor = System.Drawing.Color.DarkGray;
			this.grdInstruments.DisplayLayout.Appearance = _appearance1;
			this.grdInstruments.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdInstruments.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdInstruments.DisplayLayout.MaxColScrollRegions = 1;
			this.grdInstruments.DisplayLayout.MaxRowScrollRegions = 1;
			_appearance2.BackColor = System.Drawing.Color.White;
			_appearance2.ForeColor = System.Drawing.Color.Black;
			this.grdInstruments.DisplayLayout.Override.ActiveCellAppearance = _appearance2;
			_appearance3.BackColor = System.Drawing.Color.LightBlue;
			_appearance3.ForeColor = System.Drawing.Color.Black;
			this.grdInstruments.DisplayLayout.Override.ActiveRowAppearance = _appearance3;
			this.grdInstruments.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdInstruments.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdInstruments.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdInstruments.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			_appearance4.TextVAlignAsString = "Middle";
			this.grdInstruments.DisplayLayout.Override.CellAppearance = _appearance4;
			this.grdInstruments.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grdInstruments.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			_appearance5.TextVAlignAsString = "Middle";
			this.grdInstruments.DisplayLayout.Override.EditCellAppearance = _appearance5;
			_appearance6.TextHAlignAsString = "Left";
			_appearance6.TextVAlignAsString = "Middle";
			this.grdInstruments.DisplayLayout.Override.HeaderAppearance = _appearance6;
			this.grdInstruments.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdInstruments.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdInstruments.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdInstruments.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdInstruments.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdInstruments.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.grdInstruments.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdInstruments.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdInstruments.FilterColumn = "Instruments";
			this.grdInstruments.Location = new System.Drawing.Point(0, 0);
			this.grdInstruments.LockGridColumns = false;
			this.grdInstruments.Name = "grdInstruments";
			this.grdInstruments.RowFilter = "";
			this.grdInstruments.Size = new System.Drawing.Size(675, 167);
			this.grdInstruments.TabIndex = 0;
			this.grdInstruments.Text = "ntGrid21";
			this.grdInstruments.WorkspaceOptions = null;
			this.grdInstruments.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayoutInstrument);
			// 
			// tbpOptimzer
			// 
			this.tbpOptimzer.Controls.Add(this.panel2);
			this.tbpOptimzer.Location = new System.Drawing.Point(4, 25);
			this.tbpOptimzer.Name = "tbpOptimzer";
			this.tbpOptimzer.Size = new System.Drawing.Size(679, 171);
			this.tbpOptimzer.TabIndex = 1;
			this.tbpOptimzer.Text = "Optimizer";
			// 
			// panel2
			// 
			this.panel2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel2.Controls.Add(this.grdOptimizer);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 0);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(679, 171);
			this.panel2.TabIndex = 0;
			// 
			// grdOptimizer
			// 
			this.grdOptimizer.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdOptimizer.ColumnRatios")));
			_appearance7.BackColor = System.Drawing.Color.DarkGray;
			this.grdOptimizer.DisplayLayout.Appearance = _appearance7;
			this.grdOptimizer.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdOptimizer.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdOptimizer.DisplayLayout.MaxColScrollRegions = 1;
			this.grdOptimizer.DisplayLayout.MaxRowScrollRegions = 1;
			_appearance8.BackColor = System.Drawing.Color.White;
			_appearance8.ForeColor = System.Drawing.Color.Black;
			this.grdOptimizer.DisplayLayout.Override.ActiveCellAppearance = _appearance8;
			_appearance9.BackColor = System.Drawing.Color.LightBlue;
			_appearance9.ForeColor = System.Drawing.Color.Black;
			this.grdOptimizer.DisplayLayout.Override.ActiveRowAppearance = _appearance9;
			this.grdOptimizer.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdOptimizer.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdOptimizer.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdOptimizer.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			_appearance10.TextVAlignAsString = "Middle";
			this.grdOptimizer.DisplayLayout.Override.CellAppearance = _appearance10;
			this.grdOptimizer.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grdOptimizer.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			_appearance11.TextVAlignAsString = "Middle";
			this.grdOptimizer.DisplayLayout.Override.EditCellAppearance = _appearance11;
			_appearance12.TextHAlignAsString = "Left";
			_appearance12.TextVAlignAsString = "Middle";
			this.grdOptimizer.DisplayLayout.Override.HeaderAppearance = _appearance12;
			this.grdOptimizer.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdOptimizer.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdOptimizer.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdOptimizer.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdOptimizer.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdOptimizer.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.grdOptimizer.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdOptimizer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdOptimizer.FilterColumn = "Instruments";
			this.grdOptimizer.Location = new System.Drawing.Point(0, 0);
			this.grdOptimizer.LockGridColumns = false;
			this.grdOptimizer.Name = "grdOptimizer";
			this.grdOptimizer.RowFilter = "";
			this.grdOptimizer.Size = new System.Drawing.Size(675, 167);
			this.grdOptimizer.TabIndex = 0;
			this.grdOptimizer.Text = "ntGrid21";
			this.grdOptimizer.WorkspaceOptions = null;
			this.grdOptimizer.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayoutOptimizer);
			this.grdOptimizer.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
			// 
			// tbpWalkForward
			// 
			this.tbpWalkForward.Controls.Add(this.panel3);
			this.tbpWalkForward.Location = new System.Drawing.Point(4, 25);
			this.tbpWalkForward.Name = "tbpWalkForward";
			this.tbpWalkForward.Size = new System.Drawing.Size(679, 171);
			this.tbpWalkForward.TabIndex = 2;
			this.tbpWalkForward.Text = "Walk forward";
			// 
			// panel3
			// 
			this.panel3.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel3.Controls.Add(this.grdWalkForward);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel3.Location = new System.Drawing.Point(0, 0);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(679, 171);
			this.panel3.TabIndex = 0;
			// 
			// grdWalkForward
			// 
			this.grdWalkForward.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdWalkForward.ColumnRatios")));
			_appearance13.BackColor = System.Drawing.Color.DarkGray;
			this.grdWalkForward.DisplayLayout.Appearance = _appearance13;
			this.grdWalkForward.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdWalkForward.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdWalkForward.DisplayLayout.MaxColScrollRegions = 1;
			this.grdWalkForward.DisplayLayout.MaxRowScrollRegions = 1;
			_appearance14.BackColor = System.Drawing.Color.White;
			_appearance14.ForeColor = System.Drawing.Color.Black;
			this.grdWalkForward.DisplayLayout.Override.ActiveCellAppearance = _appearance14;
			_appearance15.BackColor = System.Drawing.Color.LightBlue;
			_appearance15.ForeColor = System.Drawing.Color.Black;
			this.grdWalkForward.DisplayLayout.Override.ActiveRowAppearance = _appearance15;
			this.grdWalkForward.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdWalkForward.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdWalkForward.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdWalkForward.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			_appearance16.TextVAlignAsString = "Middle";
			this.grdWalkForward.DisplayLayout.Override.CellAppearance = _appearance16;
			this.grdWalkForward.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.CellSelect;
			this.grdWalkForward.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			_appearance17.TextVAlignAsString = "Middle";
			this.grdWalkForward.DisplayLayout.Override.EditCellAppearance = _appearance17;
			_appearance18.TextHAlignAsString = "Left";
			_appearance18.TextVAlignAsString = "Middle";
			this.grdWalkForward.DisplayLayout.Override.HeaderAppearance = _appearance18;
			this.grdWalkForward.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdWalkForward.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdWalkForward.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdWalkForward.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdWalkForward.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdWalkForward.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.grdWalkForward.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdWalkForward.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdWalkForward.FilterColumn = "Instruments";
			this.grdWalkForward.Location = new System.Drawing.Point(0, 0);
			this.grdWalkForward.LockGridColumns = false;
			this.grdWalkForward.Name = "grdWalkForward";
			this.grdWalkForward.RowFilter = "";
			this.grdWalkForward.Size = new System.Drawing.Size(675, 167);
			this.grdWalkForward.TabIndex = 0;
			this.grdWalkForward.Text = "ntGrid21";
			this.grdWalkForward.WorkspaceOptions = null;
			this.grdWalkForward.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayoutWalkForward);
			// 
			// trvItems
			// 
			this.trvItems.Dock = System.Windows.Forms.DockStyle.Left;
			this.trvItems.HideSelection = false;
			this.trvItems.ImageIndex = 0;
			this.trvItems.ImageList = this.imageList;
			this.trvItems.Location = new System.Drawing.Point(0, 28);
			this.trvItems.Name = "trvItems";
			this.trvItems.SelectedImageIndex = 0;
			this.trvItems.ShowLines = false;
			this.trvItems.Size = new System.Drawing.Size(216, 543);
			this.trvItems.TabIndex = 11;
			this.trvItems.DoubleClick += new System.EventHandler(this.OnDoubleClick);
			this.trvItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnAfterSelect);
			this.trvItems.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.trvItems.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnTreeViewKeyDown);
			// 
			// lblProcessing
			// 
			this.lblProcessing.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblProcessing.Location = new System.Drawing.Point(306, 250);
			this.lblProcessing.Name = "lblProcessing";
			this.lblProcessing.Size = new System.Drawing.Size(90, 17);
			this.lblProcessing.TabIndex = 3;
			this.lblProcessing.Text = "Processing...";
			this.lblProcessing.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// ultraDockManager
			// 
			dockAreaPane1.ChildPaneStyle = Infragistics.Win.UltraWinDock.ChildPaneStyle.HorizontalSplit;
			dockableControlPane1.Control = this.pnlStrategyProperties;
			dockableControlPane1.FlyoutSize = new System.Drawing.Size(300, 0);
			dockableControlPane1.MinimumSize = new System.Drawing.Size(200, 0);
			dockableControlPane1.OriginalControlBounds = new System.Drawing.Rectangle(745, 72, 153, 396);
			dockableControlPane1.Pinned = false;
			dockableControlPane1.Settings.AllowClose = Infragistics.Win.DefaultableBoolean.False;
			dockableControlPane1.Size = new System.Drawing.Size(100, 100);
			dockableControlPane1.Text = "Strategy Properties";
			dockAreaPane1.Panes.AddRange(new Infragistics.Win.UltraWinDock.DockablePaneBase[] {
            dockableControlPane1});
			dockAreaPane1.Size = new System.Drawing.Size(285, 545);
			this.ultraDockManager.DockAreas.AddRange(new Infragistics.Win.UltraWinDock.DockAreaPane[] {
            dockAreaPane1});
			this.ultraDockManager.HostControl = this;
			this.ultraDockManager.AfterHideFlyout += new Infragistics.Win.UltraWinDock.ControlPaneEventHandler(this.OnAfterHideFlyout);
			// 
			// _StrategyAnalyzerUnpinnedTabAreaLeft
			// 
			this._StrategyAnalyzerUnpinnedTabAreaLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this._StrategyAnalyzerUnpinnedTabAreaLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._StrategyAnalyzerUnpinnedTabAreaLeft.Location = new System.Drawing.Point(0, 28);
			this._StrategyAnalyzerUnpinnedTabAreaLeft.Name = "_StrategyAnalyzerUnpinnedTabAreaLeft";
			this._StrategyAnalyzerUnpinnedTabAreaLeft.Owner = this.ultraDockManager;
			this._StrategyAnalyzerUnpinnedTabAreaLeft.Size = new System.Drawing.Size(0, 543);
			this._StrategyAnalyzerUnpinnedTabAreaLeft.TabIndex = 18;
			// 
			// _StrategyAnalyzerUnpinnedTabAreaRight
			// 
			this._StrategyAnalyzerUnpinnedTabAreaRight.Dock = System.Windows.Forms.DockStyle.Right;
			this._StrategyAnalyzerUnpinnedTabAreaRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._StrategyAnalyzerUnpinnedTabAreaRight.Location = new System.Drawing.Point(914, 28);
			this._StrategyAnalyzerUnpinnedTabAreaRight.Name = "_StrategyAnalyzerUnpinnedTabAreaRight";
			this._StrategyAnalyzerUnpinnedTabAreaRight.Owner = this.ultraDockManager;
			this._StrategyAnalyzerUnpinnedTabAreaRight.Size = new System.Drawing.Size(22, 543);
			this._StrategyAnalyzerUnpinnedTabAreaRight.TabIndex = 19;
			// 
			// _StrategyAnalyzerUnpinnedTabAreaTop
			// 
			this._StrategyAnalyzerUnpinnedTabAreaTop.Dock = System.Windows.Forms.DockStyle.Top;
			this._StrategyAnalyzerUnpinnedTabAreaTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._StrategyAnalyzerUnpinnedTabAreaTop.Location = new System.Drawing.Point(0, 28);
			this._StrategyAnalyzerUnpinnedTabAreaTop.Name = "_StrategyAnalyzerUnpinnedTabAreaTop";
			this._StrategyAnalyzerUnpinnedTabAreaTop.Owner = this.ultraDockManager;
			this._StrategyAnalyzerUnpinnedTabAreaTop.Size = new System.Drawing.Size(914, 0);
			this._StrategyAnalyzerUnpinnedTabAreaTop.TabIndex = 20;
			// 
			// _StrategyAnalyzerUnpinnedTabAreaBottom
			// 
			this._StrategyAnalyzerUnpinnedTabAreaBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._StrategyAnalyzerUnpinnedTabAreaBottom.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._StrategyAnalyzerUnpinnedTabAreaBottom.Location = new System.Drawing.Point(0, 571);
			this._StrategyAnalyzerUnpinnedTabAreaBottom.Name = "_StrategyAnalyzerUnpinnedTabAreaBottom";
			this._StrategyAnalyzerUnpinnedTabAreaBottom.Owner = this.ultraDockManager;
			this._StrategyAnalyzerUnpinnedTabAreaBottom.Size = new System.Drawing.Size(914, 0);
			this._StrategyAnalyzerUnpinnedTabAreaBottom.TabIndex = 21;
			// 
			// _StrategyAnalyzerAutoHideControl
			// 
			this._StrategyAnalyzerAutoHideControl.Controls.Add(this.dockableWindow1);
			this._StrategyAnalyzerAutoHideControl.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._StrategyAnalyzerAutoHideControl.Location = new System.Drawing.Point(1219, 26);
			this._StrategyAnalyzerAutoHideControl.Name = "_StrategyAnalyzerAutoHideControl";
			this._StrategyAnalyzerAutoHideControl.Owner = this.ultraDockManager;
			this._StrategyAnalyzerAutoHideControl.Size = new System.Drawing.Size(0, 545);
			this._StrategyAnalyzerAutoHideControl.TabIndex = 22;
			// 
			// dockableWindow1
			// 
			this.dockableWindow1.Controls.Add(this.pnlStrategyProperties);
			this.dockableWindow1.Location = new System.Drawing.Point(5, 0);
			this.dockableWindow1.Name = "dockableWindow1";
			this.dockableWindow1.Owner = this.ultraDockManager;
			this.dockableWindow1.Size = new System.Drawing.Size(300, 545);
			this.dockableWindow1.TabIndex = 24;
			// 
			// windowDockingArea1
			// 
			this.windowDockingArea1.Dock = System.Windows.Forms.DockStyle.Right;
			this.windowDockingArea1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.windowDockingArea1.Location = new System.Drawing.Point(624, 26);
			this.windowDockingArea1.Name = "windowDockingArea1";
			this.windowDockingArea1.Owner = this.ultraDockManager;
			this.windowDockingArea1.Size = new System.Drawing.Size(290, 545);
			this.windowDockingArea1.TabIndex = 23;
			// 
			// mnuContext
			// 
			this.mnuContext.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.setDefaultToolStripMenuItem});
			this.mnuContext.Name = "mnuContext";
			this.mnuContext.Size = new System.Drawing.Size(153, 28);
			// 
			// setDefaultToolStripMenuItem
			// 
			this.setDefaultToolStripMenuItem.Name = "setDefaultToolStripMenuItem";
			this.setDefaultToolStripMenuItem.Size = new System.Drawing.Size(152, 24);
			this.setDefaultToolStripMenuItem.Text = "Set Default";
			this.setDefaultToolStripMenuItem.Click += new System.EventHandler(this.OnSetDefault);
			// 
			// StrategyAnalyzer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(936, 571);
			this.Controls.Add(this._StrategyAnalyzerAutoHideControl);
			this.Controls.Add(this.pnlReport);
			this.Controls.Add(this.splVertical);
			this.Controls.Add(this.trvItems);
			this.Controls.Add(this.windowDockingArea1);
			this.Controls.Add(this._StrategyAnalyzerUnpinnedTabAreaTop);
			this.Controls.Add(this._StrategyAnalyzerUnpinnedTabAreaBottom);
			this.Controls.Add(this._StrategyAnalyzerUnpinnedTabAreaLeft);
			this.Controls.Add(this._StrategyAnalyzerUnpinnedTabAreaRight);
			this.Controls.Add(this.toolStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "StrategyAnalyzer";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Strategy Analyzer";
			this.Load += new System.EventHandler(this.OnLoad);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
			this.pnlStrategyProperties.ResumeLayout(false);
			this.toolStrip.ResumeLayout(false);
			this.toolStrip.PerformLayout();
			this.pnlReport.ResumeLayout(false);
			this.tbcSummary.ResumeLayout(false);
			this.tbpInstruments.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdInstruments)).EndInit();
			this.tbpOptimzer.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdOptimizer)).EndInit();
			this.tbpWalkForward.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdWalkForward)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.ultraDockManager)).EndInit();
			this._StrategyAnalyzerAutoHideControl.ResumeLayout(false);
			this.dockableWindow1.ResumeLayout(false);
			this.mnuContext.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}

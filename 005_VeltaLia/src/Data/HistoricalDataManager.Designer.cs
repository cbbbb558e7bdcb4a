using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Gui;
using VeltaLia.Gui.Grid;

namespace VeltaLia.Data
{
	/// <summary>
	/// The window's controls: one tab each for download, edit, export, import and reload.
	/// </summary>
	public partial class HistoricalDataManager : System.Windows.Forms.Form, IWorkspacePersistance
	{
		private RequestBarsFromProvider							barsReloader;
		private Button											btnImport;
		private Button											btnSaveEdits;
		private ComboBox										cboDataType;
		private ComboBox										cboFormat;
		private ComboBox										cboTimeZone;
		private CheckBox										cbxGenerateDay;
		private CheckBox										cbxGenerateMinute;
		private System.ComponentModel.IContainer				components;
		private DateTimePicker									downloadEndDate;
		private DateTimePicker									downloadStartDate;
		private DateTimePicker									endDateChooser;
		private bool											isModified;
		private Label											lblProcessing;
		private Panel											panel8;
		private bool											reloadInProgress;
		private DateTimePicker									startDateChooser;
		private TabControl										tabControl;
		private TabPage											tbcDownload;
		private TabPage											tbcEdit;
		private TabPage											tbcExport;
		private TabPage											tbcImport;
		private TabPage											tbcReload;
		private WorkspaceOptions								workspaceOptions;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			Cbi.InstrumentList.Updated -= new EventHandler(OnInstrumentListUpdated);
			base.Dispose(disposing);
		}

		private static Label AddLabel(Control parent, string text, int x, int y)
		{
			Label label		= new Label();
			label.AutoSize	= true;
			label.Location	= new Point(x, y + 3);
			label.Text		= text;
			parent.Controls.Add(label);
			return label;
		}

		private static T Place<T>(Control parent, T control, int x, int y, int width) where T : Control
		{
			control.Location	= new Point(x, y);
			control.Width		= width;
			parent.Controls.Add(control);
			return control;
		}

		private static Infragistics.Win.UltraWinTree.UltraTree NewTree(string name)
		{
			Infragistics.Win.UltraWinTree.UltraTree tree = new Infragistics.Win.UltraWinTree.UltraTree();
			tree.Name	= name;
			tree.Dock	= DockStyle.Left;
			tree.Width	= 260;
			return tree;
		}

		private void InitializeComponent()
		{
			components			= new System.ComponentModel.Container();
			tabControl			= new TabControl();
			tbcDownload			= new TabPage("Download");
			tbcEdit				= new TabPage("Edit");
			tbcExport			= new TabPage("Export");
			tbcImport			= new TabPage("Import");
			tbcReload			= new TabPage("Reload");
			SuspendLayout();

			// Download: instruments, period and data types, date range
			downloadTree		= NewTree("downloadTree");
			Panel downloadPanel	= new Panel();
			downloadPanel.Dock	= DockStyle.Fill;
			cbxTick				= Place(downloadPanel, new CheckBox(), 10, 10, 80);
			cbxTick.Text		= "Tick";
			cbxMinute			= Place(downloadPanel, new CheckBox(), 100, 10, 80);
			cbxMinute.Text		= "Minute";
			cbxDay				= Place(downloadPanel, new CheckBox(), 190, 10, 80);
			cbxDay.Text			= "Day";
			cbxAsk				= Place(downloadPanel, new CheckBox(), 10, 40, 80);
			cbxAsk.Text			= "Ask";
			cbxBid				= Place(downloadPanel, new CheckBox(), 100, 40, 80);
			cbxBid.Text			= "Bid";
			cbxLast				= Place(downloadPanel, new CheckBox(), 190, 40, 80);
			cbxLast.Text		= "Last";
			cbxLast.Checked		= true;
			AddLabel(downloadPanel, "From", 10, 74);
			downloadStartDate	= Place(downloadPanel, new DateTimePicker(), 60, 74, 120);
			downloadStartDate.Format = DateTimePickerFormat.Short;
			AddLabel(downloadPanel, "To", 190, 74);
			downloadEndDate		= Place(downloadPanel, new DateTimePicker(), 220, 74, 120);
			downloadEndDate.Format = DateTimePickerFormat.Short;
			btnDownload			= Place(downloadPanel, new Button(), 10, 110, 100);
			btnDownload.Text	= "Download";
			btnDownload.Click	+= new EventHandler(OnDownloadClick);
			tbcDownload.Controls.Add(downloadPanel);
			tbcDownload.Controls.Add(downloadTree);

			// Edit: data series tree and the grid of the selected series
			dataSeriesTree		= NewTree("dataSeriesTree");
			grdEdit				= new NTGrid2(components);
			grdEdit.Dock		= DockStyle.Fill;
			grdEdit.AfterInitializeLayout += new NTGrid2.AfterInitializeLayoutEventHandler(OnAfterInitializeLayout);
			Panel editPanel		= new Panel();
			editPanel.Dock		= DockStyle.Bottom;
			editPanel.Height	= 36;
			btnSaveEdits		= Place(editPanel, new Button(), 6, 6, 100);
			btnSaveEdits.Text	= "Save";
			btnSaveEdits.Click	+= new EventHandler(OnSaveEdits);
			lblProcessing		= new Label();
			lblProcessing.Text	= "Processing...";
			lblProcessing.TextAlign = ContentAlignment.MiddleCenter;
			lblProcessing.Dock	= DockStyle.Fill;
			lblProcessing.Visible = false;
			tbcEdit.Controls.Add(lblProcessing);
			tbcEdit.Controls.Add(grdEdit);
			tbcEdit.Controls.Add(editPanel);
			tbcEdit.Controls.Add(dataSeriesTree);

			// Export: series tree and date range
			exportTree			= NewTree("exportTree");
			panel8				= new Panel();
			panel8.Dock			= DockStyle.Fill;
			AddLabel(panel8, "From", 10, 10);
			startDateChooser	= Place(panel8, new DateTimePicker(), 60, 10, 120);
			startDateChooser.Format = DateTimePickerFormat.Short;
			AddLabel(panel8, "To", 190, 10);
			endDateChooser		= Place(panel8, new DateTimePicker(), 220, 10, 120);
			endDateChooser.Format = DateTimePickerFormat.Short;
			btnExport			= Place(panel8, new Button(), 10, 46, 100);
			btnExport.Text		= "Export";
			btnExport.Click		+= new EventHandler(OnExportClick);
			tbcExport.Controls.Add(panel8);
			tbcExport.Controls.Add(exportTree);

			// Import: format, data type, time zone of the data, bars to generate
			AddLabel(tbcImport, "Format", 10, 10);
			cboFormat			= Place(tbcImport, new ComboBox(), 120, 10, 200);
			cboFormat.DropDownStyle = ComboBoxStyle.DropDownList;
			AddLabel(tbcImport, "Data type", 10, 40);
			cboDataType			= Place(tbcImport, new ComboBox(), 120, 40, 200);
			cboDataType.DropDownStyle = ComboBoxStyle.DropDownList;
			AddLabel(tbcImport, "Time zone", 10, 70);
			cboTimeZone			= Place(tbcImport, new ComboBox(), 120, 70, 300);
			cboTimeZone.DropDownStyle = ComboBoxStyle.DropDownList;
			cbxGenerateMinute	= Place(tbcImport, new CheckBox(), 10, 100, 250);
			cbxGenerateMinute.Text = "Generate minute bars from ticks";
			cbxGenerateDay		= Place(tbcImport, new CheckBox(), 10, 126, 250);
			cbxGenerateDay.Text	= "Generate daily bars";
			btnImport			= Place(tbcImport, new Button(), 10, 160, 100);
			btnImport.Text		= "Import";
			btnImport.Click		+= new EventHandler(OnImport);

			// Reload: all series from the provider
			lblReloadAll		= AddLabel(tbcReload, "Reload all historical data of the selected types from the provider", 10, 10);
			btnReloadAll		= Place(tbcReload, new Button(), 10, 40, 100);
			btnReloadAll.Text	= "Reload";
			btnReloadAll.Click	+= new EventHandler(OnReloadAll);
			btnAbortReload		= Place(tbcReload, new Button(), 120, 40, 100);
			btnAbortReload.Text	= "Abort";
			btnAbortReload.Click += new EventHandler(OnAbortReload);

			tabControl.Dock		= DockStyle.Fill;
			// in the order whose indexes the tab change loads its trees by: export 1, edit 2, download 3
			tabControl.TabPages.AddRange(new TabPage[] { tbcImport, tbcExport, tbcEdit, tbcDownload, tbcReload });
			tabControl.SelectedIndexChanged += new EventHandler(OnTabControlSelectedIndexChanged);

			ClientSize			= new Size(780, 520);
			Controls.Add(tabControl);
			KeyPreview			= true;
			Name				= "HistoricalDataManager";
			Text				= "Historical Data Manager";
			Load				+= new EventHandler(OnHistoricalDataManagerLoad);
			FormClosing			+= new FormClosingEventHandler(OnFormClosing);
			ResumeLayout(false);
		}
	}
}

/*
 * Shows a news window: a headline grid filled from the shared NewsEventArgs.News list, a story
 * pane that shows either the item's text or a web page, and a side panel with one selectable
 * filter and a list of checkable alerts. OnLoad copies the backlog into the grid and then
 * subscribes to new news, which OnNews adds, hides when the selected filter rejects it, and checks
 * against the checked alerts. Two hashtables map news Id to grid row and grid row to news item,
 * and every row added goes into both. Restore and Save move splitter positions, link colour, story
 * visibility and all filters to and from workspace XML, and setting Instrument retargets every
 * filter with linking enabled.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinDataSource;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Grid;
#endregion

namespace VeltaLia.Gui.News
{
	/// <summary>
	/// Implements workspace persistence through Save, Restore and WorkspaceOptions, and instrument
	/// providing through the Instrument property.
	/// </summary>
	public class News : Form, IWorkspacePersistance, IInstrumentProvider
	{
		private System.ComponentModel.IContainer		components;
		private System.Windows.Forms.SplitContainer		splHorizontal;
		private System.Windows.Forms.SplitContainer		splVertical;
		private System.Windows.Forms.Panel				panel1;
		private System.Windows.Forms.RichTextBox		txtNews;
		private System.Windows.Forms.ContextMenuStrip	contextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem	mnuShowNewsStory;
		private System.Windows.Forms.Panel				pnlBrowser;
		private System.Windows.Forms.WebBrowser			webBrowser;
		private System.Windows.Forms.ContextMenuStrip	filterContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem	mnuFilterShowNewsStory;
		private System.Windows.Forms.ToolStripSeparator	toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem	mnuAddFilter;
		private System.Windows.Forms.ToolStripMenuItem	mnuFormatFilter;
		private System.Windows.Forms.ToolStripMenuItem	mnuRemoveFilter;
		private System.Windows.Forms.Panel				pnlFilter;
		private System.Windows.Forms.ToolStripSeparator	toolStripSeparator2;
		private System.Windows.Forms.Label				label2;
		private System.Windows.Forms.CheckedListBox		cbxAlerts;
		private System.Windows.Forms.Label				label1;
		private System.Windows.Forms.ComboBox			cbxFilters;
		private System.Windows.Forms.ToolStripMenuItem	mnuAddAlert;
		private System.Windows.Forms.ToolStripMenuItem	mnuFormatAlert;
		private System.Windows.Forms.ToolStripMenuItem	mnuRemoveAlert;
		private System.Windows.Forms.ToolStripMenuItem	forwardToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem	backToolStripMenuItem;
		private System.Windows.Forms.Label				lblLoading;
		private VeltaLia.Gui.Grid.NTGrid2			grdHeadlines;

		/// <summary>
		/// Passed with every alert raised in OnNews; the constructor names its master instrument
		/// "&lt;Unknown&gt;" until Instrument is set.
		/// </summary>
		private Instrument	instrument		= new Instrument();
		private LinkButton	linkButton;
		/// <summary>
		/// Static, so it is shared by every News window; OnLoad sets it under a lock on the type,
		/// so the license log call runs once per process.
		/// </summary>
		private static bool	logged;
		/// <summary>
		/// News Id to grid row; Add and OnLoad test it to skip an item already shown.
		/// </summary>
		private Hashtable	newsId2RowInfo	= new Hashtable();
		private RowFilter	newsRowFilter;
		private ToolStripMenuItem newsStoryMenuItem;
		/// <summary>
		/// Grid row to news item; clicks and filter re-evaluation look the item up here, so a row
		/// missing from it is never filtered.
		/// </summary>
		internal Hashtable	rowInfo2News	= new Hashtable();
		private bool		showStory		= true;
		/// <summary>
		/// Stays at MinDate until OnLoad sets it to the load time; OnNews raises no alert for news
		/// timed at or before it.
		/// </summary>
		private DateTime	startedAt		= VeltaLia.Cbi.Globals.MinDate;
		private WorkspaceOptions workspaceOptions;
		
		/// <summary>
		/// Restore runs before the grid columns and newsStoryMenuItem exist, so the ShowStory
		/// setter it calls must tolerate a null newsStoryMenuItem.
		/// </summary>
		public News()
		{
			InitializeComponent();
			
			// fix to prevent the designer from going nuts
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;
			
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			
			cbxAlerts.DisplayMember			= "Name";
			cbxFilters.DisplayMember		= "Name";
			instrument.MasterInstrument.Name = "<Unknown>";
			linkButton						= new LinkButton(this);	
			// The "N" format gives 32 hex digits with no hyphens, so each window gets its own key.
			workspaceOptions				= new WorkspaceOptions("News-" + Guid.NewGuid().ToString("N"), this);
			
			// Restore only runs when the shared document holds a News element under the product
			// element.
			XmlDocument document			= WorkspaceOptions.GetCurrentDocument();
			if (document[VeltaLia.Cbi.Globals.ProductName]["News"] != null)
				Restore(document, document[VeltaLia.Cbi.Globals.ProductName]["News"]);
			
			// Column order is fixed: Headline 0, Time 1, Provider 2, ID 3; Add and OnLoad write
			// cells by these indexes.
			grdHeadlines.DataTable.Band.Columns.Add("Headline", 	typeof(string));
			grdHeadlines.DataTable.Band.Columns.Add("Time", 		typeof(DateTime));
			grdHeadlines.DataTable.Band.Columns.Add("Provider", 	typeof(string));
			grdHeadlines.DataTable.Band.Columns.Add("ID", 			typeof(string));

			grdHeadlines.Click += new EventHandler(OnHeadLinesClick);
            			
            newsStoryMenuItem	= new ToolStripMenuItem("Show News Story", null, new EventHandler(OnShowNewsStory));
            newsStoryMenuItem.Checked = ShowStory;
            
			// Puts the story toggle and a separator above the grid's existing context menu items.
			grdHeadlines.ContextMenuStrip.Items.Insert(0, newsStoryMenuItem);
			grdHeadlines.ContextMenuStrip.Items.Insert(1, new ToolStripSeparator());

			HelpRequested += new HelpEventHandler(OnHelpRequested);
		}
		
		private void OnAddFilter(object sender, EventArgs e)
		{
			// One handler serves both menus: "Add Filter..." lowercased contains "filter" and goes
			// to the combo, "Add Alert..." does not and goes to the alert list. A sender that is
			// not a menu item counts as an alert.
			bool filterOnly = sender is ToolStripMenuItem && (sender as ToolStripMenuItem).Text.ToLower().Contains("filter");
			FilterForm f = new FilterForm();
			f.FilterOnly = filterOnly;
			// A cancelled dialog adds nothing; a new filter is added but not selected, so the grid
			// is not re-filtered yet.
			if (f.ShowDialog() == DialogResult.OK)
				if (filterOnly) cbxFilters.Items.Add(f.Filter);
				else cbxAlerts.Items.Add(f.Filter);
		}
		
		private void OnBackContextClick(object sender, EventArgs e)
		{
			webBrowser.GoBack();
		}
		
		private void OnBrowserLoaded(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			lblLoading.Visible = false;
		}
		
		private void OnBrowserLoading(object sender, WebBrowserNavigatingEventArgs e)
		{
			lblLoading.Visible = true;
		}
		
		/// <summary>
		/// Enables Back and Forward only when the browser's history allows that move.
		/// </summary>
		private void OnContextMenuStripOpen(object sender, CancelEventArgs e)
		{
			if (webBrowser.CanGoBack)
				backToolStripMenuItem.Enabled = true;
			else backToolStripMenuItem.Enabled = false;
			
			if (webBrowser.CanGoForward)
				forwardToolStripMenuItem.Enabled = true;
			else forwardToolStripMenuItem.Enabled = false;
		}
		
		private void OnForwardContextClick(object sender, EventArgs e)
		{
			webBrowser.GoForward();
		}
		
		private void OnHelpRequested(object sender, HelpEventArgs e)
		{
			Help.ShowHelp(Globals.DummyHelpForm, Globals.HelpNameSpace, "News__RSS.htm");
			e.Handled = true;
		}
		
		/// <summary>
		/// ItemCheck fires before the box changes state, so the new state comes from e.NewValue;
		/// keeping Active in step lets Save and Restore keep each alert's check.
		/// </summary>
		private void OnItemCheck(object sender, ItemCheckEventArgs e)
		{
			(cbxAlerts.Items[e.Index] as Filter).Active = e.NewValue == CheckState.Checked;
		}
		
		private void OnFormatFilter(object sender, EventArgs e)
		{
			bool filterOnly = sender is ToolStripMenuItem && (sender as ToolStripMenuItem).Text.ToLower().Contains("filter");

			// The All filter cannot be edited; an empty alert selection is refused the same way.
			if (filterOnly && (cbxFilters.SelectedItem as Filter).Name == Filter.All)
			{
				MessageBox.Show("You can't format the filter.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			else if (!filterOnly && cbxAlerts.SelectedItems.Count == 0)
			{
				MessageBox.Show("Please select an alert in order to format it.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return;
			}
			
			FilterForm f = new FilterForm();
			f.FilterOnly = filterOnly;
			// The dialog is given the existing Filter object rather than a new one.
			f.Filter = (Filter)(filterOnly ? cbxFilters.SelectedItem : cbxAlerts.SelectedItem);
			
			if (f.ShowDialog() == DialogResult.OK)
				if (filterOnly)
				{
					// Removing and re-adding makes the sorted combo place the filter by its
					// possibly new name; reselecting it fires OnSelectedFilterChanged, which
					// re-filters the grid.
					cbxFilters.Items.Remove(cbxFilters.SelectedItem);
					cbxFilters.Items.Add(f.Filter);
					cbxFilters.SelectedItem = f.Filter;
				}
				else
				{
					cbxAlerts.Items.Remove(cbxAlerts.SelectedItems[0]);
					// The alert is re-added with a check matching the edited filter's Active flag.
					cbxAlerts.Items.Add(f.Filter, f.Filter.Active);
					cbxAlerts.SelectedItem = f.Filter;
				}
		}
		
		private void OnHeadLinesClick(object sender, EventArgs e)
		{
			if (grdHeadlines.ActiveRow == null)
				return;
			
			// A story's text (an RSS item's description) is shown as it is; only a story with no
			// text but a link opens the link in the browser.
			NewsEventArgs news	= (NewsEventArgs)rowInfo2News[grdHeadlines.ActiveRow];
			// Only an item with empty text and a non-empty Url opens the browser; every other
			// item, including one with neither, shows text or the placeholder in the text box.
			if (news.Text.Length == 0 && news.Url.Length > 0)
			{
				webBrowser.Navigate(news.Url);
				pnlBrowser.Visible   = true;
				txtNews.Visible		 = false;
				backToolStripMenuItem.Visible	 = true;
				forwardToolStripMenuItem.Visible = true;
			}
			else
			{
				txtNews.Text		 = news.Text.Length == 0 ? "There is no story available for that news item" : news.Text;
				pnlBrowser.Visible   = false;
				txtNews.Visible		 = true;
				backToolStripMenuItem.Visible	 = false;
				forwardToolStripMenuItem.Visible = false;
			}
		}
		
		private void OnLinkClicked(object sender, LinkClickedEventArgs e)
		{
			Uri uri;
			if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out uri) && !Uri.TryCreate("http://" + e.LinkText, UriKind.Absolute, out uri))
				return;

			// Only http, https, ftp and mailto links are opened; any other scheme, such as file,
			// is ignored.
			if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeFtp && uri.Scheme != Uri.UriSchemeMailto)
				return;

			// Hands the absolute URI to the shell's "Open" verb, so the system's default handler
			// for the scheme opens it.
			new Process() {StartInfo = {FileName = uri.AbsoluteUri, Verb = "Open"}}.Start();
		}
		
		private void OnLoad(object sender, EventArgs e)
		{
			lock (typeof(News))
			{
				if (!logged)
				{
					Cbi.License.Log("News");
					logged = true;
				}
			}
			
			// A fixed key, so every News window shares one saved grid layout.
			grdHeadlines.WorkspaceOptions = new WorkspaceOptions("Grid-C0C5F8B3-4E61-4a1b-88AC-9176A2D617EA");
			
			// If Restore brought back no All filter, one is added and selected, which fires
			// OnSelectedFilterChanged and leaves newsRowFilter null.
			bool foundAll = false;
			foreach (Filter f in cbxFilters.Items)
				if (f.Name == Filter.All)
					foundAll = true;
						
			Filter filter;
			if (!foundAll)
			{
				filter		= new Filter();
				filter.Name = Filter.All;
				cbxFilters.Items.Add(filter);
				cbxFilters.SelectedItem = filter;
			}
			
			// The shared list stays locked while the backlog is copied; items are read from last
			// to first.
			lock (NewsEventArgs.News)
			{
				for (int i = NewsEventArgs.News.Count - 1; i >= 0; i--)
				{
					NewsEventArgs news = NewsEventArgs.News[i];
				
					// An item already in the grid is skipped, and the rest of the backlog is still
					// loaded.
					if (newsId2RowInfo.Contains(news.Id))
						continue;
				
					// A headline gains a leading "*" when its item has neither text nor Url;
					// Provider and ID start empty and are set just below.
					UltraDataRow row = grdHeadlines.DataTable.Rows.Add(true, new object[] {
						news.Text.Length != 0 || news.Url.Length != 0 ? news.HeadLine : "*" + news.HeadLine,
						news.Time, string.Empty, string.Empty });
					// Provider names starting with "Rss" are shown as "RSS - " plus the rest, so
					// "RssFeed" becomes "RSS - Feed"; Add writes the name unchanged.
					if (news.NewsProvider.ToString().Length >= 3 && news.NewsProvider.ToString().Substring(0,3) == "Rss")
						row.SetCellValue(2, "RSS - " + news.NewsProvider.ToString().Substring(3, news.NewsProvider.ToString().Length - 3));
					else row.SetCellValue(2, news.NewsProvider.ToString());
					row.SetCellValue(3, news.Id);
		
					// The sort is refreshed before the grid row for the new data row is looked up
					// by its list index and stored in both maps.
					grdHeadlines.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
				
					newsId2RowInfo.Add(news.Id, grdHeadlines.Rows.GetRowWithListIndex(row.Index));
					rowInfo2News.Add(grdHeadlines.Rows.GetRowWithListIndex(row.Index), news);
				}

				// The title shows how many items the window holds.
				this.Text = "News - " + newsId2RowInfo.Count;
			
				grdHeadlines.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			
				backToolStripMenuItem.Visible = false;
				forwardToolStripMenuItem.Visible = false;
			}
			
			// Set only after the backlog is in the grid, so backlog items that OnNews later
			// receives again are skipped by Add and raise no alert.
			startedAt = DateTime.Now;
			NewsEventArgs.News.News += new NewsEventHandler(OnNews);
		}
		
		/// <summary>
		/// Add returns null for an Id already shown, which skips hiding that row.
		/// </summary>
		private void OnNews(object sender, NewsEventArgs e)
		{
			UltraGridRow row = Add(e);
			// With the All filter newsRowFilter is null and nothing is hidden; otherwise a
			// rejected item's row is hidden.
			if (newsRowFilter != null && !newsRowFilter.FilterNow(e) && row != null)
				row.Hidden = true;

			// if this is news from the past we don't want an alert, it slows us down alot on startup
			if (e.Time <= startedAt)
				return;

			// If this news break an alerte
			foreach (Filter f in cbxAlerts.CheckedItems)
			{
				if (f.RowFilter == null)
					f.RowFilter = new RowFilter(this, f);
					
				if (f.RowFilter.FilterNow(e))
				{
					// Each alert gets a new Id, and its text is the alert name in "<Alert '...'>"
					// followed by the headline.
					VeltaLia.Cbi.Globals.Alerts.ProcessEventArgs(new AlertEventArgs(instrument, Guid.NewGuid().ToString("N"), 
						f.AlertPriority, "<Alert '" +f.Name+ "'> " + e.HeadLine, f.SoundLocation, 0, 
						f.AlertBackColor, f.AlertForeColor, e.Time));
					break;
				}
			}
		}
		
		private void OnRemoveFilter(object sender, System.EventArgs e)
		{
			// Uses the same menu-text test as OnAddFilter to tell the filter item from the alert
			// item.
			if (sender is ToolStripMenuItem && (sender as ToolStripMenuItem).Text.ToLower().Contains("filter"))
			{
				if ((cbxFilters.SelectedItem as Filter).Name == Filter.All)
				{
					MessageBox.Show("You can't remove the " + Filter.All + " filter.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				else
				{
					cbxFilters.Items.Remove(cbxFilters.SelectedItem);
					
					// After a removal the first item of the sorted combo is selected, which
					// re-filters the grid.
					if (cbxFilters.Items.Count > 0)
						cbxFilters.SelectedItem = cbxFilters.Items[0];
				}
			}
			else //Remove an alert
			{
				if (cbxAlerts.SelectedItems.Count == 0)
				{
					MessageBox.Show("Please select an alert in order to remove it.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					return;
				}
				cbxAlerts.Items.Remove(cbxAlerts.SelectedItem);
			}
		}
		
		/// <summary>
		/// Exactly one combo filter is left Active, the selected one; Save stores that flag and
		/// Restore uses it to reselect.
		/// </summary>
		private void OnSelectedFilterChanged(object sender, EventArgs e)
		{
			if (cbxFilters.SelectedItem == null)
				return;
			
			// Unactivate all filter
			foreach (Filter f in cbxFilters.Items)
				f.Active = false;
			
			(cbxFilters.SelectedItem as Filter).Active = true;
			
			// All clears the filter and shows every row; otherwise each mapped row is shown or
			// hidden by FilterNow on its news item.
			newsRowFilter = (cbxFilters.SelectedItem as Filter).Name != Filter.All ? new RowFilter(this, (Filter)cbxFilters.SelectedItem) : null;
			for (int i = 0; i < grdHeadlines.Rows.Count; i++) {
				if (newsRowFilter == null)
					grdHeadlines.Rows[i].Hidden = false;
				else
					if (rowInfo2News.Contains(grdHeadlines.Rows[i]))
						if (newsRowFilter.FilterNow((NewsEventArgs)rowInfo2News[grdHeadlines.Rows[i]]))
							grdHeadlines.Rows[i].Hidden = false;
						else grdHeadlines.Rows[i].Hidden = true;
			}
		}
		
		private void OnShowNewsStory(object sender, EventArgs e)
		{
			ShowStory = !ShowStory;
		}
		
		/// <summary>
		/// Inserts the new item at list position 0, records it in both maps and returns its grid
		/// row; an Id already shown returns null and changes nothing.
		/// </summary>
		private UltraGridRow Add(NewsEventArgs news)
		{
			if (newsId2RowInfo.Contains(news.Id)) return null;

			UltraDataRow row = grdHeadlines.DataTable.Rows.Insert(0, true);
			row.SetCellValue(0, news.Text.Length != 0 || news.Url.Length != 0 ? news.HeadLine : "*" + news.HeadLine);
			row.SetCellValue(1, news.Time);
			row.SetCellValue(2, news.NewsProvider.ToString());
			row.SetCellValue(3, news.Id);

			grdHeadlines.DisplayLayout.Bands[0].SortedColumns.RefreshSort(false);
			
			UltraGridRow gridRow = grdHeadlines.Rows.GetRowWithListIndex(row.Index);
			
			newsId2RowInfo.Add(news.Id, gridRow);
			rowInfo2News.Add(gridRow, news);
			
			this.Text = "News - " + newsId2RowInfo.Count;
			return gridRow;
		}

		/// <summary>
		/// Matching rows are collected first and deleted afterwards, so the row collection is not
		/// changed while it is being walked.
		/// </summary>
		private void Remove(NewsEventArgs news)
		{
			if (!newsId2RowInfo.Contains(news.Id))
				return;

			newsId2RowInfo.Remove(news.Id);

			ArrayList rows = new ArrayList();
			for (int i = 0; i < grdHeadlines.Rows.Count; i++)
				if ((rowInfo2News[grdHeadlines.Rows[i]] as NewsEventArgs).Id == news.Id)
					rows.Add(grdHeadlines.Rows[i]);

			foreach (UltraGridRow row in rows)
				grdHeadlines.Rows[row.Index].Delete(false);

			this.Text = "News - " + newsId2RowInfo.Count;
		}

		/// <summary>
		/// The news event lives on the shared list, so it must be unhooked here or the list would
		/// keep calling OnNews on this form; a new delegate for the same method and target removes
		/// the one added in OnLoad.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			NewsEventArgs.News.News -= new NewsEventHandler(OnNews);
			if (disposing && (components != null))
				components.Dispose();
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(News));
			Infragistics.Win.Appearance appearance2 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance3 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance4 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance6 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance8 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance10 = new Infragistics.Win.Appearance();
			this.splHorizontal = new System.Windows.Forms.SplitContainer();
			this.splVertical = new System.Windows.Forms.SplitContainer();
			this.pnlFilter = new System.Windows.Forms.Panel();
			this.filterContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuFilterShowNewsStory = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuAddFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFormatFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuRemoveFilter = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.mnuAddAlert = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuFormatAlert = new System.Windows.Forms.ToolStripMenuItem();
			this.mnuRemoveAlert = new System.Windows.Forms.ToolStripMenuItem();
			this.label2 = new System.Windows.Forms.Label();
			this.cbxAlerts = new System.Windows.Forms.CheckedListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.cbxFilters = new System.Windows.Forms.ComboBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.grdHeadlines = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.pnlBrowser = new System.Windows.Forms.Panel();
			this.lblLoading = new System.Windows.Forms.Label();
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.mnuShowNewsStory = new System.Windows.Forms.ToolStripMenuItem();
			this.backToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.forwardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.txtNews = new System.Windows.Forms.RichTextBox();
			this.splHorizontal.Panel1.SuspendLayout();
			this.splHorizontal.Panel2.SuspendLayout();
			this.splHorizontal.SuspendLayout();
			this.splVertical.Panel1.SuspendLayout();
			this.splVertical.Panel2.SuspendLayout();
			this.splVertical.SuspendLayout();
			this.pnlFilter.SuspendLayout();
			this.filterContextMenuStrip.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdHeadlines)).BeginInit();
			this.pnlBrowser.SuspendLayout();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// splHorizontal
			// 
			this.splHorizontal.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.splHorizontal.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splHorizontal.Location = new System.Drawing.Point(0, 0);
            this.splHorizontal.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.splHorizontal.Name = "splHorizontal";
			this.splHorizontal.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splHorizontal.Panel1
			// 
			this.splHorizontal.Panel1.Controls.Add(this.splVertical);
			this.splHorizontal.Panel1MinSize = 125;
			// 
			// splHorizontal.Panel2
			// 
			this.splHorizontal.Panel2.Controls.Add(this.pnlBrowser);
			this.splHorizontal.Panel2.Controls.Add(this.txtNews);
			this.splHorizontal.Size = new System.Drawing.Size(787, 449);
			this.splHorizontal.SplitterDistance = 174;
			this.splHorizontal.TabIndex = 0;
			// 
			// splVertical
			// 
			this.splVertical.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.splVertical.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splVertical.Location = new System.Drawing.Point(0, 0);
            this.splVertical.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.splVertical.Name = "splVertical";
			// 
			// splVertical.Panel1
			// 
			this.splVertical.Panel1.Controls.Add(this.pnlFilter);
			this.splVertical.Panel1MinSize = 125;
			// 
			// splVertical.Panel2
			// 
			this.splVertical.Panel2.Controls.Add(this.panel1);
			this.splVertical.Size = new System.Drawing.Size(785, 172);
			this.splVertical.SplitterDistance = 174;
			this.splVertical.TabIndex = 0;
			// 
			// pnlFilter
			// 
			this.pnlFilter.ContextMenuStrip = this.filterContextMenuStrip;
			this.pnlFilter.Controls.Add(this.label2);
			this.pnlFilter.Controls.Add(this.cbxAlerts);
			this.pnlFilter.Controls.Add(this.label1);
			this.pnlFilter.Controls.Add(this.cbxFilters);
			this.pnlFilter.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlFilter.Location = new System.Drawing.Point(0, 0);
            this.pnlFilter.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.pnlFilter.Name = "pnlFilter";
			this.pnlFilter.Size = new System.Drawing.Size(170, 168);
			this.pnlFilter.TabIndex = 0;
			// 
			// filterContextMenuStrip
			// 
			this.filterContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuFilterShowNewsStory,
            this.toolStripSeparator1,
            this.mnuAddFilter,
            this.mnuFormatFilter,
            this.mnuRemoveFilter,
            this.toolStripSeparator2,
            this.mnuAddAlert,
            this.mnuFormatAlert,
            this.mnuRemoveAlert});
			this.filterContextMenuStrip.Name = "contextMenuStrip";
			this.filterContextMenuStrip.Size = new System.Drawing.Size(205, 170);
			// 
			// mnuFilterShowNewsStory
			// 
			this.mnuFilterShowNewsStory.Checked = true;
			this.mnuFilterShowNewsStory.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuFilterShowNewsStory.Name = "mnuFilterShowNewsStory";
			this.mnuFilterShowNewsStory.Size = new System.Drawing.Size(204, 22);
			this.mnuFilterShowNewsStory.Text = "Show News Story";
			this.mnuFilterShowNewsStory.Click += new System.EventHandler(this.OnShowNewsStory);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(201, 6);
			// 
			// mnuAddFilter
			// 
			this.mnuAddFilter.Name = "mnuAddFilter";
			this.mnuAddFilter.Size = new System.Drawing.Size(204, 22);
			this.mnuAddFilter.Text = "Add Filter...";
			this.mnuAddFilter.Click += new System.EventHandler(this.OnAddFilter);
			// 
			// mnuFormatFilter
			// 
			this.mnuFormatFilter.Name = "mnuFormatFilter";
			this.mnuFormatFilter.Size = new System.Drawing.Size(204, 22);
			this.mnuFormatFilter.Text = "Format Filter...";
			this.mnuFormatFilter.Click += new System.EventHandler(this.OnFormatFilter);
			// 
			// mnuRemoveFilter
			// 
			this.mnuRemoveFilter.Name = "mnuRemoveFilter";
			this.mnuRemoveFilter.Size = new System.Drawing.Size(204, 22);
			this.mnuRemoveFilter.Text = "Remove Filter";
			this.mnuRemoveFilter.Click += new System.EventHandler(this.OnRemoveFilter);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(201, 6);
			// 
			// mnuAddAlert
			// 
			this.mnuAddAlert.Name = "mnuAddAlert";
			this.mnuAddAlert.Size = new System.Drawing.Size(204, 22);
			this.mnuAddAlert.Text = "Add Alert...";
			this.mnuAddAlert.Click += new System.EventHandler(this.OnAddFilter);
			// 
			// mnuFormatAlert
			// 
			this.mnuFormatAlert.Name = "mnuFormatAlert";
			this.mnuFormatAlert.Size = new System.Drawing.Size(204, 22);
			this.mnuFormatAlert.Text = "Format Alert...";
			this.mnuFormatAlert.Click += new System.EventHandler(this.OnFormatFilter);
			// 
			// mnuRemoveAlert
			// 
			this.mnuRemoveAlert.Name = "mnuRemoveAlert";
			this.mnuRemoveAlert.Size = new System.Drawing.Size(204, 22);
			this.mnuRemoveAlert.Text = "Remove Alert";
			this.mnuRemoveAlert.Click += new System.EventHandler(this.OnRemoveFilter);
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(8, 49);
            this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(158, 20);
			this.label2.TabIndex = 3;
			this.label2.Text = "Alerts:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cbxAlerts
			// 
			this.cbxAlerts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxAlerts.CheckOnClick = true;
			this.cbxAlerts.ContextMenuStrip = this.filterContextMenuStrip;
			this.cbxAlerts.FormattingEnabled = true;
			this.cbxAlerts.Location = new System.Drawing.Point(8, 71);
            this.cbxAlerts.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.cbxAlerts.Name = "cbxAlerts";
			this.cbxAlerts.Size = new System.Drawing.Size(158, 89);
			this.cbxAlerts.Sorted = true;
			this.cbxAlerts.TabIndex = 2;
			this.cbxAlerts.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.OnItemCheck);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(8, 0);
            this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(158, 20);
			this.label1.TabIndex = 1;
			this.label1.Text = "Filter:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cbxFilters
			// 
			this.cbxFilters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.cbxFilters.ContextMenuStrip = this.filterContextMenuStrip;
			this.cbxFilters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxFilters.FormattingEnabled = true;
			this.cbxFilters.Location = new System.Drawing.Point(8, 22);
            this.cbxFilters.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.cbxFilters.Name = "cbxFilters";
			this.cbxFilters.Size = new System.Drawing.Size(158, 24);
			this.cbxFilters.Sorted = true;
			this.cbxFilters.TabIndex = 0;
			this.cbxFilters.SelectedIndexChanged += new System.EventHandler(this.OnSelectedFilterChanged);
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.grdHeadlines);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(603, 168);
			this.panel1.TabIndex = 0;
			// 
			// grdHeadlines
			// 
			this.grdHeadlines.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdHeadlines.ColumnRatios")));
			appearance2.BackColor = System.Drawing.Color.DarkGray;
			this.grdHeadlines.DisplayLayout.Appearance = appearance2;
			this.grdHeadlines.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ResizeAllColumns;
			this.grdHeadlines.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdHeadlines.DisplayLayout.MaxColScrollRegions = 1;
			this.grdHeadlines.DisplayLayout.MaxRowScrollRegions = 1;
			appearance3.BackColor = System.Drawing.Color.White;
			appearance3.ForeColor = System.Drawing.Color.Black;
			this.grdHeadlines.DisplayLayout.Override.ActiveCellAppearance = appearance3;
			appearance4.BackColor = System.Drawing.Color.LightBlue;
			appearance4.ForeColor = System.Drawing.Color.Black;
			this.grdHeadlines.DisplayLayout.Override.ActiveRowAppearance = appearance4;
			this.grdHeadlines.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinBand;
			this.grdHeadlines.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdHeadlines.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdHeadlines.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance6.TextVAlignAsString = "Middle";
			this.grdHeadlines.DisplayLayout.Override.CellAppearance = appearance6;
			this.grdHeadlines.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.grdHeadlines.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.None;
			appearance8.TextVAlignAsString = "Middle";
			this.grdHeadlines.DisplayLayout.Override.EditCellAppearance = appearance8;
			appearance10.TextHAlignAsString = "Left";
			appearance10.TextVAlignAsString = "Middle";
			this.grdHeadlines.DisplayLayout.Override.HeaderAppearance = appearance10;
			this.grdHeadlines.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			this.grdHeadlines.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdHeadlines.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.ExtendedAutoDrag;
			this.grdHeadlines.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdHeadlines.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdHeadlines.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.grdHeadlines.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdHeadlines.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdHeadlines.FilterColumn = "Headline";
			this.grdHeadlines.Location = new System.Drawing.Point(0, 0);
			this.grdHeadlines.LockGridColumns = false;
			this.grdHeadlines.Name = "grdHeadlines";
			this.grdHeadlines.RowFilter = "";
			this.grdHeadlines.Size = new System.Drawing.Size(599, 164);
			this.grdHeadlines.TabIndex = 0;
			this.grdHeadlines.Text = "ntGrid21";
			this.grdHeadlines.WorkspaceOptions = null;
			this.grdHeadlines.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializedLayout);
			// 
			// pnlBrowser
			// 
			this.pnlBrowser.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.pnlBrowser.Controls.Add(this.lblLoading);
			this.pnlBrowser.Controls.Add(this.webBrowser);
			this.pnlBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pnlBrowser.Location = new System.Drawing.Point(0, 0);
            this.pnlBrowser.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.pnlBrowser.Name = "pnlBrowser";
			this.pnlBrowser.Size = new System.Drawing.Size(785, 269);
			this.pnlBrowser.TabIndex = 1;
			this.pnlBrowser.Visible = false;
			// 
			// lblLoading
			// 
			this.lblLoading.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lblLoading.Enabled = false;
			this.lblLoading.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.lblLoading.Location = new System.Drawing.Point(0, 0);
			this.lblLoading.Name = "lblLoading";
			this.lblLoading.Size = new System.Drawing.Size(781, 265);
			this.lblLoading.TabIndex = 4;
			this.lblLoading.Text = "Loading...";
			this.lblLoading.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.lblLoading.Visible = false;
			// 
			// webBrowser
			// 
			this.webBrowser.ContextMenuStrip = this.contextMenuStrip;
			this.webBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser.IsWebBrowserContextMenuEnabled = false;
			this.webBrowser.Location = new System.Drawing.Point(0, 0);
            this.webBrowser.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(781, 265);
			this.webBrowser.TabIndex = 0;
			this.webBrowser.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnBrowserLoading);
			this.webBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnBrowserLoaded);
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuShowNewsStory,
            this.backToolStripMenuItem,
            this.forwardToolStripMenuItem});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(205, 70);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuStripOpen);
			// 
			// mnuShowNewsStory
			// 
			this.mnuShowNewsStory.Checked = true;
			this.mnuShowNewsStory.CheckState = System.Windows.Forms.CheckState.Checked;
			this.mnuShowNewsStory.Name = "mnuShowNewsStory";
			this.mnuShowNewsStory.Size = new System.Drawing.Size(204, 22);
			this.mnuShowNewsStory.Text = "Show News Story";
			this.mnuShowNewsStory.Click += new System.EventHandler(this.OnShowNewsStory);
			// 
			// backToolStripMenuItem
			// 
			this.backToolStripMenuItem.Name = "backToolStripMenuItem";
			this.backToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
			this.backToolStripMenuItem.Text = "Back";
			this.backToolStripMenuItem.Click += new System.EventHandler(this.OnBackContextClick);
			// 
			// forwardToolStripMenuItem
			// 
			this.forwardToolStripMenuItem.Name = "forwardToolStripMenuItem";
			this.forwardToolStripMenuItem.Size = new System.Drawing.Size(204, 22);
			this.forwardToolStripMenuItem.Text = "Forward";
			this.forwardToolStripMenuItem.Click += new System.EventHandler(this.OnForwardContextClick);
			// 
			// txtNews
			// 
			this.txtNews.ContextMenuStrip = this.contextMenuStrip;
			this.txtNews.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtNews.Location = new System.Drawing.Point(0, 0);
            this.txtNews.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.txtNews.Name = "txtNews";
			this.txtNews.Size = new System.Drawing.Size(785, 269);
			this.txtNews.TabIndex = 0;
			this.txtNews.Text = "";
			this.txtNews.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.OnLinkClicked);
			// 
			// News
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(787, 449);
			this.ContextMenuStrip = this.contextMenuStrip;
			this.Controls.Add(this.splHorizontal);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
			this.Name = "News";
			this.Text = "News";
			this.Load += new System.EventHandler(this.OnLoad);
			this.splHorizontal.Panel1.ResumeLayout(false);
			this.splHorizontal.Panel2.ResumeLayout(false);
			this.splHorizontal.ResumeLayout(false);
			this.splVertical.Panel1.ResumeLayout(false);
			this.splVertical.Panel2.ResumeLayout(false);
			this.splVertical.ResumeLayout(false);
			this.pnlFilter.ResumeLayout(false);
			this.filterContextMenuStrip.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdHeadlines)).EndInit();
			this.pnlBrowser.ResumeLayout(false);
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		
		/// <summary>
		/// The four settings are read in order inside one try, so a missing or bad element ends
		/// reading silently and leaves the rest, filters included, at their defaults.
		/// </summary>
		public void Restore(XmlDocument document, XmlElement element)
		{
			try
			{
				linkButton.Color						= SerializableColor.FromString(element["LinkColor"].InnerText);
				splHorizontal.SplitterDistance			= Convert.ToInt32(element["HorizontalSplitterDistance"].InnerText);
				ShowStory								= Convert.ToBoolean(element["ShowStory"].InnerText);
				splVertical.SplitterDistance			= Convert.ToInt32(element["VerticalSplitterDistance"].InnerText);

				if (element["Filters"] != null)
					foreach (XmlNode o in element["Filters"])
						try
						{
							// Each filter has its own try, so one that fails to deserialize is
							// skipped and the others still load.
							Filter filter = (Filter)new Deserializer(document, new string[] { "Filters", o.Name, "Filter" }, typeof(Filter)) {Root = element}.Deserialize();
							
							// AlertsEnabled, not the element name, decides whether a filter goes
							// to the alert list or the filter combo.
							if (filter.AlertsEnabled) {
								cbxAlerts.Items.Add(filter);
								if (filter.Active) cbxAlerts.SetItemChecked(cbxAlerts.Items.Count - 1, true);
							}
							else {
								cbxFilters.Items.Add(filter);
								// Selecting the active combo filter fires OnSelectedFilterChanged
								// and builds newsRowFilter.
								if (filter.Active) cbxFilters.SelectedItem = cbxFilters.Items[cbxFilters.Items.Count - 1];
							}
						}
						catch {}
			}
			catch {}
		}
		
		/// <summary>
		/// Creates any missing child element first, so the writes below never meet a null element.
		/// </summary>
		public void Save(XmlDocument document, XmlElement element)
		{
			if (element["HorizontalSplitterDistance"]	== null)
				element.AppendChild(document.CreateElement("HorizontalSplitterDistance"));
			if (element["LinkColor"]					== null)
				element.AppendChild(document.CreateElement("LinkColor"));
			if (element["ShowStory"]					== null)
				element.AppendChild(document.CreateElement("ShowStory"));
			if (element["VerticalSplitterDistance"]		== null)
				element.AppendChild(document.CreateElement("VerticalSplitterDistance"));

			element["HorizontalSplitterDistance"].InnerText	= splHorizontal.SplitterDistance.ToString();
			element["LinkColor"].InnerText					= SerializableColor.ToString(linkButton.Color);
			element["ShowStory"].InnerText					= ShowStory.ToString();
			element["VerticalSplitterDistance"].InnerText	= splVertical.SplitterDistance.ToString();

			// The filters and alerts configuration
			if (element["Filters"] != null)
				element.RemoveChild(element["Filters"]);
			element.AppendChild(document.CreateElement("Filters"));

			// The counter runs across both lists, so two filters and one alert are written as
			// Filter0, Filter1 and Filter2.
			int count = 0;
			for (int i = 0; i < cbxFilters.Items.Count; i++)
			{
				element["Filters"].AppendChild(document.CreateElement("Filter" + count));
				new Serializer(document, new string[] { "Filters", "Filter" + count, "Filter" }, cbxFilters.Items[i]) {Root = element}.Serialize();
				count++;
			}
			for (int i = 0; i < cbxAlerts.Items.Count; i++)
			{
				element["Filters"].AppendChild(document.CreateElement("Filter" + count));
				new Serializer(document, new string[] { "Filters", "Filter" + count, "Filter" }, cbxAlerts.Items[i]) { Root = element}.Serialize();
				count++;
			}
		}

		#region Properties
		/// <summary>
		/// Keeps the three "Show News Story" menu checks and the story pane in step; setting the
		/// current value does nothing.
		/// </summary>
		public bool ShowStory
		{
			get { return showStory; }
			set
			{
				if (showStory == value)
					return;
				
				mnuFilterShowNewsStory.Checked = mnuShowNewsStory.Checked = showStory = value;
				if (newsStoryMenuItem != null)
					newsStoryMenuItem.Checked = value;
				
				// Hiding collapses the story pane; showing it puts the splitter at a third of the
				// height, so 449 pixels gives 149.
				splHorizontal.Panel2Collapsed = !ShowStory;
				if (ShowStory)
					splHorizontal.SplitterDistance = splHorizontal.Height / 3;
			}
		}
		#endregion
		
		#region IWorkspacePersistance
		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
		#endregion

		#region IInstrumentProvider
		/// <summary>
		/// Every filter and alert with linking enabled takes the new instrument's master name as
		/// both its name and its keyword.
		/// </summary>
		public Instrument Instrument
		{
			get { return instrument; }
			set
			{
				instrument = value;
				
				ArrayList tempItems = new ArrayList();
				foreach (Filter filter in cbxFilters.Items)
				{
					if (!filter.LinkingEnabled)
						continue;
					
					filter.Name = filter.Keyword = instrument.MasterInstrument.Name;
					
					tempItems.Add(filter);
				}
				
				// Re-fill the box to refresh sorting
				Filter selectedFilter = (Filter)cbxFilters.SelectedItem;
				foreach (Filter filter in tempItems)
				{
					cbxFilters.Items.Remove(filter);
					cbxFilters.Items.Add(filter);
				}
				cbxFilters.SelectedItem = selectedFilter;
				
				if (selectedFilter != null && selectedFilter.Name != Filter.All)
					newsRowFilter = new RowFilter(this, selectedFilter);
				else newsRowFilter = null;
				
				tempItems.Clear();
				
				// Do the same for alerts
				foreach (Filter filter in cbxAlerts.Items)
				{
					if (!filter.LinkingEnabled)
						continue;
					
					filter.Name = filter.Keyword = instrument.MasterInstrument.Name;
					
					tempItems.Add(filter);
				}
				
				// Check states are captured first because removing and re-adding an alert drops
				// its check; they are then restored by each filter's new index.
				ArrayList checkedItems = new ArrayList();
				foreach (Filter filter in cbxAlerts.CheckedItems) {
					checkedItems.Add(filter);
				}
				
				// Re-fill the box to refresh sorting
				selectedFilter	= (Filter)cbxAlerts.SelectedItem;
				foreach (Filter filter in tempItems)
				{
					cbxAlerts.Items.Remove(filter);
					cbxAlerts.Items.Add(filter);
				}
				cbxAlerts.SelectedItem = selectedFilter;
				
				foreach (Filter filter in checkedItems) {
					cbxAlerts.SetItemChecked(cbxAlerts.Items.IndexOf(filter), true);
				}
			}
		}
		#endregion
		
		#region Miscellaneous
		/// <summary>
		/// Time shows in the "G" general date-and-time format and ID is hidden; the ratios follow
		/// column order, weighting Headline 3 against 1 for each other column.
		/// </summary>
		private void OnAfterInitializedLayout(object sender, EventArgs e)
		{
			this.grdHeadlines.DisplayLayout.Bands[0].Columns["Time"].Format = "G";
			this.grdHeadlines.DisplayLayout.Bands[0].Columns["ID"].Hidden = true;
            
			grdHeadlines.ColumnRatios.Clear();
			grdHeadlines.ColumnRatios.Add(3d);
			grdHeadlines.ColumnRatios.Add(1d);
			grdHeadlines.ColumnRatios.Add(1d);		
			grdHeadlines.ColumnRatios.Add(1d);
			
            grdHeadlines.DisplayLayout.Override.CellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
			grdHeadlines.DisplayLayout.Override.EditCellAppearance.TextHAlign = Infragistics.Win.HAlign.Center;
		}
		#endregion
	}
}

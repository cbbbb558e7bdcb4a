/*
 * Loads a Filter's values into the controls through the Filter setter, lets the user edit them,
 * and on OK writes them back into that same Filter object, so the caller's instance changes in
 * place. The provider and priority lists are filled from their enums before the first Filter is
 * loaded. The two color buttons share one back color and one fore color, which together preview
 * the alert.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.News;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Edits a news filter or, unless FilterOnly, a news alert: its name, keyword expression
	/// ("gold or silver and futures"), linking to the instrument, the news providers it takes
	/// and, for an alert, its priority, colors and sound. OK writes the values to Filter.
	/// </summary>
	public class FilterForm : Form
	{
		private System.ComponentModel.Container	components		= null;
		private Button							btnBackColor;
		private Button							btnCancel;
		private Button							btnForeColor;
		private Button							btnOk;
		private Button							btnSound;
		private CheckBox						cbxAnyProvider;
		private CheckBox						cbxLinking;
		private ComboBox						cboPriority;
		private CheckedListBox					clbProviders;
		/// <summary>
		/// The constructor loads this default filter, so the controls start from its values when no
		/// filter is set.
		/// </summary>
		private Filter							filter			= new Filter();
		private bool							filterOnly;
		private GroupBox						grpAlert;
		private Label							lblKeyword;
		private Label							lblName;
		private Label							lblPriority;
		private Label							lblSound;
		private TextBox							txtKeyword;
		private TextBox							txtName;
		private TextBox							txtSound;

		public FilterForm()
		{
			InitializeComponent();
			// The lists must hold every enum value before the Filter setter runs, or its checks
			// and its SelectedItem would find nothing to select.
			foreach (NewsProvider provider in Enum.GetValues(typeof(NewsProvider)))
				clbProviders.Items.Add(provider);
			foreach (Priority priority in Enum.GetValues(typeof(Priority)))
				cboPriority.Items.Add(priority);
			Filter = filter;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblName		= new Label();
			this.txtName		= new TextBox();
			this.lblKeyword		= new Label();
			this.txtKeyword		= new TextBox();
			this.cbxLinking		= new CheckBox();
			this.cbxAnyProvider	= new CheckBox();
			this.clbProviders	= new CheckedListBox();
			this.grpAlert		= new GroupBox();
			this.lblPriority	= new Label();
			this.cboPriority	= new ComboBox();
			this.btnBackColor	= new Button();
			this.btnForeColor	= new Button();
			this.lblSound		= new Label();
			this.txtSound		= new TextBox();
			this.btnSound		= new Button();
			this.btnOk			= new Button();
			this.btnCancel		= new Button();
			this.grpAlert.SuspendLayout();
			this.SuspendLayout();

			this.lblName.Location		= new Point(12, 15);
			this.lblName.Size			= new Size(80, 20);
			this.lblName.Text			= "Name:";
			this.txtName.Location		= new Point(96, 12);
			this.txtName.Size			= new Size(220, 22);
			this.txtName.TabIndex		= 0;

			this.lblKeyword.Location	= new Point(12, 43);
			this.lblKeyword.Size		= new Size(80, 20);
			this.lblKeyword.Text		= "Keyword:";
			this.txtKeyword.Location	= new Point(96, 40);
			this.txtKeyword.Size		= new Size(220, 22);
			this.txtKeyword.TabIndex	= 1;

			this.cbxLinking.Location	= new Point(96, 68);
			this.cbxLinking.Size		= new Size(220, 20);
			this.cbxLinking.TabIndex	= 2;
			this.cbxLinking.Text		= "Link to the window's instrument";

			this.cbxAnyProvider.Location	= new Point(12, 94);
			this.cbxAnyProvider.Size		= new Size(200, 20);
			this.cbxAnyProvider.TabIndex	= 3;
			this.cbxAnyProvider.Text		= "Any news provider";
			this.cbxAnyProvider.CheckedChanged += new EventHandler(OnAnyProviderChanged);

			this.clbProviders.CheckOnClick	= true;
			this.clbProviders.Location		= new Point(12, 118);
			this.clbProviders.Size			= new Size(304, 100);
			this.clbProviders.TabIndex		= 4;

			this.lblPriority.Location	= new Point(8, 22);
			this.lblPriority.Size		= new Size(76, 20);
			this.lblPriority.Text		= "Priority:";
			this.cboPriority.DropDownStyle	= ComboBoxStyle.DropDownList;
			this.cboPriority.Location	= new Point(84, 19);
			this.cboPriority.Size		= new Size(96, 22);
			this.cboPriority.TabIndex	= 0;
			this.btnBackColor.Location	= new Point(8, 48);
			this.btnBackColor.Size		= new Size(140, 24);
			this.btnBackColor.TabIndex	= 1;
			this.btnBackColor.Text		= "Back color...";
			this.btnBackColor.Click		+= new EventHandler(OnColorClick);
			this.btnForeColor.Location	= new Point(156, 48);
			this.btnForeColor.Size		= new Size(140, 24);
			this.btnForeColor.TabIndex	= 2;
			this.btnForeColor.Text		= "Fore color...";
			this.btnForeColor.Click		+= new EventHandler(OnColorClick);
			this.lblSound.Location		= new Point(8, 81);
			this.lblSound.Size			= new Size(76, 20);
			this.lblSound.Text			= "Sound:";
			this.txtSound.Location		= new Point(84, 78);
			this.txtSound.Size			= new Size(180, 22);
			this.txtSound.TabIndex		= 3;
			this.btnSound.Location		= new Point(268, 77);
			this.btnSound.Size			= new Size(28, 24);
			this.btnSound.TabIndex		= 4;
			this.btnSound.Text			= "...";
			this.btnSound.Click			+= new EventHandler(OnSoundClick);
			this.grpAlert.Controls.Add(this.lblPriority);
			this.grpAlert.Controls.Add(this.cboPriority);
			this.grpAlert.Controls.Add(this.btnBackColor);
			this.grpAlert.Controls.Add(this.btnForeColor);
			this.grpAlert.Controls.Add(this.lblSound);
			this.grpAlert.Controls.Add(this.txtSound);
			this.grpAlert.Controls.Add(this.btnSound);
			this.grpAlert.Location		= new Point(12, 226);
			this.grpAlert.Size			= new Size(304, 110);
			this.grpAlert.TabIndex		= 5;
			this.grpAlert.Text			= "Alert";

			this.btnOk.Location			= new Point(160, 346);
			this.btnOk.Size				= new Size(75, 24);
			this.btnOk.TabIndex			= 6;
			this.btnOk.Text				= "OK";
			this.btnOk.Click			+= new EventHandler(OnOkClick);
			this.btnCancel.DialogResult	= DialogResult.Cancel;
			this.btnCancel.Location		= new Point(241, 346);
			this.btnCancel.Size			= new Size(75, 24);
			this.btnCancel.TabIndex		= 7;
			this.btnCancel.Text			= "Cancel";

			this.AcceptButton		= this.btnOk;
			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(328, 380);
			this.Controls.AddRange(new Control[] { lblName, txtName, lblKeyword, txtKeyword, cbxLinking, cbxAnyProvider, clbProviders, grpAlert, btnOk, btnCancel });
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "FilterForm";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Filter";
			this.grpAlert.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The filter edited; set before ShowDialog to edit an existing one, read after OK.
		/// </summary>
		public Filter Filter
		{
			get { return filter; }
			set
			{
				filter						= value;
				txtName.Text				= filter.Name;
				txtKeyword.Text				= filter.Keyword;
				cbxLinking.Checked			= filter.LinkingEnabled;
				cbxAnyProvider.Checked		= filter.AnyProvider;
				// An item is checked when its provider is in NewsProviders, which must not be null
				// for Array.IndexOf.
				for (int i = 0; i < clbProviders.Items.Count; i++)
					clbProviders.SetItemChecked(i, Array.IndexOf(filter.NewsProviders, (NewsProvider) clbProviders.Items[i]) >= 0);
				// Set here as well because setting Checked to the value it already has raises no
				// CheckedChanged.
				clbProviders.Enabled		= !filter.AnyProvider;
				cboPriority.SelectedItem	= filter.AlertPriority;
				// Both buttons take the alert's back and fore colors together, as a preview of how
				// the alert looks.
				btnBackColor.BackColor		= btnForeColor.BackColor = filter.AlertBackColor;
				btnBackColor.ForeColor		= btnForeColor.ForeColor = filter.AlertForeColor;
				txtSound.Text				= filter.SoundLocation;
			}
		}

		/// <summary>
		/// True to edit a filter only; false to edit an alert, with the alert's settings.
		/// </summary>
		public bool FilterOnly
		{
			get { return filterOnly; }
			set
			{
				filterOnly			= value;
				// The alert group is disabled rather than hidden; on OK the filter's alert
				// settings are then left as they were.
				grpAlert.Enabled	= !filterOnly;
				Text				= filterOnly ? "Filter" : "Alert";
			}
		}

		private void OnAnyProviderChanged(object sender, EventArgs e)
		{
			clbProviders.Enabled = !cbxAnyProvider.Checked;
		}

		private void OnColorClick(object sender, EventArgs e)
		{
			using (ColorDialog dialog = new ColorDialog())
			{
				// The back button edits the shared back color and the fore button the shared fore
				// color; a cancelled dialog changes nothing.
				dialog.Color = sender == btnBackColor ? btnBackColor.BackColor : btnForeColor.ForeColor;
				if (dialog.ShowDialog(this) != DialogResult.OK)
					return;
				if (sender == btnBackColor)
					btnBackColor.BackColor = btnForeColor.BackColor = dialog.Color;
				else
					btnBackColor.ForeColor = btnForeColor.ForeColor = dialog.Color;
			}
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// A blank or all-space name keeps the dialog open, since btnOk has no DialogResult of
			// its own.
			if (txtName.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "You must enter a name.", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				txtName.Focus();
				return;
			}

			ArrayList providers = new ArrayList();
			// Checked providers are kept even when Any news provider is ticked; that only disables
			// the list and does not clear it.
			foreach (NewsProvider provider in clbProviders.CheckedItems)
				providers.Add(provider);

			filter.Name				= txtName.Text.Trim();
			filter.Keyword			= txtKeyword.Text.Trim();
			filter.LinkingEnabled	= cbxLinking.Checked;
			filter.AnyProvider		= cbxAnyProvider.Checked;
			filter.NewsProviders	= (NewsProvider[]) providers.ToArray(typeof(NewsProvider));
			filter.AlertsEnabled	= !filterOnly;
			if (!filterOnly)
			{
				filter.AlertPriority	= (Priority) cboPriority.SelectedItem;
				filter.AlertBackColor	= btnBackColor.BackColor;
				// Both buttons carry the same fore color, so btnBackColor's equals the one picked
				// through btnForeColor.
				filter.AlertForeColor	= btnBackColor.ForeColor;
				filter.SoundLocation	= txtSound.Text.Trim();
			}
			DialogResult = DialogResult.OK;
		}

		private void OnSoundClick(object sender, EventArgs e)
		{
			// The editor is called without a context or a service provider; its result, cast to
			// string, replaces the text.
			object file = new SoundLocationEditor().EditValue(null, null, txtSound.Text);
			txtSound.Text = (string) file;
		}
	}
}

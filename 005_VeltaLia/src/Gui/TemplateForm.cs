/*
 * A small name dialog that reads or writes a template for whichever owner was set before it
 * opened, checked in the order BoardControl, WorkObject, Strategy. OnLoad fills the name box with
 * the names that owner already has. OnOkClick checks the typed name, then stores or restores the
 * template, and only then sets DialogResult to OK. For a board control the DropDownStyle of
 * cboName, set from outside, decides between loading and saving; the other two owners always save.
 * Fibonacci templates live in the shared Globals.UIFile document, which is written out whole to
 * UI.xml on each save.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Strategy;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Loads or saves a template by name, for the one owner set before ShowDialog:
	/// - BoardControl: a Market Analyzer template file in templates\MarketAnalyzer (a DropDownList
	///   name box means load, an editable one save);
	/// - WorkObject: a drawing tool's Fibonacci levels (BaseSettings) under Fibonacci in UI.xml;
	/// - Strategy: an ATM strategy kept as a template of Category in the database.
	/// </summary>
	public class TemplateForm : Form
	{
		private System.ComponentModel.Container			components		= null;
		/// <summary>
		/// Text put into the Settings element of a Fibonacci template on OK; empty unless the
		/// caller sets BaseSettings.
		/// </summary>
		private string									baseSettings	= string.Empty;
		private MarketAnalyzer.UI.MarketAnalyzerControl	boardControl;
		private Button									btnCancel;
		private Button									btnOk;
		private Category								category		= Category.Template;
		internal ComboBox								cboName;
		private Type									fibClassType;
		private Label									lblName;
		private AtmStrategy								strategy;
		private Chart.FibonacciRetracements				workObject;

		public TemplateForm()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblName	= new Label();
			this.cboName	= new ComboBox();
			this.btnOk		= new Button();
			this.btnCancel	= new Button();
			this.SuspendLayout();

			this.lblName.Location		= new Point(8, 11);
			this.lblName.Size			= new Size(48, 20);
			this.lblName.Text			= "Name:";
			this.cboName.Location		= new Point(60, 8);
			this.cboName.Size			= new Size(180, 22);
			this.cboName.Sorted			= true;
			this.cboName.TabIndex		= 0;
			this.btnOk.Location			= new Point(84, 40);
			this.btnOk.Size				= new Size(75, 24);
			this.btnOk.TabIndex			= 1;
			this.btnOk.Text				= "OK";
			this.btnOk.Click			+= new EventHandler(OnOkClick);
			this.btnCancel.DialogResult	= DialogResult.Cancel;
			this.btnCancel.Location		= new Point(165, 40);
			this.btnCancel.Size			= new Size(75, 24);
			this.btnCancel.TabIndex		= 2;
			this.btnCancel.Text			= "Cancel";

			this.AcceptButton		= this.btnOk;
			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(248, 72);
			this.Controls.Add(this.lblName);
			this.Controls.Add(this.cboName);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "TemplateForm";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Template";
			this.ResumeLayout(false);
		}

		#region Properties
		/// <summary>
		/// The Fibonacci levels to save, in the drawing tool's settings text.
		/// </summary>
		public string BaseSettings
		{
			get { return baseSettings; }
			set { baseSettings = value; }
		}

		public MarketAnalyzer.UI.MarketAnalyzerControl BoardControl
		{
			get { return boardControl; }
			set { boardControl = value; }
		}

		/// <summary>
		/// The category an ATM strategy template is kept under.
		/// </summary>
		public Category Category
		{
			get { return category; }
			set { category = value; }
		}

		public Type FibClassType
		{
			get { return fibClassType; }
			set { fibClassType = value; }
		}

		/// <summary>
		/// The name offered first.
		/// </summary>
		public string SettingsName
		{
			get { return cboName.Text; }
			set { cboName.Text = value; }
		}

		public AtmStrategy Strategy
		{
			get { return strategy; }
			set { strategy = value; }
		}

		public Chart.FibonacciRetracements WorkObject
		{
			get { return workObject; }
			set { workObject = value; }
		}
		#endregion

		private static string MarketAnalyzerFolder
		{
			get { return Cbi.Core.UserDataDir + "templates\\MarketAnalyzer\\"; }
		}

		private static XmlElement FibonacciTemplates
		{
			get
			{
				// The Fibonacci element is added to the in-memory document on first use; it
				// reaches disk only when OnOkClick saves UI.xml.
				XmlElement root = Globals.UIFile[Cbi.Globals.ProductName];
				if (root["Fibonacci"] == null)
					root.AppendChild(Globals.UIFile.CreateElement("Fibonacci"));
				return root["Fibonacci"];
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Keeps the name set through SettingsName so it can be put back into an editable box
			// once the list is filled.
			string name = cboName.Text;
			// A board control with no template folder yet fails this test, so the Fibonacci and
			// strategy branches are tried next; with neither of those set, the list stays empty.
			if (boardControl != null && Directory.Exists(MarketAnalyzerFolder))
			{
				foreach (string file in Directory.GetFiles(MarketAnalyzerFolder, "*.xml"))
					cboName.Items.Add(Path.GetFileNameWithoutExtension(file));
			}
			else if (workObject != null)
			{
				foreach (XmlNode node in FibonacciTemplates.ChildNodes)
					if (node["Title"] != null)
						cboName.Items.Add(node["Title"].InnerText);
			}
			else if (strategy != null)
			{
				// Rows may repeat a name within a category; each name is listed only once.
				Wilson.ORMapper.SelectProcedure selectProcedure = new Wilson.ORMapper.SelectProcedure(typeof(StrategyData), "select * from nt_strategy where category = @category");
				selectProcedure.AddParameter("@category", (int) category);
				lock (Db.Globals.Engine)
					foreach (StrategyData strategyData in (ICollection) Db.Globals.Engine.GetObjectSet(selectProcedure))
						if (!cboName.Items.Contains(strategyData.Name))
							cboName.Items.Add(strategyData.Name);
			}

			// A load list starts on the first name in sorted order; with no templates nothing is
			// selected, and OK then reports a missing name.
			if (cboName.DropDownStyle == ComboBoxStyle.DropDownList)
			{
				if (cboName.Items.Count > 0)
					cboName.SelectedIndex = 0;
			}
			else
				cboName.Text = name;
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			string name = cboName.Text.Trim();
			// Blank names and characters not allowed in file names are refused for every owner,
			// not only for the file-based board templates.
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				MessageBox.Show(this, "You must enter a valid template name.", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (boardControl != null)
			{
				XmlDocument document = new XmlDocument();
				if (cboName.DropDownStyle == ComboBoxStyle.DropDownList)
				{
					// Loading reads the file and hands the board its root element, which is named
					// after the product.
					document.Load(MarketAnalyzerFolder + name + ".xml");
					boardControl.RestoreFromXml(document, document[Cbi.Globals.ProductName], true);
				}
				else
				{
					// A saved file has a product-named root with a Version child holding the Cbi
					// assembly's version, and the board writes its own content under the same
					// root; a file of the same name is overwritten.
					document.AppendChild(document.CreateElement(Cbi.Globals.ProductName));
					document[Cbi.Globals.ProductName].AppendChild(document.CreateElement("Version"));
					document[Cbi.Globals.ProductName]["Version"].InnerText = typeof(Cbi.Connection).Assembly.GetName().Version.ToString();
					boardControl.SaveToXml(document, document[Cbi.Globals.ProductName], true);
					Directory.CreateDirectory(MarketAnalyzerFolder);
					document.Save(MarketAnalyzerFolder + name + ".xml");
				}
			}
			else if (workObject != null)
			{
				if (name == "Default" || name == "Custom")
				{
					MessageBox.Show(this, "'" + name + "' can't be used as a template name.", "Invalid Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}

				XmlElement	templates	= FibonacciTemplates;
				XmlNode		template	= null;
				// An existing template with this title has its Settings replaced, and with several
				// matches the last one wins; otherwise a new Template with a Title and an empty
				// Settings is appended.
				foreach (XmlNode node in templates.ChildNodes)
					if (node["Title"] != null && node["Title"].InnerText == name)
						template = node;
				if (template == null)
				{
					template = templates.AppendChild(Globals.UIFile.CreateElement("Template"));
					template.AppendChild(Globals.UIFile.CreateElement("Title")).InnerText = name;
					template.AppendChild(Globals.UIFile.CreateElement("Settings"));
				}
				template["Settings"].InnerText	= baseSettings;
				workObject.currentSettings		= name;
				Globals.UIFile.Save(Cbi.Core.UserDataDir + "UI.xml");
			}
			else if (strategy != null)
			{
				strategy.Name		= name;
				strategy.Category	= category;
				strategy.Account	= null;	// a template belongs to no account
				// written before the lists of templates hear of it
				Db.Globals.NewJob(new Db.StrategyUpdateJob(strategy), true);
				StrategyBase.OnStatusChanged(strategy, strategy, StatusChange.InsertedAtmTemplate);
			}

			// Reached only after the save or load succeeded; every refusal above returns with the
			// dialog still open.
			DialogResult = DialogResult.OK;
		}
	}
}

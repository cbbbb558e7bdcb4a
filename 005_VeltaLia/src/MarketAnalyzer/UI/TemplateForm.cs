/*
 * Loads or saves a named analyzer template as an XML file in the user's MarketAnalyzer templates
 * folder. The constructor fills the name box with the existing file names. The caller sets
 * BoardControl and, for loading, switches cboName to DropDownList. That style is the only thing
 * OnOk uses to choose between reading the chosen file into the control and writing the control out
 * under the typed name.
 */
#region Using declarations
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.MarketAnalyzer.UI
{
	/// <summary>
	/// Loads a Market Analyzer template (its columns and settings) from the templates folder, or
	/// saves the analyzer as one. The name list is a drop-down list when loading.
	/// </summary>
	internal class TemplateForm : Form
	{
		private MarketAnalyzerControl	boardControl;
		private Button					btnCancel;
		private Button					btnOk;
		internal ComboBox				cboName;
		private Label					lblName;

		public TemplateForm()
		{
			btnCancel	= new Button();
			btnOk		= new Button();
			cboName		= new ComboBox();
			lblName		= new Label();
			SuspendLayout();
			lblName.Location		= new Point(8, 12);
			lblName.Size			= new Size(44, 20);
			lblName.Text			= "Name";
			cboName.Location		= new Point(56, 8);
			cboName.Name			= "cboName";
			cboName.Size			= new Size(200, 21);
			btnOk.Location			= new Point(100, 40);
			btnOk.Text				= "OK";
			btnOk.Click				+= new EventHandler(OnOk);
			btnCancel.DialogResult	= DialogResult.Cancel;
			btnCancel.Location		= new Point(180, 40);
			btnCancel.Text			= "Cancel";
			AcceptButton			= btnOk;
			CancelButton			= btnCancel;
			ClientSize				= new Size(264, 72);
			Controls.AddRange(new Control[] { lblName, cboName, btnOk, btnCancel });
			FormBorderStyle			= FormBorderStyle.FixedDialog;
			MaximizeBox				= false;
			MinimizeBox				= false;
			Name					= "TemplateForm";
			ShowInTaskbar			= false;
			StartPosition			= FormStartPosition.CenterParent;
			ResumeLayout(false);

			// Names are file names without the .xml extension. A missing folder just gives an
			// empty list.
			if (Directory.Exists(Folder))
				foreach (string file in Directory.GetFiles(Folder, "*.xml"))
					cboName.Items.Add(Path.GetFileNameWithoutExtension(file));
			if (cboName.Items.Count > 0)
				cboName.SelectedIndex = 0;
		}

		internal MarketAnalyzerControl BoardControl
		{
			get { return boardControl; }
			set { boardControl = value; }
		}

		private static string Folder
		{
			get { return Core.UserDataDir + "templates\\MarketAnalyzer\\"; }
		}

		private void OnOk(object sender, EventArgs e)
		{
			string name = cboName.Text.Trim();
			// The name becomes the file name, so empty names and names containing characters
			// forbidden in file names, such as a backslash, are refused. The dialog stays open.
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				MessageBox.Show(this, "Please enter a valid template name.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			XmlDocument document = new XmlDocument();
			try
			{
				if (cboName.DropDownStyle == ComboBoxStyle.DropDownList)
				{
					document.Load(Folder + name + ".xml");
					boardControl.RestoreFromXml(document, document[Cbi.Globals.ProductName], true);
				}
				else
				{
					document.AppendChild(document.CreateElement(Cbi.Globals.ProductName));
					// The file's root is the product-named element. It holds a Version child with
					// the assembly version of Connection, followed by whatever SaveToXml writes.
					// Loading reads that same root element back.
					document[Cbi.Globals.ProductName].AppendChild(document.CreateElement("Version"));
					document[Cbi.Globals.ProductName]["Version"].InnerText = typeof(Connection).Assembly.GetName().Version.ToString();
					boardControl.SaveToXml(document, document[Cbi.Globals.ProductName], true);
					// Creates the folder on the first save and does nothing if it already exists.
					// XmlDocument.Save overwrites an existing template of the same name.
					Directory.CreateDirectory(Folder);
					document.Save(Folder + name + ".xml");
				}
			}
			catch (Exception exp)
			{
				// Any load or save failure is shown and the dialog stays open. OK has no
				// DialogResult of its own, so the dialog only closes with OK after a success.
				MessageBox.Show(this, "Template '" + name + "' failed: " + exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Loads a chart template onto the chart, or saves the chart's settings as a template, by
	/// name; templates are the files in the user folder's templates\Chart.
	/// </summary>
	public class ChartTemplateForm : Form
	{
		internal ComboBox		cboName;
		private Button			btnOk;
		private Button			btnCancel;
		private ChartControl	chartControl;
		private bool			load;

		public ChartTemplateForm(bool load)
		{
			this.load	= load;
			Label label	= new Label();
			cboName		= new ComboBox();
			btnOk		= new Button();
			btnCancel	= new Button();
			SuspendLayout();

			label.Text			= "Name";
			label.Location		= new Point(8, 11);
			label.Size			= new Size(48, 20);
			cboName.Location	= new Point(60, 8);
			cboName.Size		= new Size(230, 21);
			btnOk.Text			= load ? "Load" : "Save";
			btnOk.Location		= new Point(134, 40);
			btnOk.Click			+= new EventHandler(OnOk);
			btnCancel.Text		= "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location	= new Point(215, 40);
			Controls.AddRange(new Control[] { label, cboName, btnOk, btnCancel });

			AcceptButton		= btnOk;
			CancelButton		= btnCancel;
			ClientSize			= new Size(298, 72);
			FormBorderStyle		= FormBorderStyle.FixedDialog;
			MaximizeBox			= false;
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= load ? "Load Chart Template" : "Save Chart Template";
			ResumeLayout(false);

			if (Directory.Exists(Folder))
				foreach (string file in Directory.GetFiles(Folder, "*.xml"))
					cboName.Items.Add(Path.GetFileNameWithoutExtension(file));
			if (cboName.Items.Count > 0)
				cboName.SelectedIndex = 0;
		}

		internal ChartControl ChartControl
		{
			get { return chartControl; }
			set { chartControl = value; }
		}

		private static string Folder
		{
			get { return Core.UserDataDir + "templates\\Chart\\"; }
		}

		private void OnOk(object sender, EventArgs e)
		{
			string name = cboName.Text.Trim();
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				MessageBox.Show("Please enter a valid template name.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			if (load)
			{
				// Under Mono this modal dialog disables the chart's window meanwhile, and the chart
				// keeps the state it finds while it applies the template and puts it back after:
				// the window reads enabled while the template is applied.
				Form chartForm = chartControl.FindForm();
				bool enabled = chartForm.Enabled;
				chartForm.Enabled = true;
				chartControl.ApplyChartTemplate(name, false);
				chartForm.Enabled = enabled;
			}
			else
			{
				if (chartControl.BarsArray.Length == 0)
				{
					MessageBox.Show("A chart without data series can't be saved as a template.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}
				if (File.Exists(Folder + name + ".xml")
					&& MessageBox.Show("Template '" + name + "' exists. Overwrite it?", Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
					return;

				// the same layout as the chart's "Save As Default"
				XmlDocument doc = new XmlDocument();
				doc.AppendChild(doc.CreateElement(Cbi.Globals.ProductName));
				doc[Cbi.Globals.ProductName].AppendChild(doc.CreateElement("Version"));
				doc[Cbi.Globals.ProductName]["Version"].InnerText = typeof(Connection).Assembly.GetName().Version.ToString();
				chartControl.SaveToXml(doc, doc[Cbi.Globals.ProductName], new string[0], true);
				chartControl.SaveBarsDataToXml(doc, doc[Cbi.Globals.ProductName], true);
				Directory.CreateDirectory(Folder);
				doc.Save(Folder + name + ".xml");
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

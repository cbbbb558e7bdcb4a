/*
 * Opens the Market Analyzer window as a form filled by one MarketAnalyzerControl. The constructor
 * either restores the default template from the user's templates folder or, when there is none,
 * seeds the grid with an instrument column. The form gets its workspace identity on first load.
 * Restore and Save carry the control's rows, columns and the link colour through the workspace
 * XML.
 */
#region Using declarations
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Chart;
using VeltaLia.MarketAnalyzer.UI;
#endregion

namespace VeltaLia.MarketAnalyzer
{
	/// <summary>
	/// The Market Analyzer window: hosts the market analyzer control, starts from the default
	/// template and keeps its rows and columns in the workspace.
	/// </summary>
	public class MarketAnalyzer : Form, IWorkspacePersistance, IInstrumentProvider
	{
		internal LinkButton					linkButton;
		internal MarketAnalyzerControl		marketAnalyzerControl;
		private WorkspaceOptions			workspaceOptions;

		public MarketAnalyzer()
		{
			InitializeComponent();

			// Stops right after layout when the executable path contains devenv.exe, so no link
			// button, load handler or template reading is set up in that case.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			linkButton = new LinkButton(this);
			Load += new EventHandler(OnLoad);

			string defaultTemplate = Core.UserDataDir + "templates\\MarketAnalyzer\\Default.xml";
			if (File.Exists(defaultTemplate))
			{
				try
				{
					XmlDocument document = new XmlDocument();
					document.Load(defaultTemplate);
					// Loads with the last flag true, as the template dialog does, while workspace
					// Restore passes false. A template that fails to load is only logged, and the
					// window still opens.
					marketAnalyzerControl.RestoreFromXml(document, document[Cbi.Globals.ProductName], true);
				}
				catch (Exception exp)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs("Failed to load Market Analyzer default template: " + exp.Message, LogLevel.Error));
				}
			}
			else
			{
				// without a template a new analyzer starts with the instrument column, on which its rows and labels are keyed
				Type instrumentColumn = Cbi.Globals.Assemblies.GetType("VeltaLia.MarketAnalyzer.Instrument");
				if (instrumentColumn != null)
				{
					ColumnBase column	= (ColumnBase) instrumentColumn.Assembly.CreateInstance(instrumentColumn.FullName);
					column.BoardControl	= marketAnalyzerControl;
					marketAnalyzerControl.ColumnBaseCollection.Add(column);
				}
				// InitGrid runs even when the Instrument type is not found, which gives a grid
				// with no columns.
				marketAnalyzerControl.InitGrid();
			}
		}

		private void InitializeComponent()
		{
			marketAnalyzerControl		= new MarketAnalyzerControl();
			SuspendLayout();
			marketAnalyzerControl.Dock	= DockStyle.Fill;
			marketAnalyzerControl.Name	= "marketAnalyzerControl";
			ClientSize					= new System.Drawing.Size(640, 300);
			Controls.Add(marketAnalyzerControl);
			Name						= "MarketAnalyzer";
			StartPosition				= FormStartPosition.WindowsDefaultLocation;
			Text						= "Market Analyzer";
			ResumeLayout(false);
		}

		/// <summary>
		/// Instrument of the selected row.
		/// </summary>
		public Instrument Instrument
		{
			get { return marketAnalyzerControl.Instrument; }
			set { }
		}

		private void OnLoad(object sender, EventArgs e)
		{
			// Keeps any options a workspace restore already set. Only a new window gets a fresh
			// id, made unique by a GUID in N format (32 hex digits, no dashes).
			if (workspaceOptions == null)
				workspaceOptions = new WorkspaceOptions("MarketAnalyzer-" + Guid.NewGuid().ToString("N"), this);
		}

		public void Restore(XmlDocument document, XmlElement element)
		{
			marketAnalyzerControl.RestoreFromXml(document, element, false);
			if (element["LinkColor"] != null)
				linkButton.Color = Gui.Design.SerializableColor.FromString(element["LinkColor"].InnerText);
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			marketAnalyzerControl.SaveToXml(document, element, false);
			// Creates the LinkColor element on the first save so the next line can fill it.
			// Restore skips the colour when the element is absent.
			if (element["LinkColor"] == null)
				element.AppendChild(document.CreateElement("LinkColor"));
			element["LinkColor"].InnerText = Gui.Design.SerializableColor.ToString(linkButton.Color);
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
	}
}

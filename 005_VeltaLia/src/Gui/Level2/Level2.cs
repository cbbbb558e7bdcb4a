/*
 * The Level II window: it fills itself with a Level2Control and passes Instrument through to it.
 * Workspace saving writes the control's XML plus the link button's color in a LinkColor element,
 * and restoring reads both back. A WorkspaceOptions with a unique name is created on Load unless
 * one was assigned earlier.
 */
#region Using declarations
using System;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Gui.Level2
{
	/// <summary>
	/// The Level II window: hosts the Level II control for one instrument.
	/// </summary>
	public class Level2 : Form, IWorkspacePersistance, IInstrumentProvider
	{
		internal Level2Control			level2Control1;
		internal LinkButton				linkButton;
		private WorkspaceOptions		workspaceOptions;

		public Level2()
		{
			InitializeComponent();

			// Inside devenv.exe the constructor stops here, so no link button is created and the
			// Load and Closing handlers are not attached.
			if (Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;

			linkButton = new LinkButton(this);
			Load += new EventHandler(OnLoad);
			Closing += new System.ComponentModel.CancelEventHandler(OnClosing);
		}

		private void InitializeComponent()
		{
			level2Control1			= new Level2Control();
			SuspendLayout();
			level2Control1.Dock		= DockStyle.Fill;
			level2Control1.Name		= "level2Control1";
			ClientSize				= new System.Drawing.Size(420, 400);
			Controls.Add(level2Control1);
			Name					= "Level2";
			Text					= "Level II";
			ResumeLayout(false);
			PerformLayout();
		}

		public Instrument Instrument
		{
			get { return level2Control1.Instrument; }
			set { level2Control1.Instrument = value; }
		}

		private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Clearing the instrument when the window closes leaves the control holding no
			// instrument.
			Instrument = null;
		}

		private void OnLoad(object sender, EventArgs e)
		{
			if (workspaceOptions == null)
				workspaceOptions = new WorkspaceOptions("Level2-" + Guid.NewGuid().ToString("N"), this);
		}

		public void Restore(XmlDocument document, XmlElement element)
		{
			level2Control1.RestoreFromXml(document, element);
			// A saved element without LinkColor leaves the link button's color unchanged.
			if (element["LinkColor"] != null)
				linkButton.Color = SerializableColor.FromString(element["LinkColor"].InnerText);
		}

		public void Save(XmlDocument document, XmlElement element)
		{
			level2Control1.SaveToXml(document, element);
			// The element is created only when missing, so saving into the same element twice
			// keeps a single LinkColor.
			if (element["LinkColor"] == null)
				element.AppendChild(document.CreateElement("LinkColor"));
			element["LinkColor"].InnerText = SerializableColor.ToString(linkButton.Color);
		}

		public WorkspaceOptions WorkspaceOptions
		{
			get { return workspaceOptions; }
			set { workspaceOptions = value; }
		}
	}
}

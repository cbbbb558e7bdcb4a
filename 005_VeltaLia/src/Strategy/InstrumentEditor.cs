#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// Edits a master instrument's settings in a property grid; OK saves them to the database.
	/// Without EditMode the settings are shown read-only.
	/// </summary>
	public class InstrumentEditor : Form
	{
		private Button				btnCancel;
		private Button				btnOk;
		private bool				editMode;
		private PropertyGrid		grdProperties;
		private MasterInstrument	masterInstrument;

		public InstrumentEditor()
		{
			grdProperties	= new PropertyGrid();
			btnOk			= new Button();
			btnCancel		= new Button();
			grdProperties.Dock			= DockStyle.Fill;
			grdProperties.ToolbarVisible = false;

			Panel buttons = new Panel();
			buttons.Dock		= DockStyle.Bottom;
			buttons.Height		= 36;
			btnOk.Text			= "OK";
			btnOk.Location		= new Point(178, 6);
			btnOk.Click			+= new EventHandler(OnOk);
			btnCancel.Text		= "Cancel";
			btnCancel.Location	= new Point(258, 6);
			btnCancel.Click		+= new EventHandler(OnCancel);
			buttons.Controls.Add(btnOk);
			buttons.Controls.Add(btnCancel);

			Controls.Add(grdProperties);
			Controls.Add(buttons);
			ClientSize		= new Size(340, 480);
			StartPosition	= FormStartPosition.CenterParent;
			Text			= "Instrument Editor";
		}

		/// <summary>
		/// The settings may be changed and saved.
		/// </summary>
		public bool EditMode
		{
			get { return editMode; }
			set { editMode = value; Show(masterInstrument); }
		}

		/// <summary>
		/// The master instrument edited. A copy is edited until OK.
		/// </summary>
		public MasterInstrument MasterInstrument
		{
			get { return masterInstrument; }
			set { masterInstrument = value; Show(value); }
		}

		private void OnCancel(object sender, EventArgs e)
		{
			Close();
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (editMode && masterInstrument != null)
			{
				// The settings the grid can change are its writable properties and the provider symbols;
				// those that the copy doesn't carry (price level, statistics) or the grid
				// left as they were are kept.
				MasterInstrument unchanged = (MasterInstrument) masterInstrument.Clone();
				foreach (System.Reflection.PropertyInfo property in typeof(MasterInstrument).GetProperties())
					if (property.CanRead && property.GetSetMethod() != null && property.GetIndexParameters().Length == 0
							&& !Equals(property.GetValue(grdProperties.SelectedObject, null), property.GetValue(unchanged, null)))
						property.SetValue(masterInstrument, property.GetValue(grdProperties.SelectedObject, null), null);
				foreach (Provider provider in Enum.GetValues(typeof(Provider)))
					masterInstrument.SetProviderName(provider, ((MasterInstrument) grdProperties.SelectedObject).GetProviderName(provider));
				Db.Globals.NewJob(new Db.MasterInstrumentUpdateJob(masterInstrument));
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		private void Show(MasterInstrument value)
		{
			grdProperties.SelectedObject	= value == null ? null : (editMode ? value.Clone() : value);
			grdProperties.Enabled			= value != null;
			btnOk.Enabled					= editMode;
			Text = "Instrument Editor" + (value == null ? string.Empty : " - " + value.Name);
		}
	}
}

/*
 * A dialog over the session templates stored in the database. The list shows all template names
 * sorted, and selecting one loads its name, time zone and sessions into the fields. Save and
 * Remove write through the ORM engine Db.Globals.Engine, always under a lock on that engine. After
 * a save, master instruments on that template are given it again and the list is reloaded with the
 * saved name selected. After a remove, the list returns to the system default.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using Wilson.ORMapper;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Lists the session templates (nt_sessiontemplate) and creates, changes and removes them.
	/// The sessions of a template are written as "Sun 17:00-Mon 16:15;Mon 17:00-Tue 16:15";
	/// none means around the clock. The system default template stays.
	/// </summary>
	public class SessionManager : Form
	{
		#region Variables
		private ListBox		lstTemplates	= new ListBox();
		private TextBox		txtName			= new TextBox();
		private ComboBox	cboTimeZone		= new ComboBox();
		private TextBox		txtSessions		= new TextBox();
		private Button		btnNew			= new Button();
		private Button		btnSave			= new Button();
		private Button		btnRemove		= new Button();
		private Button		btnClose		= new Button();
		#endregion

		public SessionManager()
		{
			Text			= "Session Manager";
			ClientSize		= new Size(560, 320);
			StartPosition	= FormStartPosition.CenterScreen;

			lstTemplates.SetBounds(8, 8, 180, 304);
			lstTemplates.SelectedIndexChanged += new EventHandler(OnSelectedTemplate);

			// Lays out label and field pairs 28 pixels apart, starting at y 8; the sessions box is
			// then made 200 pixels high.
			int y = 8;
			foreach (object[] row in new object[][] { new object[] { "Name", txtName }, new object[] { "Time zone", cboTimeZone }, new object[] { "Sessions", txtSessions } })
			{
				Label label		= new Label();
				label.Text		= (string) row[0];
				label.AutoSize	= true;
				label.Location	= new Point(200, y + 3);
				((Control) row[1]).SetBounds(270, y, 282, 20);
				Controls.Add(label);
				Controls.Add((Control) row[1]);
				y += 28;
			}
			txtSessions.Multiline		= true;
			txtSessions.Height			= 200;
			cboTimeZone.DropDownStyle	= ComboBoxStyle.DropDownList;
			// The empty first entry stands for no time zone; OnNew selects it, and Save stores it
			// as an empty string.
			cboTimeZone.Items.Add(string.Empty);
			foreach (TimeZoneInfo timeZoneInfo in TimeZoneInfo.GetSystemTimeZones())
				cboTimeZone.Items.Add(timeZoneInfo.Id);

			// Buttons are placed 81 pixels apart from x 235; Close has no handler and ends the
			// dialog through its DialogResult.
			int x = 235;
			foreach (object[] row in new object[][] { new object[] { btnNew, "New", new EventHandler(OnNew) }, new object[] { btnSave, "Save", new EventHandler(OnSave) },
				new object[] { btnRemove, "Remove", new EventHandler(OnRemove) }, new object[] { btnClose, "Close", null } })
			{
				Button button = (Button) row[0];
				button.Text = (string) row[1];
				button.SetBounds(x, 289, 75, 23);
				if (row[2] != null)
					button.Click += (EventHandler) row[2];
				Controls.Add(button);
				x += 81;
			}
			btnClose.DialogResult	= DialogResult.Cancel;
			CancelButton			= btnClose;
			Controls.Add(lstTemplates);

			FillTemplates(Session.SystemDefault);
		}

		#region Methods
		private void FillTemplates(string selected)
		{
			ArrayList names = new ArrayList();
			lock (Db.Globals.Engine)
				foreach (Session session in Db.Globals.Engine.GetObjectSet(new SelectProcedure(typeof(Session), "select * from nt_sessiontemplate")))
					names.Add(session.TemplateName);
			// Names are sorted in memory after reading, and a selected name not in the list leaves
			// nothing selected.
			names.Sort();
			lstTemplates.Items.Clear();
			lstTemplates.Items.AddRange(names.ToArray());
			lstTemplates.SelectedItem = selected;
		}

		private void OnSelectedTemplate(object sender, EventArgs e)
		{
			if (lstTemplates.SelectedItem == null)
				return;
			// Looks the template up by name; a null result leaves the fields as they were.
			Session session = Session.String2Session((string) lstTemplates.SelectedItem);
			if (session == null)
				return;
			txtName.Text			= session.TemplateName;
			cboTimeZone.SelectedItem= session.TimeZone;
			string sessions			= string.Empty;
			foreach (SessionOfDay sessionOfDay in session.SessionsOfDay)
				sessions += (sessions.Length > 0 ? ";\r\n" : string.Empty) + sessionOfDay;
			txtSessions.Text		= sessions;
		}

		private void OnNew(object sender, EventArgs e)
		{
			lstTemplates.SelectedItem	= null;
			txtName.Text				= string.Empty;
			cboTimeZone.SelectedItem	= string.Empty;
			txtSessions.Text			= string.Empty;
			txtName.Focus();
		}

		/// <summary>
		/// Stores the template under its name: a new name adds a template, a known one changes it.
		/// </summary>
		private void OnSave(object sender, EventArgs e)
		{
			string name = txtName.Text.Trim();
			// A leading '@' is refused, since Save itself puts '@' in front of the sessions text
			// when parsing it with String2Session; Session.UseInstrumentSettings is refused as a
			// name too.
			if (name.Length == 0 || name.StartsWith("@") || name == Session.UseInstrumentSettings)
			{
				MessageBox.Show("Please enter a name for the session template.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			SessionOfDay[] sessionsOfDay;
			try
			{
				// Line breaks are stripped, so the shown text parses as one ';'-separated string.
				// Any failure, including a null result from String2Session, shows the format
				// message and saves nothing.
				sessionsOfDay = Session.String2Session("@" + txtSessions.Text.Replace("\r", string.Empty).Replace("\n", string.Empty)).SessionsOfDay;
			}
			catch (Exception)
			{
				MessageBox.Show("Sessions must be written as 'Mon 09:30-Mon 16:15', separated by ';'.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			try
			{
				lock (Db.Globals.Engine)
				{
					// Looks the template up by its name. When none exists, a new one is tracked as
					// inserted; otherwise the loaded object is changed in place, and either way it
					// is persisted.
					Session session = (Session) Db.Globals.Engine.GetObject(typeof(Session), name);
					if (session == null)
					{
						session = new Session();
						session.TemplateName = name;
						Db.Globals.Engine.StartTracking(session, InitialState.Inserted);
					}
					// No selection is stored as an empty time zone.
					session.TimeZone		= cboTimeZone.SelectedItem == null ? string.Empty : (string) cboTimeZone.SelectedItem;
					session.SessionsOfDay	= sessionsOfDay;
					Db.Globals.Engine.PersistChanges(session);
				}
			}
			catch (Exception exp)
			{
				MessageBox.Show("Unable to save session template '" + name + "': " + exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			// Master instruments keep the session they built; those on this template build it again.
			foreach (MasterInstrument masterInstrument in new ArrayList(MasterInstrument.GetObjects()))
				if (masterInstrument.SessionTemplate == name)
					masterInstrument.SessionTemplate = name;

			// Reloading selects the saved name, which also reloads the fields from the database.
			FillTemplates(name);
		}

		private void OnRemove(object sender, EventArgs e)
		{
			string name = lstTemplates.SelectedItem as string;
			if (name == null)
				return;
			// The system default is refused before the user is asked to confirm.
			if (name == Session.SystemDefault)
			{
				MessageBox.Show("The '" + Session.SystemDefault + "' session template can't be removed.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (MessageBox.Show("Remove session template '" + name + "'?", "Session Manager", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			lock (Db.Globals.Engine)
			{
				// Read again by name; if it is already gone, nothing is deleted and the list still
				// reloads.
				Session session = (Session) Db.Globals.Engine.GetObject(typeof(Session), name);
				if (session != null)
				{
					Db.Globals.Engine.MarkForDeletion(session);
					Db.Globals.Engine.PersistChanges(session);
				}
			}
			FillTemplates(Session.SystemDefault);
		}
		#endregion
	}
}

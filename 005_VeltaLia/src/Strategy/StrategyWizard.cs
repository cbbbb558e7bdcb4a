/*
 * Builds a strategy from a name, user inputs, ten condition sets with their actions, and
 * stops/targets, then writes it as source code and compiles it. The form's fields and a
 * StrategyWizardState hold the settings. The Document property turns both into XML and back again.
 * GenerateCode puts that XML into a comment at the end of the source, so the same settings can be
 * loaded again later. OnFinish writes the file and runs the compiler. If compiling fails, it
 * restores the earlier file content. The condition and action dialogs receive the declared inputs
 * from InputParameters and return objects that are stored in the current set.
 */
#region Using declarations
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// The strategy wizard: a strategy made of a name, user inputs, sets of conditions with the
	/// actions they trigger, and stops/targets. Finish writes the strategy's code into the script
	/// folder, with the wizard's settings kept in it between "/*@" and "@*/" (so the Strategy
	/// Analyzer can reopen it here), and compiles the scripts.
	/// </summary>
	internal class StrategyWizard : Form
	{
		/// <summary>
		/// The number of condition sets: the constructor and the Document setter both fill
		/// state.Sets up to this count, and lstSets shows one entry per set.
		/// </summary>
		private const int			SetCount		= 10;

		private Button				btnAddAction;
		private Button				btnAddCondition;
		private Button				btnAddStopTarget;
		private Button				btnCancel;
		private Button				btnFinish;
		private Button				btnRemoveAction;
		private Button				btnRemoveCondition;
		private Button				btnRemoveStopTarget;
		private CheckBox			chkCalculateOnBarClose;
		private DataGridView		grdInputs;
		private ListBox				lstActions;
		private ListBox				lstConditions;
		private ListBox				lstSets;
		private ListBox				lstStopTargets;
		private bool				newStrategy		= true;
		private StrategyWizardState	state			= new StrategyWizardState();
		private TabControl			tabs;
		private TextBox				txtDescription;
		private TextBox				txtName;

		public StrategyWizard()
		{
			// The sets must exist before InitializeComponent, because its final line selects set
			// 0, which fires OnSetSelected and reads state.Sets[0] through CurrentSet.
			for (int i = 0; i < SetCount; i++)
				state.Sets.Add(new StrategyWizardStateSet());
			InitializeComponent();
		}

		#region Layout
		private static Button NewButton(string text, int x, int y, EventHandler click)
		{
			Button button = new Button();
			button.Text		= text;
			button.Location	= new Point(x, y);
			button.Width	= 90;
			button.Click	+= click;
			return button;
		}

		private void InitializeComponent()
		{
			tabs = new TabControl();
			tabs.Dock = DockStyle.Fill;

			TabPage general = new TabPage("General");
			txtName			= new TextBox();
			txtName.Location = new Point(110, 14);
			txtName.Width	= 240;
			txtDescription	= new TextBox();
			txtDescription.Location	= new Point(110, 44);
			txtDescription.Size		= new Size(400, 80);
			txtDescription.Multiline = true;
			chkCalculateOnBarClose			= new CheckBox();
			chkCalculateOnBarClose.Text		= "Calculate on bar close";
			chkCalculateOnBarClose.Checked	= true;
			chkCalculateOnBarClose.Location	= new Point(110, 134);
			chkCalculateOnBarClose.Width	= 200;
			Label lblName = new Label();
			lblName.Text = "Name";
			lblName.Location = new Point(10, 16);
			Label lblDescription = new Label();
			lblDescription.Text = "Description";
			lblDescription.Location = new Point(10, 46);
			general.Controls.AddRange(new Control[] { lblName, txtName, lblDescription, txtDescription, chkCalculateOnBarClose });

			TabPage inputs = new TabPage("Inputs");
			grdInputs = new DataGridView();
			grdInputs.Dock = DockStyle.Fill;
			grdInputs.Columns.Add("Name", "Name");
			DataGridViewComboBoxColumn type = new DataGridViewComboBoxColumn();
			type.Name = type.HeaderText = "Type";
			type.Items.AddRange(new object[] { "int", "double", "bool", "string" });
			grdInputs.Columns.Add(type);
			grdInputs.Columns.Add("Default", "Default");
			grdInputs.Columns.Add("Min", "Min");
			grdInputs.Columns.Add("Description", "Description");
			inputs.Controls.Add(grdInputs);

			TabPage conditions = new TabPage("Conditions and Actions");
			lstSets			= new ListBox();
			lstSets.Location = new Point(8, 8);
			lstSets.Size	= new Size(90, 300);
			for (int i = 0; i < SetCount; i++)
				lstSets.Items.Add("Set " + (i + 1));
			lstSets.SelectedIndexChanged += new EventHandler(OnSetSelected);
			lstConditions	= new ListBox();
			lstConditions.Location	= new Point(106, 8);
			lstConditions.Size		= new Size(420, 130);
			lstActions		= new ListBox();
			lstActions.Location		= new Point(106, 178);
			lstActions.Size			= new Size(420, 130);
			btnAddCondition		= NewButton("Add...", 106, 142, new EventHandler(OnAddCondition));
			btnRemoveCondition	= NewButton("Remove", 200, 142, new EventHandler(OnRemoveCondition));
			btnAddAction		= NewButton("Add...", 106, 312, new EventHandler(OnAddAction));
			btnRemoveAction		= NewButton("Remove", 200, 312, new EventHandler(OnRemoveAction));
			conditions.Controls.AddRange(new Control[] { lstSets, lstConditions, btnAddCondition, btnRemoveCondition, lstActions, btnAddAction, btnRemoveAction });

			TabPage stopTargets = new TabPage("Stops and Targets");
			lstStopTargets	= new ListBox();
			lstStopTargets.Location	= new Point(8, 8);
			lstStopTargets.Size		= new Size(518, 260);
			btnAddStopTarget	= NewButton("Add...", 8, 272, new EventHandler(OnAddStopTarget));
			btnRemoveStopTarget	= NewButton("Remove", 102, 272, new EventHandler(OnRemoveStopTarget));
			stopTargets.Controls.AddRange(new Control[] { lstStopTargets, btnAddStopTarget, btnRemoveStopTarget });

			tabs.TabPages.AddRange(new TabPage[] { general, inputs, conditions, stopTargets });

			Panel buttons = new Panel();
			buttons.Dock	= DockStyle.Bottom;
			buttons.Height	= 36;
			btnFinish		= NewButton("Finish", 360, 6, new EventHandler(OnFinish));
			btnCancel		= NewButton("Cancel", 456, 6, new EventHandler(OnCancel));
			buttons.Controls.Add(btnFinish);
			buttons.Controls.Add(btnCancel);

			Controls.Add(tabs);
			Controls.Add(buttons);
			ClientSize		= new Size(560, 420);
			StartPosition	= FormStartPosition.CenterScreen;
			Text			= "Strategy Wizard";
			lstSets.SelectedIndex = 0;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The wizard's settings as XML: the state and the inputs.
		/// </summary>
		public XmlDocument Document
		{
			get
			{
				// The result has one StrategyWizard root holding the serialized state, a General
				// element and an Inputs element, the order the setter reads them back in.
				XmlDocument document = new XmlDocument();
				document.AppendChild(document.CreateElement("StrategyWizard"));
				StringWriter writer = new StringWriter();
				// XmlSerializer writes a complete document of its own, so it is parsed into a
				// separate XmlDocument and its root is imported, because a node from another
				// document cannot be appended directly.
				new XmlSerializer(typeof(StrategyWizardState)).Serialize(writer, state);
				XmlDocument stateDocument = new XmlDocument();
				stateDocument.LoadXml(writer.ToString());
				document.DocumentElement.AppendChild(document.ImportNode(stateDocument.DocumentElement, true));

				XmlElement general = document.CreateElement("General");
				general.SetAttribute("Description", txtDescription.Text);
				// bool.ToString writes "True" or "False"; the setter treats every value except
				// "False" as checked.
				general.SetAttribute("CalculateOnBarClose", chkCalculateOnBarClose.Checked.ToString());
				document.DocumentElement.AppendChild(general);

				XmlElement inputs = document.CreateElement("Inputs");
				foreach (DataGridViewRow row in grdInputs.Rows)
				{
					// The grid's blank new-entry row and rows without a name are skipped, the same
					// filter GenerateCode and InputParameters use.
					if (row.IsNewRow || Cell(row, "Name").Length == 0)
						continue;
					XmlElement input = document.CreateElement("Input");
					foreach (DataGridViewColumn column in grdInputs.Columns)
						input.SetAttribute(column.Name, Cell(row, column.Name));
					inputs.AppendChild(input);
				}
				document.DocumentElement.AppendChild(inputs);
				return document;
			}
			set
			{
				// If the XML has no state element, the current state is kept.
				XmlElement stateElement = value.DocumentElement["StrategyWizardState"];
				if (stateElement != null)
					state = (StrategyWizardState) new XmlSerializer(typeof(StrategyWizardState)).Deserialize(new XmlNodeReader(stateElement));
				// Saved settings with fewer than SetCount sets are padded, so that CurrentSet can
				// index every entry of lstSets.
				while (state.Sets.Count < SetCount)
					state.Sets.Add(new StrategyWizardStateSet());
				txtName.Text = state.Name;

				XmlElement general = value.DocumentElement["General"];
				if (general != null)
				{
					txtDescription.Text				= general.GetAttribute("Description");
					// A missing attribute reads as the empty string, so it leaves the box checked.
					chkCalculateOnBarClose.Checked	= general.GetAttribute("CalculateOnBarClose") != "False";
				}

				grdInputs.Rows.Clear();
				if (value.DocumentElement["Inputs"] != null)
					foreach (XmlElement input in value.DocumentElement["Inputs"].ChildNodes)
						grdInputs.Rows.Add(input.GetAttribute("Name"), input.GetAttribute("Type"), input.GetAttribute("Default"), input.GetAttribute("Min"), input.GetAttribute("Description"));
				// Refreshes the condition and action lists for the selected set, plus the
				// stop/target list, from the loaded state.
				OnSetSelected(this, EventArgs.Empty);
				ShowList(lstStopTargets, state.StopTargets);
			}
		}

		/// <summary>
		/// False when an existing wizard strategy is edited: its file may be overwritten.
		/// </summary>
		public bool NewStrategy
		{
			get { return newStrategy; }
			// When an existing strategy is edited, its name is locked, so the wizard saves to the
			// same file.
			set { newStrategy = value; txtName.ReadOnly = !value; }
		}
		#endregion

		#region Code generation
		private static string Cell(DataGridViewRow row, string column)
		{
			object value = row.Cells[column].Value;
			// An empty cell gives the empty string, and every value is trimmed, so a name of only
			// spaces counts as blank.
			return value == null ? string.Empty : value.ToString().Trim();
		}

		private static string FieldName(string name)
		{
			// Lowercases only the first character to make the backing field name, e.g. "Period"
			// becomes "period". Callers pass only names that are not empty.
			return char.ToLower(name[0]) + name.Substring(1);
		}

		/// <summary>
		/// The code of the strategy the wizard describes.
		/// </summary>
		internal string GenerateCode()
		{
			string name = txtName.Text.Trim();
			StringBuilder code = new StringBuilder();
			code.Append("#region Using declarations\r\nusing System;\r\nusing System.ComponentModel;\r\nusing System.Drawing;\r\nusing VeltaLia.Cbi;\r\nusing VeltaLia.Data;\r\nusing VeltaLia.Indicator;\r\nusing VeltaLia.Strategy;\r\n#endregion\r\n\r\n");
			code.Append("// This namespace holds all strategies and is required. Do not change it.\r\nnamespace VeltaLia.Strategy\r\n{\r\n");
			// Only CRLF line breaks in the description are flattened here; the Description
			// attribute on the next line also escapes quotes so the string literal stays valid.
			code.Append("\t/// <summary>\r\n\t/// " + txtDescription.Text.Replace("\r\n", " ") + "\r\n\t/// </summary>\r\n");
			code.Append("\t[Description(\"" + txtDescription.Text.Replace("\r\n", " ").Replace("\"", "\\\"") + "\")]\r\n");
			code.Append("\tpublic class " + name + " : Strategy\r\n\t{\r\n");

			code.Append("\t\t#region Variables\r\n");
			foreach (DataGridViewRow row in grdInputs.Rows)
				if (!row.IsNewRow && Cell(row, "Name").Length > 0)
					code.Append("\t\tprivate " + InputType(row) + " " + FieldName(Cell(row, "Name")) + " = " + InputValue(row, "Default") + ";\r\n");
			code.Append("\t\t#endregion\r\n\r\n");

			code.Append("\t\t/// <summary>\r\n\t\t/// Called once before the strategy runs.\r\n\t\t/// </summary>\r\n");
			code.Append("\t\tprotected override void Initialize()\r\n\t\t{\r\n");
			// Stops and targets are emitted as calls in Initialize, ahead of the
			// CalculateOnBarClose assignment.
			foreach (StrategyWizardAction stopTarget in state.StopTargets)
				code.Append("\t\t\t" + stopTarget.GetCode() + ";\r\n");
			code.Append("\t\t\tCalculateOnBarClose = " + (chkCalculateOnBarClose.Checked ? "true" : "false") + ";\r\n");
			code.Append("\t\t}\r\n\r\n");

			code.Append("\t\t/// <summary>\r\n\t\t/// Called on each bar update event.\r\n\t\t/// </summary>\r\n");
			code.Append("\t\tprotected override void OnBarUpdate()\r\n\t\t{\r\n");
			for (int i = 0; i < state.Sets.Count; i++)
			{
				StrategyWizardStateSet set = state.Sets[i];
				// A set with no conditions and no actions produces no code at all; a set with
				// actions but no conditions becomes "if (true)".
				if (set.Conditions.Count == 0 && set.Actions.Count == 0)
					continue;
				code.Append("\t\t\t// Condition set " + (i + 1) + "\r\n");
				string condition = string.Empty;
				for (int j = 0; j < set.Conditions.Count; j++)
					condition += (j > 0 ? "\r\n\t\t\t\t" : string.Empty) + set.Conditions[j].GetCode(j > 0);
				code.Append("\t\t\tif (" + (condition.Length > 0 ? condition : "true") + ")\r\n\t\t\t{\r\n");
				foreach (StrategyWizardAction action in set.Actions)
					code.Append("\t\t\t\t" + action.GetCode() + ";\r\n");
				code.Append("\t\t\t}\r\n\r\n");
			}
			code.Append("\t\t}\r\n\r\n");

			code.Append("\t\t#region Properties\r\n");
			foreach (DataGridViewRow row in grdInputs.Rows)
			{
				if (row.IsNewRow || Cell(row, "Name").Length == 0)
					continue;
				string field = FieldName(Cell(row, "Name"));
				// A Min value applies only to int and double inputs; for bool and string it is
				// ignored.
				string min = InputType(row) == "int" || InputType(row) == "double" ? Cell(row, "Min") : string.Empty;
				code.Append("\t\t[Description(\"" + Cell(row, "Description").Replace("\"", "\\\"") + "\")]\r\n\t\t[Category(\"Parameters\")]\r\n");
				code.Append("\t\tpublic " + InputType(row) + " " + Cell(row, "Name") + "\r\n\t\t{\r\n\t\t\tget { return " + field + "; }\r\n");
				// With a Min, the setter clamps, e.g. an int input named Period with Min 1 gives
				// "set { period = Math.Max(1, value); }".
				code.Append("\t\t\tset { " + field + " = " + (min.Length > 0 ? "Math.Max(" + InputValue(row, "Min") + ", value)" : "value") + "; }\r\n\t\t}\r\n");
			}
			code.Append("\t\t#endregion\r\n\t}\r\n}\r\n\r\n");

			code.Append("#region Wizard settings, neither change nor remove\r\n/*@\r\n");
			// Embeds the current settings, including state.Name, which OnFinish assigns before
			// calling this method.
			code.Append(Document.OuterXml);
			code.Append("\r\n@*/\r\n#endregion\r\n");
			return code.ToString();
		}

		private static string InputType(DataGridViewRow row)
		{
			string type = Cell(row, "Type");
			// A row with no type chosen is treated as int throughout.
			return type.Length == 0 ? "int" : type;
		}

		private static string InputValue(DataGridViewRow row, string column)
		{
			string value = Cell(row, column);
			switch (InputType(row))
			{
				// Any casing of "true" gives true; every other value, including blank, gives
				// false.
				case "bool":	return value.ToLower() == "true" ? "true" : "false";
				case "string":	return "\"" + value.Replace("\"", "\\\"") + "\"";
				// Blank numbers become 0. Values are parsed and printed with the invariant
				// culture, and "R" keeps doubles exact, e.g. "2.5" stays "2.5" whatever the system
				// locale.
				case "double":	return Convert.ToDouble(value.Length == 0 ? "0" : value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture);
				default:		return Convert.ToInt32(value.Length == 0 ? "0" : value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// The user inputs by name, with their types, as the condition and action forms offer them.
		/// </summary>
		private Hashtable InputParameters
		{
			get
			{
				Hashtable ret = new Hashtable();
				foreach (DataGridViewRow row in grdInputs.Rows)
					if (!row.IsNewRow && Cell(row, "Name").Length > 0)
					{
						string type = InputType(row);
						// If two rows share a name, the later row's type replaces the earlier one.
						ret[Cell(row, "Name")] = type == "double" ? typeof(double) : type == "bool" ? typeof(bool) : type == "string" ? typeof(string) : typeof(int);
					}
				return ret;
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// When no set is selected, SelectedIndex is -1, which falls back to set 0.
		/// </summary>
		private StrategyWizardStateSet CurrentSet { get { return state.Sets[Math.Max(0, lstSets.SelectedIndex)]; } }

		private void OnAddAction(object sender, EventArgs e)
		{
			StrategyWizardActionForm form = new StrategyWizardActionForm();
			form.InputParameters		= InputParameters;
			form.EnabledStandardActions	= true;
			form.EnabledStopTargets		= false;
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				CurrentSet.Actions.Add(form.Action);
				ShowList(lstActions, CurrentSet.Actions);
			}
		}

		private void OnAddCondition(object sender, EventArgs e)
		{
			StrategyWizardConditionForm form = new StrategyWizardConditionForm();
			form.InputParameters = InputParameters;
			// A condition is kept only if both of its sides were chosen.
			if (form.ShowDialog(this) == DialogResult.OK && form.Condition.Left != null && form.Condition.Right != null)
			{
				CurrentSet.Conditions.Add(form.Condition);
				ShowList(lstConditions, CurrentSet.Conditions);
			}
		}

		private void OnAddStopTarget(object sender, EventArgs e)
		{
			StrategyWizardActionForm form = new StrategyWizardActionForm();
			form.InputParameters		= InputParameters;
			// Only the Stop/Target category is offered here. The form reads these flags in OnLoad,
			// so they must be set before ShowDialog.
			form.EnabledStandardActions	= false;
			form.EnabledStopTargets		= true;
			if (form.ShowDialog(this) == DialogResult.OK)
			{
				state.StopTargets.Add(form.Action);
				ShowList(lstStopTargets, state.StopTargets);
			}
		}

		private void OnCancel(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Writes the strategy into the script folder and compiles the scripts; compile errors are
		/// shown and the wizard stays open.
		/// </summary>
		private void OnFinish(object sender, EventArgs e)
		{
			string name = txtName.Text.Trim();
			// The name becomes both the class name and the file name, so it must be a valid C#
			// identifier.
			if (name.Length == 0 || !System.Text.RegularExpressions.Regex.IsMatch(name, @"^[A-Za-z_][A-Za-z0-9_]*$"))
			{
				MessageBox.Show("Please enter a valid name: letters, digits and '_', not starting with a digit.", "Strategy Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				tabs.SelectedIndex = 0;
				return;
			}

			string file = Core.UserDataDir + @"bin\Custom\Strategy\" + name + ".cs";
			// Only a new strategy refuses an existing file; when editing, the file is overwritten.
			if (newStrategy && File.Exists(file))
			{
				MessageBox.Show("Strategy '" + name + "' already exists. Please choose another name.", "Strategy Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				tabs.SelectedIndex = 0;
				return;
			}

			state.Name = name;
			// The previous content is kept so that a failed compile can put the file back as it
			// was.
			string previous = File.Exists(file) ? File.ReadAllText(file) : null;
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, GenerateCode());

			// The file is kept only if this compile reports no errors.
			CompilerResults results = Code.Compiler.Compile(false, false, null);
			if (results.Errors.HasErrors)
			{
				// The scripts are left as they compiled before.
				if (previous == null)
					File.Delete(file);
				else
					File.WriteAllText(file, previous);
				StringBuilder errors = new StringBuilder();
				foreach (CompilerError error in results.Errors)
					if (!error.IsWarning)
						errors.Append(Path.GetFileName(error.FileName) + "(" + error.Line + "): " + error.ErrorText + "\r\n");
				MessageBox.Show("The strategy could not be compiled:\r\n" + errors, "Strategy Wizard", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			Close();
		}

		private void OnRemoveAction(object sender, EventArgs e)
		{
			if (lstActions.SelectedIndex < 0)
				return;
			// List box indices match the collection, because ShowList fills the list in the
			// collection's order.
			CurrentSet.Actions.RemoveAt(lstActions.SelectedIndex);
			ShowList(lstActions, CurrentSet.Actions);
		}

		private void OnRemoveCondition(object sender, EventArgs e)
		{
			if (lstConditions.SelectedIndex < 0)
				return;
			CurrentSet.Conditions.RemoveAt(lstConditions.SelectedIndex);
			ShowList(lstConditions, CurrentSet.Conditions);
		}

		private void OnRemoveStopTarget(object sender, EventArgs e)
		{
			if (lstStopTargets.SelectedIndex < 0)
				return;
			state.StopTargets.RemoveAt(lstStopTargets.SelectedIndex);
			ShowList(lstStopTargets, state.StopTargets);
		}

		private void OnSetSelected(object sender, EventArgs e)
		{
			ShowList(lstConditions, CurrentSet.Conditions);
			ShowList(lstActions, CurrentSet.Actions);
		}

		private static void ShowList(ListBox listBox, ICollection items)
		{
			listBox.Items.Clear();
			int i = 0;
			// Items that are not conditions are cast to StrategyWizardAction, so the collection
			// may hold only these two types.
			foreach (object item in items)
				listBox.Items.Add(item is StrategyWizardCondition ? ((StrategyWizardCondition) item).GetCode(i++ > 0) : ((StrategyWizardAction) item).GetCode());
		}
		#endregion
	}
}

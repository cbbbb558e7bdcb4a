/*
 * Three small dialogs around the script editor. GoToLineForm moves the caret of a SyntaxEditor
 * once it closes with OK. OpenFileForm lists the .cs files in one script type's folder and
 * validates the typed name; through Edit, it opens the chosen file in a new Editor or brings
 * forward the one already open. ReferencesForm edits Compiler.References and writes the list to
 * the configuration when confirmed. Each form closes with OK only after its own checks, and
 * callers read the results afterwards.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ActiproSoftware.SyntaxEditor;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Code
{
	/// <summary>
	/// Asks for a line number and moves the editor's caret to that line.
	/// </summary>
	internal class GoToLineForm : Form
	{
		private SyntaxEditor	editor;
		private NumericUpDown	nudLine		= new NumericUpDown();

		public GoToLineForm(SyntaxEditor editor)
		{
			this.editor = editor;
			// Counts lines by '\n', so "a\nb\n" gives 3 and empty text gives 1; keeping the count
			// at least 1 means the NumericUpDown minimum never exceeds its maximum.
			int lines = Math.Max(1, editor.Text.Split('\n').Length);

			Label	lblLine	= new Label();
			Button	btnOk	= new Button();
			Button	btnCancel = new Button();
			lblLine.Text		= "Line number (1 - " + lines + "):";
			lblLine.Location	= new Point(12, 15);
			lblLine.AutoSize	= true;
			nudLine.Minimum		= 1;
			nudLine.Maximum		= lines;
			nudLine.Location	= new Point(12, 35);
			nudLine.Size		= new Size(200, 20);
			btnOk.Text			= "OK";
			btnOk.DialogResult	= DialogResult.OK;
			btnOk.Location		= new Point(56, 65);
			btnCancel.Text		= "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location	= new Point(137, 65);

			AcceptButton	= btnOk;
			CancelButton	= btnCancel;
			ClientSize		= new Size(224, 100);
			Controls.AddRange(new Control[] { lblLine, nudLine, btnOk, btnCancel });
			FormBorderStyle	= FormBorderStyle.FixedDialog;
			MaximizeBox		= MinimizeBox = false;
			StartPosition	= FormStartPosition.CenterParent;
			Text			= "Go To Line";
			FormClosed		+= new FormClosedEventHandler(OnClosed);
		}

		private void OnClosed(object sender, FormClosedEventArgs e)
		{
			if (DialogResult == DialogResult.OK)
				editor.SelectedView.GoToLine((int) nudLine.Value - 1);
		}
	}

	/// <summary>
	/// Picks a script of one type (a file below bin\Custom\&lt;type&gt;) to open, or names one to
	/// save as. Restricted keeps the name to letters, digits and '_'.
	/// </summary>
	internal class OpenFileForm : Form
	{
		private string		documentType	= "Indicator";
		private ListBox		lstFiles		= new ListBox();
		private bool		openFile		= true;
		private bool		restricted;
		private TextBox		txtName			= new TextBox();

		public OpenFileForm()
		{
			Button btnOk		= new Button();
			Button btnCancel	= new Button();
			lstFiles.Location	= new Point(12, 12);
			lstFiles.Size		= new Size(300, 200);
			// Selecting a listed file copies its name into the text box, which is what FileName
			// and OnOk read.
			lstFiles.SelectedIndexChanged += delegate { if (lstFiles.SelectedItem != null) txtName.Text = (string) lstFiles.SelectedItem; };
			// A double-click goes through the same checks as OK.
			lstFiles.DoubleClick += delegate { if (lstFiles.SelectedItem != null) OnOk(this, EventArgs.Empty); };
			txtName.Location	= new Point(12, 218);
			txtName.Size		= new Size(300, 20);
			btnOk.Text			= "OK";
			btnOk.Location		= new Point(156, 246);
			btnOk.Click			+= new EventHandler(OnOk);
			btnCancel.Text		= "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location	= new Point(237, 246);

			AcceptButton	= btnOk;
			CancelButton	= btnCancel;
			ClientSize		= new Size(324, 281);
			Controls.AddRange(new Control[] { lstFiles, txtName, btnOk, btnCancel });
			FormBorderStyle	= FormBorderStyle.FixedDialog;
			MaximizeBox		= MinimizeBox = false;
			StartPosition	= FormStartPosition.CenterParent;
			Text			= "Open...";
			// Listing waits for Load so that DocumentType, which is set after construction, picks
			// the folder.
			Load			+= delegate { FillFiles(); };
		}

		/// <summary>
		/// Lets the user pick an indicator and opens it in the script editor.
		/// </summary>
		public static void EditIndicator()
		{
			Edit("Indicator");
		}

		/// <summary>
		/// Lets the user pick a strategy and opens it in the script editor.
		/// </summary>
		public static void EditStrategy()
		{
			Edit("Strategy");
		}

		private static void Edit(string documentType)
		{
			OpenFileForm form = new OpenFileForm();
			form.DocumentType	= documentType;
			form.Text			= "Open " + documentType + "...";
			if (form.ShowDialog() != DialogResult.OK)
				return;

			// Editors are looked up by 'type/name', for example 'Indicator/MyInd'. Under the lock,
			// an editor that is already open is brought to the front instead of opening a second
			// one.
			string name = Path.GetFileNameWithoutExtension(form.FileName);
			lock (Editor.Document2Instance)
				if (Editor.Document2Instance.Contains(documentType + "/" + name))
				{
					((Form) Editor.Document2Instance[documentType + "/" + name]).BringToFront();
					return;
				}

			Editor editor = new Editor();
			using (StreamReader reader = new StreamReader(form.FileName))
				editor.Code		= reader.ReadToEnd();
			editor.DocumentName	= name;
			editor.DocumentType	= documentType;
			// Cleared after Code is set so the freshly loaded text counts as unchanged.
			editor.Modified		= false;
			editor.Show();
		}

		private string Folder
		{
			// For strategies this gives UserDataDir + bin\Custom\Strategy\. The path is built by
			// plain concatenation, so UserDataDir must end with a separator.
			get { return Core.UserDataDir + "bin\\Custom\\" + documentType + "\\"; }
		}

		public string DocumentType
		{
			get { return documentType; }
			set { documentType = value; }
		}

		/// <summary>
		/// The full path of the chosen script.
		/// </summary>
		public string FileName
		{
			// The trimmed name plus '.cs' inside Folder: ' MyInd ' becomes
			// ...\bin\Custom\Indicator\MyInd.cs.
			get { return Folder + txtName.Text.Trim() + ".cs"; }
		}

		public bool OpenFile
		{
			get { return openFile; }
			set { openFile = value; }
		}

		public bool Restricted
		{
			get { return restricted; }
			set { restricted = value; }
		}

		private void FillFiles()
		{
			lstFiles.Items.Clear();
			if (Directory.Exists(Folder))
				foreach (string file in Directory.GetFiles(Folder, "*.cs"))
					lstFiles.Items.Add(Path.GetFileNameWithoutExtension(file));
		}

		private void OnOk(object sender, EventArgs e)
		{
			string name = txtName.Text.Trim();
			// Empty names always fail. With Restricted set, the name must also start with a letter
			// or '_' and contain only letters, digits and '_', so '_ma2' passes while '2ma' and
			// 'my-ind' fail.
			if (name.Length == 0 || (restricted && !System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$")))
			{
				MessageBox.Show("Please enter a valid name (letters, digits and '_', not starting with a digit).", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// Opening needs an existing file and saving as needs a new one; each failure keeps the
			// dialog open.
			if (openFile && !File.Exists(FileName))
			{
				MessageBox.Show("'" + name + "' does not exist.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			if (!openFile && File.Exists(FileName))
			{
				MessageBox.Show("'" + name + "' already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}
			// btnOk has no DialogResult of its own, so setting it here is what closes the modal
			// dialog, and only after every check has passed.
			DialogResult = DialogResult.OK;
		}
	}

	/// <summary>
	/// Edits the assemblies the scripts reference (Compiler.References, saved to Config.xml).
	/// </summary>
	internal class ReferencesForm : Form
	{
		private ListBox lstReferences = new ListBox();

		public ReferencesForm()
		{
			Button btnAdd		= new Button();
			Button btnRemove	= new Button();
			Button btnOk		= new Button();
			Button btnCancel	= new Button();
			lstReferences.Location	= new Point(12, 12);
			lstReferences.Size		= new Size(400, 200);
			lstReferences.Items.AddRange(Compiler.References);
			btnAdd.Text			= "Add...";
			btnAdd.Location		= new Point(12, 220);
			btnAdd.Click		+= new EventHandler(OnAdd);
			btnRemove.Text		= "Remove";
			btnRemove.Location	= new Point(93, 220);
			// Removing only changes the list; Compiler.References stays as it was until OK.
			btnRemove.Click		+= delegate { if (lstReferences.SelectedItem != null) lstReferences.Items.Remove(lstReferences.SelectedItem); };
			btnOk.Text			= "OK";
			btnOk.Location		= new Point(256, 220);
			btnOk.Click			+= new EventHandler(OnOk);
			btnCancel.Text		= "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location	= new Point(337, 220);

			CancelButton	= btnCancel;
			ClientSize		= new Size(424, 255);
			Controls.AddRange(new Control[] { lstReferences, btnAdd, btnRemove, btnOk, btnCancel });
			FormBorderStyle	= FormBorderStyle.FixedDialog;
			MaximizeBox		= MinimizeBox = false;
			StartPosition	= FormStartPosition.CenterParent;
			Text			= "References";
		}

		private void OnAdd(object sender, EventArgs e)
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter = "Assemblies (*.dll)|*.dll";
				// The same path is never added twice.
				if (dialog.ShowDialog(this) == DialogResult.OK && !lstReferences.Items.Contains(dialog.FileName))
					lstReferences.Items.Add(dialog.FileName);
			}
		}

		private void OnOk(object sender, EventArgs e)
		{
			string[] references = new string[lstReferences.Items.Count];
			lstReferences.Items.CopyTo(references, 0);
			// Applies the list in memory and saves it under Options/References; Cancel leaves both
			// untouched.
			Compiler.References = references;
			new ConfigSerializer(new string[] { "Options", "References" }, references).Serialize();
			DialogResult = DialogResult.OK;
		}
	}
}

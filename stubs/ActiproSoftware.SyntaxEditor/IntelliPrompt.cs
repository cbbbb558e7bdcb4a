// Stand-in for ActiproSoftware.SyntaxEditor's code snippets, find/replace dialog and the WinUICore owner-drawn menu
// item, which no registry serves. Snippets are read from Visual Studio ".snippet" files. Only the members
// VeltaLia.Core calls.
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace ActiproSoftware.SyntaxEditor
{
	[Flags] public enum CodeSnippetTypes { None = 0, Expansion = 1, SurroundsWith = 2 }

	/// <summary>A code snippet: its title, shortcut, literals with default values and code.</summary>
	public class CodeSnippet
	{
		public string Title { get; set; }
		public string Shortcut { get; set; }
		public string Code { get; set; }
		public CodeSnippetTypes Types { get; set; } = CodeSnippetTypes.Expansion;
		public Hashtable Defaults { get; } = new Hashtable();

		/// <summary>The code with each $literal$ replaced by its default; caret is where $end$ was.</summary>
		public string Expand(string selected, out int caret)
		{
			string code = (Code ?? string.Empty).Replace("\r\n", "\n");
			foreach (DictionaryEntry d in Defaults) code = code.Replace("$" + d.Key + "$", (string) d.Value);
			code = code.Replace("$selected$", selected ?? string.Empty);
			caret = code.IndexOf("$end$");
			code = code.Replace("$end$", string.Empty);
			if (caret < 0) caret = code.Length;
			return code;
		}

		/// <summary>Reads the snippets of a Visual Studio .snippet file.</summary>
		public static CodeSnippet[] LoadFromXml(string path)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			ArrayList list = new ArrayList();
			foreach (XmlNode node in doc.GetElementsByTagName("CodeSnippet"))
			{
				CodeSnippet s = new CodeSnippet();
				foreach (XmlNode child in node.SelectNodes("*[local-name()='Header']/*"))
				{
					if (child.LocalName == "Title") s.Title = child.InnerText;
					else if (child.LocalName == "Shortcut") s.Shortcut = child.InnerText;
					else if (child.LocalName == "SnippetTypes" && child.InnerText.IndexOf("SurroundsWith") >= 0 && child.InnerText.IndexOf("Expansion") < 0) s.Types = CodeSnippetTypes.SurroundsWith;
				}
				foreach (XmlNode literal in node.SelectNodes(".//*[local-name()='Literal' or local-name()='Object']"))
				{
					XmlNode id = literal.SelectSingleNode("*[local-name()='ID']"), def = literal.SelectSingleNode("*[local-name()='Default']");
					if (id != null) s.Defaults[id.InnerText] = def == null ? id.InnerText : def.InnerText;
				}
				XmlNode code = node.SelectSingleNode(".//*[local-name()='Code']");
				s.Code = code == null ? string.Empty : code.InnerText;
				if (s.Title == null) s.Title = s.Shortcut ?? Path.GetFileNameWithoutExtension(path);
				list.Add(s);
			}
			return (CodeSnippet[]) list.ToArray(typeof(CodeSnippet));
		}
	}

	/// <summary>A folder of snippet files (its sub-folders become sub-folders).</summary>
	public class CodeSnippetFolder
	{
		private ArrayList snippets, folders;

		public CodeSnippetFolder(string name, string path)
		{
			Name = name;
			Path = path;
		}

		public string Name { get; private set; }
		public string Path { get; private set; }

		public ArrayList CodeSnippets { get { Load(); return snippets; } }
		public ArrayList Folders { get { Load(); return folders; } }

		private void Load()
		{
			if (snippets != null) return;
			snippets = new ArrayList();
			folders = new ArrayList();
			if (!Directory.Exists(Path)) return;
			foreach (string file in Directory.GetFiles(Path, "*.snippet"))
			{
				try { snippets.AddRange(CodeSnippet.LoadFromXml(file)); }
				catch (XmlException) { }
			}
			foreach (string dir in Directory.GetDirectories(Path))
				folders.Add(new CodeSnippetFolder(System.IO.Path.GetFileName(dir), dir));
		}
	}

	public class CodeSnippets
	{
		private readonly SyntaxEditor editor;
		internal CodeSnippets(SyntaxEditor editor) { this.editor = editor; }

		/// <summary>Shows a menu of the folder's snippets at the offset; the one chosen is inserted there.</summary>
		public void ShowInsertSnippetPopup(int offset, string title, CodeSnippetFolder folder, CodeSnippetTypes types)
		{
			ContextMenuStrip menu = new ContextMenuStrip();
			menu.Items.Add(new ToolStripLabel(title) { Font = new Font(menu.Font, FontStyle.Bold) });
			AddItems(menu.Items, folder, types, offset);
			if (menu.Items.Count == 1) menu.Items.Add(new ToolStripLabel("(no snippets)"));
			Point at = editor.Box.GetPositionFromCharIndex(Math.Min(offset, editor.Box.TextLength));
			menu.Show(editor.Box, new Point(at.X, at.Y + editor.Box.Font.Height));
		}

		private void AddItems(ToolStripItemCollection items, CodeSnippetFolder folder, CodeSnippetTypes types, int offset)
		{
			foreach (CodeSnippetFolder sub in folder.Folders)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(sub.Name);
				AddItems(item.DropDownItems, sub, types, offset);
				if (item.DropDownItems.Count > 0) items.Add(item);
			}
			foreach (CodeSnippet snippet in folder.CodeSnippets)
			{
				if ((snippet.Types & types) == 0) continue;
				CodeSnippet s = snippet;
				items.Add(new ToolStripMenuItem(s.Title, null, delegate { Insert(s, offset); }));
			}
		}

		private void Insert(CodeSnippet snippet, int offset)
		{
			int caret;
			string code = snippet.Expand(editor.Box.SelectedText, out caret);
			editor.Document.InsertText(DocumentModificationType.Paste, offset, code);
			editor.Caret.Offset = offset + caret;
			editor.Box.Focus();
		}
	}

	public class IntelliPrompt
	{
		internal IntelliPrompt(SyntaxEditor editor) { CodeSnippets = new CodeSnippets(editor); }
		public CodeSnippets CodeSnippets { get; private set; }
	}

	/// <summary>The find and replace dialog of an editor.</summary>
	public class FindReplaceForm : Form
	{
		private readonly SyntaxEditor editor;
		private readonly FindReplaceOptions options;
		private readonly TextBox findText = new TextBox(), replaceText = new TextBox();
		/// <summary>
		/// Only case, whole word and direction are offered here; the library's own find and replace
		/// also supports other search types, such as regular expressions.
		/// </summary>
		private readonly CheckBox matchCase = new CheckBox(), wholeWord = new CheckBox(), searchUp = new CheckBox();
		private readonly Label status = new Label();

		public FindReplaceForm(SyntaxEditor editor, FindReplaceOptions options)
		{
			this.editor = editor;
			this.options = options;
			Text = "Find and Replace";
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			ClientSize = new Size(420, 150);
			Controls.Add(new Label { Text = "Find what:", Location = new Point(8, 12), AutoSize = true });
			Controls.Add(new Label { Text = "Replace with:", Location = new Point(8, 40), AutoSize = true });
			findText.SetBounds(96, 8, 200, 20);
			replaceText.SetBounds(96, 36, 200, 20);
			matchCase.Text = "Match case"; matchCase.SetBounds(8, 66, 100, 20);
			wholeWord.Text = "Whole word"; wholeWord.SetBounds(112, 66, 100, 20);
			searchUp.Text = "Search up"; searchUp.SetBounds(216, 66, 100, 20);
			status.SetBounds(8, 120, 300, 20);
			Controls.AddRange(new Control[] { findText, replaceText, matchCase, wholeWord, searchUp, status });
			AddButton("Find Next", 8, delegate { Apply(); Report(editor.SelectedView.FindReplace.Find(options)); });
			AddButton("Replace", 38, delegate { Apply(); Report(editor.SelectedView.FindReplace.Replace(options)); });
			AddButton("Replace All", 68, delegate { Apply(); status.Text = editor.SelectedView.FindReplace.ReplaceAll(options).Count + " replaced."; });
			AddButton("Close", 98, delegate { Hide(); });
			findText.Text = options.FindText ?? string.Empty;
			replaceText.Text = options.ReplaceText ?? string.Empty;
			matchCase.Checked = options.MatchCase;
			wholeWord.Checked = options.MatchWholeWord;
			searchUp.Checked = options.SearchUp;
			AcceptButton = (IButtonControl) Controls["Find Next"];
		}

		private void AddButton(string text, int y, EventHandler click)
		{
			Button b = new Button { Text = text, Name = text };
			b.SetBounds(320, y, 90, 24);
			b.Click += click;
			Controls.Add(b);
		}

		private void Apply()
		{
			options.FindText = findText.Text;
			options.ReplaceText = replaceText.Text;
			options.MatchCase = matchCase.Checked;
			options.MatchWholeWord = wholeWord.Checked;
			options.SearchUp = searchUp.Checked;
		}

		private void Report(FindReplaceResultSet set)
		{
			status.Text = set.Count == 0 ? "The text was not found." : set.PastDocumentEnd ? "Passed the end of the document." : string.Empty;
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); }
			base.OnFormClosing(e);
		}
	}
}

namespace ActiproSoftware.WinUICore
{
	/// <summary>A menu item that draws its own text (and shortcut).</summary>
	public class OwnerDrawMenuItem : MenuItem
	{
		public OwnerDrawMenuItem() { OwnerDraw = true; }

		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			base.OnMeasureItem(e);
			Size size = TextRenderer.MeasureText(Text ?? string.Empty, SystemInformation.MenuFont);
			e.ItemWidth = size.Width + 24;
			e.ItemHeight = Math.Max(size.Height + 4, SystemInformation.MenuHeight);
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			base.OnDrawItem(e);
			bool selected = (e.State & DrawItemState.Selected) != 0;
			e.Graphics.FillRectangle(selected ? SystemBrushes.Highlight : SystemBrushes.Menu, e.Bounds);
			Color color = !Enabled ? SystemColors.GrayText : selected ? SystemColors.HighlightText : SystemColors.MenuText;
			TextRenderer.DrawText(e.Graphics, (Text ?? string.Empty).Replace("&", "&&"), SystemInformation.MenuFont, new Rectangle(e.Bounds.X + 20, e.Bounds.Y, e.Bounds.Width - 20, e.Bounds.Height), color, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
		}
	}
}

// Stand-in for ActiproSoftware.SyntaxEditor.SyntaxEditor, which no registry serves: a code editor on a WinForms
// RichTextBox with a line-number margin, language colouring, smart indent, undo/redo steps with names, span
// indicators, find/replace, code snippets and printing. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace ActiproSoftware.SyntaxEditor
{
	public enum SyntaxEditorSplitType { None, DualHorizontal, DualVertical, FourWay }

	public class Caret
	{
		private readonly SyntaxEditor editor;
		internal Caret(SyntaxEditor editor) { this.editor = editor; }

		public int Offset
		{
			get { return editor.CaretOffset; }
			set { editor.Box.Select(Math.Max(0, Math.Min(value, editor.Box.TextLength)), 0); }
		}

		public DocumentPosition DocumentPosition
		{
			get { return editor.Document.OffsetToPosition(Offset); }
			set { Offset = editor.Document.PositionToOffset(value); }
		}
	}

	public class Selection
	{
		private readonly SyntaxEditor editor;
		internal Selection(SyntaxEditor editor) { this.editor = editor; }

		/// <summary>Where the selection starts (its anchor).</summary>
		public int StartOffset
		{
			get { return editor.Box.SelectionStart; }
			set { editor.Box.Select(value, Math.Max(0, EndOffset - value)); }
		}

		public int EndOffset
		{
			get { return editor.Box.SelectionStart + editor.Box.SelectionLength; }
			set { int start = editor.Box.SelectionStart; editor.Box.Select(Math.Min(start, value), Math.Abs(value - start)); }
		}

		public int FirstOffset { get { return editor.Box.SelectionStart; } }
		public int LastOffset { get { return EndOffset; } }
		public int Length { get { return editor.Box.SelectionLength; } }
		public void SelectAll() { editor.Box.SelectAll(); }

		/// <summary>Selects the word at the caret.</summary>
		public void SelectWord()
		{
			string t = editor.Box.Text;
			int start = Math.Min(editor.Box.SelectionStart, t.Length), end = start;
			while (start > 0 && IsWordChar(t[start - 1])) start--;
			while (end < t.Length && IsWordChar(t[end])) end++;
			editor.Box.Select(start, end - start);
		}

		internal static bool IsWordChar(char c) { return char.IsLetterOrDigit(c) || c == '_'; }
	}

	public class FindReplaceOptions
	{
		public string FindText { get; set; }
		public string ReplaceText { get; set; } = string.Empty;
		public bool MatchCase { get; set; }
		public bool MatchWholeWord { get; set; }
		public bool SearchUp { get; set; }
	}

	public class FindReplaceResult
	{
		internal FindReplaceResult(int start, int end) { StartOffset = start; EndOffset = end; }
		public int StartOffset { get; private set; }
		public int EndOffset { get; private set; }
		public int Length { get { return EndOffset - StartOffset; } }
	}

	public class FindReplaceResultSet : IEnumerable
	{
		private readonly ArrayList results = new ArrayList();
		public int Count { get { return results.Count; } }
		public object this[int index] { get { return results[index]; } }
		public bool PastDocumentEnd { get; internal set; }
		internal void Add(FindReplaceResult r) { results.Add(r); }
		public IEnumerator GetEnumerator() { return results.GetEnumerator(); }
	}

	public class FindReplace
	{
		private readonly SyntaxEditor editor;
		internal FindReplace(SyntaxEditor editor) { this.editor = editor; }

		private int Next(string text, FindReplaceOptions options, int from, bool up)
		{
			StringComparison cmp = options.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			string find = options.FindText;
			int i = from;
			while (true)
			{
				i = up ? (i < 0 ? -1 : text.LastIndexOf(find, Math.Min(i, text.Length - 1), cmp)) : text.IndexOf(find, Math.Max(0, i), cmp);
				if (i < 0) return -1;
				bool whole = !options.MatchWholeWord
					|| ((i == 0 || !Selection.IsWordChar(text[i - 1])) && (i + find.Length >= text.Length || !Selection.IsWordChar(text[i + find.Length])));
				if (whole) return i;
				i = up ? i - 1 : i + 1;
			}
		}

		/// <summary>Finds the next match after the selection (wrapping at the end) and selects it.</summary>
		public FindReplaceResultSet Find(FindReplaceOptions options)
		{
			FindReplaceResultSet set = new FindReplaceResultSet();
			if (string.IsNullOrEmpty(options.FindText)) return set;
			string text = editor.Box.Text;
			int from = options.SearchUp ? editor.Box.SelectionStart - 1 : editor.Box.SelectionStart + editor.Box.SelectionLength;
			int i = Next(text, options, from, options.SearchUp);
			if (i < 0)
			{
				set.PastDocumentEnd = true;
				i = Next(text, options, options.SearchUp ? text.Length - 1 : 0, options.SearchUp);
			}
			if (i < 0) return set;
			set.Add(new FindReplaceResult(i, i + options.FindText.Length));
			editor.Box.Select(i, options.FindText.Length);
			editor.Box.ScrollToCaret();
			return set;
		}

		/// <summary>Replaces the selected match, then finds the next.</summary>
		public FindReplaceResultSet Replace(FindReplaceOptions options)
		{
			StringComparison cmp = options.MatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
			if (editor.Box.SelectionLength > 0 && string.Equals(editor.Box.SelectedText, options.FindText, cmp))
			{
				int start = editor.Box.SelectionStart;
				string t = editor.Box.Text;
				editor.Document.SetText(t.Substring(0, start) + options.ReplaceText + t.Substring(start + editor.Box.SelectionLength), DocumentModificationType.Replace, start + options.ReplaceText.Length);
			}
			return Find(options);
		}

		public FindReplaceResultSet ReplaceAll(FindReplaceOptions options)
		{
			FindReplaceResultSet set = new FindReplaceResultSet();
			if (string.IsNullOrEmpty(options.FindText)) return set;
			string text = editor.Box.Text;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			int last = 0, i;
			while ((i = Next(text, options, last, false)) >= 0)
			{
				sb.Append(text, last, i - last).Append(options.ReplaceText);
				set.Add(new FindReplaceResult(i, i + options.FindText.Length));
				last = i + options.FindText.Length;
			}
			sb.Append(text, last, text.Length - last);
			if (set.Count > 0) editor.Document.SetText(sb.ToString(), DocumentModificationType.ReplaceAll, editor.CaretOffset);
			return set;
		}
	}

	/// <summary>The view of the document: selection, clipboard, indenting, commenting, scrolling.</summary>
	public class EditorView
	{
		private readonly SyntaxEditor editor;

		internal EditorView(SyntaxEditor editor)
		{
			this.editor = editor;
			Selection = new Selection(editor);
			FindReplace = new FindReplace(editor);
		}

		public Selection Selection { get; private set; }
		public FindReplace FindReplace { get; private set; }

		public int FirstVisibleDisplayLineIndex
		{
			get { return editor.Box.GetLineFromCharIndex(editor.Box.GetCharIndexFromPosition(new Point(1, 1))); }
			set { editor.ScrollToLine(value); }
		}

		public void CopyToClipboard() { editor.Box.Copy(); }

		public void CutToClipboard()
		{
			if (editor.Box.SelectionLength == 0 || editor.Document.ReadOnly) return;
			Clipboard.SetText(editor.Box.SelectedText);
			ReplaceSelection(string.Empty, DocumentModificationType.Cut);
		}

		public void PasteFromClipboard()
		{
			if (editor.Document.ReadOnly || !Clipboard.ContainsText()) return;
			ReplaceSelection(Clipboard.GetText().Replace("\r\n", "\n"), DocumentModificationType.Paste);
		}

		public void Delete()
		{
			if (editor.Document.ReadOnly) return;
			if (editor.Box.SelectionLength > 0) ReplaceSelection(string.Empty, DocumentModificationType.Delete);
			else if (editor.Box.SelectionStart < editor.Box.TextLength)
				editor.Document.DeleteText(DocumentModificationType.Delete, editor.Box.SelectionStart, 1);
		}

		private void ReplaceSelection(string value, DocumentModificationType type)
		{
			int start = editor.Box.SelectionStart;
			string t = editor.Box.Text;
			// Mono's SelectionLength counts a line break as two: the selected text's length is the text's
			editor.Document.SetText(t.Substring(0, start) + value + t.Substring(start + editor.Box.SelectedText.Length), type, start + value.Length);
		}

		public void EnsureVisible(int offset, bool centre)
		{
			int caret = editor.Box.SelectionStart, length = editor.Box.SelectionLength;
			editor.Box.Select(offset, 0);
			editor.Box.ScrollToCaret();
			editor.Box.Select(caret, length);
		}

		public void GoToLine(int line)
		{
			int offset = editor.Box.GetFirstCharIndexFromLine(Math.Max(0, Math.Min(line, editor.Box.Lines.Length - 1)));
			if (offset < 0) return;
			editor.Box.Select(offset, 0);
			editor.Box.ScrollToCaret();
			editor.Box.Focus();
		}

		public void Indent() { ChangeLines(DocumentModificationType.Indent, line => "\t" + line); }
		public void Outdent() { ChangeLines(DocumentModificationType.Outdent, line => line.StartsWith("\t") ? line.Substring(1) : line.StartsWith("    ") ? line.Substring(4) : line); }
		public void CommentLines(string prefix) { ChangeLines(DocumentModificationType.Comment, line => prefix + line); }

		public void UncommentLines(string prefix)
		{
			ChangeLines(DocumentModificationType.Uncomment, line =>
			{
				int i = 0;
				while (i < line.Length && (line[i] == ' ' || line[i] == '\t')) i++;
				return string.CompareOrdinal(line, i, prefix, 0, prefix.Length) == 0 ? line.Substring(0, i) + line.Substring(i + prefix.Length) : line;
			});
		}

		/// <summary>Applies a change to each line the selection touches, as one step, keeping those lines selected.</summary>
		private void ChangeLines(DocumentModificationType type, Func<string, string> change)
		{
			if (editor.Document.ReadOnly) return;
			string t = editor.Box.Text;
			int start = editor.Box.SelectionStart, end = start + editor.Box.SelectionLength;
			int first = t.LastIndexOf('\n', Math.Max(0, start - 1)) + 1;
			if (start == 0) first = 0;
			if (end > start && end > 0 && t[end - 1] == '\n') end--;
			int last = t.IndexOf('\n', end);
			if (last < 0) last = t.Length;
			string[] lines = t.Substring(first, last - first).Split('\n');
			for (int i = 0; i < lines.Length; i++) lines[i] = change(lines[i]);
			string block = string.Join("\n", lines);
			editor.Document.SetText(t.Substring(0, first) + block + t.Substring(last), type, first);
			editor.Box.Select(first, block.Length);
		}
	}

	public class SyntaxEditor : UserControl
	{
		private readonly RichTextBox box = new RichTextBox();
		private readonly LineNumberMargin margin;
		private readonly Timer parseTimer = new Timer();
		private Document document;
		private string lastText = string.Empty;
		private bool settingText;
		private bool lineNumbers = true;

		public SyntaxEditor()
		{
			margin = new LineNumberMargin(this);
			box.Dock = DockStyle.Fill;
			box.AcceptsTab = true;
			box.WordWrap = false;
			box.DetectUrls = false;
			box.HideSelection = false;
			box.ScrollBars = RichTextBoxScrollBars.Both;
			box.BorderStyle = BorderStyle.None;
			box.Font = new Font(FontFamily.GenericMonospace, 9.75f);
			box.TextChanged += OnBoxTextChanged;
			box.KeyDown += OnBoxKeyDown;
			box.KeyPress += (s, e) => OnKeyPress(e);
			box.KeyUp += (s, e) => OnKeyUp(e);
			box.MouseDown += OnBoxMouseDown;
			box.MouseUp += OnBoxMouseUp;
			box.GotFocus += (s, e) => OnGotFocus(e);
			box.LostFocus += (s, e) => OnLostFocus(e);
			box.VScroll += (s, e) => margin.Invalidate();
			box.SelectionChanged += (s, e) => margin.Invalidate();
			Controls.Add(box);
			Controls.Add(margin);
			parseTimer.Interval = 500;
			parseTimer.Tick += delegate { parseTimer.Stop(); if (document != null) document.Reparse(); };
			Caret = new Caret(this);
			SelectedView = new EditorView(this);
			IntelliPrompt = new IntelliPrompt(this);
			Document = new Document();
		}

		internal RichTextBox Box { get { return box; } }
		internal string BoxText { get { return box.Text; } }
		internal int CaretOffset { get { return box.SelectionStart; } }

		public Caret Caret { get; private set; }
		public EditorView SelectedView { get; private set; }
		public IntelliPrompt IntelliPrompt { get; private set; }
		/// <summary>
		/// These four settings are only stored and change nothing in this stub, while the library's
		/// editor uses them to highlight matching brackets and to split itself into several views.
		/// </summary>
		public bool BracketHighlightingInclusive { get; set; }
		public bool BracketHighlightingVisible { get; set; }
		public SyntaxEditorSplitType SplitType { get; set; }
		public bool VerticalScrollBarHintEnabled { get; set; }

		public bool LineNumberMarginVisible
		{
			get { return lineNumbers; }
			set { lineNumbers = value; margin.Visible = value; }
		}

		public event SyntaxLanguageEventHandler DocumentSyntaxLanguageLoaded;
		public event DocumentModificationEventHandler DocumentTextChanged;
		public event ContextMenuRequestEventHandler ContextMenuRequested;
		public event SmartIndentEventHandler SmartIndent;
		public event UndoRedoStateChangedEventHandler DocumentUndoRedoStateChanged;
		public event DocumentModificationEventHandler DocumentAutomaticOutliningComplete;
		public event EventHandler DocumentSemanticParseDataChanged;

		public Document Document
		{
			get { return document; }
			set
			{
				string text = value == null ? string.Empty : value.Text;
				if (document != null) document.Editor = null;
				document = value ?? new Document();
				SetBoxText(text, 0);
				document.Editor = this;
				ApplyReadOnly();
				if (document.Language != null) LanguageLoaded();
			}
		}

		[Browsable(false)]
		public override string Text
		{
			get { return box.Text; }
			set { Document.SetText((value ?? string.Empty).Replace("\r\n", "\n"), DocumentModificationType.Programmatic, 0); Document.Modified = false; }
		}

		public override Font Font
		{
			get { return box.Font; }
			set { box.Font = value; Recolor(); margin.Invalidate(); }
		}

		public new void Select() { box.Select(); }
		public new bool Focus() { return box.Focus(); }

		// ------------------------------------------------ text

		internal void SetBoxText(string value, int? caret)
		{
			settingText = true;
			try
			{
				box.Select(0, 0);
				box.Text = value;
				lastText = box.Text;
				if (caret.HasValue) box.Select(Math.Max(0, Math.Min(caret.Value, box.TextLength)), 0);
			}
			finally { settingText = false; }
			if (document != null) document.TextSetFromEditor();
			Recolor();
			ShowIndicators();
			margin.Invalidate();
		}

		private void OnBoxTextChanged(object sender, EventArgs e)
		{
			if (settingText || document == null) return;
			string before = lastText;
			lastText = box.Text;
			document.TypedChange(before, Math.Min(box.SelectionStart, before.Length));
			RecolorLine(box.GetLineFromCharIndex(box.SelectionStart));
			margin.Invalidate();
		}

		internal void RaiseTextChanged(DocumentModificationEventArgs e)
		{
			if (DocumentTextChanged != null) DocumentTextChanged(this, e);
			if (SemanticParserService.IsRunning) { parseTimer.Stop(); parseTimer.Start(); }
		}

		internal void RaiseUndoRedoStateChanged(UndoRedoStateChangedEventArgs e)
		{
			if (DocumentUndoRedoStateChanged != null) DocumentUndoRedoStateChanged(this, e);
		}

		internal void RaiseSemanticParseDataChanged()
		{
			if (DocumentSemanticParseDataChanged != null) DocumentSemanticParseDataChanged(this, EventArgs.Empty);
		}

		internal void RaiseOutliningComplete()
		{
			if (DocumentAutomaticOutliningComplete != null) DocumentAutomaticOutliningComplete(this, new DocumentModificationEventArgs(DocumentModificationType.Programmatic));
		}

		internal void LanguageLoaded()
		{
			Recolor();
			if (DocumentSyntaxLanguageLoaded != null) DocumentSyntaxLanguageLoaded(this, new SyntaxLanguageEventArgs(document.Language));
		}

		internal void ApplyReadOnly()
		{
			box.ReadOnly = document.ReadOnly;
			box.BackColor = SystemColors.Window;
		}

		internal void ScrollToLine(int line)
		{
			int caret = box.SelectionStart, length = box.SelectionLength;
			int last = box.GetFirstCharIndexFromLine(Math.Max(0, box.Lines.Length - 1));
			box.Select(Math.Max(0, last), 0);
			box.ScrollToCaret();
			int first = box.GetFirstCharIndexFromLine(Math.Max(0, Math.Min(line, box.Lines.Length - 1)));
			box.Select(Math.Max(0, first), 0);
			box.ScrollToCaret();
			box.Select(caret, length);
		}

		// ------------------------------------------------ keys and mouse

		private void OnBoxKeyDown(object sender, KeyEventArgs e)
		{
			OnKeyDown(e);
			if (e.Handled) return;
			if (e.KeyCode == Keys.Enter && !e.Control && !e.Alt && !document.ReadOnly)
			{
				e.SuppressKeyPress = true;
				e.Handled = true;
				InsertNewLine();
				return;
			}
			if (e.Control && !e.Alt)
			{
				switch (e.KeyCode)
				{
					case Keys.Z: e.SuppressKeyPress = e.Handled = true; document.UndoRedo.Undo(); return;
					case Keys.Y: e.SuppressKeyPress = e.Handled = true; document.UndoRedo.Redo(); return;
					case Keys.X: e.SuppressKeyPress = e.Handled = true; SelectedView.CutToClipboard(); return;
					case Keys.V: e.SuppressKeyPress = e.Handled = true; SelectedView.PasteFromClipboard(); return;
				}
			}
			if (e.KeyCode == Keys.Tab && box.SelectionLength > 0 && box.SelectedText.IndexOf('\n') >= 0)
			{
				e.SuppressKeyPress = e.Handled = true;
				if (e.Shift) SelectedView.Outdent(); else SelectedView.Indent();
				return;
			}
			if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Left || e.KeyCode == Keys.Right || e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
				document.CloseTyping();
		}

		/// <summary>A new line gets the indent of the line above, as changed by the SmartIndent handlers.</summary>
		private void InsertNewLine()
		{
			int caret = box.SelectionStart;
			string t = box.Text;
			int lineStart = caret == 0 ? 0 : t.LastIndexOf('\n', caret - 1) + 1;
			int tabs = 0;
			for (int i = lineStart; i < caret && i < t.Length && (t[i] == '\t' || t[i] == ' '); i++) tabs += t[i] == '\t' ? 1 : 0;
			SmartIndentEventArgs args = new SmartIndentEventArgs(tabs);
			if (SmartIndent != null) SmartIndent(this, args);
			string insert = "\n" + new string('\t', Math.Max(0, args.IndentAmount));
			string before = t;
			string selected = box.SelectedText;
			document.SetText(t.Substring(0, caret) + insert + t.Substring(caret + selected.Length), DocumentModificationType.Typing, caret + insert.Length);
		}

		private void OnBoxMouseDown(object sender, MouseEventArgs e)
		{
			document.CloseTyping();
			OnMouseDown(e);
		}

		private void OnBoxMouseUp(object sender, MouseEventArgs e)
		{
			OnMouseUp(e);
			if (e.Button != MouseButtons.Right) return;
			ContextMenuRequestEventArgs args = new ContextMenuRequestEventArgs(e.Location);
			if (ContextMenuRequested != null) ContextMenuRequested(this, args);
			if (args.Cancel) return;
			if (ContextMenuStrip != null) ContextMenuStrip.Show(box, e.Location);
			else if (ContextMenu != null) ContextMenu.Show(box, e.Location);
		}

		// ------------------------------------------------ colouring and indicators

		private void Recolor()
		{
			if (document == null) return;
			int start = box.SelectionStart, length = box.SelectionLength;
			settingText = true;
			try
			{
				box.SelectAll();
				box.SelectionColor = ForeColor;
				if (document.Language != null)
					foreach (Token token in document.Tokens)
					{
						Color c = document.Language.GetColor(token);
						if (c.IsEmpty) continue;
						box.Select(token.StartOffset, token.Length);
						box.SelectionColor = c;
					}
				box.Select(start, length);
			}
			finally { settingText = false; }
		}

		private void RecolorLine(int line)
		{
			if (document == null || document.Language == null || line < 0) return;
			int lineStart = box.GetFirstCharIndexFromLine(line);
			if (lineStart < 0) return;
			int lineEnd = line + 1 < box.Lines.Length ? box.GetFirstCharIndexFromLine(line + 1) : box.TextLength;
			int start = box.SelectionStart, length = box.SelectionLength;
			settingText = true;
			try
			{
				box.Select(lineStart, lineEnd - lineStart);
				box.SelectionColor = ForeColor;
				foreach (Token token in document.Tokens)
				{
					if (token.EndOffset <= lineStart || token.StartOffset >= lineEnd) continue;
					Color c = document.Language.GetColor(token);
					if (c.IsEmpty) continue;
					box.Select(token.StartOffset, token.Length);
					box.SelectionColor = c;
				}
				box.Select(start, length);
			}
			finally { settingText = false; }
		}

		/// <summary>Marks the spans of the indicator layers (a wavy underline is not offered by the box, so a tint).</summary>
		internal void ShowIndicators()
		{
			if (document == null) return;
			int start = box.SelectionStart, length = box.SelectionLength;
			settingText = true;
			try
			{
				box.SelectAll();
				box.SelectionBackColor = box.BackColor;
				foreach (SpanIndicatorLayer layer in document.SpanIndicatorLayers)
					foreach (SpanIndicator indicator in layer)
					{
						if (indicator.TextRange.EndOffset > box.TextLength) continue;
						box.Select(indicator.TextRange.StartOffset, indicator.TextRange.Length);
						box.SelectionBackColor = Color.FromArgb(255, 220, 220);
					}
				box.Select(start, length);
			}
			finally { settingText = false; }
		}

		// ------------------------------------------------ printing

		public void Print(bool showDialog)
		{
			using (PrintDialog dialog = new PrintDialog())
			using (PrintDocument doc = CreatePrintDocument())
			{
				dialog.Document = doc;
				if (!showDialog || dialog.ShowDialog(this) == DialogResult.OK) doc.Print();
			}
		}

		public void PrintPreview()
		{
			using (PrintPreviewDialog dialog = new PrintPreviewDialog())
			using (PrintDocument doc = CreatePrintDocument())
			{
				dialog.Document = doc;
				dialog.ShowDialog(this);
			}
		}

		/// <summary>Prints the lines with their numbers, as many as fit on each page.</summary>
		private PrintDocument CreatePrintDocument()
		{
			PrintDocument doc = new PrintDocument();
			string[] lines = null;
			int next = 0;
			doc.BeginPrint += delegate { lines = box.Text.Split('\n'); next = 0; };
			doc.PrintPage += (s, e) =>
			{
				float y = e.MarginBounds.Top, h = box.Font.GetHeight(e.Graphics);
				int digits = lines.Length.ToString().Length;
				while (next < lines.Length && y + h <= e.MarginBounds.Bottom)
				{
					e.Graphics.DrawString((next + 1).ToString().PadLeft(digits) + "  " + lines[next].Replace("\t", "    "), box.Font, Brushes.Black, e.MarginBounds.Left, y);
					y += h;
					next++;
				}
				e.HasMorePages = next < lines.Length;
			};
			return doc;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) parseTimer.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>The margin left of the text with the line numbers.</summary>
		private class LineNumberMargin : Control
		{
			private readonly SyntaxEditor editor;

			public LineNumberMargin(SyntaxEditor editor)
			{
				this.editor = editor;
				Dock = DockStyle.Left;
				Width = 44;
				BackColor = SystemColors.Control;
				SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				base.OnPaint(e);
				RichTextBox box = editor.box;
				if (box.TextLength == 0 && box.Lines.Length == 0) return;
				int first = box.GetLineFromCharIndex(box.GetCharIndexFromPosition(new Point(1, 1)));
				int count = box.Lines.Length;
				for (int line = first; line < Math.Max(count, 1); line++)
				{
					int index = box.GetFirstCharIndexFromLine(line);
					if (index < 0) break;
					int y = box.GetPositionFromCharIndex(index).Y;
					if (y > Height) break;
					TextRenderer.DrawText(e.Graphics, (line + 1).ToString(), box.Font, new Rectangle(0, y, Width - 4, box.Font.Height), Color.Teal, TextFormatFlags.Right);
				}
			}
		}
	}
}

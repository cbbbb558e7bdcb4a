// Stand-in for ActiproSoftware.SyntaxEditor's document model (document, positions, undo/redo stacks, span
// indicators, tokens), which no registry serves. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.Drawing;

namespace ActiproSoftware.SyntaxEditor
{
	/// <summary>
	/// Holds a document's text, either in its own field or, once an Editor is attached, through the
	/// editor's BoxText and SetBoxText. Each non-programmatic SetText pushes the whole prior text
	/// and caret as one named undo step and clears the redo stack, while a Programmatic set clears
	/// all undo and redo history. TypedChange folds consecutive typing into the last "Typing" step
	/// until CloseTyping or an undo or redo closes it, and Restore swaps whole-text snapshots
	/// between the two stacks. Tokens are built lazily, by the language's Tokenize or as runs of
	/// whitespace and non-whitespace, dropped on every change, and walked by TextStream. Changes to
	/// span indicator layers ask the editor to show indicators, and setting Language or automatic
	/// outlining reparses the text into SemanticParseData.
	/// </summary>
	public enum DocumentModificationType { Typing, UserTyping, Paste, Cut, Delete, Indent, Outdent, Comment, Uncomment, Replace, ReplaceAll, Undo, Redo, Programmatic }
	public enum OutliningMode { None, Manual, Automatic }

	/// <summary>A line (0-based) and a character in it (0-based).</summary>
	public struct DocumentPosition
	{
		public DocumentPosition(int line, int character) { Line = line; Character = character; }
		public int Line { get; set; }
		public int Character { get; set; }
	}

	public struct TextRange
	{
		public TextRange(int startOffset, int endOffset) { StartOffset = startOffset; EndOffset = endOffset; }
		public int StartOffset { get; private set; }
		public int EndOffset { get; private set; }
		public int Length { get { return EndOffset - StartOffset; } }
	}

	/// <summary>A parse error of the document.</summary>
	public class SyntaxError
	{
		public SyntaxError(TextRange textRange, string message) { TextRange = textRange; Message = message; }
		public TextRange TextRange { get; private set; }
		public string Message { get; private set; }
	}

	/// <summary>What the semantic parser found in a document.</summary>
	public interface ICompilationUnit
	{
		IList SyntaxErrors { get; }
	}

	public class DocumentModificationEventArgs : EventArgs
	{
		public DocumentModificationEventArgs(DocumentModificationType type) { Type = type; }
		public DocumentModificationType Type { get; private set; }
	}

	public class UndoRedoStateChangedEventArgs : EventArgs
	{
		public UndoRedoStateChangedEventArgs(bool enabledStatesChanged) { EnabledStatesChanged = enabledStatesChanged; }
		public bool EnabledStatesChanged { get; private set; }
	}

	public class SyntaxLanguageEventArgs : EventArgs
	{
		public SyntaxLanguageEventArgs(SyntaxLanguage language) { Language = language; }
		public SyntaxLanguage Language { get; private set; }
	}

	public class SmartIndentEventArgs : EventArgs
	{
		public SmartIndentEventArgs(int indentAmount) { IndentAmount = indentAmount; }
		/// <summary>The indent, in levels, of the new line.</summary>
		public int IndentAmount { get; set; }
	}

	public class ContextMenuRequestEventArgs : EventArgs
	{
		public ContextMenuRequestEventArgs(Point location) { MenuLocation = location; }
		public Point MenuLocation { get; private set; }
		public bool Cancel { get; set; }
	}

	public delegate void DocumentModificationEventHandler(object sender, DocumentModificationEventArgs e);
	public delegate void UndoRedoStateChangedEventHandler(object sender, UndoRedoStateChangedEventArgs e);
	public delegate void SyntaxLanguageEventHandler(object sender, SyntaxLanguageEventArgs e);
	public delegate void SmartIndentEventHandler(object sender, SmartIndentEventArgs e);
	public delegate void ContextMenuRequestEventHandler(object sender, ContextMenuRequestEventArgs e);

	// ------------------------------------------------------------------ undo / redo

	/// <summary>A named step: the text and caret before it.</summary>
	internal class UndoStep
	{
		public string Name, Text;
		public int Caret;
	}

	public class UndoRedoStack
	{
		private readonly ArrayList steps = new ArrayList();
		public int Count { get { return steps.Count; } }
		/// <summary>The name of the step at index (0 is the oldest).</summary>
		public string GetName(int index) { return ((UndoStep) steps[index]).Name; }
		internal void Push(UndoStep step) { steps.Add(step); }
		internal UndoStep Pop() { UndoStep s = (UndoStep) steps[steps.Count - 1]; steps.RemoveAt(steps.Count - 1); return s; }
		internal UndoStep Peek() { return steps.Count == 0 ? null : (UndoStep) steps[steps.Count - 1]; }
		internal void Clear() { steps.Clear(); }
	}

	public class UndoRedoManager
	{
		private readonly Document document;
		internal UndoRedoManager(Document document) { this.document = document; }

		public UndoRedoStack UndoStack { get; } = new UndoRedoStack();
		public UndoRedoStack RedoStack { get; } = new UndoRedoStack();
		public bool CanUndo { get { return UndoStack.Count > 0; } }
		public bool CanRedo { get { return RedoStack.Count > 0; } }

		public void Undo() { if (CanUndo) document.Restore(UndoStack, RedoStack, "Undo"); }
		public void Redo() { if (CanRedo) document.Restore(RedoStack, UndoStack, "Redo"); }

		public void ClearAll()
		{
			bool had = CanUndo || CanRedo;
			UndoStack.Clear();
			RedoStack.Clear();
			if (had) document.RaiseUndoRedoStateChanged(true);
		}
	}

	// ------------------------------------------------------------------ span indicators

	/// <summary>A mark on a span of text (a squiggle for syntax errors).</summary>
	public abstract class SpanIndicator
	{
		public TextRange TextRange { get; internal set; }
		public abstract Color Color { get; }
	}

	public class SyntaxErrorSpanIndicator : SpanIndicator
	{
		public override Color Color { get { return Color.Red; } }
	}

	public class SpanIndicatorLayer : IEnumerable
	{
		private readonly ArrayList indicators = new ArrayList();

		public SpanIndicatorLayer(string key, int displayPriority)
		{
			Key = key;
			DisplayPriority = displayPriority;
		}

		public string Key { get; private set; }
		public int DisplayPriority { get; private set; }
		public int Count { get { return indicators.Count; } }
		internal Document Document { get; set; }

		public void Add(SpanIndicator indicator, int offset, int length)
		{
			if (Document != null && (offset < 0 || offset + length > Document.Length)) throw new ArgumentOutOfRangeException("offset");
			indicator.TextRange = new TextRange(offset, offset + length);
			indicators.Add(indicator);
			if (Document != null) Document.IndicatorsChanged();
		}

		public void Remove(SpanIndicator indicator)
		{
			indicators.Remove(indicator);
			if (Document != null) Document.IndicatorsChanged();
		}

		public IEnumerator GetEnumerator() { return indicators.GetEnumerator(); }
	}

	public class SpanIndicatorLayerCollection : IEnumerable
	{
		private readonly ArrayList layers = new ArrayList();
		private readonly Document document;
		internal SpanIndicatorLayerCollection(Document document) { this.document = document; }

		public int Count { get { return layers.Count; } }
		public SpanIndicatorLayer this[string key] { get { foreach (SpanIndicatorLayer l in layers) if (l.Key == key) return l; return null; } }

		public void Add(SpanIndicatorLayer layer)
		{
			layer.Document = document;
			layers.Add(layer);
			document.IndicatorsChanged();
		}

		public void Remove(SpanIndicatorLayer layer)
		{
			layers.Remove(layer);
			layer.Document = null;
			document.IndicatorsChanged();
		}

		public IEnumerator GetEnumerator() { return layers.GetEnumerator(); }
	}

	public class DocumentOutlining
	{
		private readonly Document document;
		private OutliningMode mode;
		internal DocumentOutlining(Document document) { this.document = document; }

		/// <summary>Automatic outlining follows each parse of the document.</summary>
		public OutliningMode Mode { get { return mode; } set { mode = value; if (value == OutliningMode.Automatic) document.Reparse(); } }
	}

	// ------------------------------------------------------------------ tokens

	public class Token
	{
		public Token(string key, int startOffset, int endOffset) { Key = key; StartOffset = startOffset; EndOffset = endOffset; }
		public string Key { get; private set; }
		public int StartOffset { get; private set; }
		public int EndOffset { get; private set; }
		public int Length { get { return EndOffset - StartOffset; } }
	}

	/// <summary>Walks the tokens of a document from an offset.</summary>
	public class TextStream
	{
		private readonly IList tokens;
		private int index;

		internal TextStream(IList tokens, int offset)
		{
			this.tokens = tokens;
			index = tokens.Count;
			for (int i = 0; i < tokens.Count; i++)
				if (((Token) tokens[i]).EndOffset > offset) { index = i; break; }
			Offset = offset;
		}

		public int Offset { get; private set; }
		public Token Token { get { return index >= 0 && index < tokens.Count ? (Token) tokens[index] : null; } }

		public void GoToPreviousToken()
		{
			if (index > 0) index--;
			Token t = Token;
			Offset = t == null ? 0 : t.StartOffset;
		}

		public void GoToNextToken()
		{
			if (index < tokens.Count) index++;
			Token t = Token;
			Offset = t == null ? (tokens.Count == 0 ? 0 : ((Token) tokens[tokens.Count - 1]).EndOffset) : t.StartOffset;
		}
	}

	/// <summary>A language: how text splits into tokens, which are highlighted, and what a parse finds.</summary>
	public abstract class SyntaxLanguage
	{
		protected SyntaxLanguage(string key) { Key = key; }
		public string Key { get; private set; }

		/// <summary>Splits text into tokens (each character belongs to one).</summary>
		public abstract IList Tokenize(string text);

		/// <summary>The colour of a token, or Color.Empty for the default.</summary>
		public virtual Color GetColor(Token token) { return Color.Empty; }

		/// <summary>Parses the text; the result becomes the document's SemanticParseData.</summary>
		public virtual object Parse(string text) { return null; }
	}

	/// <summary>Starts the background parsing of documents (after each pause in typing).</summary>
	public static class SemanticParserService
	{
		public static bool IsRunning { get; private set; }
		public static void Start() { IsRunning = true; }
		public static void Stop() { IsRunning = false; }
	}

	// ------------------------------------------------------------------ document

	public class Document
	{
		private string text = string.Empty;
		private SyntaxLanguage language;
		private IList tokens;
		private bool modified;

		public Document()
		{
			UndoRedo = new UndoRedoManager(this);
			SpanIndicatorLayers = new SpanIndicatorLayerCollection(this);
			Outlining = new DocumentOutlining(this);
		}

		internal SyntaxEditor Editor { get; set; }
		public UndoRedoManager UndoRedo { get; private set; }
		public SpanIndicatorLayerCollection SpanIndicatorLayers { get; private set; }
		public DocumentOutlining Outlining { get; private set; }
		public object LanguageData { get; set; }
		public object SemanticParseData { get; private set; }
		public bool LineModificationMarkingEnabled { get; set; }

		public bool Modified
		{
			get { return modified; }
			set { modified = value; if (Editor != null) Editor.Invalidate(true); }
		}

		public bool ReadOnly
		{
			get { return readOnly; }
			set { readOnly = value; if (Editor != null) Editor.ApplyReadOnly(); }
		}
		private bool readOnly;

		public SyntaxLanguage Language
		{
			get { return language; }
			set
			{
				language = value;
				tokens = null;
				if (Editor != null) Editor.LanguageLoaded();
				Reparse();
			}
		}

		public string Text
		{
			get { return Editor != null ? Editor.BoxText : text; }
			set { SetText(value ?? string.Empty, DocumentModificationType.Programmatic, null); }
		}

		public int Length { get { return Text.Length; } }

		internal IList Tokens
		{
			get
			{
				if (tokens == null) tokens = language == null ? DefaultTokens(Text) : language.Tokenize(Text);
				return tokens;
			}
		}

		private static IList DefaultTokens(string text)
		{
			ArrayList list = new ArrayList();
			int i = 0;
			while (i < text.Length)
			{
				int start = i;
				bool space = char.IsWhiteSpace(text[i]);
				while (i < text.Length && char.IsWhiteSpace(text[i]) == space) i++;
				list.Add(new Token(space ? "WhitespaceToken" : "TextToken", start, i));
			}
			return list;
		}

		public DocumentPosition OffsetToPosition(int offset)
		{
			string t = Text;
			if (offset < 0 || offset > t.Length) throw new ArgumentOutOfRangeException("offset");
			int line = 0, lineStart = 0;
			for (int i = 0; i < offset; i++)
				if (t[i] == '\n') { line++; lineStart = i + 1; }
			return new DocumentPosition(line, offset - lineStart);
		}

		public int PositionToOffset(DocumentPosition position)
		{
			string t = Text;
			int offset = 0;
			for (int line = 0; line < position.Line; line++)
			{
				int next = t.IndexOf('\n', offset);
				if (next < 0) throw new ArgumentOutOfRangeException("position");
				offset = next + 1;
			}
			int end = t.IndexOf('\n', offset);
			if (end < 0) end = t.Length;
			if (position.Character < 0 || offset + position.Character > end) throw new ArgumentOutOfRangeException("position");
			return offset + position.Character;
		}

		public TextStream GetTextStream(int offset) { return new TextStream(Tokens, offset); }

		public void InsertText(DocumentModificationType type, int offset, string value)
		{
			string t = Text;
			if (offset < 0 || offset > t.Length) throw new ArgumentOutOfRangeException("offset");
			SetText(t.Substring(0, offset) + value + t.Substring(offset), type, offset + value.Length);
		}

		public void DeleteText(DocumentModificationType type, int offset, int length)
		{
			string t = Text;
			SetText(t.Substring(0, offset) + t.Substring(offset + length), type, offset);
		}

		/// <summary>Replaces the whole text as one undoable step named after the modification.</summary>
		internal void SetText(string value, DocumentModificationType type, int? caret)
		{
			string before = Text;
			if (before == value) return;
			if (type != DocumentModificationType.Programmatic)
				PushUndo(StepName(type), before, Editor != null ? Editor.CaretOffset : 0);
			else
				UndoRedo.ClearAll();
			if (Editor != null) Editor.SetBoxText(value, caret);
			else text = value;
			Changed(type);
		}

		private static string StepName(DocumentModificationType type)
		{
			switch (type)
			{
				case DocumentModificationType.Typing:
				case DocumentModificationType.UserTyping:	return "Typing";
				case DocumentModificationType.ReplaceAll:	return "Replace All";
				default:									return type.ToString();
			}
		}

		internal void PushUndo(string name, string before, int caret)
		{
			bool wasEmpty = !UndoRedo.CanUndo, redoHad = UndoRedo.CanRedo;
			UndoRedo.UndoStack.Push(new UndoStep { Name = name, Text = before, Caret = caret });
			UndoRedo.RedoStack.Clear();
			RaiseUndoRedoStateChanged(wasEmpty || redoHad);
		}

		/// <summary>Typing keeps extending the last "Typing" step instead of making one per key.</summary>
		internal void TypedChange(string before, int caret)
		{
			UndoStep last = UndoRedo.UndoStack.Peek();
			if (last == null || last.Name != "Typing" || !typingOpen) PushUndo("Typing", before, caret);
			typingOpen = true;
			Changed(DocumentModificationType.Typing);
		}

		private bool typingOpen;
		internal void CloseTyping() { typingOpen = false; }

		internal void Restore(UndoRedoStack from, UndoRedoStack to, string name)
		{
			UndoStep step = from.Pop();
			to.Push(new UndoStep { Name = step.Name, Text = Text, Caret = Editor != null ? Editor.CaretOffset : 0 });
			typingOpen = false;
			if (Editor != null) Editor.SetBoxText(step.Text, step.Caret);
			else text = step.Text;
			Changed(name == "Undo" ? DocumentModificationType.Undo : DocumentModificationType.Redo);
			RaiseUndoRedoStateChanged(true);
		}

		internal void RaiseUndoRedoStateChanged(bool enabledStatesChanged)
		{
			if (Editor != null) Editor.RaiseUndoRedoStateChanged(new UndoRedoStateChangedEventArgs(enabledStatesChanged));
		}

		private void Changed(DocumentModificationType type)
		{
			tokens = null;
			modified = true;
			if (Editor != null) Editor.RaiseTextChanged(new DocumentModificationEventArgs(type));
		}

		/// <summary>Parses the text with the language and tells the editor; automatic outlining completes with it.</summary>
		internal void Reparse()
		{
			if (language == null) return;
			SemanticParseData = language.Parse(Text);
			if (Editor != null)
			{
				Editor.RaiseSemanticParseDataChanged();
				if (Outlining.Mode == OutliningMode.Automatic) Editor.RaiseOutliningComplete();
			}
		}

		internal void TextSetFromEditor() { tokens = null; }
		internal void IndicatorsChanged() { if (Editor != null) Editor.ShowIndicators(); }
	}
}

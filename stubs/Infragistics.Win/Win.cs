// Stand-in for Infragistics.Win (appearances, UI elements, draw/creation filters, editors' data filters,
// value-based appearances), which no registry serves. Only the members VeltaLia.Core calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Infragistics.Win
{
	/// <summary>
	/// Mimics parts of Infragistics.Win for the program's grids and trees. Appearance fills in the
	/// unset values of an AppearanceData. ConditionValueAppearance picks the appearance of the
	/// first condition that a value meets: values of the same type compare directly, other numbers
	/// compare as doubles, and everything else compares as case-insensitive text. UIElement builds
	/// a tree of rectangles with contexts, which GetContext searches upward and GetDescendant and
	/// ElementFromPoint search downward. EmbeddableEditorBase runs an optional data filter and
	/// parses typed text into the owner's data type, giving DBNull for empty text where that type
	/// allows null.
	/// </summary>
	public enum DefaultableBoolean { Default, True, False }
	public enum HAlign { Default, Left, Center, Right }
	public enum VAlign { Default, Top, Middle, Bottom }
	public enum UIElementBorderStyle { Default, None, Solid, Inset, Raised, Dotted, Dashed, InsetSoft, RaisedSoft, Etched, Rounded1, Rounded4, WindowsVista }
	public enum ConversionDirection { EditorToDisplay, DisplayToEditor, OwnerToEditor, EditorToOwner }
	public enum UIElementButtonStyle { Default, Button, Flat, Borderless, PopupBorderless, Button3D, WindowsXPCommandButton }
	[Flags]
	public enum AppearancePropFlags { BackColor = 1, ForeColor = 2, BorderColor = 4, TextHAlign = 8, TextVAlign = 16, FontData = 32, Image = 64, AllRender = 127 }

	/// <summary>Font settings of an appearance.</summary>
	public class FontData
	{
		public DefaultableBoolean Bold = DefaultableBoolean.Default;
		public DefaultableBoolean Italic = DefaultableBoolean.Default;
		public DefaultableBoolean Underline = DefaultableBoolean.Default;
		public string Name;
		public float SizeInPoints;

		internal Font Apply(Font font)
		{
			if (font == null || (Bold == DefaultableBoolean.Default && Italic == DefaultableBoolean.Default && Underline == DefaultableBoolean.Default && Name == null && SizeInPoints <= 0))
				return font;
			FontStyle style = font.Style;
			if (Bold != DefaultableBoolean.Default) style = Bold == DefaultableBoolean.True ? style | FontStyle.Bold : style & ~FontStyle.Bold;
			if (Italic != DefaultableBoolean.Default) style = Italic == DefaultableBoolean.True ? style | FontStyle.Italic : style & ~FontStyle.Italic;
			if (Underline != DefaultableBoolean.Default) style = Underline == DefaultableBoolean.True ? style | FontStyle.Underline : style & ~FontStyle.Underline;
			return new Font(Name ?? font.FontFamily.Name, SizeInPoints > 0 ? SizeInPoints : font.SizeInPoints, style);
		}
	}

	/// <summary>The resolved colours and alignment of an element.</summary>
	public struct AppearanceData
	{
		public Color BackColor;
		public Color ForeColor;
		public Color BorderColor;
		public HAlign TextHAlign;
		public VAlign TextVAlign;
		public Image Image;
	}

	/// <summary>A set of colours, alignments and font settings; unset values leave the owner's default.</summary>
	[Serializable]
	public class Appearance
	{
		private Color backColor = Color.Empty, foreColor = Color.Empty, borderColor = Color.Empty;
		private FontData fontData;

		public Appearance() { }
		public Appearance(string key) { Key = key; }

		public string Key { get; set; }
		public event EventHandler Changed;

		public Color BackColor { get { return backColor; } set { backColor = value; OnChanged(); } }
		public Color ForeColor { get { return foreColor; } set { foreColor = value; OnChanged(); } }
		public Color BorderColor { get { return borderColor; } set { borderColor = value; OnChanged(); } }
		/// <summary>
		/// Image and the two alignments raise no Changed here, unlike the colours above, whereas an
		/// Infragistics Appearance reports a change to any of its properties.
		/// </summary>
		public Image Image { get; set; }
		public HAlign TextHAlign { get; set; }
		public VAlign TextVAlign { get; set; }
		public FontData FontData { get { return fontData ?? (fontData = new FontData()); } }

		public string TextHAlignAsString
		{
			get { return TextHAlign.ToString(); }
			set { TextHAlign = (HAlign) Enum.Parse(typeof(HAlign), value, true); }
		}

		public string TextVAlignAsString
		{
			get { return TextVAlign.ToString(); }
			set { TextVAlign = (VAlign) Enum.Parse(typeof(VAlign), value, true); }
		}

		public void ResetBackColor() { BackColor = Color.Empty; }
		public void ResetForeColor() { ForeColor = Color.Empty; }

		internal bool HasFont { get { return fontData != null; } }

		/// <summary>Fills in the values of data that are still unset from this appearance.</summary>
		public void ResolveAppearance(ref AppearanceData data, AppearancePropFlags flags)
		{
			if ((flags & AppearancePropFlags.BackColor) != 0 && data.BackColor.IsEmpty) data.BackColor = backColor;
			if ((flags & AppearancePropFlags.ForeColor) != 0 && data.ForeColor.IsEmpty) data.ForeColor = foreColor;
			if ((flags & AppearancePropFlags.BorderColor) != 0 && data.BorderColor.IsEmpty) data.BorderColor = borderColor;
			if ((flags & AppearancePropFlags.TextHAlign) != 0 && data.TextHAlign == HAlign.Default) data.TextHAlign = TextHAlign;
			if ((flags & AppearancePropFlags.TextVAlign) != 0 && data.TextVAlign == VAlign.Default) data.TextVAlign = TextVAlign;
			if ((flags & AppearancePropFlags.Image) != 0 && data.Image == null) data.Image = Image;
		}

		private void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
	}

	public enum ConditionOperator { Equals, NotEquals, LessThan, LessThanOrEqualTo, GreaterThan, GreaterThanOrEqualTo, Like, Match, StartsWith, EndsWith, Contains }

	public interface ICondition
	{
		bool Matches(object value);
	}

	/// <summary>A comparison of a value against a fixed operand.</summary>
	public class OperatorCondition : ICondition
	{
		public OperatorCondition(ConditionOperator conditionOperator, object compareValue)
		{
			Operator = conditionOperator;
			CompareValue = compareValue;
		}

		public ConditionOperator Operator { get; set; }
		public object CompareValue { get; set; }

		public bool Matches(object value)
		{
			return Compare(Operator, value, CompareValue);
		}

		/// <summary>Compares numbers as numbers, anything else as text (case-insensitive).</summary>
		public static bool Compare(ConditionOperator op, object value, object operand)
		{
			if (value == DBNull.Value) value = null;
			if (operand == DBNull.Value) operand = null;
			int cmp;
			double a, b;
			string sa = value == null ? string.Empty : Convert.ToString(value);
			string sb = operand == null ? string.Empty : Convert.ToString(operand);
			switch (op)
			{
				// Like is a plain case-insensitive substring test here, whereas Infragistics
				// treats the operand of Like as a pattern with wildcards such as * and ?.
				case ConditionOperator.Like:
				case ConditionOperator.Contains:	return sa.IndexOf(sb, StringComparison.OrdinalIgnoreCase) >= 0;
				case ConditionOperator.Match:		return System.Text.RegularExpressions.Regex.IsMatch(sa, sb);
				case ConditionOperator.StartsWith:	return sa.StartsWith(sb, StringComparison.OrdinalIgnoreCase);
				case ConditionOperator.EndsWith:	return sa.EndsWith(sb, StringComparison.OrdinalIgnoreCase);
			}
			if (value is IComparable && operand != null && value.GetType() == operand.GetType())
				cmp = ((IComparable) value).CompareTo(operand);
			else if (value != null && operand != null && !(value is string && operand is string) && TryDouble(value, out a) && TryDouble(operand, out b))
				cmp = a.CompareTo(b);
			else if (value == null || operand == null)
				cmp = value == null ? (operand == null ? 0 : -1) : 1;
			else
				cmp = string.Compare(sa, sb, StringComparison.OrdinalIgnoreCase);
			switch (op)
			{
				case ConditionOperator.Equals:					return cmp == 0;
				case ConditionOperator.NotEquals:				return cmp != 0;
				case ConditionOperator.LessThan:				return cmp < 0;
				case ConditionOperator.LessThanOrEqualTo:		return cmp <= 0;
				case ConditionOperator.GreaterThan:				return cmp > 0;
				default:										return cmp >= 0;
			}
		}

		internal static bool TryDouble(object value, out double result)
		{
			result = 0;
			if (value == null || value is DateTime || value is bool) return false;
			if (value is IConvertible && !(value is string))
			{
				try { result = Convert.ToDouble(value); return true; } catch { return false; }
			}
			return double.TryParse(Convert.ToString(value), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.CurrentCulture, out result);
		}
	}

	public interface IValueAppearance
	{
		void ResolveAppearance(ref AppearanceData appData, ref AppearancePropFlags flags, object value, object context);
	}

	/// <summary>Appearances chosen by the first condition that the value meets.</summary>
	public class ConditionValueAppearance : IValueAppearance
	{
		private readonly ArrayList conditions = new ArrayList();
		private readonly ArrayList appearances = new ArrayList();

		public void Add(ICondition condition, Appearance appearance)
		{
			conditions.Add(condition);
			appearances.Add(appearance);
		}

		/// <summary>Resolves the requested properties from the appearance of the first condition the value meets.</summary>
		public void ResolveAppearance(ref AppearanceData appData, ref AppearancePropFlags flags, object value, object context)
		{
			// The ref flags is never changed here, whereas Infragistics appearances clear the bit
			// of each property they resolve so that later appearances skip it.
			for (int i = 0; i < conditions.Count; i++)
				if (((ICondition) conditions[i]).Matches(value))
				{
					((Appearance) appearances[i]).ResolveAppearance(ref appData, flags);
					return;
				}
		}
	}

	// ---------------------------------------------------------------- UI elements

	[Flags]
	public enum DrawPhase
	{
		None = 0, BeforeDrawElement = 1, BeforeDrawBackColor = 2, AfterDrawBackColor = 4, BeforeDrawImageBackground = 8,
		BeforeDrawBorders = 16, AfterDrawBorders = 32, BeforeDrawForeground = 64, BeforeDrawForegroundAlpha = 128,
		AfterDrawForeground = 256, BeforeDrawChildElements = 512, AfterDrawElement = 1024
	}

	/// <summary>A rectangle of a control's surface with its context (cell, row...) and child elements.</summary>
	public class UIElement
	{
		private readonly ArrayList children = new ArrayList();
		private readonly object context;

		public UIElement(UIElement parent, object context, Rectangle rect)
		{
			Parent = parent;
			this.context = context;
			Rect = rect;
			if (parent != null) parent.children.Add(this);
		}

		public UIElement Parent { get; private set; }
		public Rectangle Rect { get; set; }
		/// <summary>
		/// Always one pixel in from Rect here, whereas Infragistics derives the inset from the
		/// element's border style.
		/// </summary>
		public Rectangle RectInsideBorders { get { return Rectangle.Inflate(Rect, -1, -1); } }
		public ArrayList ChildElements { get { return children; } }
		public virtual Control Control { get { return Parent != null ? Parent.Control : null; } }

		/// <summary>The first context object of the given type, looking at this element and then its parents.</summary>
		public object GetContext(Type type)
		{
			return GetContext(type, true);
		}

		public object GetContext(Type type, bool checkParentElementContexts)
		{
			for (UIElement e = this; e != null; e = checkParentElementContexts ? e.Parent : null)
				if (e.context != null && type.IsInstanceOfType(e.context))
					return e.context;
			return null;
		}

		public UIElement GetDescendant(Type type)
		{
			foreach (UIElement child in children)
			{
				if (type.IsInstanceOfType(child)) return child;
				UIElement found = child.GetDescendant(type);
				if (found != null) return found;
			}
			return null;
		}

		public UIElement GetAncestor(Type type)
		{
			for (UIElement e = Parent; e != null; e = e.Parent)
				if (type.IsInstanceOfType(e)) return e;
			return null;
		}

		/// <summary>The innermost element whose rectangle holds the point.</summary>
		public UIElement ElementFromPoint(Point point)
		{
			if (!Rect.Contains(point)) return null;
			for (int i = children.Count - 1; i >= 0; i--)
			{
				UIElement hit = ((UIElement) children[i]).ElementFromPoint(point);
				if (hit != null) return hit;
			}
			return this;
		}
	}

	public class TextUIElementBase : UIElement
	{
		public TextUIElementBase(UIElement parent, object context, Rectangle rect, string text) : base(parent, context, rect) { Text = text; }
		public string Text { get; set; }
	}

	public class EmbeddableUIElementBase : UIElement
	{
		public EmbeddableUIElementBase(UIElement parent, object context, Rectangle rect) : base(parent, context, rect) { }
	}

	/// <summary>What a draw filter gets for one element.</summary>
	public struct UIElementDrawParams
	{
		private UIElement element;
		private Graphics graphics;
		private Font font;
		/// <summary>The colours and alignment the element is drawn with; a draw filter may change them.</summary>
		public AppearanceData AppearanceData;

		public UIElementDrawParams(UIElement element, Graphics graphics, AppearanceData appearance, Font font)
		{
			this.element = element;
			this.graphics = graphics;
			this.AppearanceData = appearance;
			this.font = font;
		}

		public UIElement Element { get { return element; } }
		public Graphics Graphics { get { return graphics; } }
		public Font Font { get { return font; } }
		/// <summary>The phase being drawn (set before each call of the draw filter).</summary>
		public DrawPhase DrawPhase { get; internal set; }
		public Color BackColor { get { return AppearanceData.BackColor; } }
		public Rectangle ElementDrawingRect { get { return element.Rect; } }

		public void DrawBackColor(Rectangle rect)
		{
			using (Brush brush = new SolidBrush(AppearanceData.BackColor.IsEmpty ? SystemColors.Window : AppearanceData.BackColor))
				graphics.FillRectangle(brush, rect);
		}
	}

	public interface IUIElementDrawFilter
	{
		DrawPhase GetPhasesToFilter(ref UIElementDrawParams drawParams);
		bool DrawElement(DrawPhase drawPhase, ref UIElementDrawParams drawParams);
	}

	public interface IUIElementCreationFilter
	{
		void AfterCreateChildElements(UIElement parent);
		bool BeforeCreateChildElements(UIElement parent);
	}

	// ---------------------------------------------------------------- editors

	public class EditorDataFilterConvertArgs
	{
		public EditorDataFilterConvertArgs(object context, ConversionDirection direction, object value)
		{
			Context = context;
			Direction = direction;
			Value = value;
		}

		public object Context { get; private set; }
		public ConversionDirection Direction { get; private set; }
		public object Value { get; private set; }
		public bool Handled { get; set; }
		public bool IsValid { get; set; } = true;
	}

	public interface IEditorDataFilter
	{
		object Convert(EditorDataFilterConvertArgs conversionArgs);
	}

	public class DefaultEditorOwnerSettings
	{
		public Type DataType { get; set; }
		public string MaskInput { get; set; }
		public string Format { get; set; }
	}

	public class DefaultEditorOwner
	{
		public DefaultEditorOwner() : this(new DefaultEditorOwnerSettings()) { }
		public DefaultEditorOwner(DefaultEditorOwnerSettings settings) { Settings = settings; }
		public DefaultEditorOwnerSettings Settings { get; private set; }
	}

	/// <summary>An editor that a grid column shows its values through: converts for display and back.</summary>
	public class EmbeddableEditorBase
	{
		public EmbeddableEditorBase() : this(new DefaultEditorOwner()) { }
		public EmbeddableEditorBase(DefaultEditorOwner owner) { Owner = owner; }

		public DefaultEditorOwner Owner { get; private set; }
		public IEditorDataFilter DataFilter { get; set; }
		public event EventHandler AfterExitEditMode;
		public event EventHandler AfterEnterEditMode;
		public event CancelEventHandler BeforeEnterEditMode;

		internal bool RaiseBeforeEnterEditMode()
		{
			CancelEventArgs args = new CancelEventArgs();
			if (BeforeEnterEditMode != null) BeforeEnterEditMode(this, args);
			return !args.Cancel;
		}

		/// <summary>Runs the data filter; returns false when the filter left the value to the default conversion.</summary>
		public bool Convert(object context, ConversionDirection direction, ref object value)
		{
			if (DataFilter == null) return false;
			EditorDataFilterConvertArgs args = new EditorDataFilterConvertArgs(context, direction, value);
			object result = DataFilter.Convert(args);
			if (result == null && !args.Handled) return false;
			value = result;
			return true;
		}

		/// <summary>Turns typed text into the owner's data type.</summary>
		public object Parse(string text, Type type)
		{
			Type target = Owner.Settings.DataType ?? type;
			if (target == null || target == typeof(string) || target == typeof(object)) return text;
			// an empty cell a value type can't hold is unreadable text: the conversion below throws and the cell keeps its value
			if ((text == null || text.Length == 0) && (!target.IsValueType || Nullable.GetUnderlyingType(target) != null)) return DBNull.Value;
			if (target.IsEnum) return Enum.Parse(target, text, true);
			return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(target) ?? target, System.Globalization.CultureInfo.CurrentCulture);
		}

		internal void RaiseEnterEditMode() { if (AfterEnterEditMode != null) AfterEnterEditMode(this, EventArgs.Empty); }
		internal void RaiseExitEditMode() { if (AfterExitEditMode != null) AfterExitEditMode(this, EventArgs.Empty); }
	}

	public class EditorWithText : EmbeddableEditorBase
	{
		public EditorWithText() { }
		public EditorWithText(DefaultEditorOwner owner) : base(owner) { }
	}

	public class EditorWithMask : EditorWithText
	{
		public EditorWithMask() { }
		public EditorWithMask(DefaultEditorOwner owner) : base(owner) { }
	}

	/// <summary>A control that hands its editor to grid columns (UltraWinEditors controls).</summary>
	public interface IProvidesEmbeddableEditor
	{
		EmbeddableEditorBase Editor { get; }
	}
}

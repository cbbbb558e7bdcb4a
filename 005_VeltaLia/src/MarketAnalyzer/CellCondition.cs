/*
 * Describes a market analyzer rule that changes a cell's text and colors when its value meets
 * Condition against Value. A color field left as Color.Empty means "use the current board's
 * color", read from the static ListEditorControl.currentBoardControl each time it is needed, so
 * the effective color tracks that board. Assigning the board's own color stores Empty. When no
 * board is set, the getters return the raw field and the setters store values as given. The
 * *Serialize strings persist the raw fields because the Color properties are excluded from XML.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Gui.Design;

namespace VeltaLia.MarketAnalyzer
{
	[Description("Cell condition.")]
	[TypeConverter(typeof(CellConditionConverter))]
	public class CellCondition : ICloneable
	{
		[XmlIgnore]
		[Gui.Design.DisplayName("Color for background")]
		[Description("Color for background.")]
		[Category("General")]
		public Color BackColor
		{
			get 
			{
				// With no board set, an unset color is returned as Color.Empty itself.
				if (backColor == Color.Empty && ListEditorControl.currentBoardControl != null) return ListEditorControl.currentBoardControl.BackColor;
				return backColor; 
			}
			set 
			{
				if (BackColor == value) return; 
				// If the board's background is white, assigning white stores Empty, so this
				// condition keeps following the board rather than fixing white.
				if (ListEditorControl.currentBoardControl != null && value == ListEditorControl.currentBoardControl.BackColor) { backColor = Color.Empty; return; } 
				backColor = value; 
			}
		}
		
		[Browsable(false)]
		public string BackColorSerialize
		{
			get { return SerializableColor.ToString(backColor); }
			// Goes through the setter, so a loaded color equal to the current board's color is
			// normalized to Empty.
			set { BackColor = SerializableColor.FromString(value); }
		}
		
		public object Clone()
		{
			// Colors are copied through the getters and setters. An unset color resolves to the
			// board's color and then collapses back to Empty while the board is unchanged. With no
			// board set, Empty stays Empty.
			return new CellCondition(){ BackColor = this.BackColor, Condition = this.Condition, ForeColor = this.ForeColor, Text = this.Text, Value = this.Value };
		}
		
		[Gui.Design.DisplayName("Condition")]
		[Category("General")]
		[Description("Condition.")]
		public Condition Condition
		{
			get { return condition; }
			set { condition = value; }
		}
		
		[XmlIgnore]
		[Category("General")]
		[Gui.Design.DisplayName("Color for foreground")]
		[Description("Color for foreground.")]
		public Color ForeColor
		{
			get 
			{
				if (foreColor == Color.Empty && ListEditorControl.currentBoardControl != null) return ListEditorControl.currentBoardControl.ForeColor;
				return foreColor; 
			}
			set 
			{
				if (ForeColor == value) return; 
				// Same rule as BackColor, compared against the board's foreground color.
				if (ListEditorControl.currentBoardControl != null && value == ListEditorControl.currentBoardControl.ForeColor) { foreColor = Color.Empty; return; } 
				foreColor = value; 
			}
		}
		
		[Browsable(false)]
		public string ForeColorSerialize
		{
			get { return SerializableColor.ToString(foreColor); }
			set { ForeColor = SerializableColor.FromString(value); }
		}
		
		[Category("General")]
		[Description("Text.")]
		[Gui.Design.DisplayName("Text")]
		public string Text
		{
			get { return text; }
			// Skips the assignment when the text is unchanged.
			set { if (Text == value) return; text = value; }
		}
		
		public override string ToString()
		{
			// The Condition text comes from its registered TypeConverter, followed by the numeric
			// Value.
			return "Change cell if value " + TypeDescriptor.GetConverter(Condition).ConvertTo(Condition, typeof(string)) + " " + Value;
		}
		
		[Gui.Design.DisplayName("Value")]
		[Category("General")]
		[Description("Value.")]
		public double Value
		{
			get { return val; }
			set { val = value; }
		}

		private Color backColor						= Color.Empty;
		private Color foreColor						= Color.Empty;
		private Condition condition;
		private string text						= string.Empty;
		private double val;
	}

	[TypeConverter(typeof(CellConditionCollectionConverter))]
	public class CellConditionCollection : NTCollection
	{
		public void Add(CellCondition cellCondition)
		{
			// Appends in insertion order; order of evaluation, if any, is not enforced here.
			List.Add(cellCondition);
		}
		
		public bool Contains(CellCondition cellCondition)
		{
			// CellCondition does not override Equals, so Contains and IndexOf match by instance.
			return ((IList)this).Contains(cellCondition);
		}

		public void CopyTo(CellCondition[] array, int index)
		{
			((ICollection)this).CopyTo(array, index);
		}
		
		public int IndexOf(CellCondition cellCondition)
		{
			return ((IList)this).IndexOf(cellCondition);
		}

		public CellCondition this[int index]
		{
			get { return (CellCondition)List[index]; }
			set { List[index] = value; }
		}
	}
	
	internal class CellConditionConverter : ExpandableObjectConverter 
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// The string form of a single condition is its ToString summary.
			if (destType == typeof(string) && value is CellCondition)
				return value.ToString();

			return base.ConvertTo(context, culture, value, destType);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component, Attribute[] attrs)
		{
			PropertyDescriptorCollection returnCollection	= new PropertyDescriptorCollection(null);
			PropertyDescriptorCollection orig				= base.GetProperties(context, component, attrs);

			// Each base descriptor is wrapped in a DynamicPropertyDescriptor, keeping the base
			// order.
			foreach (PropertyDescriptor p in orig)
				returnCollection.Add(new DynamicPropertyDescriptor(p));

			return returnCollection;
		}
	}

	class CellConditionCollectionConverter : TypeConverter 
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is CellConditionCollection)
			{
				// Three items give "3 cell conditions defined"; counts of zero and one have their
				// own wording.
				if (((CellConditionCollection)value).Count == 0)
					return "No cell conditions defined";
				else if (((CellConditionCollection)value).Count == 1)
					return "1 cell condition defined";
				else
					return ((CellConditionCollection)value).Count + " cell conditions defined";
			}

			return base.ConvertTo(context, culture, value, destType);
		}
	}
}

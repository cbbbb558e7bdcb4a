/*
 * Describes a market analyzer alert: Condition and Value say when it fires, and colors, message,
 * priority, sound and a re-arm delay say how it presents. Colors equal to their defaults (white
 * background, black foreground) are stored as Color.Empty. The Color properties are excluded from
 * XML, so persistence goes through the *Serialize strings, which carry the raw field. Each new
 * instance takes its Id from the shared counter AlertEventArgs.nextId. The collection converter
 * shows a count summary in a property grid.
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
	[Description("Alert condition.")]
	[TypeConverter(typeof(AlertConditionConverter))]
	public class AlertCondition : ICloneable
	{
		public AlertCondition()
		{
			// Post-increment: if the counter is 5, this instance gets "5" and the counter becomes
			// 6.
			id = AlertEventArgs.nextId++.ToString();
		}
		
		[Description("Color for background.")]
		[Category("Alert")]
		[XmlIgnore]
		[Gui.Design.DisplayName("Color for background")]
		public Color BackColor
		{
			get { if (backColor != Color.Empty) return backColor; return Color.White; }
			// Compares against the effective color first. Assigning white resets the field to
			// Empty, so the stored value stays the default marker.
			set { if (BackColor == value) return; if (value == Color.White) { backColor = Color.Empty; return; } backColor = value; }
		}
		
		[Browsable(false)]
		public string BackColorSerialize
		{
			// Writes the raw field, so a default background is saved as Empty rather than as
			// white.
			get { return SerializableColor.ToString(backColor); }
			// Routes through BackColor so that a loaded white is normalized back to Empty.
			set { BackColor = SerializableColor.FromString(value); }
		}
		
		public object Clone()
		{
			// The new instance's constructor consumes a counter value, but the initializer then
			// overwrites Id with the source's, so clone and source share one id. Colors pass
			// through getters and setters, which keeps the defaults normalized.
			return new AlertCondition(){ BackColor = this.BackColor, Condition = this.Condition, ForeColor = this.ForeColor, Id = this.Id, Message = this.Message, Priority = this.Priority, RearmSeconds = this.RearmSeconds, SoundLocation = this.SoundLocation, Value = this.Value };
		}
		
		[Description("Condition.")]
		[Category("Trigger")]
		[Gui.Design.DisplayName("Condition")]
		public Condition Condition
		{
			get { return condition; }
			set { condition = value; }
		}
		
		[Description("Color for foreground.")]
		[Category("Alert")]
		[XmlIgnore]
		[Gui.Design.DisplayName("Color for foreground")]
		public Color ForeColor
		{
			get { if (foreColor != Color.Empty) return foreColor; return Color.Black; }
			// Same normalization as BackColor, with black as the default: assigning black stores
			// Empty.
			set { if (ForeColor == value) return; if (value == Color.Black) { foreColor = Color.Empty; return; } foreColor = value; }
		}
		
		[Browsable(false)]
		public string ForeColorSerialize
		{
			get { return SerializableColor.ToString(foreColor); }
			set { ForeColor = SerializableColor.FromString(value); }
		}
		
		[Browsable(false)]
		public string Id
		{
			get { return id; }
			set { id = value; }
		}
		
		[Description("Message.")]
		[Category("Alert")]
		[Gui.Design.DisplayName("Message")]
		public string Message
		{
			get { return message; }
			set { message = value; }
		}
		
		[Description("Priority.")]
		[Category("Alert")]
		[Gui.Design.DisplayName("Priority")]
		public Priority Priority
		{
			get { return priority; }
			set { priority = value; }
		}
		
		[Description("Re-arm after seconds (0 = never rearm).")]
		[Category("Alert")]
		[Gui.Design.DisplayName("Re-arm after secs")]
		public int RearmSeconds
		{
			get { return rearmSeconds; }
			// Negative values are clamped, so -5 is stored as 0, which the description defines as
			// never re-arm.
			set { rearmSeconds = Math.Max(0, value); }
		}
		
		[Description("Sound file.")]
		[Category("Alert")]
		[Gui.Design.DisplayName("Sound file")]
		[Editor(typeof(SoundLocationEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string SoundLocation
		{
			get { return soundLocation; }
			set { soundLocation = value; }
		}
		
		public override string ToString()
		{
			// The Condition text comes from its registered TypeConverter, followed by the numeric
			// Value.
			return "Alert if value " + TypeDescriptor.GetConverter(Condition).ConvertTo(Condition, typeof(string)) + " " + Value;
		}
		
		[Description("Value.")]
		[Category("Trigger")]
		[Gui.Design.DisplayName("Value")]
		public double Value
		{
			get { return val; }
			set { val = value; }
		}

		/// <summary>
		/// Color.Empty here means the default color is in effect; the getters substitute white and
		/// black.
		/// </summary>
		private Color backColor						= Color.Empty;
		private Color foreColor						= Color.Empty;
		private Condition condition;
		private string id;
		private string message						= string.Empty;
		private Priority priority					= Priority.Low;
		private int rearmSeconds;
		private string soundLocation				= string.Empty;
		private double val;
	}

	[TypeConverter(typeof(AlertConditionCollectionConverter))]
	public class AlertConditionCollection : NTCollection
	{
		public void Add(AlertCondition alertCondition)
		{
			// Appends in insertion order with no sorting or duplicate check.
			List.Add(alertCondition);
		}
		
		public bool Contains(AlertCondition alertCondition)
		{
			// AlertCondition does not override Equals, so Contains and IndexOf match by instance,
			// not by equal settings.
			return ((IList)this).Contains(alertCondition);
		}

		public void CopyTo(AlertCondition[] array, int index)
		{
			((ICollection)this).CopyTo(array, index);
		}
		
		public int IndexOf(AlertCondition alertCondition)
		{
			return ((IList)this).IndexOf(alertCondition);
		}

		public AlertCondition this[int index]
		{
			get { return (AlertCondition)List[index]; }
			set { List[index] = value; }
		}
	}
	
	internal class AlertConditionConverter : ExpandableObjectConverter 
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			// The string form of a single condition is its ToString summary.
			if (destType == typeof(string) && value is AlertCondition)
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

	class AlertConditionCollectionConverter : TypeConverter 
	{
		public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is AlertConditionCollection)
			{
				// Three items give "3 alert conditions defined"; counts of zero and one have their
				// own wording.
				if (((AlertConditionCollection)value).Count == 0)
					return "No alert conditions defined";
				else if (((AlertConditionCollection)value).Count == 1)
					return "1 alert condition defined";
				else
					return ((AlertConditionCollection)value).Count + " alert conditions defined";
			}

			return base.ConvertTo(context, culture, value, destType);
		}
	}
}

/*
 * Supplies property-grid support for instrument data, plus two window controls. The collection
 * converters turn collections into count summaries, and the descriptors expose one symbol-name
 * entry and one commission entry per licensed provider. MasterInstrumentConverter assembles those
 * descriptors with base properties filtered by instrument type. QuantityUpDown is a quantity
 * spinner with an 'M' million shortcut and lot-size steps that depend on the provider and
 * instrument. LinkButton is a small borderless form placed over its parent's caption bar; buttons
 * sharing a colour form a group that passes instrument selections between windows, with generation
 * numbers limiting repeat propagation.
 */
using System;
using System.ComponentModel;
using System.Collections;
using VeltaLia.Cbi;
using VeltaLia.Gui;
using VeltaLia.Gui.Design;
using VeltaLia.Gui.Chart;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;

#pragma warning disable

namespace VeltaLia.Gui
{
	#region ProviderCommissionConverter
	/// <summary>
	/// Shows a ProviderCommission as its own ToString text and relabels two of its sub-properties
	/// when the grid expands it.
	/// </summary>
	internal class ProviderCommissionConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is ProviderCommission)
			{
				return ((ProviderCommission)value).ToString();
			}
			return base.ConvertTo(context, culture, value, destType);
		}

		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component,
			Attribute[] attrs)
		{
			// Builds a new collection in base order; CommissionItems and Min are wrapped with a
			// label, and every other descriptor passes through unchanged.
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
			foreach (PropertyDescriptor pd in base.GetProperties(context, component, attrs))
			{
				if (pd.Name == "CommissionItems")
					pdc.Add(new DynamicPropertyDescriptor(pd, "Commission levels"));
				else if (pd.Name == "Min")
					pdc.Add(new DynamicPropertyDescriptor(pd, "Minimum commission"));
				else 
					pdc.Add(pd);
			}
	
			return pdc;
		}
	}
	#endregion
	
	#region CommissionItemsCollectionConverter
	/// <summary>
	/// Summarises by count: 0 gives "No commission levels defined", 1 the singular text, and 3
	/// gives "3 commission levels defined"; other conversions go to the base converter.
	/// </summary>
	internal class CommissionItemsCollectionConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is CommissionItemCollection)
			{
				if (((CommissionItemCollection)value).Count == 0)
					return "No commission levels defined";
				else if (((CommissionItemCollection)value).Count == 1)
					return "1 commission level defined";
				else
					return ((CommissionItemCollection)value).Count.ToString() + " commission levels defined";
			}
			return base.ConvertTo(context, culture, value, destType);
		}
	}
	#endregion
	
	#region DividendCollectionConverter
	/// <summary>
	/// Same count summary as the converters above, for dividends.
	/// </summary>
	internal class DividendCollectionConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is DividendCollection)
			{
				if (((DividendCollection)value).Count == 0)
					return "No dividends defined";
				else if (((DividendCollection)value).Count == 1)
					return "1 dividend defined";
				else
					return ((DividendCollection)value).Count.ToString() + " dividends defined";
			}
			return base.ConvertTo(context, culture, value, destType);
		}
	}
	#endregion
	
	#region InstrumentProviderCommissionDescriptor
	/// <summary>
	/// Virtual property for one provider's commission on a MasterInstrument; one instance is made
	/// per provider and told apart only by the stored provider.
	/// </summary>
	internal class InstrumentProviderCommissionDescriptor : PropertyDescriptor
	{
		private Provider provider;
		
		/// <summary>
		/// The name is prefixed with "Commission " so it differs from the symbol-name descriptor,
		/// whose name is the bare brand, when both sit in one collection.
		/// </summary>
		public InstrumentProviderCommissionDescriptor(Provider provider)
			: base("Commission " + Globals.Provider2Brand(provider), null)
		{
			this.provider = provider;
		}

		public override AttributeCollection Attributes
		{
			get
			{
				// The leading carriage return makes the category text start with a control
				// character, which orders before letters when categories are ordered by text.
				Attribute[] a = new Attribute[1] 
				{
					new CategoryAttribute("\rCommission")
				};
				return new AttributeCollection(a);
			}
		}

		public override bool CanResetValue(object component)
		{
			return true;
		}

		public override Type ComponentType
		{
			get { return typeof(MasterInstrument); }
		}

		public override string DisplayName
		{
			get { return Globals.Provider2Brand(provider); }
		}

		public override string Description
		{
			get { return "Commission for " + Globals.Provider2Brand(provider); }
		}

		/// <summary>
		/// The component must be a MasterInstrument, or the cast throws; the commission is looked
		/// up by this descriptor's provider.
		/// </summary>
		public override object GetValue(object component)
		{
			return ((MasterInstrument)component).Commission[provider];
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override string Name
		{
			get { return "Commission " + Globals.Provider2Brand(provider); }
		}

		public override Type PropertyType
		{
			get { return typeof(ProviderCommission); }
		}

		public override void ResetValue(object component)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return true;
		}

		public override void SetValue(object component, object value)
		{
		}
	}
	#endregion
	
	#region InstrumentProviderNameDescriptor
	/// <summary>
	/// Virtual property for one provider's native symbol name on a MasterInstrument, grouped under
	/// the symbol map category.
	/// </summary>
	internal class InstrumentProviderNameDescriptor : PropertyDescriptor
	{
		private Provider provider;
		
		public InstrumentProviderNameDescriptor(Provider provider)
			: base(Globals.Provider2Brand(provider),null)
		{
			this.provider = provider;
		}

		public override AttributeCollection Attributes
		{
			get
			{
				Attribute[] a = new Attribute[1] 
				{ 
					new CategoryAttribute("\rSymbol map")
				};
				return new AttributeCollection(a);
			}
		}

		public override bool CanResetValue(object component)
		{
			return true;
		}

		public override Type ComponentType
		{
			get { return typeof(MasterInstrument); }
		}

		public override string DisplayName
		{
			get { return Globals.Provider2Brand(provider); }
		}

		public override string Description
		{
			// Uses the provider value's own text, not the brand name used by DisplayName.
			get { return "Native " + provider + " symbol name"; }
		}

		public override object GetValue(object component)
		{
			// Reads through GetProviderName; SetValue writes back through SetProviderName and
			// casts the edited value to string.
			return ((MasterInstrument)component).GetProviderName(provider);
		}

		public override bool IsReadOnly
		{
			get { return false; }
		}

		public override string Name
		{
			get { return Globals.Provider2Brand(provider); }
		}

		public override Type PropertyType
		{
			get { return typeof(string); }
		}

		public override void ResetValue(object component)
		{
		}

		public override bool ShouldSerializeValue(object component)
		{
			return true;
		}

		public override void SetValue(object component, object value)
		{
			((MasterInstrument)component).SetProviderName(provider, (string)value);
		}
	}
	#endregion
	
	#region MasterInstrumentConverter
	/// <summary>
	/// Builds the grid's property list for a MasterInstrument from per-provider descriptors plus
	/// selected base properties.
	/// </summary>
	internal class MasterInstrumentConverter : ExpandableObjectConverter
	{
		public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object component,
			Attribute[] attrs)
		{
			PropertyDescriptorCollection pdc = new PropertyDescriptorCollection(null);
			
			// Unknown and unlicensed providers are skipped. The two loops put every name entry
			// before every commission entry: with licensed A and B, the order is name A, name B,
			// commission A, commission B.
			foreach (Provider p in Enum.GetValues(typeof(Provider)))
				if (p != Provider.Unknown && Array.IndexOf(VeltaLia.Cbi.License.LicensedProviders, p) >= 0)
					pdc.Add(new InstrumentProviderNameDescriptor(p));
			
			foreach (Provider p in Enum.GetValues(typeof(Provider)))
				if (p != Provider.Unknown && Array.IndexOf(VeltaLia.Cbi.License.LicensedProviders, p) >= 0)
					pdc.Add(new InstrumentProviderCommissionDescriptor(p));
	
			// Base properties are filtered by type: futures keep only RollOverCollection, stocks
			// keep only Splits and Dividends, and other types or components add none.
			foreach (PropertyDescriptor pd in base.GetProperties(context, component, attrs))
			{
				if (component is MasterInstrument && ((MasterInstrument)component).InstrumentType == InstrumentType.Future
					&& pd.Name == "RollOverCollection")
					pdc.Add(pd);
				
				else if (component is MasterInstrument && ((MasterInstrument)component).InstrumentType == InstrumentType.Stock)
				{
					if (pd.Name == "Splits" || pd.Name == "Dividends")
						pdc.Add(pd);
				}
			}
	
			return pdc;
		}
	}
	#endregion
	
	#region RollOverCollectionConverter
	/// <summary>
	/// Count summary for roll-over contract months, built like the converters above.
	/// </summary>
	internal class RollOverCollectionConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is RollOverCollection)
			{
				if (((RollOverCollection)value).Count == 0)
					return "No contract months defined";
				else if (((RollOverCollection)value).Count == 1)
					return "1 contract months defined";
				else
					return ((RollOverCollection)value).Count.ToString() + " contract months defined";
			}
			return base.ConvertTo(context, culture, value, destType);
		}
	}
	#endregion
	
	#region SplitCollectionConverter
	/// <summary>
	/// Count summary for splits, built like the converters above.
	/// </summary>
	internal class SplitCollectionConverter : TypeConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string) && value is SplitCollection)
			{
				if (((SplitCollection)value).Count == 0)
					return "No splits defined";
				else if (((SplitCollection)value).Count == 1)
					return "1 split defined";
				else
					return ((SplitCollection)value).Count.ToString() + " splits defined";
			}
			return base.ConvertTo(context, culture, value, destType);
		}
	}
	#endregion
	
	#region QuantityUpDown
	/// <summary>
	/// Quantity spinner whose step follows the provider and instrument, with typed input parsed and
	/// formatted as quantities.
	/// </summary>
	public class QuantityUpDown : NumericUpDownFix
	{
		private System.ComponentModel.Container components;
		/// <summary>
		/// Floor reported by Value while no currency lot step is active.
		/// </summary>
		private decimal minValue = 0;
		/// <summary>
		/// -1 means no lot step is active; otherwise it holds the Minimum saved when a lot step was
		/// first applied, so it can be restored later.
		/// </summary>
		private decimal oldMinimum = -1;

		public QuantityUpDown()
		{
			InitializeComponent();
			KeyPress += new KeyPressEventHandler(OnKeyPress);
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		
		public decimal MinValue
		{
			get { return minValue; }
			set { minValue = value; }
		}

		/// <summary>
		/// Typing 'm' or 'M' multiplies the typed number by a million. For example, "2.5" becomes
		/// 2,500,000 if that does not exceed Maximum. The key is always swallowed, and text already
		/// holding "M" is left alone.
		/// </summary>
		private void OnKeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == 'm' || e.KeyChar == 'M')
			{
				e.Handled = true;

				decimal typedNumber = 0;
				// Parsed with the application's current culture; on a parse failure the number
				// stays 0, so the value falls to Minimum.
				try { typedNumber = Convert.ToDecimal(Text.Trim().Replace("M", string.Empty), VeltaLia.Cbi.Globals.CurrentCulture); }
				catch {}
				
				if (!Text.Contains("M") && typedNumber * 1000000 <= Maximum)
				{
					// The int casts truncate fractions: 1.2345678 million gives 1234567.8, which
					// becomes 1234567.
					Value = Math.Max((int)Minimum, (int)(typedNumber * 1000000));
					Text = Globals.FormatQuantity(Math.Max((int)Minimum, (int)(typedNumber * 1000000)), false);
				}
			}
		}

		/// <summary>
		/// Picks the step by provider and instrument type. Currency uses a provider lot size,
		/// stocks use 100, and anything else uses 1. A branch acts only when Increment differs from
		/// its target. It then returns and resets Value to 0 if it was 0, or else to one step.
		/// </summary>
		public void SetInstrumentProvider(Instrument instrument, ConnectOptions options)
		{
			if ((options.Provider == Provider.Hosted
				|| options.Provider == Provider.Provider4
				|| options.Provider == Provider.Provider5
				|| options.Provider == Provider.Provider6
				|| options.Provider == Provider.Provider8
				|| options.Provider == Provider.Provider11
				|| options.Provider == Provider.Provider12
				|| options.Provider == Provider.Provider14
				|| options.Provider == Provider.Provider18
				|| options.Provider == Provider.Provider19)
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				if (Increment != 100000)
				{
					// Only the first switch into a lot step saves Minimum, so moving between lot
					// sizes keeps the original minimum for later restoring.
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = 100000;
					Value = base.Value == 0 ? 0 : 100000;
					return;
				}
			}
			else if (options.Provider == Provider.Eoption
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				if (Increment != 10000)
				{
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = 10000;
					Value = base.Value == 0 ? 0 : 10000;
					return;
				}
			}
			else if (options.Provider == Provider.MBTrading
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				// Here the options object is cast to this provider's options type to read its
				// LotSize, so it must be of that type.
				if (Increment != ((MbtOptions)options).LotSize)
				{
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = ((MbtOptions)options).LotSize;
					Value = base.Value == 0 ? 0 : ((MbtOptions)options).LotSize;
					return;
				}
			}
			else if (options.Provider == Provider.Patsystems
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				if (Increment != 500000)
				{
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = 500000;
					Value = base.Value == 0 ? 0 : 500000;
					return;
				}
			}
			else if (options.Provider == Provider.Provider1
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				if (Increment != 10000)
				{
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = 10000;
					Value = base.Value == 0 ? 0 : 10000;
					return;
				}
			}
			else if ((options.Provider == Provider.Provider10
				|| options.Provider == Provider.Provider21)
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				// These two providers share one options interface, which supplies the lot size.
				if (Increment != ((IFxcmOptions)options).LotSize)
				{
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = ((IFxcmOptions)options).LotSize;
					Value = base.Value == 0 ? 0 : ((IFxcmOptions)options).LotSize;
					return;
				}
			}
			else if (options.Provider != Provider.Gain
				&& instrument.MasterInstrument.InstrumentType == InstrumentType.Currency)
			{
				if (Increment != 100000)
				{
					if (oldMinimum == -1)
						oldMinimum = Minimum;
					Minimum = 0;
					Increment = 100000;
					Value = base.Value == 0 ? 0 : 100000;
					return;
				}
			}
			else if (instrument.MasterInstrument.InstrumentType == InstrumentType.Stock)
			{
				// Stocks restore any saved minimum and clear the marker before taking a step of
				// 100.
				if (Increment != 100)
				{
					if (oldMinimum != -1)
						Minimum = oldMinimum;
					oldMinimum = -1;
					Increment = 100;
					Value = base.Value == 0 ? 0 : 100;
					return;
				}
			}
			else if (Increment != 1)
			{
				if (oldMinimum != -1)
					Minimum = oldMinimum;
				oldMinimum = -1;
				Increment = 1;
				Value = base.Value == 0 ? 0 : 1;
				return;
			}
		}

		/// <summary>
		/// After a user edit, the text is read as a quantity and clamped. The display is then
		/// rebuilt from the stored value.
		/// </summary>
		protected override void UpdateEditText()
		{
			if (UserEdit)
			{
				// User input is read as a quantity and clamped into Minimum..Maximum (at least 1, as
				// Value reports, while a currency lot step is active) before the text is reformatted.
				Value = Math.Min(Maximum, Math.Max(oldMinimum != -1 ? 1 : Minimum, Globals.ToQuantity(Text)));
				UserEdit = false;
			}
			// base.Value is formatted, not Value, so the text shows the stored number rather than
			// the floor that the Value getter applies.
			string val = Globals.FormatQuantity((int)base.Value, false);
			if (Text != val)	// Prevent resetting Text = Text as SelectionStart is set to 0 when Text is set
				Text = val;
		}

		/// <summary>
		/// Does nothing, leaving all parsing of typed text to UpdateEditText.
		/// </summary>
		protected override void ValidateEditText() {}
		
		public decimal Value
		{
			// With a lot step active, a stored 0 reads as 1; otherwise reads are floored at
			// MinValue.
			get{return Math.Max(oldMinimum != -1 ? 1 : MinValue, base.Value);}
			// UserEdit is cleared first so that text reformatting triggered by this assignment
			// does not reparse the old text over the new value.
			set{UserEdit=false; base.Value=value;}
		}
	}
	#endregion
}

namespace VeltaLia.Gui.Chart
{
	#region LinkButton
	/// <summary>
	/// Caption-bar button window that links its owner form to others of the same colour.
	/// </summary>
	public class LinkButton : Form, IMessageFilter
	{
		/// <summary>
		/// The WM_ values are the standard Windows message ids tested in PreFilterMessage.
		/// </summary>
		private const uint WS_CHILD 			= 0x40000000;
		private const uint WS_CLIPSIBLINGS		= 0x04000000;
		private const uint WS_EX_LAYERED		= 0x00080000;
		private const uint WM_KEYDOWN 			= 0x0100;
		private const uint WM_LBUTTONDOWN 		= 0x0201;
		private const uint WM_RBUTTONDOWN 		= 0x0204;
		private const uint WM_MBUTTONDOWN 		= 0x0207;

		/// <summary>
		/// Registry of every live LinkButton, locked on each access; entries are added in the
		/// constructor and removed in Dispose.
		/// </summary>
		private static ArrayList linkButtons = new ArrayList();
		/// <summary>
		/// The OS major version is read once when the type loads.
		/// </summary>
		private static int version				= Environment.OSVersion.Version.Major;

		private Button 					button;
		private IContainer 				components;
		/// <summary>
		/// Highest selection generation this button has handled; older selections do not reach it
		/// again.
		/// </summary>
		private int						generation	= 0;
		private IInstrumentProvider		instrumentProvider;
		/// <summary>
		/// Starts with a form so PanelVisible has an object before the first click; it is replaced
		/// each time the panel opens.
		/// </summary>
		private LinkButtonForm			panelForm 	= new LinkButtonForm();
		private Form					parentForm;
		private Brush					brush 		= new SolidBrush(Color.Black);
		private Font					font		= new Font("Arial", 8);
		private Size					textSize	= new Size(0, 0);

		/// <summary>
		/// The provider must be a Form; this window becomes its owned form. The constructor builds
		/// and places the button, hooks the parent's events, then registers in the static list and
		/// the application message filter.
		/// </summary>
		public LinkButton(IInstrumentProvider instrumentProvider)
		{
			Trace.Assert(instrumentProvider is Form);
			
			InitializeComponent();

			this.instrumentProvider = instrumentProvider;
			parentForm = instrumentProvider as Form;
			parentForm.AddOwnedForm(this);

			button				= new Button();
			button.BackColor	= SystemColors.Control;
			button.Location		= new Point(0, 0);
			button.Margin		= new Padding(0);
			button.Size			= new Size(3, 3);
			button.Click		+= new EventHandler(OnClick);
			button.Paint		+= new PaintEventHandler(OnPaint);

			// Under composition, the fuchsia transparency key hides the form's background so only
			// the button shows; otherwise the button uses the popup flat style.
			if (IsComposited)
			{
				BackColor			= Color.Fuchsia;
				TransparencyKey		= Color.Fuchsia;
			}
			else
				button.FlatStyle	= FlatStyle.Popup;

			SetUpSize();
			Position();

			Controls.Clear();
			Controls.Add(button);

			parentForm.Activated						+= new EventHandler(OnParentActivated);
			parentForm.LostFocus						+= new EventHandler(OnParentRefresh);
			parentForm.Move								+= new EventHandler(OnParentRefresh);
			parentForm.Shown							+= new EventHandler(OnParentRefresh);
			parentForm.SizeChanged						+= new EventHandler(OnParentRefresh);
			parentForm.StyleChanged						+= new EventHandler(OnParentRefresh);
			parentForm.VisibleChanged					+= new EventHandler(OnParentVisibleChanged);
			SystemColorsChanged							+= new EventHandler(OnTitleButtonSystemColorsChanged);

			lock (linkButtons)
				linkButtons.Add(this);

			Application.AddMessageFilter(this);
		}
		
		[DllImport("dwmapi.dll", PreserveSig = false)]
		private static extern bool DwmIsCompositionEnabled();
		
		[DllImport("user32.dll")]
		private static extern IntPtr GetDesktopWindow();

		private void OnClick(object sender, EventArgs e)
		{
			PanelVisible = true;
		}

		/// <summary>
		/// Spreads a selection to the group. It ignores unlinked buttons, and events for an
		/// instrument other than this window's own. Each other same-colour button showing another
		/// instrument and holding an older generation is raised to the event's generation and given
		/// the instrument, with errors swallowed. Example: an event with generation 5 updates a
		/// button at 3, and a later generation-4 event then skips it.
		/// </summary>
		public void OnInstrumentSelected(InstrumentNotifyEventArgs e)
		{
			if (Color == SystemColors.Control)
				return;
			if (instrumentProvider.Instrument != null && !instrumentProvider.Instrument.IsEqual(e.Instrument))
				return;

			lock (linkButtons)
				foreach (LinkButton linkButton in linkButtons)
				{
					if (linkButton == this || linkButton.Color != Color || (linkButton.instrumentProvider.Instrument != null && linkButton.instrumentProvider.Instrument.IsEqual(e.Instrument)))
					{
						// Same-colour buttons already showing the instrument only have their
						// generation raised.
						if (linkButton != this && linkButton.Color == Color && e.Generation > linkButton.Generation)
							linkButton.Generation = e.Generation;
						continue;
					}
					if (e.Generation > linkButton.Generation)
					{
						linkButton.Generation = e.Generation;

						// Generation is raised before this assignment, so any selection it causes
						// carrying the same generation will not reach this button again.
						try { linkButton.instrumentProvider.Instrument = e.Instrument; }
						catch {}
					}
				}
		}

		/// <summary>
		/// Draws an "L" centred using this form's Width and Height; the text size is measured once
		/// and cached.
		/// </summary>
		private void OnPaint(object sender, PaintEventArgs e)
		{
			if (textSize.Width == 0)
				textSize = e.Graphics.MeasureString("L", font).ToSize();
			e.Graphics.DrawString("L", font, brush, (float) ((Width / 2) - (textSize.Width / 2)), (float) ((Height / 2) - (textSize.Height / 2)));
		}

		/// <summary>
		/// Takes the colour the panel chose; on joining a group, the window adopts the instrument
		/// of the first other member in the list that has one.
		/// </summary>
		private void OnPanelFormLinkChanged(object sender, LinkButtonEventArgs e)
		{
			Color = e.Color;

			if (Color == SystemColors.Control)
				return;

			lock (linkButtons)
				foreach (LinkButton linkButton in linkButtons)
				{
					if (linkButton == this || linkButton.Color != Color || linkButton.instrumentProvider.Instrument == null)
						continue;
					instrumentProvider.Instrument = linkButton.instrumentProvider.Instrument;
					break;
				}
		}

		private void OnParentActivated(object sender, EventArgs e)
		{
			if (button != null)
				button.Invalidate();
		}

		protected void OnParentRefresh(object sender, EventArgs e)
		{
			PanelVisible = false;
			SetUpSize();
			Position();
		}

		/// <summary>
		/// The parent's TopMost is turned off around the visibility change and then restored to its
		/// old value.
		/// </summary>
		protected void OnParentVisibleChanged(object sender, EventArgs e)
		{
			PanelVisible = false;

			bool topMost		= parentForm.TopMost;
			parentForm.TopMost	= false;
			Visible				= parentForm.Visible;
			parentForm.TopMost	= topMost;

			SetUpSize();
			Position();
		}

		private void OnTitleButtonSystemColorsChanged(object sender, EventArgs e)
		{
			SetUpSize();
			Position();
		}

		/// <summary>
		/// Setting true closes any earlier panel and opens a new one under the button; setting
		/// false hides it. Setting the state the panel already has returns early.
		/// </summary>
		public bool PanelVisible
		{
			get { return panelForm != null && panelForm.Visible; }

			set
			{
				if (!value && (panelForm == null || !panelForm.Visible))
					return;
				if (value && panelForm != null && panelForm.Visible)
					return;

				if (value)
				{
					if (panelForm != null)
						panelForm.Close();

					panelForm			= new LinkButtonForm();
					panelForm.LinkChanged += new LinkButtonEventHandler(OnPanelFormLinkChanged);
					// Centred under the button: with a 20-wide button and a 100-wide panel, X is
					// Location.X - 40. Y is the button's bottom plus the larger border height and
					// 5.
					panelForm.Location	= new Point(Location.X + button.Width / 2 - panelForm.Width / 2,
												Location.Y + button.Height + Math.Max(SystemInformation.BorderSize.Height, SystemInformation.Border3DSize.Height) + 5);
					panelForm.Owner		= instrumentProvider as Form;
					panelForm.TopMost	= false;
					panelForm.Show();
				}
				else	// have to refresh zOrder to get z controls to display correctly on border
				{
					if (panelForm != null && panelForm.Visible)
					{
						panelForm.Visible	= false;

						bool topMost		= parentForm.TopMost;
						parentForm.TopMost	= false;
						parentForm.TopMost	= topMost;
					}
				}
			}
		}

		/// <summary>
		/// Left is the parent's right edge minus room for the caption buttons, the button's width
		/// and 6. Example: X 100, width 800, caption button 36, min or max box, major version 10:
		/// the room is 1.3*3*36 = 140.4, cast to 140, so left = 100+800-140-36-6 = 718.
		/// </summary>
		private void Position()
		{
			if (IsDisposed)
				return;

			int left, top;
			Point parentLocation = parentForm.Location;
			left = parentLocation.X
				+ parentForm.Width
				- (int)((Environment.OSVersion.Version.Major >= 10 ? 1.3 : 1) * (1 + (parentForm.MinimizeBox || parentForm.MaximizeBox ? 2 : 0)) * SystemInformation.CaptionButtonSize.Width) 
				- button.Width - 6 
				- (parentForm.WindowState == FormWindowState.Maximized && IsComposited ? 6 : 0);  
			// Under composition, the top is offset from the parent's Top by the border sizes;
			// otherwise the button sits just above the client area in screen coordinates.
			top = 0;

			if (IsComposited)
			{
				if (parentForm.WindowState == FormWindowState.Maximized)
					top = parentForm.Top + SystemInformation.Border3DSize.Height + SystemInformation.FrameBorderSize.Height/2 + 1;
				else
					top = parentForm.Top + (parentForm.FormBorderStyle == FormBorderStyle.Sizable ? SystemInformation.Border3DSize.Height - 1 : -4);
			}
			else
				top = parentForm.PointToScreen(new Point(0, 0)).Y - button.Height - 3;

			// Assigns only on change, to avoid needless window moves.
			if (Top != top) Top = top;
			if (Left != left) Left = left;
		}

		/// <summary>
		/// Any key press or mouse-button press in the application closes the panel; returning false
		/// lets every message still be dispatched.
		/// </summary>
		public bool PreFilterMessage(ref Message m)
		{
			if (m.Msg == WM_KEYDOWN || m.Msg == WM_LBUTTONDOWN || m.Msg == WM_MBUTTONDOWN || m.Msg == WM_RBUTTONDOWN)
				PanelVisible = false;
			
			return false;
		}

		/// <summary>
		/// Under composition, the button takes the caption-button width, a height adjusted by the
		/// 3D border, and a top of -2. Otherwise it is a square of the caption height minus twice
		/// the larger border minus 1.
		/// </summary>
		private void SetUpSize()
		{
			int width = 0, height = 0, top = 0;
			width = SystemInformation.CaptionButtonSize.Width;
			if (IsComposited)
			{
				top = -2;
				height = SystemInformation.CaptionButtonSize.Height - SystemInformation.Border3DSize.Height + 3;
			}
			else
				width = height = SystemInformation.CaptionHeight - 2 * Math.Max(SystemInformation.BorderSize.Height, SystemInformation.Border3DSize.Height) - 1;

			if (button.Width != width)
			{
				button.Left = 0;
				button.Width = width;
			}
			if (button.Height != height)
				button.Height = height;
			if (button.Top != top)
				button.Top = top;
		}
		
		private static bool IsComposited
		{ 
			// The version and platform tests run first, so the DWM call is reached only when both
			// hold; the value is recomputed on every read.
			get { return version >= 6 && Environment.OSVersion.Platform == PlatformID.Win32NT && DwmIsCompositionEnabled(); }	// desktop composition is Windows' (the version is another system's elsewhere)
		}
		
		public int Generation
		{
		  set	{ generation = value; }
		  get	{ return generation; }
		}
		
		private void InitializeComponent()
		{
			SuspendLayout();
			AutoScaleMode	= AutoScaleMode.None;
			AutoSize		= true;
			AutoSizeMode	= AutoSizeMode.GrowAndShrink;
			ClientSize		= new Size(10, 10);
			ControlBox		= false;
			FormBorderStyle	= FormBorderStyle.None;
			MaximizeBox		= false;
			MinimizeBox		= false;
			ShowIcon		= false;
			ShowInTaskbar	= false;
			SizeGripStyle	= SizeGripStyle.Hide;
			Visible			= false;
			ResumeLayout(false);
		}

		/// <summary>
		/// The link colour is the button's BackColor; SystemColors.Control means the button belongs
		/// to no group.
		/// </summary>
		public Color Color
		{
			get { return button.BackColor; }
			set { button.BackColor = value; }
		}
		
		/// <summary>
		/// The filter and registry entry are removed whatever the value of disposing, so disposed
		/// buttons receive no more messages or group updates.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			brush.Dispose();
			font.Dispose();
			
			Application.RemoveMessageFilter(this);
			lock (linkButtons)
				linkButtons.Remove(this);
			
			if (disposing && (components != null))
			    components.Dispose();
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// Carries the link colour chosen in the panel to OnPanelFormLinkChanged.
	/// </summary>
	public class LinkButtonEventArgs : EventArgs
	{
		private Color color;

		public LinkButtonEventArgs(Color color)
		{
			this.color = color;
		}

		public Color Color
		{
			get { return color; }
		}
	}
	#endregion
}

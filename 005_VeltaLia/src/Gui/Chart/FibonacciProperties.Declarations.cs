/*
 * Builds and runs the properties dialog for one Fibonacci-style drawing tool. The constructor
 * fills the dash-style lists, names the window after a fresh instance of the tool type, shows only
 * the groups that type uses and records that type's default settings. Settings move as a string
 * split by '|' and ';': GetSettings writes one from a tool, ShowSettings puts one onto the
 * controls, and the template and Set Default handlers feed it either the defaults or a template
 * read from the UI file. Apply copies the controls onto orgFibonacciRetracements under the
 * chart-objects lock, finds the anchor bars again, then may raise the global change event and
 * repaint. The calculation-method handler and the Gann fan direction go through
 * workFibonacciRetracements instead.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using VeltaLia.Cbi;
using UtilityLibrary.WinControls;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The declarations of the Fibonacci tools' properties dialog: its controls, the object it
	/// edits, its constructor, and how the edits and templates are applied.
	/// </summary>
	internal partial class FibonacciProperties : System.Windows.Forms.Form
	{
		#region Controls
		private Button btnApply;
		private Button btnCancel;
		private Button btnOk;
		private Button btnSetDefault;
		private CheckBox cbxActive0;
		private CheckBox cbxActive1;
		private CheckBox cbxActive2;
		private CheckBox cbxActive3;
		private CheckBox cbxActive4;
		private CheckBox cbxActive5;
		private CheckBox cbxActive6;
		private CheckBox cbxActive7;
		private CheckBox cbxActive8;
		private CheckBox cbxActive9;
		private CheckBox chkAnchorActive;
		private CheckBox chkAutoScale;
		private CheckBox chkDivide;
		private CheckBox chkExtendLeft;
		private CheckBox chkExtendRight;
		private CheckBox chkLock;
		private CheckBox chkShowText;
		private ComboBox cboAnchorDashStyle;
		private ComboBox cboAttachTo;
		private ComboBox cboDashStyle0;
		private ComboBox cboDashStyle1;
		private ComboBox cboDashStyle2;
		private ComboBox cboDashStyle3;
		private ComboBox cboDashStyle4;
		private ComboBox cboDashStyle5;
		private ComboBox cboDashStyle6;
		private ComboBox cboDashStyle7;
		private ComboBox cboDashStyle8;
		private ComboBox cboDashStyle9;
		private ComboBox cboTemplate;
		private DateTimePicker dtpAnchor1Time;
		private DateTimePicker dtpAnchor2Time;
		private DateTimePicker dtpAnchor3Time;
		private GroupBox gbCalculationMethod;
		private GroupBox gbExtend;
		private GroupBox gbGannFan;
		private GroupBox gbGeneral;
		private GroupBox gbTextLocation;
		private Label anchor1TimeLabel;
		private Label anchor1YLabel;
		private Label anchor2TimeLabel;
		private Label anchor2YLabel;
		private Label anchor3TimeLabel;
		private Label anchor3YLabel;
		private Label label10;
		private Label label11;
		private Label label12;
		private Label label13;
		private Label label14;
		private Label label15;
		private Label label16;
		private Label label17;
		private Label label18;
		private Label label19;
		private Label label1;
		private Label label20;
		private Label label21;
		private Label label22;
		private Label label23;
		private Label label24;
		private Label label25;
		private Label label2;
		private Label label34;
		private Label label3;
		private Label label4;
		private Label label5;
		private Label label6;
		private Label label7;
		private Label label8;
		private Label label9;
		private Label lblAnchorLine;
		private Label lblHandle;
		private Label lblPercentage;
		private Label lblRetracement;
		private Label lblTemplate;
		private Label lblTine1;
		private Label lblTine2;
		private Label lblTrend;
		private NumericUpDownFix nudAnchor1Y;
		private NumericUpDownFix nudAnchor2Y;
		private NumericUpDownFix nudAnchor3Y;
		private NumericUpDownFix nudAnchorWidth;
		private NumericUpDownFix nudValue0;
		private NumericUpDownFix nudValue1;
		private NumericUpDownFix nudValue2;
		private NumericUpDownFix nudValue3;
		private NumericUpDownFix nudValue4;
		private NumericUpDownFix nudValue5;
		private NumericUpDownFix nudValue6;
		private NumericUpDownFix nudValue7;
		private NumericUpDownFix nudValue8;
		private NumericUpDownFix nudValue9;
		private NumericUpDownFix nudWidth0;
		private NumericUpDownFix nudWidth1;
		private NumericUpDownFix nudWidth2;
		private NumericUpDownFix nudWidth3;
		private NumericUpDownFix nudWidth4;
		private NumericUpDownFix nudWidth5;
		private NumericUpDownFix nudWidth6;
		private NumericUpDownFix nudWidth7;
		private NumericUpDownFix nudWidth8;
		private NumericUpDownFix nudWidth9;
		private NumericUpDownFix nudfPointsPerBar;
		private Panel panel1;
		private Panel pnlAttachToAndTemplate;
		private Panel pnlColorSettings;
		private Panel pnlGannFanText;
		private Panel pnlPitchforkText;
		private RadioButton rbDownLeft;
		private RadioButton rbDownRight;
		private RadioButton rbModifiedSchiff;
		private RadioButton rbSchiff;
		private RadioButton rbStandardPitchfork;
		private RadioButton rbUpLeft;
		private RadioButton rbUpRight;
		private RadioButton rbtnDoNotShow;
		private RadioButton rbtnExtremeLeft;
		private RadioButton rbtnExtremeRight;
		private RadioButton rbtnInsideLeft;
		private RadioButton rbtnInsideRight;
		private System.ComponentModel.IContainer components;
		private TabControl tabProperties;
		private TabPage tpbData;
		private TabPage tpbGeneral;
		private TextBox tbTag;
		private UtilityLibrary.WinControls.ColorComboBox cboAnchorColor;
		private UtilityLibrary.WinControls.ColorComboBox cboColor0;
		private UtilityLibrary.WinControls.ColorComboBox cboColor1;
		private UtilityLibrary.WinControls.ColorComboBox cboColor2;
		private UtilityLibrary.WinControls.ColorComboBox cboColor3;
		private UtilityLibrary.WinControls.ColorComboBox cboColor4;
		private UtilityLibrary.WinControls.ColorComboBox cboColor5;
		private UtilityLibrary.WinControls.ColorComboBox cboColor6;
		private UtilityLibrary.WinControls.ColorComboBox cboColor7;
		private UtilityLibrary.WinControls.ColorComboBox cboColor8;
		private UtilityLibrary.WinControls.ColorComboBox cboColor9;
		#endregion

		#region Variables
		/// <summary>
		/// The chart whose ChartObjects collection Apply locks, whose panel it repaints and whose
		/// bars it passes to UpdateBarTime.
		/// </summary>
		private ChartControl				chartControl;
		/// <summary>
		/// The drawn object Apply writes to; it is set after construction, so it must be in place
		/// before Apply runs.
		/// </summary>
		private FibonacciRetracements		orgFibonacciRetracements;
		/// <summary>
		/// Working copy that the pitchfork radio handler updates; Apply takes only GannFanDirection
		/// from it and reads everything else from the controls.
		/// </summary>
		private FibonacciRetracements		workFibonacciRetracements;
		/// <summary>
		/// The concrete tool type: it decides which groups are visible, which extra anchor and
		/// type-specific values Apply writes, and what RetrieveDefaultSettings creates.
		/// </summary>
		private Type						fibClassType;
		private int							panelIdx;
		private string						baseSettings		= "";
		/// <summary>
		/// Template string of a new tool of fibClassType, filled at the end of the constructor and
		/// shown by Set Default and by the Default template.
		/// </summary>
		private string						defaultSettings		= "";
		/// <summary>
		/// When true, a successful Apply on an object attached to an Instrument also raises the
		/// global chart-object changed event.
		/// </summary>
		private bool						maintainGlobal;
		#endregion

		/// <summary>
		/// The dialog shows the pages and groups the tool of the given type uses; ChartControl
		/// and FibonacciRetracements are set after construction.
		/// </summary>
		public FibonacciProperties(ChartControl chartControl, int panelIdx, Type fibClassType)
		{
			// Must run first: every control used below is created here.
			InitializeComponent();
			// laid out at the designer's sizes: scaled down from its base font, the buttons are too
			// low for their text
			AutoScale = false;
			// the percentages start at the left, where the spin buttons don't cover them
			foreach (NumericUpDown nud in new NumericUpDown[] { nudValue0, nudValue1, nudValue2, nudValue3, nudValue4, nudValue5, nudValue6, nudValue7, nudValue8, nudValue9 })
				nud.TextAlign = HorizontalAlignment.Left;

			this.chartControl	= chartControl;
			this.panelIdx		= panelIdx;
			this.fibClassType	= fibClassType;

			// Each dash-style list gets every DashStyle except Custom, in enum order, so
			// SelectedItem is a DashStyle that Apply can cast and that ShowSettings can select
			// through Enum.Parse.
			foreach (ComboBox cbo in new ComboBox[] { cboAnchorDashStyle, cboDashStyle0, cboDashStyle1, cboDashStyle2, cboDashStyle3, cboDashStyle4,
														cboDashStyle5, cboDashStyle6, cboDashStyle7, cboDashStyle8, cboDashStyle9 })
				foreach (DashStyle dashStyle in Enum.GetValues(typeof(DashStyle)))
					if (dashStyle != DashStyle.Custom)
						cbo.Items.Add(dashStyle);

			// The title comes from a throwaway instance of the tool type, so the type needs a
			// public parameterless constructor and must derive from ChartObject.
			Text = ((ChartObject) Activator.CreateInstance(fibClassType)).Name + " Properties";

			// Only pitchforks and Fibonacci extensions have a third, middle anchor, so its time
			// and price controls are shown for those two types alone.
			bool isPitchfork	= fibClassType == typeof(AndrewsPitchfork);
			bool hasAnchor3		= isPitchfork || fibClassType == typeof(FibonacciExtensions);
			gbCalculationMethod.Visible	= isPitchfork;
			pnlPitchforkText.Visible	= isPitchfork;
			gbGannFan.Visible			= fibClassType == typeof(GannFan);
			pnlGannFanText.Visible		= fibClassType == typeof(GannFan);
			chkDivide.Visible			= fibClassType == typeof(FibonacciCircle);
			nudAnchor3Y.Visible			= hasAnchor3;
			anchor3YLabel.Visible		= hasAnchor3;
			dtpAnchor3Time.Visible		= hasAnchor3;
			anchor3TimeLabel.Visible	= hasAnchor3;
			if (fibClassType == typeof(FibonacciCircle) || fibClassType == typeof(FibonacciTimeExtensions) || fibClassType == typeof(GannFan) || isPitchfork)
				HideExtendControls();

			// Runs after fibClassType is stored, because it creates an instance of that type.
			RetrieveDefaultSettings();
		}

		protected override void Dispose(bool disposing)
		{
			// components holds the designer-created components and may be null when there are
			// none.
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Copies the dialog's values onto the drawn object. Returns false, leaving the object as
		/// it was, when a value can't be taken.
		/// </summary>
		private bool Apply(bool repaint)
		{
			// Edits go straight onto the original drawn object.
			FibonacciRetracements fib = orgFibonacciRetracements;
			try
			{
				// Colours are looked up by the name shown in the colour combo, which is the same
				// known-colour name that GetSettings writes, such as "Red".
				Pen anchorPen = new Pen(Color.FromName(cboAnchorColor.Text), (float) nudAnchorWidth.Value);
				// With no selection the pen keeps the Pen constructor's default dash style.
				if (cboAnchorDashStyle.SelectedItem != null)
					anchorPen.DashStyle = (DashStyle) cboAnchorDashStyle.SelectedItem;

				// The five arrays are parallel: index i in each one is the row of controls for
				// level i.
				CheckBox[]			actives	= new CheckBox[] { cbxActive0, cbxActive1, cbxActive2, cbxActive3, cbxActive4, cbxActive5, cbxActive6, cbxActive7, cbxActive8, cbxActive9 };
				NumericUpDown[]		values	= new NumericUpDown[] { nudValue0, nudValue1, nudValue2, nudValue3, nudValue4, nudValue5, nudValue6, nudValue7, nudValue8, nudValue9 };
				NumericUpDown[]		widths	= new NumericUpDown[] { nudWidth0, nudWidth1, nudWidth2, nudWidth3, nudWidth4, nudWidth5, nudWidth6, nudWidth7, nudWidth8, nudWidth9 };
				ComboBox[]			colors	= new ComboBox[] { cboColor0, cboColor1, cboColor2, cboColor3, cboColor4, cboColor5, cboColor6, cboColor7, cboColor8, cboColor9 };
				ComboBox[]			dashes	= new ComboBox[] { cboDashStyle0, cboDashStyle1, cboDashStyle2, cboDashStyle3, cboDashStyle4, cboDashStyle5, cboDashStyle6, cboDashStyle7, cboDashStyle8, cboDashStyle9 };

				// Every write to fib happens while this code holds the lock on
				// chartControl.ChartObjects, so other code that locks the same collection never
				// sees a half-updated object.
				lock (chartControl.ChartObjects)
				{
					// A disabled or empty tag box leaves the existing Tag unchanged.
					if (tbTag.Enabled && tbTag.Text.Length > 0)
						fib.Tag = tbTag.Text;
					// the anchor prices shown are on the scale of the chosen attach-to entry
					if (cboAttachTo.SelectedItem != null)
						fib.AttachedTo	= ((ListBoxItem) cboAttachTo.SelectedItem).Value;
					fib.AutoScale		= chkAutoScale.Checked;
					fib.Locked			= chkLock.Checked;
					fib.ExtendLeft		= chkExtendLeft.Checked;
					fib.ExtendRight		= chkExtendRight.Checked;
					// Text is shown only when its box is ticked and the "do not show" position is
					// not chosen.
					fib.ShowText		= chkShowText.Checked && !rbtnDoNotShow.Checked;
					fib.InsideLeft		= rbtnInsideLeft.Checked;
					fib.InsideRight		= rbtnInsideRight.Checked;
					fib.ExtremeLeft		= rbtnExtremeLeft.Checked;
					fib.ExtremeRight	= rbtnExtremeRight.Checked;
					fib.AnchorPen		= anchorPen;

					// Stops at whichever ends first, the object's levels or the ten control rows,
					// so a tool with fewer levels is never indexed past its array.
					for (int i = 0; i < fib.Levels.Length && i < actives.Length; i++)
					{
						Pen pen = new Pen(Color.FromName(colors[i].Text), (float) widths[i].Value);
						if (dashes[i].SelectedItem != null)
							pen.DashStyle = (DashStyle) dashes[i].SelectedItem;
						fib.Levels[i].Active	= actives[i].Checked;
						// The dialog shows percent and the object stores a fraction: 61.8 in the
						// box becomes 0.618.
						fib.Levels[i].Value		= (double) values[i].Value / 100;
						fib.Levels[i].Pen		= pen;
						pen.Dispose();
					}

					fib.Time	= dtpAnchor1Time.Value;
					fib.EndTime	= dtpAnchor2Time.Value;
					fib.Y		= (double) nudAnchor1Y.Value;
					fib.EndY	= (double) nudAnchor2Y.Value;

					// These checks test for exact type equality, so a subclass of one of these
					// types gets none of the branch-specific values.
					if (fibClassType == typeof(AndrewsPitchfork))
					{
						((AndrewsPitchfork) fib).MiddleTime	= dtpAnchor3Time.Value;
						((AndrewsPitchfork) fib).MiddleY	= (double) nudAnchor3Y.Value;
						fib.CalculationMethod = rbSchiff.Checked ? CalculationMethod.Schiff : rbModifiedSchiff.Checked ? CalculationMethod.ModifiedSchiff : CalculationMethod.StandardPitchfork;
					}
					else if (fibClassType == typeof(FibonacciExtensions))
					{
						((FibonacciExtensions) fib).MiddleTime	= dtpAnchor3Time.Value;
						((FibonacciExtensions) fib).MiddleY		= (double) nudAnchor3Y.Value;
					}
					else if (fibClassType == typeof(GannFan))
					{
						// The direction is not read from any control here; it is whatever the
						// working copy holds.
						fib.GannFanDirection	= workFibonacciRetracements.GannFanDirection;
						fib.PointsPerBar		= (double) nudfPointsPerBar.Value;
					}
					else if (fibClassType == typeof(FibonacciCircle))
						((FibonacciCircle) fib).DivideTimePrice = chkDivide.Checked;

					// Records the shown template title, for example "Default" or "Custom", on the
					// object.
					if (cboTemplate.SelectedItem != null)
						fib.currentSettings = cboTemplate.Text;

					// the times set drop the anchors' bars: found again on the drawing's bars
					Data.Bars bars = fib.GetBaseBars(chartControl);
					// When the object returns no base bars, the chart's first bars series,
					// BarsArray[0], is used instead.
					fib.UpdateBarTime(chartControl, bars != null ? bars : chartControl.BarsArray[0]);
				}
				anchorPen.Dispose();
			}
			catch (Exception exception)
			{
				// Any exception from a conversion, cast or setter ends up here: the user sees its
				// message and the caller gets false, with no global event and no repaint.
				MessageBox.Show("Unable to apply the properties: " + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// Runs after the lock is released and only on success; the event reports the change as
			// Moved for the attached Instrument.
			if (maintainGlobal && ChartControl.globalChartObjectChangedEventHandler != null && fib.AttachedTo is Instrument)
				ChartControl.globalChartObjectChangedEventHandler(chartControl, new GlobalChartObjectChangedEventArgs((Instrument) fib.AttachedTo, fib, ChangedAction.Moved));

			// Passing false leaves repainting to the caller.
			if (repaint)
				chartControl.ChartPanel.Invalidate();
			return true;
		}

		/// <summary>
		/// The settings of a tool in the template format UpdateBaseSettings writes: ten levels,
		/// the display flags, the text position and the anchor pen.
		/// </summary>
		private static string GetSettings(FibonacciRetracements fib)
		{
			// One group per level, such as "True;0.618;Red;1;Solid|": Active, the fractional
			// Value, the known-colour name, the width and the dash style.
			System.Text.StringBuilder settings = new System.Text.StringBuilder();
			foreach (FibonacciLevel level in fib.Levels)
				settings.Append(level.Active.ToString() + ";" + level.Value.ToString() + ";" + level.Pen.Color.ToKnownColor().ToString() + ";" + level.Pen.Width.ToString() + ";" + level.Pen.DashStyle.ToString() + "|");
			// The flags group always has six fields; a tool that is not a circle writes False for
			// DivideTimePrice, so ShowSettings can read the same layout for every type.
			settings.Append(fib.AutoScale.ToString() + ";" + fib.ShowText.ToString() + ";" + fib.Locked.ToString() + ";" + fib.ExtendLeft.ToString() + ";" + fib.ExtendRight.ToString() + ";"
				+ (fib is FibonacciCircle ? ((FibonacciCircle) fib).DivideTimePrice : false).ToString() + "|");
			// The last group has no trailing '|', so ten levels split into exactly twelve groups:
			// 0–9 are the levels, 10 is the flags and 11 is the text position and anchor pen.
			settings.Append(fib.InsideLeft.ToString() + ";" + fib.InsideRight.ToString() + ";" + fib.ExtremeLeft.ToString() + ";" + fib.ExtremeRight.ToString() + ";"
				+ fib.AnchorPen.Color.ToKnownColor().ToString() + ";" + fib.AnchorPen.Width.ToString() + ";" + fib.AnchorPen.DashStyle.ToString());
			return settings.ToString();
		}

		/// <summary>
		/// Shows settings in the template format on the dialog's controls.
		/// </summary>
		private void ShowSettings(string settings)
		{
			string[] groups = settings.Split('|');
			// With fewer than twelve groups the string is not in this format, and the controls are
			// left as they are.
			if (groups.Length < 12)
				return;

			CheckBox[]			actives	= new CheckBox[] { cbxActive0, cbxActive1, cbxActive2, cbxActive3, cbxActive4, cbxActive5, cbxActive6, cbxActive7, cbxActive8, cbxActive9 };
			NumericUpDown[]		values	= new NumericUpDown[] { nudValue0, nudValue1, nudValue2, nudValue3, nudValue4, nudValue5, nudValue6, nudValue7, nudValue8, nudValue9 };
			NumericUpDown[]		widths	= new NumericUpDown[] { nudWidth0, nudWidth1, nudWidth2, nudWidth3, nudWidth4, nudWidth5, nudWidth6, nudWidth7, nudWidth8, nudWidth9 };
			ComboBox[]			colors	= new ComboBox[] { cboColor0, cboColor1, cboColor2, cboColor3, cboColor4, cboColor5, cboColor6, cboColor7, cboColor8, cboColor9 };
			ComboBox[]			dashes	= new ComboBox[] { cboDashStyle0, cboDashStyle1, cboDashStyle2, cboDashStyle3, cboDashStyle4, cboDashStyle5, cboDashStyle6, cboDashStyle7, cboDashStyle8, cboDashStyle9 };

			// Always reads ten level groups, whatever the tool type; a field that fails to convert
			// throws out of this method, and the controls before it are already filled.
			for (int i = 0; i < 10; i++)
			{
				string[] fields		= groups[i].Split(';');
				actives[i].Checked	= Convert.ToBoolean(fields[0]);
				// Turns the stored fraction back into percent: 0.618 becomes 61.8 in the box.
				values[i].Value		= (decimal) (Convert.ToDouble(fields[1]) * 100);
				colors[i].Text		= fields[2];
				widths[i].Value		= Convert.ToDecimal(fields[3]);
				// Enum.Parse returns a boxed DashStyle, which matches the DashStyle items that the
				// constructor added.
				dashes[i].SelectedItem = Enum.Parse(typeof(DashStyle), fields[4]);
			}

			string[] flags			= groups[10].Split(';');
			chkAutoScale.Checked	= Convert.ToBoolean(flags[0]);
			chkShowText.Checked		= Convert.ToBoolean(flags[1]);
			chkLock.Checked			= Convert.ToBoolean(flags[2]);
			chkExtendLeft.Checked	= Convert.ToBoolean(flags[3]);
			chkExtendRight.Checked	= Convert.ToBoolean(flags[4]);
			chkDivide.Checked		= Convert.ToBoolean(flags[5]);

			string[] text			= groups[11].Split(';');
			rbtnInsideLeft.Checked	= Convert.ToBoolean(text[0]);
			rbtnInsideRight.Checked	= Convert.ToBoolean(text[1]);
			rbtnExtremeLeft.Checked	= Convert.ToBoolean(text[2]);
			rbtnExtremeRight.Checked = Convert.ToBoolean(text[3]);
			// Reads the anchor colour, width and dash style in the same order that GetSettings
			// appended them.
			cboAnchorColor.Text		= text[4];
			nudAnchorWidth.Value	= Convert.ToDecimal(text[5]);
			cboAnchorDashStyle.SelectedItem = Enum.Parse(typeof(DashStyle), text[6]);
		}

		/// <summary>
		/// The default settings are those a new tool of this type starts with.
		/// </summary>
		private void RetrieveDefaultSettings()
		{
			// A newly constructed tool of this type supplies the defaults, and it is disposed once
			// its string has been taken.
			FibonacciRetracements fib = (FibonacciRetracements) Activator.CreateInstance(fibClassType);
			defaultSettings = GetSettings(fib);
			fib.Dispose();
		}

		private void OnSetDefault(object sender, EventArgs e)
		{
			// Puts the defaults on the controls only; the drawn object changes when Apply runs.
			ShowSettings(defaultSettings);
			UpdateBaseSettings();
		}

		/// <summary>
		/// Choosing a template shows its settings: Default those of a new tool, a saved template
		/// those stored under its title in the UI file; Custom keeps what is shown.
		/// </summary>
		private void OnTemplateIndexChange(object sender, EventArgs e)
		{
			// Matching is by the shown text, so a saved template titled "Default" or "Custom" is
			// never looked up in the UI file.
			string title = cboTemplate.Text;
			if (title == "Default")
				ShowSettings(defaultSettings);
			else if (title != "Custom" && VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"] != null)
				foreach (System.Xml.XmlNode node in VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"].ChildNodes)
					if (node["Title"].InnerText == title)
					{
						// The first node whose Title matches wins; if none matches, the controls
						// keep their values.
						ShowSettings(node["Settings"].InnerText);
						break;
					}
			// Called for every choice, including Custom and a title with no match.
			UpdateBaseSettings();
		}

		private void OnPitchforkCalculationMethod_CheckedChanged(object sender, EventArgs e)
		{
			RadioButton radioButton = (RadioButton) sender;
			// CheckedChanged fires for the button being cleared as well as the one being set, and
			// only the newly checked button sets the method.
			if (!radioButton.Checked)
				return;

			// Any button other than the two Schiff buttons means the standard pitchfork.
			if (radioButton.Equals(rbSchiff))
				workFibonacciRetracements.CalculationMethod = CalculationMethod.Schiff;
			else if (radioButton.Equals(rbModifiedSchiff))
				workFibonacciRetracements.CalculationMethod = CalculationMethod.ModifiedSchiff;
			else
				workFibonacciRetracements.CalculationMethod = CalculationMethod.StandardPitchfork;
		}
	}
}

/*
 * Loads the settings of a Fibonacci-style drawing object into this properties form and handles the
 * form's events. Setting FibonacciRetracements keeps the original object, clones it into a working
 * copy bound to the chart control, and then calls Arrange. Arrange fills the level, pen, label and
 * type-specific controls and sets the anchor date ranges, then ArrangeAnchors loads the anchor
 * times and prices. Edits go to the working copy, and the Apply and OK handlers pass them on
 * through Apply. OnLoad and OnManageTemplates build the template list from the "Fibonacci" node of
 * the UI file and select the template whose stored settings match the original object, falling
 * back to "Custom". ChartControl has to be set before FibonacciRetracements, because the setter
 * copies chartControl into the clone and Arrange reads it straight away.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	internal partial class FibonacciProperties : System.Windows.Forms.Form
	{
		/// <summary>
		/// Copies every editable property of the working copy into the controls. The order matters:
		/// the date pickers get their bounds before ArrangeAnchors clamps anchor times into them,
		/// and the price precision is set before the anchor prices are loaded.
		/// </summary>
		private void Arrange()
		{
			// maintainGlobal is true when either the working copy or the original is reported as
			// being on the instrument.
			maintainGlobal = ChartControl.IsChartObjectOnInstrument(workFibonacciRetracements) || ChartControl.IsChartObjectOnInstrument(orgFibonacciRetracements);
			tbTag.Text				= workFibonacciRetracements.Tag;
			tbTag.Enabled			= workFibonacciRetracements.UserDrawn;
			
			// The latest time an anchor may take is the last bar time plus the time span the chart
			// currently paints, so anchors can be placed in the empty area to the right of the
			// bars.
			DateTime maximumAnchorTime;
			if (chartControl.EquidistantBars)
			{
				// With equidistant bars, the painted span is estimated as (BarsPainted - 1) bar
				// intervals in seconds. For example, 100 painted bars with a 60 second interval
				// give 99 * 60 = 5940 seconds, which GetGrossTimeDiff converts into a gross span
				// measured from barsMaxTime.
				int barDiff				= chartControl.BarsArray[0].EstimatedFutureBarTimeDiff;
				DateTime barsMaxTime	= chartControl.commonSession.BarsMaxTime;
				maximumAnchorTime		= barsMaxTime.Add(chartControl.commonSession.GetGrossTimeDiff(barsMaxTime, new TimeSpan(0, 0, (chartControl.BarsPainted - 1) * barDiff)));
			}
			else
			{
				// Without equidistant bars, the chart's NetTimePainted is converted the same way.
				DateTime barsMaxTime	= chartControl.commonSession.BarsMaxTime;
				maximumAnchorTime		= barsMaxTime.Add(chartControl.commonSession.GetGrossTimeDiff(barsMaxTime, chartControl.NetTimePainted));
			}
			
			// The limit is widened to the object's own latest time, so an object that already
			// extends further out still fits the picker range.
			if (workFibonacciRetracements.GetMaxTime() > maximumAnchorTime)
				maximumAnchorTime = workFibonacciRetracements.GetMaxTime();

			// Each level value box is reset to 0 before the level data below is loaded.
			nudValue0.Value			= 0;
			nudValue1.Value			= 0;
			nudValue2.Value			= 0;
			nudValue3.Value			= 0;
			nudValue4.Value			= 0;
			nudValue5.Value			= 0;
			nudValue6.Value			= 0;
			nudValue7.Value			= 0;
			nudValue8.Value			= 0;
			nudValue9.Value			= 0;

			// Only the controls of the concrete drawing type are loaded. A pitchfork whose method
			// is neither Schiff nor ModifiedSchiff shows as the standard pitchfork.
			if (fibClassType == typeof(AndrewsPitchfork))
			{
				if (workFibonacciRetracements.CalculationMethod == CalculationMethod.Schiff)
					rbSchiff.Checked = true;
				else if (workFibonacciRetracements.CalculationMethod == CalculationMethod.ModifiedSchiff)
					rbModifiedSchiff.Checked = true;
				else
					rbStandardPitchfork.Checked = true;
			}
			else if (fibClassType == typeof(GannFan))
			{
				// The points-per-bar value is cast to decimal for the numeric box. A
				// GannFanDirection outside the four cases leaves every direction button as it was.
				nudfPointsPerBar.Value = (decimal) workFibonacciRetracements.PointsPerBar;
				switch (workFibonacciRetracements.GannFanDirection)
				{
					case GannFanDirection.UpLeft:
						rbUpLeft.Checked = true;
						break;
					case GannFanDirection.UpRight:
						rbUpRight.Checked = true;
						break;
					case GannFanDirection.DownLeft:
						rbDownLeft.Checked = true;
						break;
					case GannFanDirection.DownRight:
						rbDownRight.Checked = true;
						break;
				}
			}
			else if (fibClassType == typeof(FibonacciCircle) && ((FibonacciCircle)workFibonacciRetracements).DivideTimePrice)
				chkDivide.Checked = true;
				
			// The attach-to list is only filled when panelIdx points at an existing panel.
			if (panelIdx < chartControl.Panels.Length)
				Globals.ArrangeAttachedTo(cboAttachTo, chartControl.Panels[panelIdx], orgFibonacciRetracements);
			
			chkShowText.Checked = workFibonacciRetracements.ShowText;
			chkAutoScale.Checked = workFibonacciRetracements.AutoScale;
			chkLock.Checked = workFibonacciRetracements.Locked;
			chkExtendLeft.Checked = workFibonacciRetracements.ExtendLeft;
			chkExtendRight.Checked = workFibonacciRetracements.ExtendRight;
			// Every color box first gets Blue, and the anchor and level pens then overwrite it
			// with their own known color names.
			cboAnchorColor.Text = cboColor0.Text = cboColor2.Text = cboColor3.Text = cboColor4.Text = cboColor5.Text = cboColor6.Text = cboColor7.Text = cboColor8.Text = cboColor9.Text = System.Drawing.KnownColor.Blue.ToString();
			
			cboAnchorColor.Text			= workFibonacciRetracements.AnchorPen.Color.ToKnownColor().ToString();
			cboAnchorDashStyle.SelectedItem = workFibonacciRetracements.AnchorPen.DashStyle;
			nudAnchorWidth.Value		= (decimal) workFibonacciRetracements.AnchorPen.Width;
			
			// Levels 0 to 9 are read by index, so Levels must hold at least ten entries. A level
			// value is stored as a fraction and shown as a percentage, so 0.618 appears as 61.8.
			cbxActive0.Checked			= workFibonacciRetracements.Levels[0].Active;
			cboColor0.Text				= workFibonacciRetracements.Levels[0].Pen.Color.ToKnownColor().ToString();
			cboDashStyle0.SelectedItem	= workFibonacciRetracements.Levels[0].Pen.DashStyle;
			nudWidth0.Value				= (decimal) workFibonacciRetracements.Levels[0].Pen.Width;
			nudValue0.Value				= (decimal) (workFibonacciRetracements.Levels[0].Value * 100);
			
			cbxActive1.Checked			= workFibonacciRetracements.Levels[1].Active;
			cboColor1.Text				= workFibonacciRetracements.Levels[1].Pen.Color.ToKnownColor().ToString();
			cboDashStyle1.SelectedItem	= workFibonacciRetracements.Levels[1].Pen.DashStyle;
			nudWidth1.Value				= (decimal) workFibonacciRetracements.Levels[1].Pen.Width;
			nudValue1.Value				= (decimal) (workFibonacciRetracements.Levels[1].Value * 100);
			
			cbxActive2.Checked			= workFibonacciRetracements.Levels[2].Active;
			cboColor2.Text				= workFibonacciRetracements.Levels[2].Pen.Color.ToKnownColor().ToString();
			cboDashStyle2.SelectedItem	= workFibonacciRetracements.Levels[2].Pen.DashStyle;
			nudWidth2.Value				= (decimal) workFibonacciRetracements.Levels[2].Pen.Width;
			nudValue2.Value				= (decimal) (workFibonacciRetracements.Levels[2].Value * 100);
			
			cbxActive3.Checked			= workFibonacciRetracements.Levels[3].Active;
			cboColor3.Text				= workFibonacciRetracements.Levels[3].Pen.Color.ToKnownColor().ToString();
			cboDashStyle3.SelectedItem	= workFibonacciRetracements.Levels[3].Pen.DashStyle;
			nudWidth3.Value				= (decimal) workFibonacciRetracements.Levels[3].Pen.Width;
			nudValue3.Value				= (decimal) (workFibonacciRetracements.Levels[3].Value * 100);
			
			cbxActive4.Checked			= workFibonacciRetracements.Levels[4].Active;
			cboColor4.Text				= workFibonacciRetracements.Levels[4].Pen.Color.ToKnownColor().ToString();
			cboDashStyle4.SelectedItem	= workFibonacciRetracements.Levels[4].Pen.DashStyle;
			nudWidth4.Value				= (decimal) workFibonacciRetracements.Levels[4].Pen.Width;
			nudValue4.Value				= (decimal) (workFibonacciRetracements.Levels[4].Value * 100);
			
			cbxActive5.Checked			= workFibonacciRetracements.Levels[5].Active;
			cboColor5.Text				= workFibonacciRetracements.Levels[5].Pen.Color.ToKnownColor().ToString();
			cboDashStyle5.SelectedItem	= workFibonacciRetracements.Levels[5].Pen.DashStyle;
			nudWidth5.Value				= (decimal) workFibonacciRetracements.Levels[5].Pen.Width;
			nudValue5.Value				= (decimal) (workFibonacciRetracements.Levels[5].Value * 100);
			
			cbxActive6.Checked			= workFibonacciRetracements.Levels[6].Active;
			cboColor6.Text				= workFibonacciRetracements.Levels[6].Pen.Color.ToKnownColor().ToString();
			cboDashStyle6.SelectedItem	= workFibonacciRetracements.Levels[6].Pen.DashStyle;
			nudWidth6.Value				= (decimal) workFibonacciRetracements.Levels[6].Pen.Width;
			nudValue6.Value				= (decimal) (workFibonacciRetracements.Levels[6].Value * 100);
			
			cbxActive7.Checked			= workFibonacciRetracements.Levels[7].Active;
			cboColor7.Text				= workFibonacciRetracements.Levels[7].Pen.Color.ToKnownColor().ToString();
			cboDashStyle7.SelectedItem	= workFibonacciRetracements.Levels[7].Pen.DashStyle;
			nudWidth7.Value				= (decimal) workFibonacciRetracements.Levels[7].Pen.Width;
			nudValue7.Value				= (decimal) (workFibonacciRetracements.Levels[7].Value * 100);
			
			cbxActive8.Checked			= workFibonacciRetracements.Levels[8].Active;
			cboColor8.Text				= workFibonacciRetracements.Levels[8].Pen.Color.ToKnownColor().ToString();
			cboDashStyle8.SelectedItem	= workFibonacciRetracements.Levels[8].Pen.DashStyle;
			nudWidth8.Value				= (decimal) workFibonacciRetracements.Levels[8].Pen.Width;
			nudValue8.Value				= (decimal) (workFibonacciRetracements.Levels[8].Value * 100);
			
			cbxActive9.Checked			= workFibonacciRetracements.Levels[9].Active;
			cboColor9.Text				= workFibonacciRetracements.Levels[9].Pen.Color.ToKnownColor().ToString();
			cboDashStyle9.SelectedItem	= workFibonacciRetracements.Levels[9].Pen.DashStyle;
			nudWidth9.Value				= (decimal) workFibonacciRetracements.Levels[9].Pen.Width;
			nudValue9.Value				= (decimal) (workFibonacciRetracements.Levels[9].Value * 100);
			
			// Both main anchor pickers share the range from the first bar time up to
			// maximumAnchorTime, and ArrangeAnchors relies on this range when it clamps.
			dtpAnchor2Time.MinDate				= chartControl.commonSession.BarsMinTime;
			dtpAnchor1Time.MinDate				= chartControl.commonSession.BarsMinTime;
			dtpAnchor2Time.MaxDate				= maximumAnchorTime;
			dtpAnchor1Time.MaxDate				= maximumAnchorTime;
			
			// Only one label placement button is set, and the first true flag wins. When no flag
			// is set, a hidden text selects "do not show" and anything else falls back to inside
			// right.
			if (workFibonacciRetracements.InsideLeft)
				rbtnInsideLeft.Checked = true;
			else if (workFibonacciRetracements.InsideRight)
				rbtnInsideRight.Checked = true;
			else if (workFibonacciRetracements.ExtremeLeft)
				rbtnExtremeLeft.Checked = true;
			else if (workFibonacciRetracements.ExtremeRight)
				rbtnExtremeRight.Checked = true;
			else if (!workFibonacciRetracements.ShowText)
				rbtnDoNotShow.Checked = true;
			else
				rbtnInsideRight.Checked = true;		
			
			// When the panel index is out of range, the method stops here, so the price precision
			// and anchors are not loaded.
			if (panelIdx >= chartControl.Panels.Length)
				return;

			// The price boxes use the larger of the decimal counts reported for the two values now
			// in them, and step by one unit in the last place. For example, 2 decimals give an
			// increment of 0.1^2 = 0.01.
			int priceDecimals		= Math.Max(Globals.GetPriceDecimalNumbers(chartControl.Panels[workFibonacciRetracements.Panel], workFibonacciRetracements.ScaleJustification, (Double) nudAnchor1Y.Value), Globals.GetPriceDecimalNumbers(chartControl.Panels[workFibonacciRetracements.Panel], workFibonacciRetracements.ScaleJustification, (Double) nudAnchor2Y.Value));
			nudAnchor1Y.DecimalPlaces	= nudAnchor2Y.DecimalPlaces = priceDecimals;
			nudAnchor1Y.Increment		= nudAnchor2Y.Increment = (decimal) Math.Pow(0.1, priceDecimals);

			ArrangeAnchors();
			UpdateBaseSettings();
			Globals.ArrangeAttachedTo(cboAttachTo, chartControl.Panels[panelIdx], orgFibonacciRetracements);
		}

		/// <summary>
		/// Loads the anchor times and prices of the working copy into the pickers and numeric
		/// boxes. It runs again whenever the attach-to choice changes.
		/// </summary>
		private void ArrangeAnchors()
		{
			// Each time is clamped into its picker's range. A time before MinDate shows as
			// MinDate, a time after MaxDate shows as MaxDate, and any other time shows unchanged.
			dtpAnchor1Time.Value		= workFibonacciRetracements.Time < dtpAnchor1Time.MinDate ? dtpAnchor1Time.MinDate : workFibonacciRetracements.Time > dtpAnchor1Time.MaxDate ? dtpAnchor1Time.MaxDate : workFibonacciRetracements.Time;
			dtpAnchor2Time.Value		= workFibonacciRetracements.EndTime < dtpAnchor2Time.MinDate ? dtpAnchor2Time.MinDate : workFibonacciRetracements.EndTime > dtpAnchor2Time.MaxDate ? dtpAnchor2Time.MaxDate : workFibonacciRetracements.EndTime;
				
			// Only pitchforks and extensions have a third, middle anchor.
			if (fibClassType == typeof(AndrewsPitchfork))
					dtpAnchor3Time.Value	= ((AndrewsPitchfork) workFibonacciRetracements).MiddleTime < dtpAnchor3Time.MinDate ? dtpAnchor3Time.MinDate : ((AndrewsPitchfork) workFibonacciRetracements).MiddleTime > dtpAnchor3Time.MaxDate ? dtpAnchor3Time.MaxDate : ((AndrewsPitchfork) workFibonacciRetracements).MiddleTime;
			else if (fibClassType == typeof(FibonacciExtensions))
					dtpAnchor3Time.Value	= ((FibonacciExtensions) workFibonacciRetracements).MiddleTime < dtpAnchor3Time.MinDate ? dtpAnchor3Time.MinDate : ((FibonacciExtensions) workFibonacciRetracements).MiddleTime > dtpAnchor3Time.MaxDate ? dtpAnchor3Time.MaxDate : ((FibonacciExtensions) workFibonacciRetracements).MiddleTime;		

			// With no attach-to entry selected, the stored prices are shown as they are.
			if (cboAttachTo.SelectedItem == null)
			{
				nudAnchor1Y.Value	= (decimal) workFibonacciRetracements.Y;
				nudAnchor2Y.Value	= (decimal) workFibonacciRetracements.EndY;
				
				if (fibClassType == typeof(AndrewsPitchfork))
					nudAnchor3Y.Value = (decimal) ((AndrewsPitchfork) workFibonacciRetracements).MiddleY;
				else if (fibClassType == typeof(FibonacciExtensions))
					nudAnchor3Y.Value = (decimal) ((FibonacciExtensions) workFibonacciRetracements).MiddleY;
			}
			else
			{
				ScaleJustification	oldScaleJustification, newScaleJustification;
				// The justification the object uses now and the one it would get on the selected
				// target are both returned through out parameters.
				Globals.GetOldNewObjectJustification(chartControl, workFibonacciRetracements, (cboAttachTo.SelectedItem as ListBoxItem).Value, out oldScaleJustification, out newScaleJustification);

				// When both justifications are the same, no conversion is needed and the stored
				// prices are shown directly.
				if (oldScaleJustification == newScaleJustification)
				{
					nudAnchor1Y.Value	= (decimal) workFibonacciRetracements.Y;
					nudAnchor2Y.Value	= (decimal) workFibonacciRetracements.EndY;
						
					if (fibClassType == typeof(AndrewsPitchfork))
						nudAnchor3Y.Value = (decimal) ((AndrewsPitchfork) workFibonacciRetracements).MiddleY;
					else if (fibClassType == typeof(FibonacciExtensions))
						nudAnchor3Y.Value = (decimal) ((FibonacciExtensions) workFibonacciRetracements).MiddleY;
				}
				else
				{
					// When they differ, each price is turned into a y coordinate on the old scale
					// and then read back as a value on the new scale, so the anchor keeps its
					// screen position while its number follows the new scale.
					ChartPanel mse = chartControl.Panels[workFibonacciRetracements.Panel];
					nudAnchor1Y.Value	= (decimal) mse.GetValueByY(mse.GetYByValue(workFibonacciRetracements.Y, oldScaleJustification), newScaleJustification);
					nudAnchor2Y.Value	= (decimal) mse.GetValueByY(mse.GetYByValue(workFibonacciRetracements.EndY, oldScaleJustification), newScaleJustification);

					if (fibClassType == typeof(AndrewsPitchfork))
						nudAnchor3Y.Value = (decimal) mse.GetValueByY(mse.GetYByValue(((AndrewsPitchfork) workFibonacciRetracements).MiddleY, oldScaleJustification), newScaleJustification);
					else if (fibClassType == typeof(FibonacciExtensions))
						nudAnchor3Y.Value = (decimal) mse.GetValueByY(mse.GetYByValue(((FibonacciExtensions) workFibonacciRetracements).MiddleY, oldScaleJustification), newScaleJustification);
				}
			}
		}

		public ChartControl ChartControl
		{
			get { return chartControl; }
			set { chartControl = value; }
		}

		/// <summary>
		/// Getting returns the original object and never the working copy.
		/// </summary>
		public FibonacciRetracements FibonacciRetracements  
		{
			get { return orgFibonacciRetracements; }
			
			set 
			{
				orgFibonacciRetracements 			= value;
				// The form edits a clone, so the original stays unchanged until Apply copies the
				// edits back.
				workFibonacciRetracements			= (FibonacciRetracements) value.Clone();
				// The clone is given the form's chartControl, which is why ChartControl must
				// already be set at this point.
				workFibonacciRetracements.chartControl = chartControl;
			
				Arrange();
			}
		}
		
		/// <summary>
		/// Hides the whole extend-left and extend-right group.
		/// </summary>
		private void HideExtendControls()
		{
			gbExtend.Visible = false;
		}

		/// <summary>
		/// Applies the edits and leaves the form open.
		/// </summary>
		private void OnApply(object sender, EventArgs e)
		{
			Apply(true);
		}
		
		/// <summary>
		/// Switching the attach target can change the price scale, so the anchor prices are derived
		/// again.
		/// </summary>
		private void OnAttachToChanged(object sender, EventArgs e)
		{
			ArrangeAnchors();
		}
		
		/// <summary>
		/// Each radio button raises this event when it is checked and when it is unchecked, so only
		/// the button that has just become checked writes its direction into the working copy.
		/// </summary>
		private void OnGannFanDirection_CheckedChanged(object sender, System.EventArgs e)
		{
			RadioButton raw = (RadioButton)sender;
			
			if (raw.Checked)
			{
				if (raw.Equals(rbUpLeft))
					workFibonacciRetracements.GannFanDirection = GannFanDirection.UpLeft;
				else if (raw.Equals(rbUpRight))
					workFibonacciRetracements.GannFanDirection = GannFanDirection.UpRight;

				if (raw.Equals(rbDownLeft))
					workFibonacciRetracements.GannFanDirection = GannFanDirection.DownLeft;
				if (raw.Equals(rbDownRight))
					workFibonacciRetracements.GannFanDirection = GannFanDirection.DownRight;
			}
		}
		
		/// <summary>
		/// Formats the date pickers, builds the settings string of the original object and fills
		/// the template list with the matching template preselected.
		/// </summary>
		private void OnLoad(object sender, EventArgs e)
		{
			dtpAnchor1Time.Format						= DateTimePickerFormat.Custom;
			// The pickers show the current culture's short date followed by its long time, so
			// seconds can be edited.
			dtpAnchor1Time.CustomFormat					= VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern + ' ' + VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern;

			dtpAnchor2Time.Format						= DateTimePickerFormat.Custom;
			dtpAnchor2Time.CustomFormat					= VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern + ' ' + VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern;

			dtpAnchor3Time.Format						= DateTimePickerFormat.Custom;
			dtpAnchor3Time.CustomFormat					= VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern + ' ' + VeltaLia.Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern;

			// Only a FibonacciCircle has a divide setting, and every other type records it as
			// false.
			bool divideTimePrice						= fibClassType == typeof(FibonacciCircle) ? ((FibonacciCircle) orgFibonacciRetracements).DivideTimePrice : false;
			// The settings string has ten level groups separated by "|". Each group holds
			// active;value;color name;width;dash style, for example "True;0.5;Blue;1;Solid", and
			// the value here is the raw fraction. After the levels come a group of display flags
			// and a group with the label placement flags and the anchor pen. CheckIfSettingsMatch
			// compares strings of this form.
			baseSettings								= orgFibonacciRetracements.Levels[0].Active.ToString() + ";" + orgFibonacciRetracements.Levels[0].Value.ToString() + ";" + orgFibonacciRetracements.Levels[0].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[0].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[0].Pen.DashStyle.ToString() + "|" +
														  orgFibonacciRetracements.Levels[1].Active.ToString() + ";" + orgFibonacciRetracements.Levels[1].Value.ToString() + ";" + orgFibonacciRetracements.Levels[1].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[1].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[1].Pen.DashStyle.ToString() + "|" +
													  	  orgFibonacciRetracements.Levels[2].Active.ToString() + ";" + orgFibonacciRetracements.Levels[2].Value.ToString() + ";" + orgFibonacciRetracements.Levels[2].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[2].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[2].Pen.DashStyle.ToString() + "|" +
													  	  orgFibonacciRetracements.Levels[3].Active.ToString() + ";" + orgFibonacciRetracements.Levels[3].Value.ToString() + ";" + orgFibonacciRetracements.Levels[3].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[3].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[3].Pen.DashStyle.ToString() + "|" +
													  	  orgFibonacciRetracements.Levels[4].Active.ToString() + ";" + orgFibonacciRetracements.Levels[4].Value.ToString() + ";" + orgFibonacciRetracements.Levels[4].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[4].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[4].Pen.DashStyle.ToString() + "|" +
													  	  orgFibonacciRetracements.Levels[5].Active.ToString() + ";" + orgFibonacciRetracements.Levels[5].Value.ToString() + ";" + orgFibonacciRetracements.Levels[5].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[5].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[5].Pen.DashStyle.ToString() + "|" +
														  orgFibonacciRetracements.Levels[6].Active.ToString() + ";" + orgFibonacciRetracements.Levels[6].Value.ToString() + ";" + orgFibonacciRetracements.Levels[6].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[6].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[6].Pen.DashStyle.ToString() + "|" +
														  orgFibonacciRetracements.Levels[7].Active.ToString() + ";" + orgFibonacciRetracements.Levels[7].Value.ToString() + ";" + orgFibonacciRetracements.Levels[7].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[7].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[7].Pen.DashStyle.ToString() + "|" +
														  orgFibonacciRetracements.Levels[8].Active.ToString() + ";" + orgFibonacciRetracements.Levels[8].Value.ToString() + ";" + orgFibonacciRetracements.Levels[8].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[8].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[8].Pen.DashStyle.ToString() + "|" +
														  orgFibonacciRetracements.Levels[9].Active.ToString() + ";" + orgFibonacciRetracements.Levels[9].Value.ToString() + ";" + orgFibonacciRetracements.Levels[9].Pen.Color.Name + ";" + orgFibonacciRetracements.Levels[9].Pen.Width.ToString() + ";" + orgFibonacciRetracements.Levels[9].Pen.DashStyle.ToString() +
														  "|" + orgFibonacciRetracements.AutoScale.ToString() + ";" + orgFibonacciRetracements.showText + ";" + orgFibonacciRetracements.Locked + ";" + orgFibonacciRetracements.ExtendLeft + ";" + orgFibonacciRetracements.ExtendRight + ";" + divideTimePrice.ToString() +
													  	  "|" + orgFibonacciRetracements.InsideLeft.ToString() + ";" + orgFibonacciRetracements.InsideRight.ToString() + ";" + orgFibonacciRetracements.ExtremeLeft.ToString() + ";" + orgFibonacciRetracements.ExtremeRight.ToString() +
														  ";" + orgFibonacciRetracements.AnchorPen.Color.ToKnownColor().ToString() + ";" + orgFibonacciRetracements.AnchorPen.Width.ToString() + ";" + orgFibonacciRetracements.AnchorPen.DashStyle.ToString();

			// "Default" is always the first entry.
			cboTemplate.Items.Add("Default");
			try
			{	
				if (VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"] != null)
				{
					// Template nodes without a Title are collected and removed after the loop,
					// because removing a child from ChildNodes while the foreach walks it would
					// disturb the enumeration.
					ArrayList removedTemplates = new ArrayList();
					foreach (System.Xml.XmlNode node in VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"].ChildNodes)
					{
						//remove incorrectly saved template at run-time
						if (node["Title"] == null)
						{	
							removedTemplates.Add(node);
							continue;
						}
						
						cboTemplate.Items.Add(node["Title"].InnerText);
						// A template whose stored settings match the original object is selected
						// and recorded as current. If several match, the last one wins.
						if (Globals.CheckIfSettingsMatch(fibClassType, node["Settings"].InnerText, baseSettings))
						{
							cboTemplate.SelectedIndex								= cboTemplate.Items.IndexOf(node["Title"].InnerText);
							orgFibonacciRetracements.currentSettings				= node["Title"].InnerText;
						}
					}
					
					for (int i = 0; i < removedTemplates.Count; i++)
					{
						VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Removed Incomplete Fibonacci Template: " + ((System.Xml.XmlNode) removedTemplates[i]).InnerXml, VeltaLia.Cbi.LogLevel.Error));
						VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"].RemoveChild((System.Xml.XmlNode) removedTemplates[i]);
					}

					// The UI file is saved only when a template was removed.
					if (removedTemplates.Count > 0)
						VeltaLia.Gui.Globals.UIFile.Save(VeltaLia.Cbi.Core.UserDataDir + "UI.xml");
				}
			}
			catch (Exception exception)
			{	
				// Any failure while reading templates is logged, and the entries added so far
				// remain in the list.
				VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Failed to load Fibonacci templates: " + exception.Message, VeltaLia.Cbi.LogLevel.Error));
			}

			// A "Default" setting that no longer matches the default settings is relabelled as
			// "Custom".
			if (orgFibonacciRetracements.currentSettings == "Custom")
				cboTemplate.Items.Add("Custom");
			else if (orgFibonacciRetracements.currentSettings == "Default" && !Globals.CheckIfSettingsMatch(fibClassType, defaultSettings, baseSettings))
			{
					cboTemplate.Items.Add("Custom");
					orgFibonacciRetracements.currentSettings = "Custom";
			}
			
			// A current setting name with no entry in the list, such as a template that no longer
			// exists, falls back to "Custom".
			if (cboTemplate.Items.IndexOf(orgFibonacciRetracements.currentSettings) < 0)
			{
				cboTemplate.Items.Add("Custom");
				orgFibonacciRetracements.currentSettings = "Custom";
				cboTemplate.SelectedIndex = cboTemplate.Items.IndexOf(orgFibonacciRetracements.currentSettings);
			}
			else
				cboTemplate.SelectedIndex = cboTemplate.Items.IndexOf(orgFibonacciRetracements.currentSettings);

			// The change handler is attached only after the first selection has been made, so
			// filling the list doesn't fire OnTemplateIndexChange.
			cboTemplate.SelectedIndexChanged += new EventHandler(OnTemplateIndexChange);
		}

		/// <summary>
		/// Opens the template manager with the current edits, then rebuilds the template list
		/// because templates may have been added, changed or deleted.
		/// </summary>
		private void OnManageTemplates(object sender, System.EventArgs e)
		{
			bool form = TopMost;
			// TopMost is turned off while the modal dialog is open and restored afterwards.
			TopMost = false;
			// The edits are applied and baseSettings is refreshed before the dialog opens, so the
			// dialog sees the current state rather than the state at load.
			Apply(false);
			UpdateBaseSettings();

			TemplateForm dlg			= new TemplateForm();
			dlg.BaseSettings			= baseSettings;
			dlg.WorkObject				= workFibonacciRetracements;
			dlg.FibClassType			= fibClassType;
			dlg.SettingsName			= cboTemplate.Text;
			dlg.Owner					= this;
			dlg.ShowDialog();

			// The default settings are read again because the dialog may have changed them.
			RetrieveDefaultSettings();

			cboTemplate.Items.Clear();
			cboTemplate.Items.Add("Default");
			// The handler is detached while the list is refilled, so setting SelectedIndex for a
			// matching template does not fire OnTemplateIndexChange.
			cboTemplate.SelectedIndexChanged -= new EventHandler(OnTemplateIndexChange);
			
			try
			{
				if (VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"] != null)
				{
					foreach (System.Xml.XmlNode node in VeltaLia.Gui.Globals.UIFile[VeltaLia.Cbi.Globals.ProductName]["Fibonacci"].ChildNodes)
					{
						cboTemplate.Items.Add(node["Title"].InnerText);
						if (Globals.CheckIfSettingsMatch(fibClassType, node["Settings"].InnerText, baseSettings))
						{
							// The matching title is recorded on both the original and the working
							// copy.
							orgFibonacciRetracements.currentSettings			= node["Title"].InnerText;
							cboTemplate.SelectedIndex							= cboTemplate.Items.IndexOf(node["Title"].InnerText);
							workFibonacciRetracements.currentSettings			= node["Title"].InnerText;
						}
					}
				}
			}
			catch (Exception exception)
			{		
				VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Failed to load Fibonacci templates: " + exception.Message, VeltaLia.Cbi.LogLevel.Error));
			}
			cboTemplate.SelectedIndexChanged += new EventHandler(OnTemplateIndexChange);

			if (orgFibonacciRetracements.currentSettings == "Custom")
				cboTemplate.Items.Add("Custom");
			else if (orgFibonacciRetracements.currentSettings == "Default" && !Globals.CheckIfSettingsMatch(fibClassType, defaultSettings, baseSettings))
			{
					cboTemplate.Items.Add("Custom");
					orgFibonacciRetracements.currentSettings = "Custom";
			}

			// The same fallback as in OnLoad is used: a name missing from the list becomes
			// "Custom".
			if (cboTemplate.Items.IndexOf(orgFibonacciRetracements.currentSettings) < 0)
			{
				cboTemplate.Items.Add("Custom");
				orgFibonacciRetracements.currentSettings =  "Custom";
				cboTemplate.SelectedIndex = cboTemplate.Items.IndexOf(orgFibonacciRetracements.currentSettings);
			}
			else
				cboTemplate.SelectedIndex = cboTemplate.Items.IndexOf(orgFibonacciRetracements.currentSettings);
			
			TopMost = form;
		}
		
		/// <summary>
		/// The form closes only when Apply reports success, and stays open otherwise so the user
		/// can correct the input.
		/// </summary>
		private void OnOK(object sender, EventArgs e)
		{
			if (!Apply(true))
				return;

			Close();
		}
	}
}

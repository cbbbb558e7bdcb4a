/*
 * Packs the Fibonacci tool's form controls into one delimited settings string and stores it in the
 * baseSettings field. There are twelve groups separated by "|", with fields inside each group
 * separated by ";". The first ten groups each hold one level's active flag, value, color, width
 * and dash style. The eleventh holds six display checkboxes. The last holds four radio-button
 * states followed by the anchor color, width and dash style.
 */
#region Using declarations
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Gui.Chart;
using UtilityLibrary.WinControls;
#endregion

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Supporting form for Fibonacci tool
	/// </summary>
	internal partial class FibonacciProperties : System.Windows.Forms.Form
	{
        /// <summary>
        /// Overwrites baseSettings with a fresh string built from the controls' current values, so
        /// the result reflects the form only at the moment it is called.
        /// </summary>
        private void UpdateBaseSettings()
        {
			// Each level value is divided by 100, so a spinner showing 61.8 is written as 0.618.
			// Booleans are written as "True" or "False", and decimals use the current culture's
			// format.
			baseSettings = cbxActive0.Checked.ToString() + ";" + (nudValue0.Value / 100).ToString() + ";" + cboColor0.Text + ";" + nudWidth0.Value.ToString() + ";" + cboDashStyle0.Text + "|"
                + cbxActive1.Checked.ToString() + ";" + (nudValue1.Value / 100).ToString() + ";" + cboColor1.Text + ";" + nudWidth1.Value.ToString() + ";" + cboDashStyle1.Text + "|"
                + cbxActive2.Checked.ToString() + ";" + (nudValue2.Value / 100).ToString() + ";" + cboColor2.Text + ";" + nudWidth2.Value.ToString() + ";" + cboDashStyle2.Text + "|"
                + cbxActive3.Checked.ToString() + ";" + (nudValue3.Value / 100).ToString() + ";" + cboColor3.Text + ";" + nudWidth3.Value.ToString() + ";" + cboDashStyle3.Text + "|"
                + cbxActive4.Checked.ToString() + ";" + (nudValue4.Value / 100).ToString() + ";" + cboColor4.Text + ";" + nudWidth4.Value.ToString() + ";" + cboDashStyle4.Text + "|"
                + cbxActive5.Checked.ToString() + ";" + (nudValue5.Value / 100).ToString() + ";" + cboColor5.Text + ";" + nudWidth5.Value.ToString() + ";" + cboDashStyle5.Text + "|"
                + cbxActive6.Checked.ToString() + ";" + (nudValue6.Value / 100).ToString() + ";" + cboColor6.Text + ";" + nudWidth6.Value.ToString() + ";" + cboDashStyle6.Text + "|"
                + cbxActive7.Checked.ToString() + ";" + (nudValue7.Value / 100).ToString() + ";" + cboColor7.Text + ";" + nudWidth7.Value.ToString() + ";" + cboDashStyle7.Text + "|"
                + cbxActive8.Checked.ToString() + ";" + (nudValue8.Value / 100).ToString() + ";" + cboColor8.Text + ";" + nudWidth8.Value.ToString() + ";" + cboDashStyle8.Text + "|"
                + cbxActive9.Checked.ToString() + ";" + (nudValue9.Value / 100).ToString() + ";" + cboColor9.Text + ";" + nudWidth9.Value.ToString() + ";" + cboDashStyle9.Text + "|"
				+ chkAutoScale.Checked.ToString() + ";" + chkShowText.Checked.ToString() + ";" + chkLock.Checked.ToString() + ";" + chkExtendLeft.Checked.ToString() + ";" + chkExtendRight.Checked.ToString() + ";" + chkDivide.Checked.ToString() + "|"
				+ rbtnInsideLeft.Checked.ToString() + ";" + rbtnInsideRight.Checked.ToString() + ";" + rbtnExtremeLeft.Checked.ToString() + ";" + rbtnExtremeRight.Checked.ToString() + ";"
				+ cboAnchorColor.Text + ";" + nudAnchorWidth.Value.ToString() + ";" + cboAnchorDashStyle.Text;
        }
    }
}

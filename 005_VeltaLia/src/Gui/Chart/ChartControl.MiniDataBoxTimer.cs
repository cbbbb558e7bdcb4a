/*
 * Shows the mini data box once its timer fires, first saving and clearing the parent form's
 * TopMost flag, then refreshing the box's sorted positions and returning focus to the chart panel.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using VeltaLia.Cbi;
using VeltaLia.Data;
using DataSeries=VeltaLia.Data.DataSeries;
using Rectangle=System.Drawing.Rectangle;
using SystemColors=System.Drawing.SystemColors;
using SystemPens=System.Drawing.SystemPens;
#endregion

namespace VeltaLia.Gui.Chart 
{
	public partial class ChartControl : System.Windows.Forms.UserControl, ICloneable, IChartData, IHotKeyProcessor
	{
		private void OnMiniDataBoxTimerTick(object sender, EventArgs e)
		{
			// Stopping here makes each timer start yield a single tick.
			miniDataBoxTimer.Stop();

			if (this.Parent is Form)
			{
				// The old TopMost value is kept in saveFormTopMost before it is cleared.
				saveFormTopMost							= ((Form) this.Parent).TopMost;
				((Form) this.Parent).TopMost			= false;
			}

			miniDataBox.Show();
			miniDataBox.UpdateSortedPositions(this);
			pnlChart.Focus();
		}
	}
}

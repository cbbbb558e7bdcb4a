/*
 * Builds a dialog whose date-time picker shows the current culture's short date and long time
 * pattern and is limited to the given range. The caller reads dtpGoTo after an OK close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Data
{
	/// <summary>
	/// Replay Control Center: asks for the time to continue the replay at, within the data available.
	/// </summary>
	internal class GoToTime : Form
	{
		internal DateTimePicker dtpGoTo;

		internal GoToTime(DateTime minTime, DateTime maxTime)
		{
			dtpGoTo					= new DateTimePicker();
			dtpGoTo.Format			= DateTimePickerFormat.Custom;
			dtpGoTo.CustomFormat	= Cbi.Globals.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + Cbi.Globals.CurrentCulture.DateTimeFormat.LongTimePattern;
			dtpGoTo.Location		= new Point(10, 10);
			dtpGoTo.Width			= 220;
			// The range applies only when minTime is not after maxTime. It is clamped to the
			// picker's own limits, because values outside them would throw. MinDate is set first,
			// while MaxDate still has its default.
			if (minTime <= maxTime)
			{
				dtpGoTo.MinDate		= new DateTime(Math.Max(minTime.Ticks, DateTimePicker.MinimumDateTime.Ticks));
				dtpGoTo.MaxDate		= new DateTime(Math.Min(maxTime.Ticks, DateTimePicker.MaximumDateTime.Ticks));
			}

			Button btnOk			= new Button();
			btnOk.DialogResult		= DialogResult.OK;
			btnOk.Location			= new Point(10, 44);
			btnOk.Text				= "OK";
			Button btnCancel		= new Button();
			btnCancel.DialogResult	= DialogResult.Cancel;
			btnCancel.Location		= new Point(100, 44);
			btnCancel.Text			= "Cancel";

			ClientSize				= new Size(240, 80);
			Controls.AddRange(new Control[] { dtpGoTo, btnOk, btnCancel });
			AcceptButton			= btnOk;
			CancelButton			= btnCancel;
			FormBorderStyle			= FormBorderStyle.FixedDialog;
			MaximizeBox				= MinimizeBox = false;
			StartPosition			= FormStartPosition.CenterParent;
			Text					= "Go To";
		}
	}
}

#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Window that shows the trace as TraceListener writes it (unless ToFileOnly); the open one
	/// is TraceLog.traceLog.
	/// </summary>
	internal class TraceLog : Form
	{
		internal static TraceLog	traceLog	= null;
		private TextBox				txtTrace	= new TextBox();

		public TraceLog()
		{
			txtTrace.Dock		= DockStyle.Fill;
			txtTrace.Multiline	= true;
			txtTrace.ReadOnly	= true;
			txtTrace.ScrollBars	= ScrollBars.Both;
			txtTrace.WordWrap	= false;
			Controls.Add(txtTrace);
			ClientSize	= new Size(600, 300);
			Icon		= Gui.Globals.Icon;
			Text		= "Trace";
			traceLog	= this;
			FormClosed	+= delegate { traceLog = null; };
		}

		/// <summary>
		/// While set, the trace goes to the trace file only.
		/// </summary>
		public bool ToFileOnly { get; set; }

		public void TraceLine(string line)
		{
			if (IsDisposed || !IsHandleCreated)
				return;
			BeginInvoke((MethodInvoker) delegate { txtTrace.AppendText(line + Environment.NewLine); });
		}
	}
}

/*
 * Builds a fixed-size notice dialog with a message, a checkbox and an OK button, and acts only
 * when it closes. A ticked box triggers a save; if the save throws, the error is logged and the
 * close still completes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The notice shown when a chart's refresh interval is set to 0.2 seconds or less; "Don't
	/// show again" stores the choice under Chart/ChartRefreshNotification in the UI file, where
	/// the chart reads it.
	/// </summary>
	public class ChartRefreshNotification : Form
	{
		/// <summary>
		/// Its state is read only in OnClosed, so toggling it has no effect until the dialog
		/// closes.
		/// </summary>
		private CheckBox	chkDontShow;
		private Button		btnOk;

		public ChartRefreshNotification()
		{
			Label label			= new Label();
			chkDontShow			= new CheckBox();
			btnOk				= new Button();
			// Layout stays suspended while the controls are set up; ResumeLayout(false) resumes it
			// without forcing an immediate layout pass.
			SuspendLayout();

			label.Text			= "A refresh interval this short can use a lot of CPU when the market is busy.";
			label.Location		= new Point(12, 12);
			label.Size			= new Size(360, 36);
			chkDontShow.Text	= "Don't show this message again";
			chkDontShow.Location = new Point(12, 52);
			chkDontShow.Size	= new Size(240, 20);
			btnOk.Text			= "OK";
			btnOk.DialogResult	= DialogResult.OK;
			btnOk.Location		= new Point(297, 76);
			Controls.AddRange(new Control[] { label, chkDontShow, btnOk });

			AcceptButton		= btnOk;
			ClientSize			= new Size(384, 108);
			FormBorderStyle		= FormBorderStyle.FixedDialog;
			MaximizeBox			= false;
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Chart refresh";
			ResumeLayout(false);
		}

		/// <summary>
		/// OnClosed runs however the dialog is closed, so the title bar's close button saves a
		/// ticked choice just as OK does.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			if (chkDontShow.Checked)
				try { new Serializer(VeltaLia.Gui.Globals.UIFile, new string[] { "Chart", "ChartRefreshNotification" }, false).Serialize(); }
				catch (Exception ex)
				{
					VeltaLia.Cbi.LogEventArgs.ProcessEventArgs(new VeltaLia.Cbi.LogEventArgs("Unable to save the chart refresh notice setting: " + ex.Message, VeltaLia.Cbi.LogLevel.Error));
				}
			base.OnClosed(e);
		}
	}
}

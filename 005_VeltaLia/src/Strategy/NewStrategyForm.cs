/*
 * Wraps a NewStrategy control with OK and Cancel buttons. Cancel closes through its DialogResult.
 * OK runs OnOk, which closes with OK only if a strategy is chosen and its hadException flag is not
 * set; otherwise it shows an error and keeps the dialog open.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Dialog that picks a strategy and edits its settings (NewStrategy control) before it is added
	/// to the Strategies tab. OK is refused while the chosen strategy failed to initialize.
	/// </summary>
	internal class NewStrategyForm : Form
	{
		private Button		btnCancel;
		private Button		btnOk;
		internal NewStrategy newStrategy;
		private Panel		pnlButtons;

		public NewStrategyForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// btnOk has no DialogResult of its own, so pressing Enter through AcceptButton also goes
		/// through OnOk's checks.
		/// </summary>
		private void InitializeComponent()
		{
			newStrategy	= new NewStrategy();
			pnlButtons	= new Panel();
			btnOk		= new Button();
			btnCancel	= new Button();
			SuspendLayout();

			newStrategy.Dock		= DockStyle.Fill;
			newStrategy.Name		= "newStrategy";

			pnlButtons.Dock			= DockStyle.Bottom;
			pnlButtons.Size			= new Size(400, 36);
			pnlButtons.Controls.Add(btnOk);
			pnlButtons.Controls.Add(btnCancel);

			btnOk.Text				= "OK";
			btnOk.Anchor			= AnchorStyles.Top | AnchorStyles.Right;
			btnOk.Location			= new Point(238, 6);
			btnOk.Click				+= new EventHandler(OnOk);

			btnCancel.Text			= "Cancel";
			btnCancel.Anchor		= AnchorStyles.Top | AnchorStyles.Right;
			btnCancel.Location		= new Point(318, 6);
			btnCancel.DialogResult	= DialogResult.Cancel;

			AcceptButton			= btnOk;
			CancelButton			= btnCancel;
			ClientSize				= new Size(400, 520);
			Controls.Add(newStrategy);
			Controls.Add(pnlButtons);
			FormBorderStyle			= FormBorderStyle.SizableToolWindow;
			ShowInTaskbar			= false;
			StartPosition			= FormStartPosition.CenterParent;
			Text					= "Strategy";
			ResumeLayout(false);
		}

		internal bool IsStrategySelectable
		{
			get { return newStrategy.IsStrategySelectable; }
			set { newStrategy.IsStrategySelectable = value; }
		}

		private void OnOk(object sender, EventArgs e)
		{
			if (Strategy == null)
			{
				MessageBox.Show("You need to select a strategy.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			if (Strategy.hadException)
			{
				MessageBox.Show("Strategy '" + Strategy.Name + "' could not be initialized, see the log.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		internal StrategyBase Strategy
		{
			get { return newStrategy.Strategy; }
			set { newStrategy.Strategy = value; }
		}
	}
}

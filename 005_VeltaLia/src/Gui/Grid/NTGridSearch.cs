/*
 * A modeless Find window reused for a grid. ShowMe binds it to the grid and shows it over the
 * grid's form. Each Find Next scans rows from just after the active row, wrapping around, and
 * stops at the first visible row with a matching visible cell. Closing the window only hides it,
 * so the same instance can be shown again.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;

namespace VeltaLia.Gui.Grid
{
	/// <summary>
	/// A grid's Find window: Find Next activates the next row, after the active one and
	/// wrapping around, that has a cell whose text holds the text searched (case ignored).
	/// </summary>
	public class NTGridSearch : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnClose;
		private Button							btnFindNext;
		private NTGrid2							grid;
		private Label							lblFind;
		private TextBox							txtFind;

		public NTGridSearch()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lblFind		= new Label();
			this.txtFind		= new TextBox();
			this.btnFindNext	= new Button();
			this.btnClose		= new Button();
			this.SuspendLayout();

			this.lblFind.Location		= new Point(8, 11);
			this.lblFind.Size			= new Size(64, 20);
			this.lblFind.Text			= "Find what:";
			this.txtFind.Location		= new Point(76, 8);
			this.txtFind.Size			= new Size(180, 22);
			this.txtFind.TabIndex		= 0;
			this.btnFindNext.Location	= new Point(264, 7);
			this.btnFindNext.Size		= new Size(80, 24);
			this.btnFindNext.TabIndex	= 1;
			this.btnFindNext.Text		= "&Find Next";
			this.btnFindNext.Click		+= new EventHandler(OnFindNextClick);
			this.btnClose.Location		= new Point(264, 36);
			this.btnClose.Size			= new Size(80, 24);
			this.btnClose.TabIndex		= 2;
			this.btnClose.Text			= "Close";
			this.btnClose.Click			+= new EventHandler(OnCloseClick);

			this.AcceptButton		= this.btnFindNext;
			this.CancelButton		= this.btnClose;
			this.ClientSize			= new Size(352, 68);
			this.Controls.Add(this.lblFind);
			this.Controls.Add(this.txtFind);
			this.Controls.Add(this.btnFindNext);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle	= FormBorderStyle.FixedToolWindow;
			this.Name				= "NTGridSearch";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Find";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Shows the window for a grid; it stays open while the user searches.
		/// </summary>
		public void ShowMe(NTGrid2 grid)
		{
			this.grid	= grid;
			// The window takes the owner form's TopMost, so it is not hidden behind a topmost grid
			// window.
			TopMost		= grid.FindForm() != null && grid.FindForm().TopMost;
			if (!Visible)
				Show(grid.FindForm());
			Activate();
			txtFind.Focus();
		}

		private void OnCloseClick(object sender, EventArgs e)
		{
			Hide();
		}

		private void OnFindNextClick(object sender, EventArgs e)
		{
			string text = txtFind.Text;
			if (grid == null || text.Length == 0 || grid.Rows.Count == 0)
				return;

			// A start of -1 with no active row makes the first row checked row 0. With 5 rows and
			// row 3 active, the order is 4, 0, 1, 2, 3, so the active row is checked last.
			int start = grid.ActiveRow == null ? -1 : grid.Rows.IndexOf(grid.ActiveRow);
			for (int n = 1; n <= grid.Rows.Count; n++)
			{
				UltraGridRow row = grid.Rows[(start + n) % grid.Rows.Count];
				// Hidden rows, and below them hidden columns, are skipped, so a match is always
				// something the user can see.
				if (row.Hidden)
					continue;
				foreach (UltraGridCell cell in row.Cells)
					if (!cell.Column.Hidden && cell.Text.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
					{
						grid.ActiveRow = row;
						grid.ActiveRowScrollRegion.ScrollRowIntoView(row);
						return;
					}
			}
			MessageBox.Show(this, "'" + text + "' was not found.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// The grid keeps this window for its next search.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				// Cancelling a user close and hiding keeps the instance alive. Other close
				// reasons, such as the owner closing, go through.
				e.Cancel = true;
				Hide();
			}
			base.OnFormClosing(e);
		}
	}
}

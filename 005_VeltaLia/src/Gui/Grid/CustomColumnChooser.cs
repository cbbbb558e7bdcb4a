/*
 * A checked list of the columns in a grid's first band, each ticked while its column is visible.
 * Setting Grid fills the list. OK then writes each tick back to its column's Hidden flag. With
 * lockColumns the list is disabled, and OK only closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Infragistics.Win.UltraWinGrid;

namespace VeltaLia.Gui.Grid
{
	/// <summary>
	/// Lets the user choose which columns of a grid's first band are shown: OK hides the columns
	/// left unchecked. With locked columns the list is shown but cannot be changed.
	/// </summary>
	public class CustomColumnChooser : Form
	{
		private System.ComponentModel.Container	components	= null;
		private Button							btnCancel;
		private Button							btnOk;
		private CheckedListBox					clbColumns;
		private NTGrid2							grid;
		private bool							lockColumns;

		public CustomColumnChooser(bool lockColumns)
		{
			this.lockColumns = lockColumns;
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
			this.clbColumns	= new CheckedListBox();
			this.btnOk		= new Button();
			this.btnCancel	= new Button();
			this.SuspendLayout();

			this.clbColumns.CheckOnClick	= true;
			this.clbColumns.Enabled			= !lockColumns;
			this.clbColumns.Location		= new Point(8, 8);
			this.clbColumns.Size			= new Size(200, 220);
			this.clbColumns.TabIndex		= 0;
			this.btnOk.Location				= new Point(52, 236);
			this.btnOk.Size					= new Size(75, 24);
			this.btnOk.TabIndex				= 1;
			this.btnOk.Text					= "OK";
			this.btnOk.Click				+= new EventHandler(OnOkClick);
			this.btnCancel.DialogResult		= DialogResult.Cancel;
			this.btnCancel.Location			= new Point(133, 236);
			this.btnCancel.Size				= new Size(75, 24);
			this.btnCancel.TabIndex			= 2;
			this.btnCancel.Text				= "Cancel";

			this.AcceptButton		= this.btnOk;
			this.CancelButton		= this.btnCancel;
			this.ClientSize			= new Size(216, 268);
			this.Controls.Add(this.clbColumns);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle	= FormBorderStyle.FixedDialog;
			this.MaximizeBox		= false;
			this.MinimizeBox		= false;
			this.Name				= "CustomColumnChooser";
			this.ShowInTaskbar		= false;
			this.StartPosition		= FormStartPosition.CenterParent;
			this.Text				= "Columns";
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The grid whose columns are chosen; setting it lists them.
		/// </summary>
		public NTGrid2 Grid
		{
			get { return grid; }
			set
			{
				grid = value;
				// Clearing first means that setting Grid again replaces the list rather than
				// adding to it. A null grid, or one with no bands, leaves the list empty.
				clbColumns.Items.Clear();
				if (grid == null || grid.DisplayLayout.Bands.Count == 0)
					return;
				// Items are added in column order, and the list is not sorted, so item i stays
				// paired with the same column when OK reads the checks back.
				foreach (UltraGridColumn column in grid.DisplayLayout.Bands[0].Columns)
					clbColumns.Items.Add(new ColumnItem(column), !column.Hidden);
			}
		}

		private void OnOkClick(object sender, EventArgs e)
		{
			// Locked columns are never written. The dialog still ends with OK.
			if (!lockColumns)
				for (int i = 0; i < clbColumns.Items.Count; i++)
					((ColumnItem) clbColumns.Items[i]).Column.Hidden = !clbColumns.GetItemChecked(i);
			DialogResult = DialogResult.OK;
		}

		private class ColumnItem
		{
			internal UltraGridColumn Column;

			internal ColumnItem(UltraGridColumn column)
			{
				Column = column;
			}

			/// <summary>
			/// The list box shows each item's ToString, so the header caption is the text the user
			/// sees.
			/// </summary>
			public override string ToString()
			{
				return Column.Header.Caption;
			}
		}
	}
}

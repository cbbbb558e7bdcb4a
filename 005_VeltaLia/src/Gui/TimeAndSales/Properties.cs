/*
 * Lets a Time & Sales window be edited without touching it until the user commits. Assigning
 * TimeAndSales keeps the original, clones it and gives only the clone to the property grid. OK and
 * Apply both run OnApply, which copies the clone's values into the original and repaints it, while
 * Cancel only closes. The static propertiesLoaded flag is true from that assignment until the form
 * closes, when the grid is detached and the clone disposed.
 */
#region Using declarations
using System;
using System.Drawing;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Gui.TimeAndSales
{
	/// <summary>
	/// Properties dialog of the Time & Sales window: edits a copy in a property grid, which shows only the
	/// properties with a display name while the dialog is open; OK or Apply copy it back.
	/// </summary>
	internal class Properties : Form
	{
		/// <summary>
		/// One static value shared by every instance of this dialog.
		/// </summary>
		internal static bool		propertiesLoaded;
		private Button				btnApply;
		private Button				btnCancel;
		private Button				btnOk;
		private TimeAndSales		copy;
		private TimeAndSales		original;
		private PropertyGrid		propertyGrid;

		public Properties()
		{
			btnApply		= new Button();
			btnCancel		= new Button();
			btnOk			= new Button();
			propertyGrid	= new PropertyGrid();
			SuspendLayout();
			propertyGrid.Anchor			= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			propertyGrid.Location		= new Point(8, 8);
			propertyGrid.Name			= "propertyGrid";
			propertyGrid.Size			= new Size(376, 400);
			propertyGrid.ToolbarVisible	= false;
			btnOk.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			btnOk.DialogResult			= DialogResult.OK;
			btnOk.Location				= new Point(148, 416);
			btnOk.Text					= "OK";
			// OK copies the values first and its DialogResult then closes the form; Apply keeps
			// the form open.
			btnOk.Click					+= new EventHandler(OnApply);
			btnCancel.Anchor			= AnchorStyles.Bottom | AnchorStyles.Right;
			btnCancel.DialogResult		= DialogResult.Cancel;
			btnCancel.Location			= new Point(228, 416);
			btnCancel.Text				= "Cancel";
			btnApply.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			btnApply.Location			= new Point(308, 416);
			btnApply.Text				= "Apply";
			btnApply.Click				+= new EventHandler(OnApply);
			AcceptButton				= btnOk;
			CancelButton				= btnCancel;
			ClientSize					= new Size(392, 448);
			Controls.AddRange(new Control[] { propertyGrid, btnOk, btnCancel, btnApply });
			MaximizeBox					= false;
			MinimizeBox					= false;
			Name						= "Properties";
			ShowInTaskbar				= false;
			StartPosition				= FormStartPosition.CenterParent;
			Text						= "Time & Sales Properties";
			FormClosed					+= new FormClosedEventHandler(OnFormClosed);
			ResumeLayout(false);
		}

		internal TimeAndSales TimeAndSales
		{
			get { return original; }
			set
			{
				original				= value;
				copy					= (TimeAndSales) value.Clone();
				propertiesLoaded	= true;
				propertyGrid.SelectedObject = copy;
			}
		}

		private void OnApply(object sender, EventArgs e)
		{
			TimeAndSales.Copy(copy, original);
			// The copied values are not drawn until the original is invalidated; true includes its
			// child controls.
			original.Invalidate(true);
		}

		private void OnFormClosed(object sender, FormClosedEventArgs e)
		{
			propertiesLoaded	= false;
			// Detaches the grid before disposing the clone; copy stays null if no TimeAndSales was
			// ever assigned.
			propertyGrid.SelectedObject = null;
			if (copy != null)
				copy.Dispose();
		}
	}
}

/*
 * A modal dialog lists the chart objects the user may remove and takes either the checked ones or
 * every listed one out of the shared collection, disposing each, then calls Arrange on the chart
 * and closes with OK. Listing and removal both lock the collection object, so they do not
 * interleave with other code that locks it. Cancel or Esc closes with Cancel and changes nothing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// Lists the drawing objects the user drew on the chart and removes the checked ones, or
	/// all of them.
	/// </summary>
	public class RemoveDrawingObjects : Form
	{
		private ChartControl			chartControl;
		private ChartObjectCollection	chartObjects;
		private CheckedListBox			lstObjects;
		private Button					btnRemove;
		private Button					btnRemoveAll;
		private Button					btnCancel;

		public RemoveDrawingObjects(ChartControl chartControl, ChartObjectCollection chartObjects)
		{
			this.chartControl	= chartControl;
			this.chartObjects	= chartObjects;
			lstObjects			= new CheckedListBox();
			btnRemove			= new Button();
			btnRemoveAll		= new Button();
			btnCancel			= new Button();
			SuspendLayout();

			lstObjects.Location		= new Point(8, 8);
			lstObjects.Size			= new Size(300, 240);
			// One click toggles an item's check box; without this, the first click only selects
			// the item.
			lstObjects.CheckOnClick	= true;
			btnRemove.Text			= "Remove";
			btnRemove.Location		= new Point(8, 256);
			btnRemove.Click			+= new EventHandler(OnRemove);
			btnRemoveAll.Text		= "Remove All";
			btnRemoveAll.Location	= new Point(89, 256);
			btnRemoveAll.Click		+= new EventHandler(OnRemoveAll);
			btnCancel.Text			= "Cancel";
			btnCancel.DialogResult	= DialogResult.Cancel;
			btnCancel.Location		= new Point(233, 256);
			Controls.AddRange(new Control[] { lstObjects, btnRemove, btnRemoveAll, btnCancel });

			CancelButton		= btnCancel;
			ClientSize			= new Size(316, 288);
			FormBorderStyle		= FormBorderStyle.FixedDialog;
			MaximizeBox			= false;
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Remove Drawing Objects";
			ResumeLayout(false);

			// Only user-drawn objects qualify, and series containers and executions are left out
			// even when user-drawn; the list holds the objects themselves, shown through their
			// ToString.
			lock (chartObjects)
				foreach (ChartObject chartObject in chartObjects)
					if (chartObject.UserDrawn && !(chartObject is ChartSeriesContainer) && !(chartObject is ChartExecution))
						lstObjects.Items.Add(chartObject);
		}

		private void Remove(IList objects)
		{
			// Takes a snapshot of the chosen items before locking, and the loop walks this copy
			// rather than the list box's own collection.
			ArrayList removed = new ArrayList(objects);
			lock (chartObjects)
				foreach (ChartObject chartObject in removed)
					if (chartObjects.Contains(chartObject))
					{
						chartObjects.Remove(chartObject);
						chartObject.Dispose();
					}
			chartControl.Arrange();
			// On a modal form this ends ShowDialog with OK, even when nothing was checked and
			// nothing was removed.
			DialogResult = DialogResult.OK;
			Close();
		}

		private void OnRemove(object sender, EventArgs e)
		{
			Remove(lstObjects.CheckedItems);
		}

		private void OnRemoveAll(object sender, EventArgs e)
		{
			// Uses every listed item, not the whole collection, so series containers, executions
			// and objects the user did not draw remain.
			Remove(lstObjects.Items);
		}
	}
}

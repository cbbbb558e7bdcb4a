/*
 * Handles edits and layout for the grid that shows and edits historical bars or ticks. After a
 * cell changes, price cells are rounded to the instrument's tick size and the row's Status is
 * updated; an Added row is re-sorted into place instead. Pending changes to other rows, held in
 * tickChangesAfterUpdate, are then written and highlighted. Layout setup chooses the edit mode
 * from editNode, and sets the column styles, formats and equal column ratios, with the Time format
 * depending on the period type.
 */
namespace VeltaLia.Data
{
	public partial class HistoricalDataManager : System.Windows.Forms.Form, VeltaLia.Gui.IWorkspacePersistance
	{
		private VeltaLia.Cbi.Instrument currentInstrument;
		private bool editNode;

		private void OnAfterCellUpdate(object sender, Infragistics.Win.UltraWinGrid.CellEventArgs e)
		{
			// Both update handlers are detached so the cell writes below do not fire them again;
			// the finally block re-attaches them even if a cast or lookup throws.
			grdEdit.BeforeCellUpdate -= new Infragistics.Win.UltraWinGrid.BeforeCellUpdateEventHandler(this.OnBeforeCellUpdate);
			grdEdit.AfterCellUpdate -= new Infragistics.Win.UltraWinGrid.CellEventHandler(this.OnAfterCellUpdate);
			try
			{
			
			switch(e.Cell.Column.Key)
			{
				case "Open":
				case "High" :
				case "Low" :
				case "Close" :
				case "Price" :
					// The cast assumes the edited price cell holds a double.
					e.Cell.Value = currentInstrument.MasterInstrument.Round2TickSize((double)e.Cell.Value);
					break;
			}
						
			// Rows not marked Added become Changed. An Added row keeps its status and is moved to
			// its sorted position instead, but only when the period is not Tick.
			if(e.Cell.Row.Cells["Status"].Text != "Added")
				e.Cell.Row.Cells["Status"].Value = "Changed";

			else if(e.Cell.Row.Cells["Status"].Text == "Added" && currentPeriodType != PeriodType.Tick)
			{
				// Non-minute periods order rows by Date, and minute rows by Time.
				if(currentPeriodType != PeriodType.Minute && currentPeriodType != PeriodType.Tick)
				{
					// The indicator is set to Ascending only for RefreshSortPosition and is set
					// back to Descending afterwards, the direction OnAfterInitializeLayout gives
					// every column.
					grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Ascending;
				}
				else
				{
					grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Ascending;
				}
				
				e.Cell.Row.Activated = true;
				e.Cell.Row.RefreshSortPosition();
				
				if(currentPeriodType != PeriodType.Minute && currentPeriodType != PeriodType.Tick)
				{
					grdEdit.DisplayLayout.Bands[0].Columns["Date"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Descending;
				}
				else
				{
					grdEdit.DisplayLayout.Bands[0].Columns["Time"].SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Descending;
				}
					
				grdEdit.ActiveRowScrollRegion.ScrollRowIntoView(e.Cell.Row);
			}
			
			// Update any related tick
			for(int i=0; i<tickChangesAfterUpdate.Count; i++)
			{
				// Each entry is an object[] holding a list index, a column key and a new value.
				Infragistics.Win.UltraWinGrid.UltraGridRow targetRow = grdEdit.Rows.GetRowWithListIndex((int) ((object[]) tickChangesAfterUpdate[i])[0]);
						
				switch ((string) ((object[]) tickChangesAfterUpdate[i])[1])
				{
					case "Time" :
						// The value's type must match the column: DateTime for Time, double for
						// Price and long for Volume. Entries with any other key write no value,
						// but the row is still highlighted and marked Changed.
						targetRow.Cells[(string) ((object[]) tickChangesAfterUpdate[i])[1]].Value = (System.DateTime) ((object[]) tickChangesAfterUpdate[i])[2];
						break;
					case "Price" :
						targetRow.Cells[(string) ((object[]) tickChangesAfterUpdate[i])[1]].Value = currentInstrument.MasterInstrument.Round2TickSize((double) ((object[]) tickChangesAfterUpdate[i])[2]);
						break;
					case "Volume" :
						targetRow.Cells[(string) ((object[]) tickChangesAfterUpdate[i])[1]].Value = (long) ((object[]) tickChangesAfterUpdate[i])[2];
						break;
				}
				
				targetRow.Cells[(string) ((object[]) tickChangesAfterUpdate[i])[1]].Appearance.BackColor = System.Drawing.Color.Yellow;
				targetRow.Cells["Status"].Appearance.BackColor = System.Drawing.Color.Yellow;
				targetRow.Cells["Status"].Value = "Changed";
			}
			// Cleared so that each queued change is applied only once.
			tickChangesAfterUpdate.Clear();

			}
			finally
			{
			grdEdit.AfterCellUpdate += new Infragistics.Win.UltraWinGrid.CellEventHandler(this.OnAfterCellUpdate);
			grdEdit.BeforeCellUpdate += new Infragistics.Win.UltraWinGrid.BeforeCellUpdateEventHandler(this.OnBeforeCellUpdate);
			}
		}
		
		private void OnAfterInitializeLayout(object sender, System.EventArgs e)
		{
			// Inside the Visual Studio designer process, runtime layout setup is skipped.
			if (System.Windows.Forms.Application.ExecutablePath.ToLower().IndexOf("devenv.exe") >= 0)
				return;
			
			grdEdit.DisplayLayout.Override.AllowUpdate 			= Infragistics.Win.DefaultableBoolean.True;
			grdEdit.DisplayLayout.Override.CellAppearance.TextHAlign		= Infragistics.Win.HAlign.Center;
			grdEdit.DisplayLayout.Override.EditCellAppearance.TextHAlign	= Infragistics.Win.HAlign.Center;

			// In editing mode, clicked cells are edited and several rows can be selected;
			// otherwise a click selects the row and row selection is turned off.
			if(editNode)
			{
				grdEdit.DisplayLayout.Override.CellClickAction			= Infragistics.Win.UltraWinGrid.CellClickAction.EditAndSelectText;
				grdEdit.DisplayLayout.Override.SelectTypeRow			= Infragistics.Win.UltraWinGrid.SelectType.Extended;
			}
			else
			{
				grdEdit.DisplayLayout.Override.CellClickAction			= Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
				grdEdit.DisplayLayout.Override.SelectTypeRow			= Infragistics.Win.UltraWinGrid.SelectType.None;
			}

			// Create Masks
			grdEdit.DisplayLayout.Bands[0].Columns["Price"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.Double;
			grdEdit.DisplayLayout.Bands[0].Columns["Open"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.Double;
			grdEdit.DisplayLayout.Bands[0].Columns["High"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.Double;
			grdEdit.DisplayLayout.Bands[0].Columns["Low"].Style			= Infragistics.Win.UltraWinGrid.ColumnStyle.Double;
			grdEdit.DisplayLayout.Bands[0].Columns["Close"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.Double;
			grdEdit.DisplayLayout.Bands[0].Columns["Volume"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.Integer;
				
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].Format		= "d"; // Short Date
			grdEdit.DisplayLayout.Bands[0].Columns["Date"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.Date;
			grdEdit.DisplayLayout.Bands[0].Columns["Time"].Style		= Infragistics.Win.UltraWinGrid.ColumnStyle.TimeWithSeconds;
			// Tick data needs seconds, so Time uses the long time format and mask; other periods
			// show short time.
			if (currentPeriodType == PeriodType.Tick)
			{
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].Format		= "T"; // Long Time			
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].MaskInput = "{longtime}";
			}
			else
				grdEdit.DisplayLayout.Bands[0].Columns["Time"].Format		= "t"; // Short Time
			
			// Sortable columns, but sorted by their data sources index position at 
			// OnAfterRowsInsert()
			grdEdit.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.SortSingle;
			grdEdit.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.WithinGroup;
			
			// Every column starts out Descending, which OnAfterCellUpdate restores after
			// re-sorting an added row.
			foreach (Infragistics.Win.UltraWinGrid.UltraGridColumn column in grdEdit.DisplayLayout.Bands[0].Columns)
				column.SortIndicator = Infragistics.Win.UltraWinGrid.SortIndicator.Descending;

			grdEdit.ColumnRatios.Clear();
			
			foreach(Infragistics.Win.UltraWinGrid.UltraGridColumn column in grdEdit.DisplayLayout.Bands[0].Columns)
			{	
				// The prompt character is set to new char(), which is '\0'.
				column.PromptChar = new char();

				// One ratio of 1.0 is added per column, so every column gets the same share.
				grdEdit.ColumnRatios.Add(1.0);
			}	
			
			grdEdit.ForceResize();
		}		
	}
}

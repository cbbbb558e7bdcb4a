#region Using declarations
using System;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// A line of a strategy's journal: when and what.
	/// </summary>
	public class JournalEntry
	{
		private string		text;
		private DateTime	time;

		public JournalEntry(DateTime time, string text)
		{
			this.time	= time;
			this.text	= text;
		}

		public string Text		{ get { return text; } }
		public DateTime Time	{ get { return time; } }
	}

	/// <summary>
	/// The Journal tab: the strategy's journal lines.
	/// </summary>
	public class JournalGridDisplay : PerformanceGridDisplay
	{
		public JournalGridDisplay()
		{
			AddColumns("Time", "Text");
		}

		public void AddEntry(JournalEntry entry)
		{
			grid.Rows.Add(entry.Time, entry.Text);
		}
	}
}

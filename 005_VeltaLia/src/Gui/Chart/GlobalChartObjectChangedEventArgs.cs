#region Using declarations
using System;
using System.Collections;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Indicator;
using VeltaLia.Strategy;
using VeltaLia.Gui.Design;
#endregion

namespace VeltaLia.Gui.Chart
{
	#region ZoomSave class
	/// <summary>
	/// Holds the spacing, last time, last bar and width list kept for one chart zoom state.
	/// </summary>
	internal class ZoomSaveSettings
	{
		internal double				space;
		/// <summary>
		/// Starts at the platform minimum date, so no time has been stored yet.
		/// </summary>
		internal DateTime			lastTime		= Globals.MinDate;
		internal int				lastBar;
		internal ArrayList			widthArray		= new ArrayList();
	}
	#endregion
	
	/// <summary>
	/// Eventargs used to pass chart object changes
	/// </summary>
	public class GlobalChartObjectChangedEventArgs : EventArgs
	{
		#region Private members
		/// <summary>
		/// All three fields are set only by the constructor, so an instance never changes after it
		/// is raised.
		/// </summary>
		private ChangedAction		changedAction;
		private ChartObject			chartObject;
		private Instrument			instrument;
		#endregion
		
		#region Public constructor
		/// <summary>
		/// This constructor is used to pass chart object changes
		/// </summary>
		public GlobalChartObjectChangedEventArgs(Instrument instrument, ChartObject chartObject, ChangedAction changedAction)
		{
			this.changedAction	= changedAction;
			this.chartObject	= chartObject;
			this.instrument		= instrument;
		}
		#endregion
		
		#region Public properties
		/// <summary>
		/// Action that was applied to the chart object
		/// </summary>
		public ChangedAction ChangedAction
		{
			get { return changedAction; }
		}
		
		/// <summary>
		/// Chart object that was changed
		/// </summary>
		public ChartObject ChartObject
		{
			get { return chartObject; }
		}
		
		/// <summary>
		/// Instrument that has chart objects tied to it
		/// </summary>
		public Instrument Instrument
		{
			get { return instrument; }
		}
		#endregion
	}
}

#region Using declarations
using System;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// Encapsulates state information required when a bar update occurs. Additional data includes knowledge of any errors that might have occurred during the last bar update.
	/// </summary>
	public class BarUpdateEventArgs: EventArgs
	{
		private VeltaLia.Cbi.ErrorCode	errorCode;
		/// <summary>
		/// First and last are stored as given. Nothing here checks that first &lt;= last or that
		/// either one is a valid index.
		/// </summary>
		private int 						first;
		private int 						last;
		/// <summary>
		/// This may be null. The trace line then shows it as empty, because string concatenation
		/// treats null as "".
		/// </summary>
		private string 						nativeError;
		private VeltaLia.Cbi.Operation	operation;
		/// <summary>
		/// Process reads this object's handler field and, when tracing, its Instrument. Bars must
		/// therefore be non-null before Process is called.
		/// </summary>
		private Bars 						bars;
		
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="errorCode">Error code generated - see VeltaLia.Cbi.ErrorCode for list of possible values.</param>
		/// <param name="nativeError">Optional string containing information from the VeltaLia native (C++) layer.</param>
		/// <param name="operation">.NET triggering operation - see VeltaLia.Cbi.Operation for list of operations.</param>
		/// <param name="bars">VeltaLia.Data.Bars object that drove the bar update - use this property to access relevant bars object.</param>
		/// <param name="first">First array index bar updated during last data update.</param>
		/// <param name="last">Last array index bar updated during last data update.</param>
		public BarUpdateEventArgs(VeltaLia.Cbi.ErrorCode errorCode, string nativeError, VeltaLia.Cbi.Operation operation, Bars bars, int first, int last)
		{
			this.errorCode =	errorCode;
			this.first =		first;
			this.last =			last;			
			this.nativeError =	nativeError;
			this.operation =	operation;
			this.bars =			bars;
		}		
		
		/// <summary>
		/// Error code for last bar update.
		/// </summary>
		public VeltaLia.Cbi.ErrorCode Error 
		{
			get {return errorCode;}						
		}

		/// <summary>
		/// First array index bar updated during last data update.
		/// </summary>
		public int First 
		{
			get {return first;}			
		}
		
		/// <summary>
		/// Last array index bar updated during last data update.
		/// </summary>
		public int Last
		{
			get {return last;}			
		}
		
		/// <summary>
		/// Native error code and description.
		/// </summary>
		public string NativeError 
		{
			get {return nativeError;}						
		}
		
		/// <summary>
		/// Related Bars object.
		/// </summary>
		public Bars Bars 
		{
			get {return bars;}						
		}
		
		/// <summary>
		/// Event invoker.
		/// </summary>
		protected internal void Process()
		{
			// no need to call unless something registered
			if ( Globals.TraceSwitch.Bars )
				System.Diagnostics.Trace.WriteLine("Data.BarUpdateEventArgs.Process: instrument='" +
					Bars.Instrument.FullName + "' first=" + first + " last=" + last + " error=" + Error + " nativeError='" + NativeError + "'");

			// The handler field is null when nothing has subscribed, so this check is required.
			// Handlers run synchronously on the calling thread, with Bars as the sender.
			if ( Bars.barUpdateEventHandler != null )
				Bars.barUpdateEventHandler(Bars, this);
		}			
		
		/// <summary>
		/// .NET triggering operation.
		/// </summary>
		public VeltaLia.Cbi.Operation Operation 
		{
			get {return operation;}						
		}
	}
}

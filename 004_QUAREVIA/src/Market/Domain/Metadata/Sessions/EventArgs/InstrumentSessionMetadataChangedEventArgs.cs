using System;

namespace QUAREVIA.Market.Domain.Metadata.Sessions.EventArgs
{
	///<summary>Instances of this class are provided to an event handler to indicate that there was a change to an instrument's session metadata.</summary>
	public class InstrumentSessionMetadataChangedEventArgs : System.EventArgs
	{
		/// <summary>
		/// Immutable: set once in the constructor and exposed read-only, so every handler of one
		/// notice sees the same instrument id.
		/// </summary>
		private readonly int _instrumentId;

		///<summary>Gets the id of the instrument whose constituent sessions' metadata has changed..</summary>
		public int InstrumentId
		{
			get
			{
				return _instrumentId;
			}
		}

		///<summary>Initializes a new instance of the InstrumentSessionMetadataChangedEventArgs class.</summary>
		///<param name="instrumentId">The instrument that has had a change to its constituent session's metadata.</param>
		public InstrumentSessionMetadataChangedEventArgs(int instrumentId)
		{
			_instrumentId = instrumentId;
		}
	}
}

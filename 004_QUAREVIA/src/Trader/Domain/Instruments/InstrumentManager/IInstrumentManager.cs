/*
 * Looks up instruments by id, resolved full name or contract number, and lists all known
 * instruments. The component framework knows it by the name InstrumentManager.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.DataAccess.DataServer;
using QUAREVIA.Trader.DataAccess.IMS;
using QUAREVIA.Trader.Domain.Instruments.Data.Metadata;
using QUAREVIA.Trader.Domain.Instruments.Data;
using QUAREVIA.Trader.Domain.Instruments.Subscription;
using System.Collections.Generic;
using System.Linq;
using System;

namespace QUAREVIA.Trader.Domain.Instruments.InstrumentManager
{
	/// <summary>
	/// The contract of InstrumentManagerImpl, as its callers use it.
	/// </summary>
	[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("InstrumentManager")]
	public interface IInstrumentManager
	{
		IEnumerable<IInstrument> GetAllInstruments();
		IInstrument GetResolvedByFullNameInstrument(string fullName);
		IInstrument GetOrCreateInstrument(int instrumentId);
		IInstrument GetInstrument(int instrumentId);
		/// <summary>
		/// Contract numbers are uint while instrument ids are int, so the two keys cannot be
		/// swapped without a cast.
		/// </summary>
		IInstrument GetInstrumentByContractNumber(uint contractNumber);
	}
}

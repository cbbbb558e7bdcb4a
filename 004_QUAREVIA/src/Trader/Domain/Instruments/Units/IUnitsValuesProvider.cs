/*
 * Declares the units provider's contract, which keeps two value sets: applied ones, read through
 * IsValid and GetAllUnitItems, and tentative ones, read through TentativeIsValid and
 * GetAllTentativeUnitsItems. LoadUnitsXml and LoadUnitsXmlAndApply both load a file, and events
 * report loading, applying, errors and file changes.
 */
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.Utility;
using QUAREVIA.Trader.Domain.Instruments.Resources;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System;

namespace QUAREVIA.Trader.Domain.Instruments.Units
{
	/// <summary>
	/// The contract of UnitsValuesProviderImpl, as its callers use it.
	/// </summary>
	[QUAREVIA.Trader.Core.ComponentFramework.ComponentName("UnitsValuesProvider")]
	public interface IUnitsValuesProvider
	{
		event Action UnitsLoaded;
		event Action UnitsApplied;
		event Action<string, string> ErrorOccurred;
		bool IsValid { get; }
		bool TentativeIsValid { get; }
		bool IsFileAlreadyLoaded(string fileName);
		void FileAlreadyLoaded(string fileName);
		void TentativeValuesReset();
		void Reset();
		void LoadUnitsXml(string fileName);
		void LoadUnitsXmlAndApply(string fileName);
		IEnumerable<UnitItem> GetAllUnitItems();
		IEnumerable<UnitItem> GetAllTentativeUnitsItems();
		/// <summary>
		/// Returns a nullable count, so callers must handle the case with no value for a gateway
		/// name.
		/// </summary>
		int? GetLotsInUnit(string fullGatewayName);
		event Action FileChanged;
		event Action FileDeleted;
	}
}

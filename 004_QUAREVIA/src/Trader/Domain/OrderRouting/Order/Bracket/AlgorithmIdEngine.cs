using System;
using System.Collections.Generic;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
namespace QUAREVIA.Trader.Domain.OrderRouting.Order.Bracket
{
	/// <summary>
	/// Resolves a mapping of known algorithm descriptions to algorithm IDs.
	/// Unknown mappings are learned from incoming order statuses, e.g.
	/// AlgorithmDescription "CQGT Bracket v1" -> AlgorithmId of a matching transaction -> used in future orders.
	/// </summary>
	internal sealed class AlgorithmIdEngine
	{
		/// <summary>
		/// Time in which the mappings should expire and need to be relearned due to entitlement changes.
		/// </summary>
		private readonly long _oneWeek = TimeSpan.FromDays(7).Ticks;

		/// <summary>
		/// Filled only for descriptions first requested through GetAlgorithmId and then seen on a
		/// transaction.
		/// </summary>
		private readonly Dictionary<string, string> _algorithmDescriptionToIdMap = new Dictionary<string, string>();

		/// <summary>
		/// Descriptions asked for but not yet known; UpdateMap learns only these.
		/// </summary>
		private readonly HashSet<string> _waitingForMapping = new HashSet<string>();

		/// <summary>
		/// Default description used for bracket orders.
		/// </summary>
		public static string BracketDefaultAlgorithmDescription
		{
			get { return "CQGT Bracket v1"; }
		}

		/// <summary>
		/// Engine lookup.
		/// </summary>
		/// <param name="algorithmDescription">Description of algorithm with whose ID is needed.</param>
		/// <returns>Non-null if the algorithm ID is known;
		/// Null if that algorithm ID is to be learned from incoming order status or is not available.</returns>
		public string GetAlgorithmId(string algorithmDescription)
		{
			expireMapIfRequired();
			string result;
			if (_algorithmDescriptionToIdMap.TryGetValue(algorithmDescription, out result))
				return result;

			// Remembered so a later order status carrying this description can supply its ID;
			// repeated misses add nothing new.
			_waitingForMapping.Add(algorithmDescription);
			return null;
		}

		/// <summary>
		/// Updates the algorithm description to ID map from incoming order statuses.
		/// </summary>
		public void UpdateMap(IEnumerable<GatewayOrderStatus> gatewayOrderStatuses)
		{
			// Cheap exit: with nothing pending, order statuses are not scanned at all.
			if (_waitingForMapping.Count == 0)
				return;

			foreach (GatewayOrderStatus status in gatewayOrderStatuses)
				foreach (GatewayTransaction transaction in status.Transactions ?? new GatewayTransaction[0])
					if (!string.IsNullOrEmpty(transaction.AlgorithmDescription) &&
						!string.IsNullOrEmpty(transaction.AlgorithmId) &&
						_waitingForMapping.Contains(transaction.AlgorithmDescription))
					{
						// Removed once learned, so a later transaction with the same description
						// does not overwrite or log again within the week.
						_waitingForMapping.Remove(transaction.AlgorithmDescription);
						_algorithmDescriptionToIdMap[transaction.AlgorithmDescription] = transaction.AlgorithmId;
						ComponentHome<ILogger>.GetComponent().Info(
							 string.Format("AlgorithmIdEngine: new mapping added \"{0}\":{1}",
							 transaction.AlgorithmDescription, 
							 transaction.AlgorithmId));
					}
		}

		private void expireMapIfRequired()
		{
			long currentTicks = DateTime.UtcNow.Ticks;
			// The expiry starts at zero, so the first lookup always expires an empty map and
			// starts the first week.
			if (currentTicks > _expirationTickCount)
				expireAllMappings(currentTicks);
		}

		/// <summary>
		/// Makes the map empty.
		/// </summary>
		internal void expireAllMappings(long currentTicks)
		{
			if (_algorithmDescriptionToIdMap.Count > 0)
				ComponentHome<ILogger>.GetComponent().Info(
						 string.Format("AlgorithmIdEngine: {0} mapping(s) expired.", _algorithmDescriptionToIdMap.Count));

			// Pending descriptions are kept, so learning continues after expiry.
			_algorithmDescriptionToIdMap.Clear();
			// For example, expiring at tick T sets the next expiry at T plus 7 days of ticks.
			_expirationTickCount = currentTicks + _oneWeek;
		}

		private long _expirationTickCount;
	}
}

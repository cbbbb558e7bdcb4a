/*
 * Carries the service type that needs balancing and whether its location should change. Both are
 * set at construction and are read-only after that.
 */
using System;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
	internal class BalancingRequiredEventArgs : EventArgs
	{
		public readonly ServiceTypes ServiceType;
		public readonly bool ChangeLocation;

		public BalancingRequiredEventArgs(ServiceTypes serviceType, bool changeLocation)
		{
			ServiceType = serviceType;
			ChangeLocation = changeLocation;
		}
	}
}

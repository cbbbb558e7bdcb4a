using System;
using System.Collections.Generic;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;

namespace QUAREVIA.Trader.DataAccess.SessionManager.Session
{
	/// <summary>
	/// Represents lazy-constructed session, that needs configuration.
	/// </summary>
	internal interface IConfigurableSession
	{
		/// <summary>
		/// Configures session to work to given <paramref name="servers"/>, with given <paramref name="securityToken"/>.
		/// </summary>
		void Configure(ICollection<string> servers, SecurityToken securityToken);

		/// <summary>
		/// Gets type of service.
		/// </summary>
		ServiceTypes ServiceType { get; }

		/// <summary>
		/// Occurs when session needs balancing.
		/// </summary>
		event EventHandler<BalancingRequiredEventArgs> BalancingRequired;
	}
}

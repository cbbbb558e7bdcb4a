using System.Diagnostics.CodeAnalysis;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager.LoginServices.AuthService
{
	/// <summary>
	/// Provides instances of authentication servie proxy objects and 
	/// helps to create custom proxy objects.
	/// </summary>
	public sealed class AuthServiceProxyHome : ComponentHome<IAuthServiceProxy>
	{
		#region construction

		/// <summary>
		/// Private constructor to avoid class instance creation.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		private AuthServiceProxyHome() {}

		#endregion
	}
}

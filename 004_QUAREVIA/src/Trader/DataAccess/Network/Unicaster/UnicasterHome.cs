using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.Network.Unicaster
{
	/// <summary>
	/// Represents the home to get appropriate unicaster component.
	/// </summary>
	public sealed class UnicasterHome : ComponentHome<IUnicasterFramework>
	{
		/// <summary>
		/// The private constructor stops instantiation; components are reached through the
		/// ComponentHome base.
		/// </summary>
		private UnicasterHome()
		{
		}
	}
}

using System;
using VeltaLia.Adapter;
using VeltaLia.Cbi;

namespace VeltaLia.TT
{
	/// <summary>
	/// The connection loads this from VeltaLia.TT.dll for Provider.TradingTechnologies (brand TT).
	/// </summary>
	[Serializable]
	public class Loader : ILoader
	{
		public IAdapter Create(Connection connection) { return new Adapter(connection); }
	}
}

/*
 * Implements ILoader by creating a new adapter for each connection passed in.
 */
using System;
using VeltaLia.Adapter;
using VeltaLia.Cbi;

namespace VeltaLia.Teltabex
{
	[Serializable]
	public class Loader : ILoader
	{
		#region ILoader Members

		/// <summary>
		/// Each call returns a separate adapter wrapping the given connection.
		/// </summary>
		public IAdapter Create(Connection connection) { return new Adapter(connection); }

		#endregion
	}
}

using System;
using VeltaLia.Adapter;
using VeltaLia.Cbi;
namespace VeltaLia.SampleAdapter 
{
	/// <summary>
	/// This class enables the Sample Adapter to be accessed and created.
	/// </summary>
	[Serializable]
	public class Loader : ILoader
	{
		/// <summary>
		/// Create the Sample Adapter and return a reference to it. This method is required and is used to access your Adapter.
		/// </summary>
		/// <param name="connection">VeltaLia Connection object used to access the VeltaLia environment.</param>
		/// <returns>Sample Adapter.</returns>
		public IAdapter Create(Connection connection) 
		{
			// Each call constructs a new adapter bound to the given connection. Nothing is cached
			// or shared between calls.
			return new SampleAdapter(connection);
		}
	}
}

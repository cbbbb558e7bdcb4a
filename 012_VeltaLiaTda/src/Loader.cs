using System;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Timers;
using System.Xml.XPath;
using System.Windows.Forms;
using Microsoft.Win32;
using VeltaLia.Adapter;
using VeltaLia.Cbi; 
using VeltaLia.Data; 
using VeltaLia.Gui;

namespace VeltaLia.Tda
{
	/// <summary>
	/// Serialized form of our Adapter
	/// </summary>
	[Serializable]
	public class Loader : ILoader
	{
		/// <summary>
		/// Creates the adapter for a connection.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IAdapter Create(Connection connection)
		{
			return new Adapter(connection);
		} // Create
	} // Loader
}

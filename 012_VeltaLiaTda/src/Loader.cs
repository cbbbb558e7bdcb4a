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
using Wilson.ORMapper;

namespace VeltaLia.Tda
{
	/// <summary>
	/// Serialized form of our Adapter
	/// </summary>
	[Serializable]
	public class Loader : ILoader
	{
		/// <summary>
		/// Creates the adapter for a connection; in this form it always returns null, so callers
		/// must handle a null adapter.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IAdapter Create(Connection connection)
		{
			return null;
		} // Create
	} // Loader
}

#region Using declarations
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using Microsoft.Win32;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Used to describe the current active log level
	/// </summary>
	[Flags]
	[ComVisible(false)]
	public enum TraceLevel
	{
		All						= 268435455,
		None 					= 0,
		/// <summary>
		/// Bar messages
		/// </summary>
		Bars 					= 1 << 0,
		/// <summary>
		/// Connection messages
		/// </summary>
		Connect 				= 1 << 2,
		/// <summary>
		/// Database messages
		/// </summary>
		DataBase 				= 1 << 3,
		/// <summary>
		/// GUI messages
		/// </summary>
		Gui						= 1 << 4,
		/// <summary>
		/// Indicator messages
		/// </summary>
		Indicator				= 1 << 5,
		/// <summary>
		/// Instrument lookup messages
		/// </summary>
		InstrumentLookup		= 1 << 6,
		/// <summary>
		/// Market data messages
		/// </summary>
		MarketData				= 1 << 7,
		/// <summary>
		/// Market depth messages
		/// </summary>
		MarketDepth				= 1 << 8,
		/// <summary>
		/// Unmanaged messages
		/// </summary>
		Native					= 1 << 9,
		/// <summary>
		/// News messages
		/// </summary>
		News					= 1 << 10,
		/// <summary>
		/// Order messages
		/// </summary>
		Order					= 1 << 11,
		/// <summary>
		/// Strategy messages
		/// </summary>
		Strategy				= 1 << 12,
		/// <summary>
		/// Strict values and checks
		/// </summary>
		Strict					= 1 << 13,
		/// <summary>
		/// Test messages
		/// </summary>
		Test					= 1 << 14,
		/// <summary>
		/// Time messages
		/// </summary>
		Timer					= 1 << 15,
		/// <summary>
		/// TCP server messages
		/// </summary>
		Server					= 1 << 16,
		/// <summary>
		/// Alert messages
		/// </summary>
		Alerts					= 1 << 17,
		FundamentalData			= 1 << 18
	}

	/// <summary>
	/// This enum represents the table operation type.
	/// </summary>
	[ComVisible(false)]
	public enum Operation
	{
		/// <summary>
		/// Insert a row in the database
		/// </summary>
		Insert,
		
		/// <summary>
		/// Update a row in the database
		/// </summary>
		Update,
		
		/// <summary>
		/// Delete a row from the database
		/// </summary>
		Remove
	}

	/// <summary>
	/// This class provides the basic configuration properties for the VeltaLia.
	/// </summary>
	[ComVisible(false)]
	public sealed class Core
	{
		#region Variables
		private static	string			dbDir			= string.Empty;
		private static	string			installDir		= string.Empty;
		private static	XmlDocument		configFile		= null;
		#endregion
		
		#region Properties
		/// <summary>
		/// This gets the contents of the configuration file in use.
		/// </summary>
		public static XmlDocument ConfigFile
		{
			get
			{
				// DbDir takes this same lock and then reads ConfigFile; this works because Monitor
				// locks are reentrant on the same thread.
				lock (typeof(Core))
				{
					// The document is cached before loading, so a missing or unreadable Config.xml
					// leaves an empty document that later calls return without retrying.
					if (configFile != null)
						return configFile;
					
					configFile		= new XmlDocument();
					XmlTextReader	xmlTextReader = null;
					
					try
					{
						lock (configFile)
						{
							if (File.Exists(UserDataDir + @"\Config.xml"))
							{
								xmlTextReader = new XmlTextReader(UserDataDir + @"\Config.xml");
								configFile.Load(xmlTextReader);
								xmlTextReader.Close();
							}
						}
					}
					catch 
					{
						if (xmlTextReader != null)
							xmlTextReader.Close();
					}
				}
				
				return configFile;
			}
			// The setter bypasses the lock and does not reset dbDir, so an already resolved DbDir
			// keeps its old value.
			set { configFile = value; }
		}
		
		/// <summary>
		/// The folder containing the database file
		/// </summary>
		public static string DbDir
		{
			get 
			{ 
				lock (typeof(Core))
				{
					if (dbDir.Length == 0)
					{
						try
						{
							// Indexing the document selects its root element by name, so
							// <VeltaLia><DbDir>D:\data</DbDir></VeltaLia> yields "D:\data\".
							if (ConfigFile[ProductName] != null && ConfigFile[ProductName]["DbDir"] != null)
								dbDir = ConfigFile[ProductName]["DbDir"].InnerText + "\\";
						}
						catch{}
					}
					
					// With no DbDir setting this resolves to the user's Documents folder plus
					// "VeltaLia 7\db\", since UserDataDir already ends with a backslash.
					if (dbDir.Length == 0)
						dbDir = UserDataDir + @"db\";
					
					return dbDir;
				}
			}
		}

		/// <summary>
		/// The folder VeltaLia was installed to
		/// </summary>
		public static string InstallDir
		{
			get
			{ 
				lock (typeof(Core))
				{
					// A null result from GetValue leaves installDir null, so the registry is read
					// again on the next call.
					if (installDir == null || installDir.Length == 0)
					{
						RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE");
						// Trace.Assert reports but does not stop execution, so a missing key
						// surfaces as an exception on the next OpenSubKey call.
						Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'SOFTWARE' is missing");
					
						// A 64-bit process sees the 32-bit installer's keys under Wow6432Node,
						// while a 32-bit process is redirected there automatically, so both read
						// the same entry.
						if (Is64Bit)
						{
							key = key.OpenSubKey("Wow6432Node");
							Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'Wow6432Node' is missing");
						}
					
						key = key.OpenSubKey("VeltaLia");
						Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'VeltaLia' is missing");

						key = key.OpenSubKey("VeltaLia 7");
						Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'VeltaLia 7' is missing");

						// The value is cached for the life of the process; callers append "bin64"
						// and similar names directly, so it is expected to end with a backslash.
						installDir = (string) key.GetValue("InstallDir");
						Trace.Assert(installDir != null, ProductName + " is not installed properly, registry key: 'InstallDir' is missing");
					}
				
					return installDir;
				}
			}
		}
	
		/// <summary>
		/// Returns true if we are running 64-bit (includes X64 and IA64 platforms)
		/// </summary>
		public static bool Is64Bit { get { return IntPtr.Size == 8; } }
	
		/// <summary>
		/// This will return the product name ("VeltaLia")
		/// </summary>
		public static string ProductName { get { return "VeltaLia"; } }

		/// <summary>
		/// The source folder, three levels above the current directory
		/// </summary>
		public static string SourceDir { get { return Directory.GetCurrentDirectory() + @"\..\..\..\"; } }

		/// <summary>
		/// The folder holding the user's data
		/// </summary>
		public static string UserDataDir { get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\VeltaLia 7\"; } }
		#endregion
	}
}

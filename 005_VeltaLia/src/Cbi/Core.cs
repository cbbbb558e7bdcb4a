using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.IO;
using System.Web;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Xml;
using Microsoft.Win32;

namespace VeltaLia.Cbi
{
	/// <summary>
	/// The VeltaLia.Core class contains paths to multiple components of the VeltaLia application.  
	/// These components include the source code (user added indicators and strategies), installation folder,
	/// user data folder, and the database folder.
	/// </summary>
	[ComVisible(false)]
	public sealed class Core
	{
		private static string	dbDir		= string.Empty;
		private static string	installDir	= string.Empty;

		private static XmlDocument configFile = null;
		public static XmlDocument ConfigFile
		{
			get
			{
				// Lazily loads Config.xml on first access. A missing or unreadable file leaves an
				// empty document, so callers must handle null lookups rather than expect the file.
				lock (typeof(Core))
				{
					if (configFile == null)
					{
						configFile = new XmlDocument();
						XmlTextReader textReader = null;
						try
						{
							// Locking the new document stops another reader of ConfigFile from
							// loading it at the same time. The outer lock on the Core type already
							// serializes first access.
							lock (configFile)
							{
								if (File.Exists(UserDataDir + "\\Config.xml"))
								{
									textReader = new XmlTextReader(UserDataDir + "\\Config.xml");
									configFile.Load(textReader);
									textReader.Close();
								}
							}
						}
						catch { if (textReader != null) textReader.Close(); }
					}
					return configFile;
				}
			}
			// Assigning null makes the next read reload Config.xml from disk.
			set { configFile = value; }
		}

		public static string DbDir
		{
			get
			{
				lock (typeof(Core))
				{
					// Reads the path only while no value is cached, so the first value found lasts
					// for the process lifetime.
					if (dbDir.Length == 0)
					{
						try { 
							// The indexer returns null for a missing element, so both levels are
							// checked before InnerText is read.
							if (ConfigFile[ProductName] != null && ConfigFile[ProductName]["DbDir"] != null)
								dbDir = ConfigFile[ProductName]["DbDir"].InnerText + "\\";
						}
						catch {  }// Problems with Config.xml are not critical
					}
						
					// Data base default path is in the user data folder
					if (dbDir.Length == 0)
						dbDir = UserDataDir + "db\\";

					return dbDir;
				}
			}
		}
		
		public static string InstallDir
		{
            get
			{
				lock (typeof(Core))
				{
					// The registry is read once and the result is cached. Failed lookups are only
					// asserted, so a missing key still ends in a null dereference after the
					// assert.
					if (installDir == null || installDir.Length == 0)
					{
						// GET INSTALLED LOCATION OF VELTALIA FROM THE REGISTRY
						RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE");
						Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'SOFTWARE' is missing");
						
						// A 64-bit process reads the 32-bit registry view under Wow6432Node, where
						// the installer's keys are assumed to live.
						if (Core.Is64Bit)
						{
							key = key.OpenSubKey("Wow6432Node");
							Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'Wow6432Node' is missing");
						}
						
						key = key.OpenSubKey("VeltaLia");
						Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'VeltaLia' is missing");
						
						key = key.OpenSubKey("VeltaLia 7");
						Trace.Assert(key != null, ProductName + " is not installed properly, registry key: 'VeltaLia 7' is missing");
						
						installDir = (string) key.GetValue("InstallDir");
						Trace.Assert(installDir != null, ProductName + " is not installed properly, registry key: 'InstallDir' is missing");
					}
					return installDir;
				}
            }
        }

		public static bool Is64Bit {
			// Reports the process bitness, not the OS: a 32-bit process on 64-bit Windows returns
			// false.
			get { return System.IntPtr.Size == 8; }
		}
		
		public static string ProductName
		{ 
            get { return "VeltaLia"; } 
        }

		// Points to source code directory in developer environment
		public static string SourceDir
		{
            get
            {
                // Resolves three levels above the working directory. The result depends on where
                // the process was started, not on the assembly location.
                return Directory.GetCurrentDirectory() + "\\..\\..\\..\\";
            }
        }
		
		public static string UserDataDir
		{
			// Ends with a backslash, so callers append file or folder names directly.
			get{ return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\VeltaLia 7\\"; }
		}

	}
}

/*
 * On 64-bit Windows, this installer runs after the install commits. It builds a bin64 folder under
 * Core.InstallDir from the files in bin, bin\SqlServerCe64 and bin\X64, then adds desktop and
 * Start menu shortcuts that start bin64\VeltaLia.exe. Uninstall removes those two shortcuts and
 * the bin64 folder. Both methods get the install folder through Core.InstallDir, which reads it
 * from the registry. Both swallow any exception raised after the base call, so a failing step
 * silently skips the steps after it.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using IWshRuntimeLibrary;
using VeltaLia.Cbi;
using File = System.IO.File;

namespace VeltaLia.Installer
{
	/// <summary>
	/// VeltaLia installer
	/// </summary>
	[RunInstaller(true)]
	public class Install64 : System.Configuration.Install.Installer
	{
		#region Variables
		private IContainer components;
		#endregion

		#region Constructor
		public Install64()
		{
			InitializeComponent();
		}
		#endregion

		#region Properties
		private bool IsX64
		{
			// The variable is set on 64-bit Windows whether the installer process itself runs as
			// 32 or 64 bit.
			get { return Environment.GetEnvironmentVariable("ProgramFiles(x86)") != null; }
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// This method runs after the installation process is complete to 
		/// set up the 64-bit binaries and shortcuts.
		/// </summary>
		/// <param name="stateSaver"></param>
		public override void Commit(IDictionary stateSaver)
		{
			try
			{
				base.Commit(stateSaver);
		
				// On 32-bit Windows, Commit does nothing beyond the base commit.
				if (!IsX64)
					return;
			
				// force a clean install of the bin64 folder in all installation cases, don't offer an upgrade option
				if (Directory.Exists(Core.InstallDir + "bin64"))
				{
					// Deleting the whole folder first means files left from an earlier install do
					// not survive into the new bin64.
					Directory.Delete(Core.InstallDir + "bin64", true);
				}
			
				Directory.CreateDirectory(Core.InstallDir + "bin64");
			
				// core
				foreach (string file in Directory.GetFiles(Core.InstallDir + @"bin"))
				{
					// GetFiles lists only the top level of bin, so the SqlServerCe64 and X64
					// subfolders are handled by the later loops. Each copy overwrites, so a file
					// named in both bin and bin\X64 ends up as the X64 version.
					File.Copy(file, Core.InstallDir + @"bin64\" + new FileInfo(file).Name, true);
				}
			
				// sql server compact
				foreach (string file in Directory.GetFiles(Core.InstallDir + @"bin\SqlServerCe64"))
				{
					File.Copy(file, Core.InstallDir + @"bin64\" + new FileInfo(file).Name, true);
				}
			
				// architecture specific
				foreach (string file in Directory.GetFiles(Core.InstallDir + @"bin\X64"))
				{
					// The X64 VeltaLia.Vendor.dll is skipped, so bin64 keeps whatever copy bin
					// provided.
					if (new FileInfo(file).Name != "VeltaLia.Vendor.dll")
						File.Copy(file, Core.InstallDir + @"bin64\" + new FileInfo(file).Name, true);
				}
				
				// An existing shortcut is deleted first, so the one created below starts without
				// any earlier settings.
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\VeltaLia 7 (64-bit).lnk"))
				{
					File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\VeltaLia 7 (64-bit).lnk");
				}
				
				WshShell shell	= new WshShell();
				IWshShortcut lnk = (IWshShortcut) shell.CreateShortcut(
					Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\VeltaLia 7 (64-bit).lnk");
				lnk.TargetPath 				= Core.InstallDir + @"bin64\VeltaLia.exe";
				lnk.Description 			= "VeltaLia 7 (64-bit)";
				// Both shortcuts take their icons from bin, not bin64.
				lnk.IconLocation 			= Core.InstallDir + @"bin\VeltaLia.ico";
				lnk.WorkingDirectory 		= Core.InstallDir + @"bin64";
				lnk.Save();	
				
				// create start menu item
				string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\VeltaLia 7\VeltaLia 7 (64-bit).lnk";
				
				if (File.Exists(startMenu))
				{
					File.Delete(startMenu);
				}
				
				lnk = (IWshShortcut) shell.CreateShortcut(startMenu);
				lnk.TargetPath 				= Core.InstallDir + @"bin64\VeltaLia.exe";
				lnk.Description 			= "VeltaLia 7 (64-bit)";
				lnk.IconLocation 			= Core.InstallDir + @"bin\VeltaLiaSmall.ico";
				lnk.WorkingDirectory 		= Core.InstallDir + @"bin64";
				lnk.Save();	
			}
			catch {}
		}
		
		/// <summary>
		/// This method removes the 64-bit files and shortcuts when uninstalled
		/// </summary>
		/// <param name="savedState"></param>
		public override void Uninstall(IDictionary savedState)
		{
			// The base uninstall sits outside the try, so its exceptions still reach the caller,
			// while failures removing the 64-bit files are ignored.
			base.Uninstall(savedState);

			try
			{
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\VeltaLia 7 (64-bit).lnk"))
				{
					File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + @"\VeltaLia 7 (64-bit).lnk");
				}
				
				string startMenu = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Microsoft\Windows\Start Menu\Programs\VeltaLia 7\VeltaLia 7 (64-bit).lnk";
			
				if (File.Exists(startMenu))
				{
					File.Delete(startMenu);
				}
				
				if (Directory.Exists(Core.InstallDir + @"bin64"))
				{ 
					// The recursive delete removes everything in bin64, including any files placed
					// there after install.
					Directory.Delete(Core.InstallDir + @"bin64", true);
				}
			}
			catch {}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new Container();
		}
		#endregion
	}
}

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using IWshRuntimeLibrary;
using Microsoft.Win32;
using VeltaLia.Installer;
using Xunit;

namespace VeltaLia.Tests.Adapters
{
	/// <summary>
	/// The 64-bit install step (010) run by the installer host on a temporary install folder that
	/// the registry key names, on a machine that ProgramFiles(x86) marks as 64-bit.
	/// </summary>
	public class Install64Tests
	{
		[Fact]
		public void CommitCopiesTheFilesToBin64AndWritesTheShortcut()
		{
			TestEnvironment.Start();
			string dir = Path.Combine(Path.GetTempPath(), "veltalia-install64") + "/";
			string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			string keyPath = (IntPtr.Size == 8 ? @"SOFTWARE\Wow6432Node" : "SOFTWARE") + @"\VeltaLia\VeltaLia 7";
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
			Directory.CreateDirectory(dir + "bin/SqlServerCe64");
			Directory.CreateDirectory(dir + "bin/X64");
			Directory.CreateDirectory(desktop);
			System.IO.File.WriteAllText(dir + "bin/VeltaLia.exe", "core");
			System.IO.File.WriteAllText(dir + "bin/VeltaLia.Vendor.dll", "any cpu");
			System.IO.File.WriteAllText(dir + "bin/SqlServerCe64/sqlceme35.dll", "sql server compact 64");
			System.IO.File.WriteAllText(dir + "bin/X64/VeltaLia.Native.dll", "x64");
			System.IO.File.WriteAllText(dir + "bin/X64/VeltaLia.Vendor.dll", "x64");
			Environment.SetEnvironmentVariable("ProgramFiles(x86)", "/tmp");
			// the program's start registered its own folder under the same key: it is put back after
			RegistryKey started = Registry.LocalMachine.OpenSubKey(keyPath);
			string startedDir = started == null ? null : (string) started.GetValue("InstallDir");
			Registry.LocalMachine.CreateSubKey(keyPath).SetValue("InstallDir", dir);
			// the installer host is a process of its own, where Core.InstallDir reads the key afresh
			FieldInfo installDir = typeof(Cbi.Core).GetField("installDir", BindingFlags.NonPublic | BindingFlags.Static);
			string installed = (string) installDir.GetValue(null);
			installDir.SetValue(null, string.Empty);
			try
			{
				Assert.Equal(dir, Cbi.Core.InstallDir);
				// Mono's installer hosts (AssemblyInstaller, TransactedInstaller) hand on to no
				// nested installer: the step runs through its own Install and Commit
				using (Install64 installer = new Install64())
				{
					IDictionary state = new Hashtable();
					installer.Install(state);
					installer.Commit(state);
				}

				Assert.Equal("core", System.IO.File.ReadAllText(dir + "bin64/VeltaLia.exe"));
				Assert.Equal("sql server compact 64", System.IO.File.ReadAllText(dir + "bin64/sqlceme35.dll"));
				Assert.Equal("x64", System.IO.File.ReadAllText(dir + "bin64/VeltaLia.Native.dll"));
				Assert.Equal("any cpu", System.IO.File.ReadAllText(dir + "bin64/VeltaLia.Vendor.dll"));
				Assert.True(System.IO.File.Exists(desktop + "/VeltaLia 7 (64-bit).lnk"));
				IWshShortcut shortcut = (IWshShortcut) new WshShell().CreateShortcut(desktop + "/VeltaLia 7 (64-bit).lnk");
				Assert.Equal(dir + @"bin64\VeltaLia.exe", shortcut.TargetPath);
				Assert.Equal(dir + "bin64", shortcut.WorkingDirectory);
			}
			finally
			{
				Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
				installDir.SetValue(null, installed);
				if (startedDir != null)
					Registry.LocalMachine.CreateSubKey(keyPath).SetValue("InstallDir", startedDir);
				else
					Registry.LocalMachine.DeleteSubKeyTree(keyPath.Substring(0, keyPath.LastIndexOf('\\')), false);
			}
		}
	}
}

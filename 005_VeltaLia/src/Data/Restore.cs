/*
 * Restores a user's setup from a zip backup: the archive is unpacked into a fresh temporary
 * folder, Info.xml is read to find which components it holds, and each enabled component (chart
 * data, configuration, database, logs and traces, replay data, script sources and assemblies,
 * templates, workspaces) is copied over the user data and database folders. Run drives every stage
 * under a progress display, and each stage can jump to one shared cleanup label. The compiler
 * reference list is the shared state: it is cloned first and put back when the restore does not
 * finish or the scripts fail to compile. AdjustReferencesToInstallation and
 * CopyAndInstallAssemblies are the helpers Run calls for the script stage.
 */
#region Using declarations
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using VeltaLia.Cbi;
using VeltaLia.Code;
using VeltaLia.Server;
using Wilson.ORMapper;
#endregion

namespace VeltaLia.Data
{
	/// <summary>
	/// This class provides the functionality to restore VeltaLia configurations from a backup archive.
	/// </summary>
	public sealed class Restore
	{
		/// <summary>
		/// Set the first time Run executes, so the license log entry is written only once per
		/// process.
		/// </summary>
		private static bool logged;

		/// <summary>
		/// Rewrites archived assembly paths in place so they point into this machine's install or
		/// user data folders. Only the first matching rule applies to each entry, because each rule
		/// ends with continue. Entries that match no rule are left unchanged.
		/// </summary>
		private static void AdjustReferencesToInstallation(string[] references)
		{
			for (int i = 0; i < references.Length; i++)
			{
				// Core assemblies are mapped to the install directory. The user-side vendor
				// assembly is mapped to the user data directory instead.
				if (references[i].IndexOf("bin\\VeltaLia.Core.dll") >= 0)
				{
					references[i]	= Core.InstallDir	+ "bin\\VeltaLia.Core.dll";
					continue;
				}
				
				if (references[i].IndexOf("bin\\WilsonORMapper.dll") >= 0)
				{
					references[i]	= Core.InstallDir	+ "bin\\WilsonORMapper.dll";
					continue;
				}
				
				if (references[i].IndexOf("bin\\Custom\\VeltaLia.Vendor.dll") >= 0)
				{
					references[i]	= Core.UserDataDir	+ "bin\\Custom\\VeltaLia.Vendor.dll";
					continue;
				}
				
				// Any other custom assembly keeps only its part after "bin\Custom\". For example,
				// a path containing the product name followed later by "bin\Custom\Extra.dll"
				// becomes UserDataDir + "bin\Custom\Extra.dll".
				string sub0 = "bin\\Custom\\";
				int index0 = references[i].IndexOf(sub0);
				int index1 = references[i].IndexOf(Globals.ProductName);
				// The product name must occur at or before the "bin\Custom\" position.
				// Custom-folder paths that do not sit under a product-named folder are not
				// rewritten.
				if (index0 >= 0 && index1 >= 0 && index0 >= index1)
				{
					references[i]	= Core.UserDataDir	+ sub0 + references[i].Substring(index0 + sub0.Length);
					continue;
				}
			}
		}
		
		/// <summary>
		/// Tells whether path resolves to a location under baseDir, comparing case-insensitively
		/// after both are made absolute.
		/// </summary>
		private static bool IsInsideDirectory(string baseDir, string path)
		{
			// Appending exactly one backslash keeps a sibling such as "C:\tmp\ab2" from counting
			// as inside "C:\tmp\ab".
			string root = Path.GetFullPath(baseDir).TrimEnd('\\') + "\\";
			return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Replaces the assemblies in the user's Custom folder with those from the unpacked backup
		/// and reloads them into Globals.Assemblies. Run calls it with isFirstAttempt true, and
		/// only when that call throws, again with false. The retry loads the freshly compiled
		/// assembly (assemblyToLoad) in place of the archived Custom dll.
		/// </summary>
		private static void CopyAndInstallAssemblies(string tmpDir, bool isFirstAttempt, string assemblyToLoad)
		{
			// Existing dlls are moved into Tmp under random, extension-less names. This frees the
			// Custom folder so the archived dlls can be copied in under their own names.
			foreach (string customFile in Directory.GetFiles(Core.UserDataDir + "bin\\Custom", "*.dll"))
				File.Move(customFile, Core.UserDataDir + "bin\\Custom\\Tmp\\" + Guid.NewGuid().ToString("N"));

			string vendorDLL = string.Empty;
			string ninjaScriptDLL = string.Empty;
			ArrayList userAssemblies = new ArrayList();
				
			// Each archived file goes through here. Every dll gets its own uniquely named copy in
			// Tmp, and that copy is the one loaded, so each load uses a file name never used
			// before.
			foreach (string file in Directory.GetFiles(tmpDir + "\\bin\\Custom\\"))
			{
				bool copyToCustomFolder = true;
				
				if (Path.GetExtension(file) == ".dll")
				{
					string assemblyFileName = Core.UserDataDir + "bin\\Custom\\Tmp\\" + Guid.NewGuid().ToString("N") + ".dll";
					File.Copy(file, assemblyFileName, true);
				
					if (Path.GetFileName(file) == "VeltaLia.Custom.dll" && isFirstAttempt)
						ninjaScriptDLL = assemblyFileName;
					else if (Path.GetFileName(file) == "VeltaLia.Custom.dll" && !isFirstAttempt)
					{
						// On the retry, the temp copy is overwritten with the compiled assembly.
						// The archived dll goes straight into Custom, and the general copy below
						// is skipped for it.
						File.Copy(assemblyToLoad, assemblyFileName, true);
						ninjaScriptDLL = assemblyFileName;
						File.Copy(file, Core.UserDataDir + "\\bin\\Custom\\VeltaLia.Custom.dll");
						copyToCustomFolder = false;
					}
					else if (Path.GetFileName(file) == "VeltaLia.Vendor.dll")
						vendorDLL = assemblyFileName;
					else
						userAssemblies.Add(assemblyFileName);
				}
				
				// Non-dll files are copied only when absent, so existing local ones are kept. Dlls
				// are normally absent here because they were moved away above.
				if (!File.Exists(Core.UserDataDir + "\\bin\\Custom\\" + Path.GetFileName(file)))
					if (copyToCustomFolder)
						File.Copy(file, Core.UserDataDir + "\\bin\\Custom\\" + Path.GetFileName(file));
			}
						
			// Clearing the table means Run has to re-add the core assembly afterwards.
			Globals.Assemblies.Clear();
			Globals.Assemblies["VeltaLia.Custom"] = Assembly.LoadFrom(ninjaScriptDLL);
			// GetTypes forces every type to load, so a broken assembly throws inside this method.
			// That exception triggers Run's second attempt.
			Globals.Assemblies["VeltaLia.Custom"].GetTypes();
			Globals.Assemblies["VeltaLia.Vendor"] = Assembly.LoadFrom(vendorDLL);
			Globals.Assemblies["VeltaLia.Vendor"].GetTypes();
			
			// User assemblies are keyed by their random temp file name, not by their archived
			// name. Files that are not .NET images are skipped silently, and any other failure is
			// logged and the loop goes on.
			foreach(string userAssembly in userAssemblies)
			{
				try
				{
					Globals.Assemblies[Path.GetFileNameWithoutExtension(userAssembly)] = Assembly.LoadFrom(userAssembly);
					Globals.Assemblies[Path.GetFileNameWithoutExtension(userAssembly)].GetTypes();
				}
				catch (BadImageFormatException)
				{ }
				catch (Exception ex)
				{
					LogEventArgs.ProcessEventArgs(new LogEventArgs(Globals.ProductName + " failed to load vendor assembly '" + userAssembly + "' after backup recovery: " + ex.Message, LogLevel.Error, LogCategory.Default));
				}
			}
		}

		/// <summary>
		/// Runs the restore procedure on a given archive file.
		/// </summary>
		/// <param name="archiveName">The name of the backup file.</param>
		public static void Run(string archiveName)
		{
			// The lock makes sure only one caller writes the license log entry.
			lock (typeof(Restore))
			{
				if (!logged)
				{
					License.Log("Restore");
					logged	= true;
				}
			}
	
			string	completedText			= string.Empty;
			bool	performedRestore		= false;
			// This snapshot is restored on every path that does not finish with a successful
			// script compile.
			string[] originalReferences		= (string[]) Compiler.References.Clone();
			// A new GUID folder name per run keeps the extracted files apart from earlier runs.
			// Any file or folder already at that path is removed first.
			string	tempDir					= Core.UserDataDir + "tmp\\" + Guid.NewGuid().ToString("N");
				
			try
			{
				if (File.Exists(tempDir))
					File.Delete(tempDir);
			
				if (Directory.Exists(tempDir))
					Directory.Delete(tempDir, true);
			
				Directory.CreateDirectory(tempDir);
			
				// The ZipFile instance is used only for its entry count. Extraction streams
				// through ZipInputStream below.
				ZipFile zipfile = new ZipFile(archiveName);
			
				// The progress bar has one step per 100 entries, rounded up. With 250 entries it
				// gets 3 steps: one before the loop and one at entries 100 and 200.
				Gui.Globals.Progress.Initialize((int) Math.Ceiling(zipfile.Count / 100.0), true, null);
				Gui.Globals.Progress.Message = "Unpacking " + Globals.ProductName + " archive...";
				Gui.Globals.Progress.PerformStep();
				Application.DoEvents();
				if (Gui.Globals.Progress.Aborted)
					goto abortRestoreProcess;
				
				int i = 0;
				using (ZipInputStream s = new ZipInputStream(File.OpenRead(archiveName)))
				{
					ZipEntry theEntry = null;

					while ((theEntry = s.GetNextEntry()) != null)
					{
						// The counter is incremented before the test, so a step fires on every
						// 100th entry and the counter resets to 0.
						if (++i >= 100)
						{
							i = 0;
							Gui.Globals.Progress.PerformStep();
							Application.DoEvents();
							if (Gui.Globals.Progress.Aborted)
								goto abortRestoreProcess;
						}
			
						string directoryName = Path.GetDirectoryName(theEntry.Name);
						string fileName = Path.GetFileName(theEntry.Name);

						// Entries whose directory resolves outside the temp folder, for example
						// through "..", are skipped entirely.
						if (!IsInsideDirectory(tempDir, tempDir + (directoryName.Length > 0 ? "\\" + directoryName + "\\" : "\\")))
							continue;
				
						if (directoryName.Length > 0)
							Directory.CreateDirectory(tempDir + "\\" + directoryName);
				
						// Directory entries have an empty file name; they only create their
						// folder. File data is copied in 8 KB chunks until Read returns 0.
						if (fileName != string.Empty)
						{
							using (FileStream streamWriter = File.Create(tempDir + (directoryName.Length > 0 ? "\\" + directoryName + "\\" : "\\") + fileName))
							{
								byte[] data = new byte[8192];
								while (true)
								{
									int size = s.Read(data, 0, data.Length);
									if (size <= 0)
										break;
							
									streamWriter.Write(data, 0, size);
								}
							}
						}
					}
				}
				
				Gui.Globals.Progress.Terminate();
			
				XmlDocument backupInfo = new XmlDocument();
				try
				{
					// A missing or malformed Info.xml means the archive is not a backup. The goto
					// skips the outer catch and leaves performedRestore false.
					backupInfo.Load(tempDir + "\\" + "Info.xml");
				}
				catch
				{
					MessageBox.Show(Globals.ProductName + " is unable to restore the selected file since it is not a valid backup archive.", "Restore Backup Archive Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					goto abortRestoreProcess;
				}

				int counter = 0;
				if (Directory.Exists(tempDir + "\\db\\data"))
					counter += Directory.GetDirectories(tempDir + "\\db\\data").Length;
				
				if (Directory.Exists(tempDir + "\\db\\day"))
					counter += Directory.GetDirectories(tempDir + "\\db\\day").Length;

				if (Directory.Exists(tempDir + "\\db\\minute"))
					counter += Directory.GetDirectories(tempDir + "\\db\\minute").Length;

				if (Directory.Exists(tempDir + "\\db\\tick"))
					counter += Directory.GetDirectories(tempDir + "\\db\\tick").Length;
				
				// The new progress range counts every archived chart and replay directory plus
				// fixed steps for the single-file stages.
				Gui.Globals.Progress.Initialize(3 + counter, true, null);
			
				// To provide backward compatibility with the older backup archive files,
				// version info entries are optional.
				int backupMajVersion = 0;
				int backupMinVersion = 0;
				int curMajVersion = 0;
				int curMinVersion = 0;
				try
				{
					// Only the first two parts of each version string are compared. Without a
					// Version element both stay 0, no check runs, and older archives still
					// restore.
					string[] curVersions = typeof(Connection).Assembly.GetName().Version.ToString().Split('.');
					curMajVersion	= Convert.ToInt32(curVersions[0]);
					curMinVersion	= Convert.ToInt32(curVersions[1]);

					XmlElement versionElement = backupInfo[Globals.ProductName]["Backup"]["Version"];
					if (versionElement != null)
					{
						string[] backupVersions = versionElement.InnerText.Split('.');
						backupMajVersion	= Convert.ToInt32(backupVersions[0]);
						backupMinVersion	= Convert.ToInt32(backupVersions[1]);

						// A backup is rejected when it is newer than the running version. For
						// example, backup 8.1 against current 8.0 fails because the majors match
						// and 1 > 0. Majors below 7 are always rejected.
						if ((backupMajVersion > curMajVersion) || ((backupMajVersion == curMajVersion) && (backupMinVersion > curMinVersion)))
						{
							MessageBox.Show("Restore failed. The Backup Archive you wish to restore was generated with a newer version of VeltaLia and is not compatible with the version installed on your PC.", "Restore Backup Archive Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							goto abortRestoreProcess;
						}

						if (backupMajVersion < 7)
						{
							MessageBox.Show("Restore failed. The Backup Archive you wish to restore was generated with an older version of VeltaLia and is not compatible with the version installed on your PC.", "Restore Backup Archive Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
							goto abortRestoreProcess;
						}
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Exception Restore.Run(): Could not extract version info: " + ex.Message);
					goto abortRestoreProcess;
				}
				
				// ChartData is optional in Info.xml. The later flags are read without a null
				// check, so a missing one throws and ends in the outer catch.
				if (backupInfo[Globals.ProductName]["Backup"]["ChartData"] != null && Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["ChartData"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring chart data...";
				
					foreach (string timeFrame in new string[] { "day", "minute", "tick" })
					{
						if (Directory.Exists(tempDir + "\\db\\" + timeFrame))
						{
							foreach (string sourceDirectory in Directory.GetDirectories(tempDir + "\\db\\" + timeFrame))
							{
								Gui.Globals.Progress.PerformStep();
								Application.DoEvents();
								if (Gui.Globals.Progress.Aborted)
									goto abortRestoreProcess;
							
								string targetDirectory = Core.DbDir + timeFrame + "\\" + Path.GetFileName(sourceDirectory);
			
								// The same lock is taken per directory and per file copy rather
								// than once for the whole loop, so other holders of it can run
								// between copies.
								lock (DataServer.syncBarsBytesFiles)
								{
									if (!Directory.Exists(targetDirectory))
										Directory.CreateDirectory(targetDirectory);
								}
								
								foreach (string file in Directory.GetFiles(sourceDirectory))
									lock (DataServer.syncBarsBytesFiles)
									{
										File.Copy(file, targetDirectory + "\\" + Path.GetFileName(file), true);
									}
							}
						}
					}
					completedText += "- Chart data\r\n";
				}
			
				// The restored Config.xml replaces the current one. The cached config and connect
				// options are dropped, and UI.xml, when present, also resets the UI cache and hot
				// keys.
				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["ConfigFile"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring main configuration files...";
					Application.DoEvents();
			
					lock (Globals.ConfigFile)
						File.Copy(tempDir + "\\Config.xml", Core.UserDataDir + "\\Config.xml", true);
					Core.ConfigFile				= null;
					Globals.ConnectOptions		= null;

					if (File.Exists(tempDir + "\\UI.xml"))
					{
						File.Copy(tempDir + "\\UI.xml", Core.UserDataDir + "\\UI.xml", true);
						Gui.Globals.UIFile		= null;
						HotKeyManager.Reset();
					}
					
					Globals.MigrateConfigFile();			
			
					// The in-memory reference list, adjusted to this installation, is written into
					// the restored configuration's Options/References and saved.
					AdjustReferencesToInstallation(Compiler.References);
					new ConfigSerializer(new string[] { "Options", "References" }, Compiler.References).Serialize();
					lock (Globals.ConfigFile)
						Core.ConfigFile.Save(Core.UserDataDir + "Config.xml");
					completedText += "- Main configuration files\r\n";
				}
			
				Gui.Globals.Progress.PerformStep();
				if (Gui.Globals.Progress.Aborted)
					goto abortRestoreProcess;

				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["Database"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring database...";
					Application.DoEvents();

					// A .sdf database is preferred. A .mdb one is copied and then migrated, and
					// the database globals are reset in both cases.
					if (File.Exists(tempDir + "\\db\\VeltaLia.sdf"))
					{
						lock (Db.Globals.Engine)
							File.Copy(tempDir + "\\db\\VeltaLia.sdf", Core.DbDir + "VeltaLia.sdf", true);
					}
					else if (File.Exists(tempDir + "\\db\\VeltaLia.mdb"))
					{
						File.Copy(tempDir + "\\db\\VeltaLia.mdb", Core.DbDir + "VeltaLia.mdb", true);
						Globals.MigrateDatabaseEngineToNT7();
					}
					
					Db.Globals.Reset();
		
					completedText += "- Database\r\n";
				}

				Gui.Globals.Progress.PerformStep();
				if (Gui.Globals.Progress.Aborted)
					goto abortRestoreProcess;

				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["LogsTraces"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring log and trace files...";
					Application.DoEvents();
			
					// The log and trace writers are closed so their files can be overwritten. They
					// are reopened at the cleanup label after the restore.
					if (LogEventArgs.logWriter != null)
						LogEventArgs.logWriter.Close();		
					LogEventArgs.logWriter = null;
			
					if (TraceListener.traceListener.traceWriter != null)
						TraceListener.traceListener.traceWriter.Close();
					TraceListener.traceListener.traceWriter = null;

					foreach (string sourceFile in Directory.GetFiles(tempDir + "\\log"))
					{
						// Every log file is copied except Install.xml when a local one already
						// exists.
						if ((!(Path.GetFileName(sourceFile) == "Install.xml") || !File.Exists(Core.UserDataDir + "log\\" + Path.GetFileName(sourceFile))))
							File.Copy(sourceFile, Core.UserDataDir + "log\\" + Path.GetFileName(sourceFile), true);
					}
			
					foreach (string sourceFile in Directory.GetFiles(tempDir + "\\trace"))
						File.Copy(sourceFile, Core.UserDataDir + "trace\\" + Path.GetFileName(sourceFile), true);
			
					completedText += "- Log and trace files\r\n";
				}
		
				// The flag is recorded as restored even when the archive has no db\data folder.
				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["MarketReplayFiles"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring replay files...";
			
					if (Directory.Exists(tempDir + "\\db\\data"))
					{
						foreach (string sourceDirectory in Directory.GetDirectories(tempDir + "\\db\\data"))
						{
							Gui.Globals.Progress.PerformStep();
							Application.DoEvents();
							if (Gui.Globals.Progress.Aborted)
								goto abortReplayFiles;
						
							string targetDirectory = Core.DbDir + "data\\" + Path.GetFileName(sourceDirectory);
						
							if (!Directory.Exists(targetDirectory))
								Directory.CreateDirectory(targetDirectory);
						
							foreach (string file in Directory.GetFiles(sourceDirectory))
							{
								File.Copy(file, targetDirectory + "\\" + Path.GetFileName(file), true);
							}
						}
				
						// The two labels route an abort inside the loop to the shared cleanup.
						// Normal completion jumps past them.
						goto nextRestoreEntry;
						abortReplayFiles : 
						goto abortRestoreProcess;
					}
			
					nextRestoreEntry : 
					completedText += "- Market replay data\r\n";
				}

				Gui.Globals.Progress.PerformStep();
				if (Gui.Globals.Progress.Aborted)
					goto abortRestoreProcess;
				
				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["NinjaScript"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring NinjasScript files...";
					Application.DoEvents();
					
					string[] backupReferences = null;
					Deserializer ds;
					try
					{
						// The archived reference list comes from Info.xml. If it cannot be read,
						// the script stage aborts the whole restore.
						ds = new Deserializer(backupInfo, new string[] { "References" }, typeof(string[]));
						backupReferences = (string[]) ds.Deserialize();
					}
					catch
					{
						MessageBox.Show(Globals.ProductName + " is unable to restore the selected file since it contains corrupt NinjaScript files.", "Restore Backup Archive Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
						goto abortRestoreProcess;
					}

					AdjustReferencesToInstallation(backupReferences);
					// A clone is stored because the loop below edits Compiler.References in place,
					// while backupReferences must stay intact for the final compile.
					Compiler.References = (string[]) backupReferences.Clone();

					// A fresh Import tree receives archived "@" files only when no local file of
					// that name exists, so local ones win during the test compile.
					if (Directory.Exists(Core.UserDataDir + "bin\\Custom\\Tmp\\Import"))
						Directory.Delete(Core.UserDataDir + "bin\\Custom\\Tmp\\Import", true);
					
					Directory.CreateDirectory(Core.UserDataDir + "bin\\Custom\\Tmp\\Import");
					foreach (string subNameSpace in new string[] { "Indicator", "MarketAnalyzer", "Strategy", "Type" })
					{
						Directory.CreateDirectory(Core.UserDataDir + "\\bin\\Custom\\Tmp\\Import\\" + subNameSpace);
						
						if (Directory.Exists(tempDir + "\\bin\\Custom\\" + subNameSpace))
						{
							foreach (string file in Directory.GetFiles(tempDir + "\\bin\\Custom\\" + subNameSpace))
							{
								if (Path.GetFileName(file).StartsWith("@"))
									if (!File.Exists(Core.UserDataDir + "\\bin\\Custom\\" + subNameSpace + "\\" + Path.GetFileName(file)))
										File.Copy(file, Core.UserDataDir + "\\bin\\Custom\\Tmp\\Import\\" + subNameSpace + "\\" + Path.GetFileName(file), true);
							}
						}
					}

					// References are pointed at Import copies wherever one exists, so the test
					// compile uses the archived assemblies.
					for (int index = 0; index < Compiler.References.Length; index++)
					{
						string importReference = Compiler.References[index].Replace(Core.UserDataDir + "bin\\Custom", Core.UserDataDir + "bin\\Custom\\Tmp\\Import");
						if (File.Exists(importReference))
							Compiler.References[index] = importReference;
					}

					// This test compile runs before anything in Custom is overwritten. Errors here
					// abandon the script stage and leave the installation untouched.
					CompilerResults results = Compiler.Compile(true, false, null);
					Directory.Delete(Core.UserDataDir + "\\bin\\Custom\\Tmp\\Import", true);
					
					if (results.Errors.Count == 0)
					{
						try
						{
							// If the first install throws, it is repeated once with the compiled
							// assembly. A second failure reaches the outer catch.
							CopyAndInstallAssemblies(tempDir, true, Compiler.AssemblyToLoad);
						}
						catch
						{
							CopyAndInstallAssemblies(tempDir, false, Compiler.AssemblyToLoad);
						}
						
						// CopyAndInstallAssemblies cleared the table, so the core assembly is
						// added back here.
						Globals.Assemblies.Add(typeof(Connection).Assembly.GetName().Name, typeof(Connection).Assembly);
						
						foreach (string subNameSpace in new string[] { "Indicator", "MarketAnalyzer", "Strategy", "Type" })
						{
							if (Directory.Exists(tempDir + "\\bin\\Custom\\" + subNameSpace))
							{
								foreach (string file in Directory.GetFiles(tempDir + "\\bin\\Custom\\" + subNameSpace))
								{
									// Non-"@" sources overwrite local ones. Indicator sources
									// first get a wrapper generated.
									if (!Path.GetFileName(file).StartsWith("@"))
									{
										if (subNameSpace == "Indicator")
											Globals.GenerateNSWrapper(file);
										
										File.Copy(file, Core.UserDataDir + "\\bin\\Custom\\" + subNameSpace + "\\" + Path.GetFileName(file), true);
									}
								}
							}
						}
					
						// The unmodified archived list becomes the active one and is saved. The
						// second compile only warns on errors; the scripts still count as
						// restored.
						Compiler.References = backupReferences;
						new ConfigSerializer(new string[] { "Options", "References" }, Compiler.References).Serialize();
						completedText += "- NinjaScript files\r\n";
						
						results = Compiler.Compile(false, false, null);
						if (results.Errors.Count > 0)
						{
							MessageBox.Show("Your NinjaScript files have been restored.\r\n" +
								"However, there are programming errors in the restored files that need to be resolved. " +
								"Open any NinjaScript file and compile (press F5 in the NinjaScript Editor) " +
								"to generate a list of errors.", "NinjaScript Files", MessageBoxButtons.OK, MessageBoxIcon.Hand );
							LogEventArgs.ProcessEventArgs(new LogEventArgs("Your NinjaScript files have been restored. However, there are programming errors in the restored files that need to be resolved. " + "Open any NinjaScript file and compile (press F5 in the NinjaScript Editor) " + "to generate a list of errors.", LogLevel.Warning));
							completedText += "- WARNING: NinjaScript files have programming errors and require editing\r\n";
						}
					}
					else
					{
						// Errors are traced and the original references restored, so the
						// installation keeps its current scripts.
						foreach (CompilerError err in results.Errors)
							System.Diagnostics.Trace.WriteLine(err.FileName + " " + err.ErrorNumber + " " + err.ErrorText);

						Compiler.References = originalReferences;
						MessageBox.Show("NinjaScript files can't be restored, since they would corrupt your installation.", "NinjaScript Files", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						LogEventArgs.ProcessEventArgs(new LogEventArgs("NinjaScript files can't be restored, since they would corrupt your installation.", LogLevel.Warning));
						completedText += "- WARNING: NinjaScript files NOT restored\r\n";
					}
				}

				Gui.Globals.Progress.PerformStep();
				if (Gui.Globals.Progress.Aborted)
					goto abortRestoreProcess;

				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["Templates"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring templates...";
					Application.DoEvents();
			
					string[] templateTypes = new string[] { "Chart", "ChartObject", "ChartSeries", "GlobalChartObject", "Indicator", "MarketAnalyzer", "Strategy", "StrategyWizardAction", "StrategyWizardCondition" };
				
					foreach (string templateType in templateTypes)
					{
						if (Directory.Exists(tempDir + "\\templates\\" + templateType))
						{
							foreach (string file in Directory.GetFiles(tempDir + "\\templates\\" + templateType))
								File.Copy(file, Core.UserDataDir + "\\templates\\" + templateType + "\\" + Path.GetFileName(file), true);
						}
					}

					XmlTextReader reader = null;
				
					// Every local market analyzer template is migrated, not just the restored
					// ones: old column and condition names are replaced and Instrument columns get
					// data type "string".
					string[] fileNames = Directory.GetFiles(Core.UserDataDir + "\\templates\\MarketAnalyzer");
					foreach (string fileName in fileNames)
					{
						try
						{
							reader = new XmlTextReader(fileName);
						
							// Load the XmlDocument with the XmlTextReader.
							XmlDocument gridTemplateDoc = new XmlDocument();
							gridTemplateDoc.Load(reader);
							// The reader is closed before Save, so the file is no longer held open
							// when it is rewritten. Any failure leaves that file as it was.
							reader.Close();
							reader = null;
							
							// Adjust serialized references
							if (gridTemplateDoc[Globals.ProductName]["Columns"] != null)
							{
								gridTemplateDoc[Globals.ProductName]["Columns"].InnerXml = gridTemplateDoc[Globals.ProductName]["Columns"].InnerXml.Replace("ColorConditions", "CellConditions");
								gridTemplateDoc[Globals.ProductName]["Columns"].InnerXml = gridTemplateDoc[Globals.ProductName]["Columns"].InnerXml.Replace("ColorCondition", "CellCondition");
								gridTemplateDoc[Globals.ProductName]["Columns"].InnerXml = gridTemplateDoc[Globals.ProductName]["Columns"].InnerXml.Replace("InstrumentColumn", "Instrument");
	
								foreach (XmlNode column in gridTemplateDoc[Globals.ProductName]["Columns"].ChildNodes)
								{
									if (column["Column"]["Instrument"] != null)
										(column["Column"]["Instrument"]["DataTypeSerializable"]).InnerText = "string";
								}
							}
							
							gridTemplateDoc.Save(fileName);
						}
						catch
						{
							if (reader != null)
								reader.Close();
						}
					}
					
					completedText += "- Templates\r\n";
				}

				Gui.Globals.Progress.PerformStep();
				if (Gui.Globals.Progress.Aborted)
					goto abortRestoreProcess;
				
				if (Convert.ToBoolean(backupInfo[Globals.ProductName]["Backup"]["Workspaces"].InnerText))
				{
					Gui.Globals.Progress.Message = "Restoring workspaces...";
					Application.DoEvents();
			
					if (Directory.Exists(tempDir + "\\workspaces"))
					{
						foreach (string sourceFile in Directory.GetFiles(tempDir + "\\workspaces"))
							File.Copy(sourceFile, Core.UserDataDir + "\\workspaces\\" + Path.GetFileName(sourceFile), true);
					}

					Globals.MigrateDefaultWorkspace();
					
					// Each workspace XML except _Workspaces.xml loses its Grids element and gets
					// its market analyzer columns migrated. Unreadable files are skipped.
					string[] fileNames = Directory.GetFileSystemEntries(Core.UserDataDir + "workspaces");
					foreach (string fileName in fileNames)
					{
						XmlTextReader reader = null;
						try
						{
							if (Path.GetFileName(fileName) == "_Workspaces.xml")
								goto nextFileName;
							
							if (Path.GetExtension(fileName).ToLower() != ".xml")
								goto nextFileName;
					
							reader = new XmlTextReader(fileName);
								
							// Load the XmlDocument with the XmlTextReader.
							XmlDocument workspaceDoc = new XmlDocument();
							workspaceDoc.Load(reader);
							reader.Close();
							reader = null;
								
							// Adjust serialized references	
							if (workspaceDoc[Globals.ProductName]["Grids"] != null)
								workspaceDoc[Globals.ProductName].RemoveChild(workspaceDoc[Globals.ProductName]["Grids"]);
							
							Globals.MigrateXmlMAColumns(workspaceDoc);
							
							workspaceDoc.Save(fileName);
						}
						catch
						{
							if (reader != null)
								reader.Close();
						}
							
						nextFileName : ;
					}					
					
					completedText += "- Workspaces\r\n";
				}

				// Reached only when every enabled stage finished without an abort or exception.
				performedRestore = true;
			}
			catch (Exception ex)
			{
				// After the message the code falls through to the cleanup label, so termination
				// and cleanup run there too.
				Gui.Globals.Progress.Terminate();
				
				Compiler.References = originalReferences;
				MessageBox.Show(Globals.ProductName + " was unable to restore the selected backup archive file: " + ex.Message, "Restore Backup Archive Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}

			// Shared cleanup for every path: reopen the log and trace writers if closed, appending
			// to the current day's file, then delete the temp folder and ignore failures.
			abortRestoreProcess: 
			
			Gui.Globals.Progress.Terminate();

			if (LogEventArgs.logWriter == null)
				LogEventArgs.logWriter = new System.IO.StreamWriter(Core.UserDataDir + "log\\log." + DateTime.Now.ToString("yyyyMMdd") + ".txt", true);
			
			if (TraceListener.traceListener.traceWriter == null)
				TraceListener.traceListener.traceWriter = new System.IO.StreamWriter(Core.UserDataDir + "trace\\trace." + DateTime.Now.ToString("yyyyMMdd") + ".txt", true);
				
			try
			{
				Directory.Delete(tempDir, true);
			}
			catch { }
			
			// On success the restored component list is shown. Otherwise the reference snapshot
			// replaces any partial change.
			if (performedRestore)
			{
				LogEventArgs.ProcessEventArgs(new LogEventArgs(Globals.ProductName + " sucessfully restored the backup archive file '" + archiveName + "'."));
				MessageBox.Show(Globals.ProductName + " successfully restored the following components from the backup archive file :\r\n\r\n" + completedText, "Restore Backup Archive", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
				Compiler.References = originalReferences;
		}
	}
}

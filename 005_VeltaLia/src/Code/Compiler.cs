#region Using declarations
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.IO;
using System.Reflection;
using Microsoft.CSharp;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Code
{
	/// <summary>
	/// Compiles the user's scripts (the .cs files below bin\Custom of the user data folder:
	/// Indicator, MarketAnalyzer, Strategy, Type) with the framework's C# CodeDom provider into
	/// the custom assembly, and loads it as Globals.Assemblies["VeltaLia.Custom"].
	/// </summary>
	public static class Compiler
	{
		#region Variables
		private static string	assemblyToLoad	= string.Empty;
		private static int		debugMode		= -1;		// -1 unknown, 0 false, 1 true
		private static string[]	references		= null;
		public static readonly string[] SubFolders	= new string[] { "Indicator", "MarketAnalyzer", "Strategy", "Type" };
		#endregion

		#region Properties
		/// <summary>
		/// The file the last successful compile wrote.
		/// </summary>
		public static string AssemblyToLoad
		{
			get { return assemblyToLoad; }
		}

		private static string CustomDir
		{
			get { return Core.UserDataDir + "bin\\Custom\\"; }
		}

		/// <summary>
		/// Compile with debug information (Config.xml Options/DebugMode).
		/// </summary>
		public static bool DebugMode
		{
			get
			{
				if (debugMode == -1)
					try { debugMode = (bool) new ConfigDeserializer(new string[] { "Options", "DebugMode" }, typeof(bool)).Deserialize() ? 1 : 0; }
					catch { debugMode = 0; }
				return debugMode == 1;
			}
			set { debugMode = value ? 1 : 0; }
		}

		/// <summary>
		/// The assemblies the scripts reference (Config.xml Options/References); by default the
		/// framework's, the core's and the mapper's that the core's types implement.
		/// </summary>
		public static string[] References
		{
			get
			{
				if (references == null)
					try { references = (string[]) new ConfigDeserializer(new string[] { "Options", "References" }, typeof(string[])).Deserialize(); }
					catch
					{
						references = new string[] { "System.dll", "System.Data.dll", "System.Drawing.dll", "System.Windows.Forms.dll", "System.Xml.dll", typeof(Compiler).Assembly.Location, typeof(Wilson.ORMapper.IObjectHelper).Assembly.Location };
					}
				return references;
			}
			set { references = value; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Compiles the scripts: those of bin\Custom, or with import those restored to
		/// bin\Custom\Tmp\Import; with export only the given files (into VeltaLia.Vendor.dll).
		/// A successful compile of bin\Custom is loaded and announced through
		/// Gui.Globals.CustomAssemblyCompiled.
		/// </summary>
		public static CompilerResults Compile(bool import, bool export, ArrayList exportFiles)
		{
			string		sourceDir	= import ? CustomDir + "Tmp\\Import\\" : CustomDir;
			ArrayList	files		= new ArrayList();
			if (export && exportFiles != null)
				files.AddRange(exportFiles);
			else
				// Named with the system's separator: the compiler's errors carry these names, which
				// the editor splits into script folder and name.
				foreach (string subFolder in SubFolders)
					if (Directory.Exists(sourceDir + subFolder))
						files.AddRange(Directory.GetFiles((sourceDir + subFolder).Replace('\\', Path.DirectorySeparatorChar), "*.cs"));

			Directory.CreateDirectory(CustomDir + "Tmp");
			CompilerParameters parameters		= new CompilerParameters();
			parameters.GenerateExecutable		= false;
			parameters.GenerateInMemory			= false;
			parameters.IncludeDebugInformation	= DebugMode;
			parameters.OutputAssembly			= export ? CustomDir + "Tmp\\VeltaLia.Vendor.dll" : CustomDir + "Tmp\\" + Guid.NewGuid().ToString("N") + ".dll";
			parameters.CompilerOptions			= DebugMode ? "/debug:full" : "/optimize";
			foreach (string reference in References)
				parameters.ReferencedAssemblies.Add(reference);

			CompilerResults results;
			using (CSharpCodeProvider provider = new CSharpCodeProvider())
				results = provider.CompileAssemblyFromFile(parameters, (string[]) files.ToArray(typeof(string)));

			if (results.Errors.HasErrors)
				return results;

			assemblyToLoad = parameters.OutputAssembly;
			if (!import && !export)
			{
				if (File.Exists(CustomDir + "VeltaLia.Custom.dll"))
					File.Delete(CustomDir + "VeltaLia.Custom.dll");
				File.Copy(assemblyToLoad, CustomDir + "VeltaLia.Custom.dll");
				Globals.Assemblies["VeltaLia.Custom"] = Assembly.LoadFrom(assemblyToLoad);
				Gui.Globals.OnCustomAssemblyCompiled();
			}
			return results;
		}

		/// <summary>
		/// A loaded assembly by name: the program's own ones, then those the scripts reference.
		/// With a count above zero, the name is also tried without its last dotted part.
		/// </summary>
		public static Assembly ReferencedAssemblyFind(string assemblyName, int count)
		{
			if (Globals.Assemblies[assemblyName] != null)
				return Globals.Assemblies[assemblyName];
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				if (assembly.GetName().Name == assemblyName)
					return assembly;
			foreach (string reference in References)
				if (Path.GetFileNameWithoutExtension(reference) == assemblyName && File.Exists(reference))
					return Assembly.LoadFrom(reference);
			if (count > 0 && assemblyName.LastIndexOf('.') > 0)
				return ReferencedAssemblyFind(assemblyName.Substring(0, assemblyName.LastIndexOf('.')), count - 1);
			return null;
		}
		#endregion
	}
}

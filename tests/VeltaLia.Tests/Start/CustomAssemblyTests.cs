using System;
using System.IO;
using System.Reflection;
using VeltaLia.Strategy;
using VeltaLia.Tests.Strategy;
using Xunit;

namespace VeltaLia.Tests.Start
{
	public class CustomAssemblyTests
	{
		/// <summary>
		/// A strategy compiled into bin/Custom/VeltaLia.Custom.dll is listed among the strategies
		/// by the next start's assemblies (a fresh Cbi.Globals.Assemblies), with no compile.
		/// </summary>
		[Fact]
		public void StrategyCompiledInOneStartIsListedInTheNext()
		{
			StrategyTests.Compile("P17Listed", "namespace VeltaLia.Strategy { public class P17Listed : Strategy { protected override void OnBarUpdate() {} } }");
			string compiled = Code.Compiler.AssemblyToLoad;
			DateTime written = File.GetLastWriteTimeUtc(TestEnvironment.UserDataDir + "bin/Custom/VeltaLia.Custom.dll");

			FieldInfo assemblies = typeof(global::VeltaLia.Cbi.Globals).GetField("assemblies", BindingFlags.Static | BindingFlags.NonPublic);
			object started = assemblies.GetValue(null);
			try
			{
				assemblies.SetValue(null, null);
				Type[] strategies = global::VeltaLia.Cbi.Globals.Assemblies.GetTypes(typeof(StrategyBase));
				Assert.Contains("VeltaLia.Strategy.P17Listed", Array.ConvertAll(strategies, t => t.FullName));
				Assert.NotNull(global::VeltaLia.Cbi.Globals.Assemblies["VeltaLia.Custom"]);
				Assert.Equal(compiled, Code.Compiler.AssemblyToLoad);
				Assert.Equal(written, File.GetLastWriteTimeUtc(TestEnvironment.UserDataDir + "bin/Custom/VeltaLia.Custom.dll"));
			}
			finally
			{
				assemblies.SetValue(null, started);
			}
		}
	}
}

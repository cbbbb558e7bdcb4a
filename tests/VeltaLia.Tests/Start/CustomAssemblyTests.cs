using System;
using System.IO;
using System.Reflection;
using VeltaLia.Gui.Chart;
using VeltaLia.Indicator;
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

		/// <summary>
		/// An indicator and a strategy made from the custom assembly keep their own property's value
		/// in a copy (a chart's period change, its Indicators dialog) made after a compile; the
		/// Indicators dialog lists the indicator once.
		/// </summary>
		[Fact]
		public void CloneAfterACompileKeepsTheScriptsOwnProperty()
		{
			string script = "namespace VeltaLia.Indicator { public class H86Avg : Indicator { private int period = 3; public int Period { get { return period; } set { period = value; } } } }"
				+ " namespace VeltaLia.Strategy { public class H86Strategy : Strategy { private int period = 3; public int Period { get { return period; } set { period = value; } } protected override void OnBarUpdate() {} } }";
			StrategyBase strategy = StrategyTests.Compile("H86Strategy", script);
			IndicatorBase indicator = (IndicatorBase) Activator.CreateInstance(global::VeltaLia.Cbi.Globals.Assemblies["VeltaLia.Custom"].GetType("VeltaLia.Indicator.H86Avg"));
			try
			{
				foreach (object made in new object[] { indicator, strategy })
					made.GetType().GetProperty("Period").SetValue(made, 5, null);
				StrategyTests.Compile("H86Strategy", script);
				foreach (object copy in new object[] { indicator.Clone(), strategy.Clone() })
					Assert.Equal(5, copy.GetType().GetProperty("Period").GetValue(copy, null));
				Type[] listed = (Type[]) typeof(ChartIndicators).GetMethod("GetTypes", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { typeof(IndicatorBase) });
				Assert.Single(listed, t => t.FullName == "VeltaLia.Indicator.H86Avg");
			}
			finally
			{
				File.Delete(TestEnvironment.UserDataDir + "bin/Custom/Strategy/H86Strategy.cs");
			}
		}

		/// <summary>
		/// An indicator's and a strategy's property of an enum that the script declares keeps its
		/// value in a copy made after a compile (the copy's enum is the new assembly's type).
		/// </summary>
		[Fact]
		public void CloneAfterACompileKeepsTheScriptsOwnEnum()
		{
			string script = "namespace VeltaLia.Indicator { public enum H95Pick { Close, High, Low } public class H95Avg : Indicator { private H95Pick mode; public H95Pick Mode { get { return mode; } set { mode = value; } } } }"
				+ " namespace VeltaLia.Strategy { public class H95Strategy : Strategy { private VeltaLia.Indicator.H95Pick source; public VeltaLia.Indicator.H95Pick Source { get { return source; } set { source = value; } } protected override void OnBarUpdate() {} } }";
			StrategyBase strategy = StrategyTests.Compile("H95Strategy", script);
			IndicatorBase indicator = (IndicatorBase) Activator.CreateInstance(global::VeltaLia.Cbi.Globals.Assemblies["VeltaLia.Custom"].GetType("VeltaLia.Indicator.H95Avg"));
			try
			{
				PropertyInfo mode = indicator.GetType().GetProperty("Mode"), source = strategy.GetType().GetProperty("Source");
				mode.SetValue(indicator, Enum.Parse(mode.PropertyType, "High"), null);
				source.SetValue(strategy, Enum.Parse(source.PropertyType, "High"), null);
				StrategyTests.Compile("H95Strategy", script);
				object indicatorCopy = indicator.Clone(), strategyCopy = strategy.Clone();
				Assert.Equal("High", indicatorCopy.GetType().GetProperty("Mode").GetValue(indicatorCopy, null).ToString());
				Assert.Equal("High", strategyCopy.GetType().GetProperty("Source").GetValue(strategyCopy, null).ToString());
			}
			finally
			{
				File.Delete(TestEnvironment.UserDataDir + "bin/Custom/Strategy/H95Strategy.cs");
			}
		}

		/// <summary>
		/// The wrapper generated for an indicator whose parameter is of an enum its script declares
		/// compiles with a strategy calling it (the Strategy part sees the Indicator namespace's types).
		/// </summary>
		[Fact]
		public void WrapperOfAnIndicatorWithItsOwnEnumParameterCompiles()
		{
			string custom = TestEnvironment.UserDataDir + "bin/Custom/";
			Directory.CreateDirectory(custom + "Indicator");
			File.WriteAllText(custom + "Indicator/H100Pick.cs", "using System.ComponentModel; namespace VeltaLia.Indicator { public enum H100Mode { Close, High, Low }"
				+ " public class H100Pick : Indicator { private H100Mode mode; [Category(\"Parameters\")] public H100Mode Mode { get { return mode; } set { mode = value; } } } }");
			try
			{
				Cbi.Globals.GenerateNSWrapper(custom + "Indicator/H100Pick.cs");
				StrategyTests.Compile("H100Strategy", "using VeltaLia.Indicator; namespace VeltaLia.Strategy { public class H100Strategy : Strategy { protected override void OnBarUpdate() { Print(H100Pick(H100Mode.High).Mode.ToString()); } } }");
			}
			finally
			{
				File.Delete(custom + "Strategy/H100Strategy.cs");
				File.Delete(custom + "Indicator/H100Pick.cs");
			}
		}
	}
}

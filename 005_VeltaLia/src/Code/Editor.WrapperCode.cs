#region Using declarations
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
#endregion

namespace VeltaLia.Code
{
	public partial class Editor
	{
		private const string WrapperRegionStart	= "#region NinjaScript generated code. Neither change nor remove.";
		private const string WrapperRegionEnd	= "#endregion";

		/// <summary>
		/// Regenerates the wrapper region of indicator scripts: for each indicator class
		/// (a class deriving from Indicator in namespace VeltaLia.Indicator) and its properties in the
		/// "Parameters" category, methods named after the class on the Indicator and Strategy base
		/// classes of the scripts create the indicator on an input with those parameters, reusing an
		/// instance made before with the same ones. The region of the first code is replaced by the
		/// wrappers of all the codes given; the first code is returned.
		/// </summary>
		/// <param name="codes">Script sources, the first being the one to return</param>
		/// <param name="removeOnly">Only drop the existing region</param>
		internal static string GenerateWrapperCode(ArrayList codes, bool removeOnly)
		{
			string code = RemoveWrapperRegion((string) codes[0]);
			if (removeOnly)
				return code;

			StringBuilder indicatorPart	= new StringBuilder();
			StringBuilder strategyPart	= new StringBuilder();
			foreach (string source in codes)
				foreach (Match classMatch in Regex.Matches(RemoveWrapperRegion(source), @"public\s+(?:partial\s+)?class\s+(\w+)\s*:\s*(?:VeltaLia\.Indicator\.)?Indicator\b"))
				{
					string		name		= classMatch.Groups[1].Value;
					ArrayList	types		= new ArrayList();
					ArrayList	names		= new ArrayList();
					string		classBody	= ClassBody(source, classMatch.Index);
					foreach (Match property in Regex.Matches(classBody, @"\[\s*(?:[\w.]*\.)?(?:GridCategory|Category)\s*\(\s*""Parameters""\s*\)\s*\][^{;]*?public\s+([\w.<>\[\]]+)\s+(\w+)\s*\{", RegexOptions.Singleline))
					{
						types.Add(property.Groups[1].Value);
						names.Add(property.Groups[2].Value);
					}
					AppendWrapper(indicatorPart, name, name, types, names);
					AppendWrapper(strategyPart, "VeltaLia.Indicator." + name, name, types, names);
				}

			StringBuilder region = new StringBuilder();
			region.Append(WrapperRegionStart + "\r\n");
			region.Append("// This namespace holds all indicators and is required. Do not change it.\r\n");
			region.Append("namespace VeltaLia.Indicator\r\n{\r\n\tpublic partial class Indicator : IndicatorBase\r\n\t{\r\n");
			region.Append(indicatorPart.ToString());
			region.Append("\t}\r\n}\r\n\r\n");
			region.Append("// This namespace holds all strategies and is required. Do not change it.\r\n");
			region.Append("namespace VeltaLia.Strategy\r\n{\r\n\tusing VeltaLia.Indicator;\r\n\r\n\tpublic partial class Strategy : StrategyBase\r\n\t{\r\n");
			region.Append(strategyPart.ToString());
			region.Append("\t}\r\n}\r\n");
			region.Append(WrapperRegionEnd + "\r\n");

			return code.TrimEnd() + "\r\n\r\n" + region.ToString();
		}

		private static void AppendWrapper(StringBuilder sb, string typeName, string name, ArrayList types, ArrayList names)
		{
			string declaration	= string.Empty;
			string arguments	= string.Empty;
			string compare		= string.Empty;
			string assign		= string.Empty;
			for (int i = 0; i < names.Count; i++)
			{
				string parameter = char.ToLower(((string) names[i])[0]) + ((string) names[i]).Substring(1);
				declaration	+= (i > 0 ? ", " : string.Empty) + types[i] + " " + parameter;
				arguments	+= ", " + parameter;
				compare		+= " && object.Equals(cached." + names[i] + ", " + parameter + ")";
				assign		+= "\t\t\tindicator." + names[i] + " = " + parameter + ";\r\n";
			}
			string cache = "cache" + name;

			sb.Append("\t\tprivate System.Collections.ArrayList " + cache + " = new System.Collections.ArrayList();\r\n\r\n");
			sb.Append("\t\t/// <summary>\r\n\t\t/// " + name + " on the default input.\r\n\t\t/// </summary>\r\n");
			sb.Append("\t\tpublic " + typeName + " " + name + "(" + declaration + ")\r\n\t\t{\r\n");
			sb.Append("\t\t\treturn " + name + "(Input" + arguments + ");\r\n\t\t}\r\n\r\n");
			sb.Append("\t\t/// <summary>\r\n\t\t/// " + name + " on the input given.\r\n\t\t/// </summary>\r\n");
			sb.Append("\t\tpublic " + typeName + " " + name + "(VeltaLia.Data.IDataSeries input" + (declaration.Length > 0 ? ", " + declaration : string.Empty) + ")\r\n\t\t{\r\n");
			sb.Append("\t\t\tforeach (" + typeName + " cached in " + cache + ")\r\n");
			sb.Append("\t\t\t\tif (VeltaLia.Strategy.StrategyBase.EqualsInput(cached.Input, input)" + compare + ")\r\n");
			sb.Append("\t\t\t\t\treturn cached;\r\n\r\n");
			sb.Append("\t\t\t" + typeName + " indicator = new " + typeName + "();\r\n");
			sb.Append("\t\t\tindicator.BarsArray = BarsArray;\r\n");
			sb.Append("\t\t\tindicator.Input = input;\r\n");
			sb.Append("\t\t\tindicator.CalculateOnBarClose = CalculateOnBarClose;\r\n");
			sb.Append(assign);
			sb.Append("\t\t\tindicator.SetUp();\r\n");
			sb.Append("\t\t\t" + cache + ".Add(indicator);\r\n");
			sb.Append("\t\t\treturn indicator;\r\n\t\t}\r\n\r\n");
		}

		/// <summary>
		/// The text of the class whose declaration starts at index, up to its closing brace.
		/// </summary>
		private static string ClassBody(string source, int index)
		{
			int start = source.IndexOf('{', index);
			if (start < 0)
				return string.Empty;
			int depth = 0;
			for (int i = start; i < source.Length; i++)
			{
				if (source[i] == '{')
					depth++;
				else if (source[i] == '}' && --depth == 0)
					return source.Substring(start, i - start + 1);
			}
			return source.Substring(start);
		}

		private static string RemoveWrapperRegion(string code)
		{
			int start = code.IndexOf(WrapperRegionStart);
			if (start < 0)
				return code;
			// The region's own #endregion is the last one of the file.
			int end = code.LastIndexOf(WrapperRegionEnd);
			if (end < start)
				return code.Substring(0, start).TrimEnd() + "\r\n";
			return (code.Substring(0, start) + code.Substring(end + WrapperRegionEnd.Length)).TrimEnd() + "\r\n";
		}
	}
}

/*
 * Holds static switches that inject test faults into enablement requests and loads them from a
 * text file. ReloadValues first makes sure the file exists, writing a template with every switch
 * commented out. It then clears all switches and sets to true each one named by an uncommented
 * line. The switches are process-wide static state, so every reader sees the result of the latest
 * reload, and TurnOff can also be called alone to clear them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QUAREVIA.Trader.Core.Logger;
using Microsoft.Practices.ObjectBuilder2;

namespace QUAREVIA.Trader.Domain.OrderRouting.OrderEnablement
{
	internal static class EnablementsRequestTestingParameters
	{
		#region Additional testing parameters

		/// <summary>
		/// Ignore additional instrument enablements requests
		/// </summary>
		public static bool IgnoreAdditionalInstrumentEnablements { get; set; }

		/// <summary>
		/// Broken additional instrument enablements responses
		/// </summary>
		public static bool BrokenAdditionalInstrumentEnablements { get; set; }

		/// <summary>
		/// Ignore additional orders enablements requests
		/// </summary>
		public static bool IgnoreAdditionalOrderEnablements { get; set; }

		/// <summary>
		/// Broken additional orders enablements responses
		/// </summary>
		public static bool BrokenAdditionalOrderEnablements { get; set; }

		/// <summary>
		/// Response come delayed for all additional enablements requests
		/// </summary>
		public static bool DelayedOrderEnablements { get; set; }

		/// <summary>
		/// Ignore additional allowed instrument enablements request for only after start initial requests
		/// </summary>
		public static bool IgnoreInitialAllowedInstrumentEnablements { get; set; }

		/// <summary>
		/// Ignore additional order placement enablements request for only after start initial requests
		/// </summary>
		public static bool IgnoreInitialOrderPlacementEnablements { get; set; }

		/// <summary>
		/// Ignore additional market data enablements request for only after start initial requests
		/// </summary>
		public static bool IgnoreInitialMarketDataEnablements { get; set; }

		/// <summary>
		/// Broken enablements response for only after start initial requests
		/// </summary>
		public static bool BrokenInitialAllowedInstrumentEnablements { get; set; }

		/// <summary>
		/// Broken enablements response for only after start initial requests
		/// </summary>
		public static bool BrokenInitialOrderPlacementEnablements { get; set; }

		/// <summary>
		/// Broken enablements response for only after start initial requests
		/// </summary>
		public static bool BrokenInitialMarketDataEnablements { get; set; }

		/// <summary>
		/// Ignore additional interface enablement
		/// </summary>
		public static bool IgnoreAdditionalInterfaceEnablements { get; set; }

		#endregion

		#region Testing parameters loading

		/// <summary>
		/// Holds the sorted, comma-joined list of active lines from the last reload; comparing
		/// against it means the warning is logged only on reloads where the set changed.
		/// </summary>
		private static string _cachedParams = string.Empty;

		/// <summary>
		/// This is a relative name, so the file is looked up in the process's current working
		/// directory.
		/// </summary>
		private const string FILE_NAME = @"enablements.params";
		/// <summary>
		/// The template is written only when the file is missing. Each switch name sits behind a
		/// semicolon, so a fresh file turns nothing on until a line is uncommented.
		/// </summary>
		private static readonly string DEFAULT_CONTENT = @";  Semicolon used as symbol for comment" + Environment.NewLine +
			@";  Uncomment following parameters to enable testing feature." + Environment.NewLine + Environment.NewLine +
			@";IgnoreAdditionalInterfaceEnablements" + Environment.NewLine + Environment.NewLine +
			@";IgnoreAdditionalInstrumentEnablements" + Environment.NewLine +
			@";BrokenAdditionalInstrumentEnablements" + Environment.NewLine + Environment.NewLine +
			@";IgnoreAdditionalOrderEnablements" + Environment.NewLine +
			@";BrokenAdditionalOrderEnablements" + Environment.NewLine + Environment.NewLine +
			@";DelayedOrderEnablements" + Environment.NewLine + Environment.NewLine +
			@";IgnoreInitialAllowedInstrumentEnablements" + Environment.NewLine +
			@";IgnoreInitialOrderPlacementEnablements" + Environment.NewLine +
			@";IgnoreInitialMarketDataEnablements" + Environment.NewLine + Environment.NewLine +
			@";BrokenInitialAllowedInstrumentEnablements" + Environment.NewLine +
			@";BrokenInitialOrderPlacementEnablements" + Environment.NewLine +
			@";BrokenInitialMarketDataEnablements";

	    /// <summary>
	    /// Calls to this method are made only in builds that define the DEBUG symbol; otherwise the
	    /// flags keep whatever values they were given, false by default.
	    /// </summary>
	    [Conditional("DEBUG")]
		public static void ReloadValues()
		{
			createFile();
			// Clearing every flag before parsing makes the file the whole truth, so a line removed
			// or commented out since the last reload turns its flag off.
			TurnOff();
			string content;
			try
			{
				using (var sr = new StreamReader(File.Open(FILE_NAME, FileMode.OpenOrCreate, FileAccess.Read)))
				{
					content = sr.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				// On a read failure the error is logged and the content is treated as having no
				// lines, so all flags stay off after TurnOff.
				content = string.Empty;
                LoggerHome.GetComponent().Error("EnablementsRequestTestingParameters problems with ReloadValues.", ex);
			}
			// Lines are split on the platform newline and blank entries are dropped. Trimming
			// before the semicolon test lets indented comments and padded names still match.
			var contents = content.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
			var lines = contents.Select(s => s.Trim()).Where(line => !line.StartsWith(";")).ToList();
			// Sorting with an invariant comparer makes the joined string independent of line
			// order, so reordering the file alone logs no change; lines B then A and lines A then
			// B both give "A,B".
			lines.Sort(StringComparer.InvariantCulture);
			var paramsSequence = lines.JoinStrings(",");
			if (_cachedParams != paramsSequence)
			{
                LoggerHome.GetComponent().Warn("EnablementsRequestTestingParameters params loaded: " + paramsSequence);
				_cachedParams = paramsSequence;
			}
			foreach (var line in lines)
			{
				// Matching is exact and case-sensitive. Unknown lines are skipped without notice,
				// and a name listed twice simply sets its flag true again.
				switch (line)
				{
					case "IgnoreAdditionalInstrumentEnablements":
						IgnoreAdditionalInstrumentEnablements = true;
						break;
					case "BrokenAdditionalInstrumentEnablements":
						BrokenAdditionalInstrumentEnablements = true;
						break;
					case "IgnoreAdditionalOrderEnablements":
						IgnoreAdditionalOrderEnablements = true;
						break;
					case "BrokenAdditionalOrderEnablements":
						BrokenAdditionalOrderEnablements = true;
						break;
					case "DelayedOrderEnablements":
						DelayedOrderEnablements = true;
						break;
					case "IgnoreInitialAllowedInstrumentEnablements":
						IgnoreInitialAllowedInstrumentEnablements = true;
						break;
					case "IgnoreInitialOrderPlacementEnablements":
						IgnoreInitialOrderPlacementEnablements = true;
						break;
					case "IgnoreInitialMarketDataEnablements":
						IgnoreInitialMarketDataEnablements = true;
						break;
					case "BrokenInitialAllowedInstrumentEnablements":
						BrokenInitialAllowedInstrumentEnablements = true;
						break;
					case "BrokenInitialOrderPlacementEnablements":
						BrokenInitialOrderPlacementEnablements = true;
						break;
					case "BrokenInitialMarketDataEnablements":
						BrokenInitialMarketDataEnablements = true;
						break;
					case "IgnoreAdditionalInterfaceEnablements":
						IgnoreAdditionalInterfaceEnablements = true;
						break;
				}
			}
		}

		/// <summary>
		/// Resets all twelve flags to false; ReloadValues relies on this to clear flags that are no
		/// longer listed.
		/// </summary>
		public static void TurnOff()
		{
			IgnoreAdditionalInstrumentEnablements = false;
			BrokenAdditionalInstrumentEnablements = false;
			IgnoreAdditionalOrderEnablements = false;
			BrokenAdditionalOrderEnablements = false;
			DelayedOrderEnablements = false;
			IgnoreInitialAllowedInstrumentEnablements = false;
			IgnoreInitialOrderPlacementEnablements = false;
			IgnoreInitialMarketDataEnablements = false;
			BrokenInitialAllowedInstrumentEnablements = false;
			BrokenInitialOrderPlacementEnablements = false;
			BrokenInitialMarketDataEnablements = false;
			IgnoreAdditionalInterfaceEnablements = false;
		}

		/// <summary>
		/// Writes the template only when the file does not exist, so edits to an existing file are
		/// never overwritten. I/O failures are logged and not rethrown, and the reload then
		/// continues.
		/// </summary>
		private static void createFile()
		{
			try
			{
				if (File.Exists(FILE_NAME))
				{
					return;
				}
				using (var sw = new StreamWriter(File.Open(FILE_NAME, FileMode.Create, FileAccess.Write)))
				{
					sw.Write(DEFAULT_CONTENT);
				}
			}
			catch (Exception ex)
			{
                LoggerHome.GetComponent().Error("EnablementsRequestTestingParameters problems with CreateFile.", ex);
			}
		}

	    #endregion
	}
}

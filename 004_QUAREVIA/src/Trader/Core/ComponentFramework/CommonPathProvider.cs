using System;
using System.IO;
using QUAREVIA.Trader.Brand;

namespace QUAREVIA.Trader.Core.ComponentFramework
{
	/// <summary>
	/// Provides settings and log file folder paths.
	/// </summary>
	internal sealed class CommonPathProvider : IPathProvider
	{
		private readonly String _logFilesFolder;
		private readonly String _settingsFolder;

		/// <summary>
		/// Initializes a new instance of the <see cref="CommonPathProvider"/> class.
		/// </summary>
		/// <param name="logFilesFolderTemplate">File path to which log files should be written.</param>
		/// <param name="settingsFolderTemplate">File path to which settings files should be written.</param>
		public CommonPathProvider(String logFilesFolderTemplate, String settingsFolderTemplate)
		{
			// A brand template wins over both constructor arguments, and log files and settings
			// then share one folder.
			if (!String.IsNullOrEmpty(BrandInfo.SettingsAndLogsFolderTemplate))
			{
				_logFilesFolder = PathConverter.Convert(BrandInfo.SettingsAndLogsFolderTemplate);
				_settingsFolder = PathConverter.Convert(BrandInfo.SettingsAndLogsFolderTemplate);
			}
			else
			{
				// An empty template falls back to the default. The default is not passed through
				// PathConverter.
				_logFilesFolder = String.IsNullOrEmpty(logFilesFolderTemplate)
					? getDefaultLogFilesFolderTemplate()
					: PathConverter.Convert(logFilesFolderTemplate);

				_settingsFolder = String.IsNullOrEmpty(settingsFolderTemplate)
					? getDefaultSettingsFolderTemplate()
					: PathConverter.Convert(settingsFolderTemplate);
			}
		}

		/// <summary>
		/// Full path to settings folder path.
		/// </summary>
		public String SettingsFolder
		{
			get { return _settingsFolder; }
		}

		/// <summary>
		/// Full path to log files folder path.
		/// </summary>
		public String LogFilesFolder
		{
			get { return _logFilesFolder; }
		}

		/// <summary>
		/// Returns default log file folder template.
		/// </summary>
		/// <returns></returns>
		private static String getDefaultLogFilesFolderTemplate()
		{
			// Logs default to a "log" subfolder, e.g.
			// CommonApplicationData\Manufacturer\ApplicationName\log.
			return Path.Combine(getDefaultSettingsFolderTemplate(), "log");
		}

		/// <summary>
		/// Returns default settings folder template.
		/// </summary>
		/// <returns></returns>
		private static String getDefaultSettingsFolderTemplate()
		{
			// The folder is machine-wide common application data, split by BrandInfo manufacturer
			// and application name.
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine(BrandInfo.Manufacturer, BrandInfo.ApplicationName));
		}
	}
}

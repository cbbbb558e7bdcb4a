namespace VeltaLia.Cbi
{
	/// <summary>
	/// This is different from traceLevel.
	/// Traceing is used to diagnose application errors.
	/// Logging is to be used for audit information.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Alert is 0 and sits below Information when values are compared.
		/// </summary>
		Alert,
		Information,
		Warning,
		Error
	}
}

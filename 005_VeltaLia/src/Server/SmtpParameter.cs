/*
 * Immutable name and value pair taken from an SMTP command's argument text. The constructor
 * overwrites both empty-string defaults, and callers read them only through the get-only
 * properties.
 */
namespace VeltaLia.Server
{
	/// <summary>
	/// Contains the SMTP parameter information
	/// </summary>
	internal class SmtpParameter
	{
        public SmtpParameter(string paramName, string paramValue)
		{
			this.paramName	= paramName;
			this.paramValue	= paramValue;
		}

        #region Properties
        public string ParamName
		{
			get { return paramName; }
		}
        public string ParamValue
		{
			get { return paramValue; }
		}
        #endregion

        #region PrivateVars
        private string paramName	= "";
		private string paramValue	= "";
        #endregion
	}
}

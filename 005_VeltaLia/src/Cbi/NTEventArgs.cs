#region Using declarations
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Cbi
{
	/// <summary>
	/// Defines the arguments that NT generates to handline events outside of NT
	/// </summary>
	public abstract class NTEventArgs : EventArgs
	{
		private ErrorCode		errorCode;
		private string			nativeError;
		private object			sender;

		/// <summary>
		/// Object's class
		/// </summary>
		public abstract ClassId ClassId { get; }

		public ErrorCode Error
		{
			get { return errorCode; }
			set { errorCode = value; }
		}
		
		public string NativeError
		{
			get { return nativeError; }
			// Native error text is cut to its first 200 characters, so a 350-character message
			// keeps only 200. A null value throws here.
			set { nativeError = value.Length > 200 ? value.Substring(0, 200) : value; }
		}

		/// <summary>
		/// Method called by the connection thread to process the event
		/// </summary>
		protected internal virtual void Process()
		{}

		public object Sender
		{
			get { return sender; }
			set { sender = value; }
		}
		
		
		/// <summary>
		/// Normal event
		/// </summary>
		protected NTEventArgs(object sender)
		{
			// A normal event starts with no error and an empty native text, so readers never see a
			// null NativeError.
			this.errorCode		= ErrorCode.NoError;
			this.nativeError	= "";
			this.sender			= sender;
		}


		/// <summary>
		/// Error event
		/// </summary>
		protected NTEventArgs(object sender, ErrorCode errorCode, string nativeError)
		{
			this.errorCode		= errorCode;
			// Assigning through the property applies the 200-character cap, which setting the
			// field directly would skip.
			NativeError			= nativeError;			// using property sets log size limit
			this.sender			= sender;
		}
	}
}

/*
 * Holds one compile error: message, file, line, column, whether it is a syntax error, and an
 * editor span indicator.
 */
using ActiproSoftware.SyntaxEditor;

namespace VeltaLia.Code
{	
	/// <summary>
	/// Defines an compile error object.
	/// </summary>
	internal class CodeError
	{
		public int Column;
		public string File;
		public int Line;
		public string Message;
		/// <summary>
		/// The constructor does not set this, so it is null until assigned.
		/// </summary>
		public SpanIndicator SpanIndicator;
		public bool Syntax;

		public CodeError(string message, string file, int line, int column, bool syntax)
		{
			Column	= column;
			File	= file;
			Line	= line;
			Message = message;
			Syntax	= syntax;
		}
	}
}

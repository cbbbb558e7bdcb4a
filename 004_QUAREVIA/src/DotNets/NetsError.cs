/*
 * Value type that pairs a NetsErrorCode with a 32-bit subcode. Two errors are equal only when both
 * parts match. Its text comes from native code through NETS_GetErrorText.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace QUAREVIA.DotNets
{
	[SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes", Justification="DotNets bug")]
	public struct NetsError : IEquatable<NetsError>
	{
		readonly NetsErrorCode _code;
		readonly UInt32 _subCode;

		public NetsErrorCode Code
		{
			get { return _code; }
		}

		public UInt32 SubCode
		{
			get { return _subCode; }
		}

		/// <summary>
		/// When no subcode is given, the subcode is NetsDisconnectCode.Normal converted to uint.
		/// </summary>
		public NetsError(NetsErrorCode code) : this(code, NetsDisconnectCode.Normal) { }

		public NetsError(NetsErrorCode code, NetsDisconnectCode subCode) :
			this(code, (uint)subCode)
		{
		}

		internal NetsError(NetsErrorCode code, UInt32 subCode)
		{
			_code = code;
			_subCode = subCode;
		}

		#region IEquatable<NetsError> Members

		public bool Equals(NetsError other)
		{
			return Code == other.Code && SubCode == other.SubCode;
		}

		#endregion
		
		public override bool Equals(Object obj)
		{
			if(!(obj is NetsError))
			    return false;

			return Equals((NetsError )obj);
		}

		public override int GetHashCode()
		{
			// XOR of both field hashes, so equal errors always hash alike because Equals compares
			// the same two fields.
			return Code.GetHashCode() ^ SubCode.GetHashCode();
		}

		public static bool operator==(NetsError lhs, NetsError rhs)
		{
			return lhs.Equals(rhs);
		}

		public static bool operator !=(NetsError lhs, NetsError rhs)
		{
			return !(lhs == rhs);
		}

		public override String ToString()
		{
			return Native.UnsafeNativeMethods.NETS_GetErrorText(Code, SubCode);
		}
	}
}

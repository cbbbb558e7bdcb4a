using System;
using QUAREVIA.Trader.Core.ComponentFramework;

namespace QUAREVIA.Trader.DataAccess.SessionManager
{
	/// <summary>
	/// Represents trading interface enablements flags.
	/// </summary>
	public enum TCAEnablements
	{
		/// <summary>
		/// Values are single bits (0x1, 0x2), so both DOM limits can be set at once; the enum has
		/// no [Flags] attribute, so ToString on a combined value such as 3 prints the number rather
		/// than the names.
		/// </summary>
		None				= 0,
		Limit3Dom			= 0x1,
		Limit10Dom			= 0x2
	}

	/// <summary>
	/// Independent presentation of RTD enablements. 
	/// </summary>
	public enum RTDEnablements
	{
		/// <summary>
		/// RTD is either on or off; None = 0 is also what an uninitialized field holds, so a
		/// manager read before Initialize reports RTD as disabled.
		/// </summary>
		None		= 0,
		RtdEnabled	= 1
	}
}

namespace QUAREVIA.Trader.DataAccess.SessionManager.FeatureEnablement
{
	/// <summary>
	/// This component provides trader feature enablements
	/// </summary>
	[ComponentName("FeatureEnablementsManager")]
	public interface IFeatureEnablementsManager
	{
		/// <summary>
		///Indicates if the simple mode is enabled. 
		/// </summary>
		bool IsSimpleModeEnabled { get; }

		/// <summary>
		///Indicates if the SMART functionality is enabled.  . 
		/// </summary>
		bool IsSMARTEnabled { get; }

		/// <summary>
		///Indicates if the order canceling associated functionality is enabled.  . 
		/// </summary>
		bool IsOCOEnabled { get; }

		/// <summary>
		/// TCA enablements associated value
		/// </summary>
		TCAEnablements TCAEnablements { get; }

		/// <summary>
		/// RTD Enablements value
		/// </summary>
		RTDEnablements RtdEnablements { get; }

		/// <summary>
		/// News Enablements.
		/// </summary>
		string NewsEnablements { get; }

		/// <summary>
		/// Initializes this FeatureEnablementsManager
		/// </summary>
		/// <param name="processInitializeFinished">What should be called after
		/// initialization has been successfully completed. It takes exception argument if
		/// something has been occurred when we tried to initialize an object</param>
		void Initialize(Action<Exception> processInitializeFinished);
	}
}

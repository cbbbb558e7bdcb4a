using System;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;

namespace QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager
{
	/// <summary>
	/// Handles gateway password change and one-time password requests.
	/// </summary>
	[ComponentName("GatewayAuthentificationManager")]
	public interface IGatewayAuthentificationManager
	{
		/// <summary>
		/// Requests a password change from the registered provider.
		/// </summary>
		void RequestPasswordChange(IPasswordChangeCallback passwordChangeCallback);

		/// <summary>
		/// Requests a one-time password from the registered provider.
		/// </summary>
		void RequestOneTimePassword(Action<string> callback);

		/// <summary>
		/// Registers the password change provider.
		/// </summary>
		void RegisterProvider(IPasswordChangeProvider passwordChangeProvider);

		/// <summary>
		/// Registers the one-time password provider.
		/// </summary>
		void RegisterProvider(IOneTimePasswordProvider oneTimePasswordProvider);
	}

	/// <summary>
	/// Provides one-time passwords.
	/// </summary>
	public interface IOneTimePasswordProvider
	{
		/// <summary>
		/// Requests a one-time password.
		/// </summary>
		void RequestPassword(Action<string> oneTimePasswordCallback);
	}

	/// <summary>
	/// Callback used to perform or discard a password change.
	/// </summary>
	public interface IPasswordChangeCallback
	{
		/// <summary>
		/// Changes the password.
		/// </summary>
		void ChangePassword(string oldPassword, string newPassword, Action<GatewayResponseMessage> callback);

		/// <summary>
		/// Discards the password change.
		/// </summary>
		void Discard();
	}

	/// <summary>
	/// Provides password changes.
	/// </summary>
	public interface IPasswordChangeProvider
	{
		/// <summary>
		/// Requests a password change.
		/// </summary>
		void RequestPasswordChange(IPasswordChangeCallback callback);
	}
}

/*
 * Handles the Next button of the connection-options wizard by checking the page being left and
 * copying its controls into the shared options object. On the general page it rejects an empty or
 * duplicate name, picks a per-provider jump step, stores the common settings and returns early. On
 * each provider page it checks the required fields in order. It then casts options to that
 * provider's type, assigns the control values and rebuilds the parameters summary text. Provider
 * pages rely on options.Provider set earlier on the general page. Every page except the welcome
 * page then gets a step worked out from the page count and the current page index.
 */
#region Using declarations
using System;
using System.Collections;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using Infragistics.Win.UltraWinEditors;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win.UltraWinTree;
using VeltaLia.Cbi;
using UtilityLibrary;
using UtilityLibrary.Wizards;
#endregion

namespace VeltaLia.Gui
{
	public partial class ConnectionOptionWizard : Form
	{
		#region Event handlers

		/// <summary>
		/// Reads e.CurrentPage and writes e.Step. A zero step, together with focus on the offending
		/// control and an immediate return, is how every validation failure in this handler stops
		/// the move. Returning this way also leaves options and parameters untouched for that
		/// click.
		/// </summary>
		private void wzdConnectOptions_Next(object sender, WizardForm.EventNextArgs e)
		{
			// Only the general page sets a provider-specific step, because its branch returns
			// before the shared step calculation at the end of the handler.
			if (e.CurrentPage == pgeGeneral)
			{
				// The name must not be empty. The duplicate-name check that follows is skipped
				// when Change is true, so a connection being edited keeps its own name without
				// colliding with its stored copy.
				if (txtName.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a connection name.", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtName.Focus();
					return;
				}
				else if (!Change && VeltaLia.Cbi.Globals.ConnectOptions.FindByName(txtName.Text) != null)
				{
					MessageBox.Show(this, "You already have a connection by this name", "Invalid Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtName.Focus();
					return;
				}

				// Maps the selected provider text to a step value. Providers with the same value,
				// for example Provider4, Provider5, Provider14 and Provider19 (all 11), move by
				// the same amount from this page. A provider missing from the switch leaves e.Step
				// at whatever value it already had.
				switch (Globals.Brand2Provider(cboProvider.Text))
				{
					case Provider.InteractiveBrokers:
						e.Step = 12;
						break;
					case Provider.MBTrading:
						e.Step = 14;
						break;
					case Provider.Patsystems:
						e.Step = 16;
						break;
					case Provider.TrackData:
						e.Step = 22;
						break;
					case Provider.Dtn:
						e.Step = 13;
						break;
					case Provider.ESignal:
						e.Step = 5;
						break;
					case Provider.Yahoo:
						e.Step = 24;
						break;
					case Provider.CyberTrader:
						e.Step = 4;
						break;
					case Provider.Photon:
						e.Step = 18;
						break;
					case Provider.TradingTechnologies:
						e.Step = 23;
						break;
					case Provider.Hosted:
						e.Step = 25;
						break;
					case Provider.Gain:
						e.Step = 8;
						break;
					case Provider.FFastFill:
						e.Step = 6;
						break;
					case Provider.RolfeAndNolan:
						e.Step = 19;
						break;
					case Provider.OpenTick:
						e.Step = 15;
						break;
					case Provider.Tda:
						e.Step = 21;
						break;
					case Provider.Provider1:
						e.Step = 17;
						break;
					case Provider.Provider2:
						e.Step = 1;
						break;
					case Provider.Provider3:
						e.Step = 10;
						break;
					case Provider.Provider4:
						e.Step = 11;
						break;
					case Provider.Provider5:
						e.Step = 11;
						break;
					case Provider.Provider6:
						e.Step = 9;
						break;
					case Provider.Provider7:
						e.Step = 13;
						break;
					case Provider.Provider8:
						e.Step = 3;
						break;
					case Provider.Provider10:
						e.Step = 7;
						break;
					case Provider.Provider11:
						e.Step = 25;
						break;
					case Provider.Provider12:
						e.Step = 3;
						break;
					case Provider.Provider13:
						e.Step = 2;
						break;
					case Provider.Provider14:
						e.Step = 11;
						break;
					case Provider.Provider16:
						e.Step = 20;
						break;
					case Provider.Provider18:
						e.Step = 3;
						break;
					case Provider.Provider19:
						e.Step = 11;
						break;
					case Provider.Provider21:
						e.Step = 7;
						break;
				}
				
				// The "<None>" placeholder in the backup combo is stored as an empty string. Any
				// other text is stored as it is.
				options.Backup		= (cboBackupDatafeed.Text == "<None>") ? "" : cboBackupDatafeed.Text;
				options.ConnectOnStartup = cbxConnectOnStartup.Checked;
				// The data-connection flag is true only when the VeltaLia historical-data option
				// is checked and its group box is visible. A checked but hidden option counts as
				// false.
				options.DataConnection = btnHistoricalDataVeltaLia.Checked && grpHistoricalData.Visible;
				// The switch above reads cboProvider.Text, but this line uses SelectedItem. Both
				// go through Brand2Provider, and the hosted and IQFeed pages later branch on the
				// value stored here.
				options.Provider = Globals.Brand2Provider((string)cboProvider.SelectedItem);
				options.Name = txtName.Text;
				
				// This if/else chain is ordered, and only the first matching type is assigned. An
				// options object implementing more than one of these types gets only the first
				// branch. Unlike the provider pages later on, this does not check
				// grpHistoricalData.Visible. The provider pages overwrite the value for FXCM, IB,
				// MBT, TELTABEX and TDA with the visibility-aware form.
				if (options is GainOptions)
					(options as GainOptions).UseHistoricalDataServers = btnHistoricalDataNative.Checked;
				else if (options is IFxcmOptions)
					(options as IFxcmOptions).UseHistoricalDataServers = btnHistoricalDataNative.Checked;
				else if (options is IBOptions)
					(options as IBOptions).UseHistoricalDataServers = btnHistoricalDataNative.Checked;
				else if (options is MbtOptions)
					(options as MbtOptions).UseHistoricalDataServers = btnHistoricalDataNative.Checked;
				else if (options is TeltabexOptions)
					(options as TeltabexOptions).UseHistoricalDataServers = btnHistoricalDataNative.Checked;
				else if (options is TdaOptions)
					(options as TdaOptions).UseHistoricalDataServers = btnHistoricalDataNative.Checked;
				// Returning here keeps the provider step chosen above. Falling through would let
				// the final Pages.Count - Index assignment overwrite it.
				return;
			}
			/// <Barchart.Com Options>
			else if (e.CurrentPage == pgeBarChart)
			{
				// User name is checked before password, so only the first empty field is reported
				// on each click.
				if (txtBarChartUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtBarChartUserName.Focus();
					return;
				}

				if (txtBarChartPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtBarChartPassword.Focus();
					return;
				}

                // The untrimmed user name must begin with the two characters NT, compared
                // case-sensitively. The length check keeps Substring from throwing on a
                // one-character name. For example "NT123" is accepted, while "nt123" and " NT123"
                // (leading space) go to the rejection message.
                if (txtBarChartUserName.Text.Length >= 2 && txtBarChartUserName.Text.Substring(0, 2) == "NT")
                {
				    BarChartOptions bco		= (options as BarChartOptions);
				    bco.Password			= txtBarChartPassword.Text.Trim();
				    bco.User				= txtBarChartUserName.Text.Trim();
				    // The summary gets only the user line. The password is stored but left out of
				    // the summary, as in every branch of this handler.
				    parameters				= "- User = '" + bco.User + "'\r\n";
                }
                else
                {
					MessageBox.Show(this, "Your user name is invalid. Please contact sales@vendor.example for further instructions and reference this message.", "User Name");
					e.Step = 0;
					txtBarChartUserName.Focus();
					return;
                }
			}
			/// </Barchart.Com Options>
			else if (e.CurrentPage == pgeClear)
			{
				// Only the password is required here. The user value comes from txtClearAccount
				// without any check, so it may be empty.
				if (txtClearPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtClearPassword.Focus();
					return;
				}

				ClearOptions clo		= (options as ClearOptions);
				clo.Mode				= cbxClearDemoTrading.Checked ? Mode.Demo : Mode.Live;
				clo.Password			= txtClearPassword.Text.Trim();
				clo.User				= txtClearAccount.Text.Trim();
				clo.UseDemoData			= cbxClearDemoData.Checked;
				// This page adds no summary lines, so parameters is reset to empty rather than
				// keeping text from an earlier page.
				parameters = string.Empty;
			}
			/// <quarevia.com>
			else if (e.CurrentPage == pgeQUAREVIA)
			{
				if (txtQUAREVIAUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtQUAREVIAUserName.Focus();
					return;
				}

				if (txtQUAREVIAPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtQUAREVIAPassword.Focus();
					return;
				}

				// UseNativeOcoOrders is the inverse of the local-simulation box. The summary
				// inverts it again, so its "Local OCO simulation" line shows the checkbox state.
				ICQGOptions cqo					= (options as ICQGOptions);
				cqo.IncludeIndexData			= cbxQUAREVIAIncludeIndexData.Checked;
				cqo.Mode						= cbxQUAREVIADemo.Checked ? Mode.Demo : Mode.Live;
				cqo.Password					= txtQUAREVIAPassword.Text.Trim();
				cqo.UseNativeOcoOrders			= !cbxQUAREVIALocalOcoSimulation.Checked;
				cqo.User						= txtQUAREVIAUserName.Text.Trim();
				parameters						= "- User = '" + cqo.User + "'\r\n";

				parameters						+= "- Mode = " + cqo.Mode + "\r\n";
				parameters						+= "- Include index data = " + cqo.IncludeIndexData + "\r\n";
				parameters						+= "- Local OCO simulation = " + !cqo.UseNativeOcoOrders + "\r\n";

			}
			/// </quarevia.com>
			/// <CyberTrader Options>
			else if (e.CurrentPage == pgeCyberTrader)
			{
				// Five fields are required, checked in order: user, password, authorization code,
				// IP address and alternate IP address. The first empty one stops the move.
				if (txtCyberTraderUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtCyberTraderUserName.Focus();
					return;
				}

				if (txtCyberTraderPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtCyberTraderPassword.Focus();
					return;
				}

				if (txtCyberTraderAuthorizationCode.Text.Length == 0)
				{
					MessageBox.Show(this, "You must provide an authorization code", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtCyberTraderAuthorizationCode.Focus();
					return;
				}

				if (txtCyberTraderIpAddress.Text.Length == 0)
				{
					MessageBox.Show(this, "You must provide an IP address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtCyberTraderIpAddress.Focus();
					return;
				}

				if (txtCyberTraderAltIpAddress.Text.Length == 0)
				{
					MessageBox.Show(this, "You must provide an alternate IP address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtCyberTraderAltIpAddress.Focus();
					return;
				}

				// Only user and password are trimmed. The authorization code and both IP addresses
				// are stored exactly as typed.
				CTOptions cto						= (options as CTOptions);
				cto.AuthorizationCode				= txtCyberTraderAuthorizationCode.Text;
				cto.IPAddress						= txtCyberTraderIpAddress.Text;
				cto.IPAddressAlternate				= txtCyberTraderAltIpAddress.Text;
				// Enum.Parse needs the combo text to match a Mode member name exactly. Any other
				// text throws ArgumentException instead of showing a message.
				cto.Mode							= (Mode)Enum.Parse(typeof(Mode), cboCyberTraderServerType.Text);
				cto.Password						= txtCyberTraderPassword.Text.Trim();
				cto.User							= txtCyberTraderUserName.Text.Trim();
				
				parameters							= "- User = '" + cto.User + "'\r\n";
				parameters							+= "- Mode = " + cto.Mode + "\r\n";
				parameters							+= "- AuthorizationCode = '" + cto.AuthorizationCode + "'\r\n";
				parameters							+= "- IPAddress = '" + cto.IPAddress + "'\r\n";
				parameters							+= "- IPAddressAlternate = '" + cto.IPAddressAlternate + "'\r\n";
			}
			/// </CyberTrader Options>
			/// <eSignal Options>
			else if (e.CurrentPage == pgeEsignal)
			{
				// Only the user name is required on this page. The server, proxy and password
				// fields may all be left empty.
				if (txtEsignalUsername.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtEsignalUsername.Focus();
					return;
				}
				ESignalOptions eso						= (options as ESignalOptions);
				eso.DailyServer							= txtEsignalDailyServer.Text;
				eso.EnableDebug							= cbxESignalEnableDebug.Checked;
				eso.InternationalTickServer				= txtEsignalIntTickServer.Text;
				eso.Level2Server						= txtEsignalLevel2Server.Text;
				eso.NewsServer							= txtEsignalNewsServer.Text;
				eso.Password							= txtEsignalPassword.Text.Trim();
				eso.ProxyHost							= txtEsignalProxyHost.Text;
				eso.ProxyPassword						= txtEsignalProxyPassword.Text;
				eso.ProxyPort							= (int)nudEsignalProxyPort.Value;
				eso.ProxyUser							= txtEsignalProxyUser.Text;
				eso.UseStandardApi						= cbxUseStandardApi.Checked;
				eso.TickServer							= txtEsignalTickServer.Text;
				eso.User								= txtEsignalUsername.Text.Trim();
				parameters								= "- User = '" + eso.User + "'\r\n";
				parameters								+= "- Enable tracing = '" + eso.EnableDebug + "'\r\n";
				parameters								+= "- Daily server = '" + eso.DailyServer + "'\r\n";
				parameters								+= "- International tick server = '" + eso.InternationalTickServer + "'\r\n";
				parameters								+= "- Level2 server = '" + eso.Level2Server + "'\r\n";
				parameters								+= "- News server = '" + eso.NewsServer + "'\r\n";
				parameters								+= "- Tick server = '" + eso.TickServer + "'\r\n";
				
				// The proxy summary line is written only when a proxy host is set, in
				// host/port/user form, for example "- Proxy = 'h/8080/u'". The proxy password is
				// never included.
				if (eso.ProxyHost.Length > 0)
					parameters							+= "- Proxy = '" + eso.ProxyHost + "/" + eso.ProxyPort + "/" + eso.ProxyUser + "'\r\n";
			}
			/// </eSignal Options>
			/// <FFastFill Options>
			else if (e.CurrentPage == pgeFFastFill)
			{
				// The orders connection is checked first (sender, target, user, password, host),
				// then the price connection in the same order. The account field is optional.
				if (txtFFOrderSenderID.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a sender ID", "Missing Data");
					e.Step = 0;
					txtFFOrderSenderID.Focus();
					return;
				}
				if (txtFFOrderTargetID.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a target ID", "Missing Data");
					e.Step = 0;
					txtFFOrderTargetID.Focus();
					return;
				}
				if (txtFFOrderUser.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a user name", "Missing Data");
					e.Step = 0;
					txtFFOrderUser.Focus();
					return;
				}
				if (txtFFOrderPassword.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a password", "Missing Data");
					e.Step = 0;
					txtFFOrderPassword.Focus();
					return;
				}
				if (txtFFOrderHost.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a host", "Missing Data");
					e.Step = 0;
					txtFFOrderHost.Focus();
					return;
				}
				
				if (txtFFPriceSenderID.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a sender ID", "Missing Data");
					e.Step = 0;
					txtFFPriceSenderID.Focus();
					return;
				}
				if (txtFFPriceTargetID.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a target ID", "Missing Data");
					e.Step = 0;
					txtFFPriceTargetID.Focus();
					return;
				}
				if (txtFFPriceUser.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a user name", "Missing Data");
					e.Step = 0;
					txtFFPriceUser.Focus();
					return;
				}
				if (txtFFPricePassword.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a password", "Missing Data");
					e.Step = 0;
					txtFFPricePassword.Focus();
					return;
				}
				if (txtFFPriceHost.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a host", "Missing Data");
					e.Step = 0;
					txtFFPriceHost.Focus();
					return;
				}
				
				// None of these values are trimmed, including the user names and passwords, unlike
				// the single-login pages.
				FFastFillOptions ffo			= (options as FFastFillOptions);
				ffo.Account						= txtFFAccount.Text;
				ffo.Mode						= cbxFFMode.Checked ? Mode.Demo : Mode.Live;
				ffo.OrdersHost					= txtFFOrderHost.Text;
				ffo.OrdersPassword				= txtFFOrderPassword.Text;
				ffo.OrdersPort					= (int)nudFFOrderPort.Value;
				ffo.OrdersSenderCompId			= txtFFOrderSenderID.Text;
				ffo.OrdersTargetCompId			= txtFFOrderTargetID.Text;
				ffo.OrdersUsername				= txtFFOrderUser.Text;
				ffo.PricesHost					= txtFFPriceHost.Text;
				ffo.PricesPassword				= txtFFPricePassword.Text;
				ffo.PricesPort					= (int)nudFFPricePort.Value;
				ffo.PricesSenderCompId			= txtFFPriceSenderID.Text;
				ffo.PricesTargetCompId			= txtFFPriceTargetID.Text;
				ffo.PricesUsername				= txtFFPriceUser.Text;

				// Each connection is summarised as user/host/port/sender/target. For example, user
				// u, host h, port 9000, sender S and target T give "- Orders = u/h/9000/S/T".
				parameters						= "- Orders = " + ffo.OrdersUsername + "/"
													+ ffo.OrdersHost + "/"
													+ ffo.OrdersPort + "/"
													+ ffo.OrdersSenderCompId + "/"
													+ ffo.OrdersTargetCompId + "\r\n";

				parameters						+= "- Price feed = " + ffo.PricesUsername + "/"
													+ ffo.PricesHost + "/"
													+ ffo.PricesPort + "/"
													+ ffo.PricesSenderCompId + "/"
													+ ffo.PricesTargetCompId + "\r\n";
													
				parameters						+= "- Account = " + ffo.Account + "\r\n";
				parameters						+= "- Server type = " + ffo.Mode + "\r\n";
			}
			/// </FFastFill Options>
			else if (e.CurrentPage == pgeFxcm)
			{
				// The user and password checks apply only while their text boxes are enabled. A
				// disabled empty field passes and is still assigned below, as an empty string
				// after Trim.
				if (txtFxcmUserName.Enabled && txtFxcmUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtFxcmUserName.Focus();
					return;
				}

				if (txtFxcmPassword.Enabled && txtFxcmPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtFxcmPassword.Focus();
					return;
				}
				
				IFxcmOptions fo						= (options as IFxcmOptions);
				fo.Mode								= cbxFxcmIsDemo.Checked ? Mode.Demo : Mode.Live;
				fo.Password							= txtFxcmPassword.Text.Trim();
				fo.PinCode							= txtFxcmPinCode.Text;
				// This overwrites the value set on the general page with a version that also
				// requires the historical-data group to be visible.
				fo.UseHistoricalDataServers			= btnHistoricalDataNative.Checked && grpHistoricalData.Visible;
				fo.User								= txtFxcmUserName.Text.Trim();
				parameters							= "- User = '" + fo.User + "'\r\n";
				parameters							+= "- PIN Code = '" + fo.PinCode + "'\r\n";
				parameters							+= "- Demo = " + fo.Mode + "\r\n";
			}
			/// Gain options
			else if (e.CurrentPage == pgeGain)
			{
				// Like the FXCM page, user and password are required only when enabled. The brand
				// code is always required.
				if (txtGainUserName.Enabled && txtGainUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtGainUserName.Focus();
					return;
				}
				
				if (txtGainPassword.Enabled && txtGainPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtGainPassword.Focus();
					return;
				}
				
				if (txtGainBrandCode.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a brand code", "Missing Data");
					e.Step = 0;
					txtGainBrandCode.Focus();
					return;
				}

				GainOptions go						= (options as GainOptions);
				go.BrandCode						= txtGainBrandCode.Text;
				go.Password							= txtGainPassword.Text.Trim();
				// Unlike most provider pages, this assignment does not check
				// grpHistoricalData.Visible, so it matches the value the general page already set.
				go.UseHistoricalDataServers			= btnHistoricalDataNative.Checked;
				go.User								= txtGainUserName.Text.Trim();
				// The mode comes from the combo's text through Enum.Parse, so the text must be an
				// exact Mode name.
				go.Mode 							= (Mode)Enum.Parse(typeof(Mode), cbxGainMode.Text);
				go.UseMultipleConnections			= cbxGainUserMultipleConnections.Checked;
				
				parameters							= "- User = '" + go.User + "'\r\n";
				parameters							+= "- Mode = " + go.Mode + "\r\n";
				parameters							+= "- Brand code = '" + go.BrandCode + "'\r\n";
				parameters							+= "- Multiple connections = " + go.UseMultipleConnections + "\r\n";
			}
			/// GFT options
			else if (e.CurrentPage == pgeGft)
			{
				if (txtGftUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtGftUserName.Focus();
					return;
				}
				
				if (txtGftPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtGftPassword.Focus();
					return;
				}
				
				GftOptions go						= (options as GftOptions);
				go.Password							= txtGftPassword.Text.Trim();
				go.User								= txtGftUserName.Text.Trim();

				// The parsed mode is used only to choose between two fixed server URLs. Any value
				// other than Mode.Live selects the demo URL.
				Mode mode							= (Mode)Enum.Parse(typeof(Mode), cbxGftMode.Text);
				go.Url								= mode == Mode.Live ? "iph://api.live.gftforex.com:8080" : "iph://api.demo.gftforex.com:8080";
				
				parameters							= "- User = '" + go.User + "'\r\n";
				// The summary parses the combo text a second time instead of reusing mode. The
				// result is the same because the text has not changed in between.
				parameters							+= "- Mode = " + (Mode)Enum.Parse(typeof(Mode), cbxGftMode.Text) + "\r\n";
			}
			/// Google options
			else if (e.CurrentPage == pgeGoogle)
			{
				// Mode is always set to Live. The summary reads googo.User, which is not assigned
				// on this page, so it shows whatever user the options object already holds.
				GoogleOptions googo					= (options as GoogleOptions);
				googo.Mode							= Mode.Live;
				googo.UpdateMarketDataSeconds		= (int)nudGoogleUpdateMarketDataSeconds.Value;
				parameters							= "- Google account = '" + googo.User + "'\r\n";
				parameters							+= "- Market Data Request Intervals = '" + googo.UpdateMarketDataSeconds + "'\r\n";
			}
			else if (e.CurrentPage == pgeHosted)
			{
				if (txtHostedUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtHostedUserName.Focus();
					return;
				}
				
				if (txtHostedPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtHostedPassword.Focus();
					return;
				}

				// The same page serves several hosted providers. The provider stored on the
				// general page decides how the connection value below is picked.
				IHostedOptions ho					= (options as IHostedOptions);
				ho.Password							= txtHostedPassword.Text.Trim();
				// For Provider19 under a Lorbeza licence the combo is ignored. Otherwise the
				// selected item is cast directly, and a SelectedIndex of -1 would throw on the
				// indexer, so the combo must have a selection.
				ho.RithmicConnection				= (options.Provider == Provider.Provider19 && VeltaLia.Cbi.License.IsLorbezaTrader) ? RithmicConnection.LorbezaTraderPaperTrading : (RithmicConnection)cbxHostedConnection.Items[cbxHostedConnection.SelectedIndex];
				ho.User								= txtHostedUserName.Text.Trim();
				
				HostedOptions hstdo					= new HostedOptions();
				if (options.Provider == Provider.Provider4)
				{
					VisionOptions visionOptions		= new VisionOptions();
				}
                else if (options.Provider == Provider.Provider5)
                {
                    FxcmOptions1 rfOptions			= new FxcmOptions1();
                }
				else if (options.Provider == Provider.Provider14)
				{
					RithmicOptions rOptions			= new RithmicOptions();
				}
                else if (options.Provider == Provider.Provider19)
                {
                    VeltaLiaRithmicOptions nOptions = new VeltaLiaRithmicOptions();
                }

                // The summary shows the user and the chosen connection. Only the interface-typed
                // object ho is written to here.
                parameters							= "- User = '" + ho.User + "'\r\n";
				parameters							+= "- System = '" + ho.RithmicConnection + "'\r\n";
			}
			/// InteractiveBrokers options
			else if (e.CurrentPage == pgeInteractiveBrokers)
			{
				// No field on this page is validated, so empty host, user and password values are
				// all accepted.
				IBOptions ibo							= (options as IBOptions);
				ibo.ClientId							= (int)nudInteractiveBrokersClientID.Value;
				// These two are fixed: the connection always targets a running TWS, and the mode
				// is always Live, whatever the page shows.
				ibo.Connect2RunningTws					= true;
				// The stored flag is the inverse of the run-time pop-up checkbox, and the summary
				// inverts it back. EnablePopupHandling takes its value from the auto-logon
				// checkbox.
				ibo.DontHandleRuntimePopups				= !chkInteractiveBrokersRunTimePopUpHandling.Checked;
				ibo.EnablePopupHandling					= chkInteractiveBrokersAutoLogon.Checked;
				ibo.Host								= txtInteractiveBrokersHost.Text;
				ibo.IgnoreRth							= chkInteractiveBrokersTriggerAfterHours.Checked;
				// SelectedItem is cast straight to IBLogLevel, so the log-level combo must hold
				// IBLogLevel values and have a selection.
				ibo.LogLevel							= (IBLogLevel)cboInteractiveBrokersLogLevel.SelectedItem;
				ibo.Mode								= Mode.Live;
				ibo.Password							= txtInteractiveBrokersPassword.Text.Trim();
				// Convert.ToInt32 on a decimal rounds, while the other numeric fields use a cast,
				// which truncates. For the whole-number values these controls normally hold, both
				// give the same result.
				ibo.Port								= Convert.ToInt32(nudInteractiveBrokersPort.Value);


				ibo.TradeCurrencies						= cbxInteractiveBrokersTradeCurrencies.Checked;
				ibo.User								= txtInteractiveBrokersUserName.Text.Trim();
				// The visibility-aware value here replaces the one set on the general page.
				ibo.UseHistoricalDataServers			= btnHistoricalDataNative.Checked && grpHistoricalData.Visible;
				ibo.UseNativeOcoOrders					= !chkInteractiveBrokersOcaSimulation.Checked;
				ibo.UseSsl								= chkInteractiveBrokersSsl.Checked;
				ibo.UseUserSettings						= chkInteractiveBrokersUserSettings.Checked;
				
				parameters								= "- User = '" + ibo.User + "'\r\n";
				// An empty host is shown as "(localhost)" only in the summary; the stored Host
				// stays empty. For example, an empty host with port 7496 gives "- Host =
				// (localhost)/7496".
				parameters								+= "- Host = " + (ibo.Host.Length == 0 ? "(localhost)" : ibo.Host) + "/" + ibo.Port + "\r\n";
				parameters								+= "- Client ID / Log level = " + ibo.ClientId + "/" + ibo.LogLevel + "\r\n";
				parameters								+= "- Trigger after hours /  Auto logon / Currencies = " + ibo.IgnoreRth + "/" + ibo.EnablePopupHandling + "/" + ibo.TradeCurrencies + "\r\n";
				parameters								+= "- Run-time pop up Handling = " + !ibo.DontHandleRuntimePopups + "\r\n";
				parameters								+= "- Ssl = " + ibo.UseSsl + "\r\n";
				parameters								+= "- Local OCA Simulation = " + !ibo.UseNativeOcoOrders + "\r\n";
				parameters								+= "- Use user settings = " + ibo.UseUserSettings + "\r\n";
				// CheckForMarketData is not assigned on this page. The line reports whatever value
				// the options object already holds.
				parameters								+= "- Require market data for order submission = " + ibo.CheckForMarketData + "\r\n";
			}
			/// <IQFeed options>
			else if (e.CurrentPage == pgeIQFeed)
			{
				if (txtIQFeedLogin.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtIQFeedLogin.Focus();
					return;
				}

				if (txtIQFeedPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtIQFeedPassword.Focus();
					return;
				}

				// Both provider types share the same controls. The provider stored on the general
				// page decides whether options is handled as DtnOptions or as NTFeedOptions.
				if (options.Provider == Provider.Dtn)
				{
					DtnOptions iqo						= (options as DtnOptions);
					iqo.BackadjustContinousContracts	= cbxIQFeedBackadjust.Checked;
					iqo.Password						= txtIQFeedPassword.Text.Trim();
					iqo.User							= txtIQFeedLogin.Text.Trim();
					parameters							= "- User = '" + iqo.User + "'\r\n";
					parameters							+= "- Back adjust continuous contracts  = '" + iqo.BackadjustContinousContracts + "'\r\n";
				}
				else
				{
					NTFeedOptions iqo					= (options as NTFeedOptions);
					iqo.BackadjustContinousContracts	= cbxIQFeedBackadjust.Checked;
					iqo.Password						= txtIQFeedPassword.Text.Trim();
					iqo.User							= txtIQFeedLogin.Text.Trim();
					parameters							= "- User = '" + iqo.User + "'\r\n";
					parameters							+= "- Back adjust continuous contracts  = '" + iqo.BackadjustContinousContracts + "'\r\n";
				}
			}
			/// </IQFeed options>
			/// <MBTrading options>
			else if (e.CurrentPage == pgeMbt)
			{
				// Only user and password are checked. The server type is parsed from the combo
				// text and must be an exact Mode name.
				if (txtMbtradingUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtMbtradingUserName.Focus();
					return;
				}

				if (txtMbtradingPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtMbtradingPassword.Focus();
					return;
				}
				
				MbtOptions mbto						= (options as MbtOptions);
				mbto.Mode							= (Mode)Enum.Parse(typeof(Mode), cboMbtradingServerType.Text);
				mbto.Password						= txtMbtradingPassword.Text.Trim();
				mbto.ShowMbtNavigator				= chkMbtradingLoadNavigatorForm.Checked;
				mbto.User							= txtMbtradingUserName.Text.Trim();
				// This assignment replaces the general-page value with one that also needs the
				// historical-data group to be visible.
				mbto.UseHistoricalDataServers		= btnHistoricalDataNative.Checked && grpHistoricalData.Visible;
				mbto.UseSnapShotData				= chkMbtradingUseSnapShotData.Checked;

				parameters							= "- User = '" + mbto.User + "'\r\n";
				parameters							+= "- Server type = " + mbto.Mode + "\r\n";
				parameters							+= "- Load navigator window on connection = " + mbto.ShowMbtNavigator + "\r\n";
				parameters							+= "- Use snapshot data = " + mbto.UseSnapShotData + "\r\n";
			}
			/// </MBTrading options>
			/// <Open Tick options>
			else if (e.CurrentPage == pgeOpenTick)
			{
				// Only user and password are required. The three host fields may be empty and are
				// stored as typed.
				if (txtOpenTickUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtOpenTickUserName.Focus();
					return;
				}

				if (txtOpenTickPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtOpenTickPassword.Focus();
					return;
				}
				
				OpenTickOptions oo					= (options as OpenTickOptions);
				oo.DelayedHost						= txtOpenTickDelayedHost.Text;
				oo.Password							= txtOpenTickPassword.Text.Trim();
				oo.PrimaryHost						= txtOpenTickPrimaryHost.Text;
				oo.SecondaryHost					= txtOpenTickSecondaryHost.Text;
				oo.User								= txtOpenTickUserName.Text.Trim();
				oo.UseDelayedData					= cbxOpenTickUseDelayedData.Checked;

				parameters							= "- User = '" + oo.User + "'\r\n";
				parameters							+= "- Primary server = '" + oo.PrimaryHost + "'\r\n";
				parameters							+= "- Secondary server = '" + oo.SecondaryHost + "'\r\n";
				parameters							+= "- Delayed server = '" + oo.DelayedHost + "'\r\n";
				parameters							+= "- Use delayed data servers = " + oo.UseDelayedData;
			}
			/// </Open Tick options>
			else if (e.CurrentPage == pgePats)
			{
				// Each rule here stops the move on the first failure. The checks run in this
				// order: host address, password, price address, user, change password, host port,
				// price port and server type.
				if (txtPatsystemsHostAddress.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a host address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPatsystemsHostAddress.Focus();
					return;
				}

				if (txtPatsystemsPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPatsystemsPassword.Focus();
					return;
				}

				if (txtPatsystemsPriceAddress.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a price address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPatsystemsPriceAddress.Focus();
					return;
				}

				if (txtPatsystemsUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPatsystemsUserName.Focus();
					return;
				}

				// A change password is required only while its checkbox is ticked. Focus then goes
				// to the checkbox, not to the text box.
				if (chkPatsystemsChangePassword.Checked && txtPatsystemsChangePassword.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a change password", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					chkPatsystemsChangePassword.Focus();
					return;
				}

				// A port value of zero is treated as missing, for both the host port and the price
				// port.
				if (nudPatsystemsHostPort.Value == 0)
				{
					MessageBox.Show(this, "You must enter a host port value", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					nudPatsystemsHostPort.Focus();
					return;
				}

				if (nudPatsystemsPricePort.Value == 0)
				{
					MessageBox.Show(this, "You must enter a price port value", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					nudPatsystemsPricePort.Focus();
					return;
				}

				// With no selection the combo text would not parse as a Mode. This check rejects
				// that case before Enum.Parse runs below.
				if (cboPatsystemsServerType.SelectedIndex == -1)
				{
					MessageBox.Show(this, "You must select a server type", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					cboPatsystemsServerType.Focus();
					return;
				}

				PatsOptions cpo							= (options as PatsOptions);
				// Keeps only the text before the first '(' of the selected item, trimmed. For
				// example "AB (Name)" becomes "AB", and an item without '(' is kept whole after
				// trimming. A selected item is needed for this to work.
				cpo.CountryCode							= (cboPatsystemsCountryCode.SelectedItem as string).Split('(')[0].Trim();
				cpo.Enable								= (int)nudPatsystemsTraceLevel.Value; 
				cpo.HostAddress							= txtPatsystemsHostAddress.Text;
				cpo.HostHandShakeInterval				= (int)nudPatsystemsHostInterval.Value; 
				cpo.HostHandShakeTimeout				= (int)nudPatsystemsHostTimeOut.Value; 
				cpo.HostPort							= (int)nudPatsystemsHostPort.Value; 
				// Logoff on close follows the trace level: any level above 0 sets it true, and a
				// level of 0 sets it false.
				cpo.LogoffOnConnectionClose				= cpo.Enable > 0;
				cpo.Mode								= (Mode)Enum.Parse(typeof(Mode), cboPatsystemsServerType.Text);
				// The new password is stored whether or not the change box is ticked. The summary
				// reports "Yes" whenever this text is non-empty.
				cpo.NewPassword							= txtPatsystemsChangePassword.Text;
				cpo.Password							= txtPatsystemsPassword.Text.Trim();
				cpo.PriceAddress						= txtPatsystemsPriceAddress.Text;
				cpo.PriceHandShakeInterval				= (int)nudPatsystemsPriceInterval.Value; 
				cpo.PriceHandShakeTimeout				= (int)nudPatsystemsPriceTimeOut.Value; 
				cpo.PricePort							= (int)nudPatsystemsPricePort.Value; 
				cpo.Ssl									= chkPatsystemsSsl.Checked;
				cpo.SuperTas							= chkPatsystemsSuperTas.Checked;
				cpo.User								= txtPatsystemsUserName.Text.Trim();
				
				parameters								= "- User = '" + cpo.User + "'\r\n";
				parameters							   += "- Server type = " + cpo.Mode + "\r\n";
				parameters							   += "- Trace level = " + cpo.Enable + "\r\n";
				parameters							   += "- Country code = '" + cpo.CountryCode + "'\r\n";
				// The summary states only whether a password change is requested, never the
				// password values.
				parameters							   += "- Change password = " + (cpo.NewPassword.Length > 0 ? "Yes" : "No") + "\r\n";
				parameters							   += "- Host Address = '" + cpo.HostAddress + "'/" + cpo.HostPort + "\r\n";
				parameters							   += "- Host Handshake = " + cpo.HostHandShakeInterval + "/" + cpo.HostHandShakeTimeout + "\r\n";
				parameters							   += "- Price Server Address = '" + cpo.PriceAddress + "'/" + cpo.PricePort + "\r\n";
				parameters							   += "- Price Server Handshake = " + cpo.PriceHandShakeInterval + "/" + cpo.PriceHandShakeTimeout + "\r\n";
			}
			/// TELTABEX options
			else if (e.CurrentPage == pgeTeltabex)
			{
				// Access key, account number, trade IP address and trade port are required. The
				// quotes, minute and tick server fields are not checked.
				if (txtTeltabexAccessKey.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter an access key", "Missing Data");
					e.Step = 0;
					txtTeltabexAccessKey.Focus();
					return;
				}
				
				if (txtTeltabexAccountNumber.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter an account number", "Missing Data");
					e.Step = 0;
					txtTeltabexAccountNumber.Focus();
					return;
				}
				
				if (txtTeltabexTradeIpAddress.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter an IP address", "Missing Data");
					e.Step = 0;
					txtTeltabexTradeIpAddress.Focus();
					return;
				}
				
				// The port check tests the control's text, not its value, so a zero port passes as
				// long as the control shows text.
				if (nudTeltabexTradePort.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a port number", "Missing Data");
					e.Step = 0;
					nudTeltabexTradePort.Focus();
					return;
				}
				
				TeltabexOptions po						= (options as TeltabexOptions);
				po.Account							= txtTeltabexAccountNumber.Text;
				po.BlockId							= txtTeltabexBlockId.Text;
				// The access key is stored as the password. It is trimmed, while the other fields
				// here are stored as typed.
				po.Password							= txtTeltabexAccessKey.Text.Trim();
				po.MinuteIPAddress					= txtTeltabexMinuteIpAddress.Text;
				po.MinutePort						= (int)nudTeltabexMinutePort.Value; 
				po.QuotesIPAddress					= txtTeltabexQuotesIpAddress.Text;
				po.QuotesPort						= (int)nudTeltabexQuotesPort.Value; 
				po.TickIPAddress					= txtTeltabexTickIpAddress.Text;
				po.TickPort							= (int)nudTeltabexTickPort.Value; 
				po.TradeCurrencies					= cbxTeltabexTradeCurrencies.Checked;
				po.TradeIPAddress					= txtTeltabexTradeIpAddress.Text;
				po.TradePort						= (int)nudTeltabexTradePort.Value; 
				// This page applies the visibility-aware historical-data rule, replacing the
				// general-page value.
				po.UseHistoricalDataServers			= btnHistoricalDataNative.Checked && grpHistoricalData.Visible;

				parameters							= "- Account = '" + po.Account + "'\r\n";
				parameters							+= "- Block ID = '" + po.BlockId + "'\r\n";
				parameters							+= "- Trade server = '" + po.TradeIPAddress + "/" + po.TradePort + "'\r\n";
				parameters							+= "- Quotes server = '" + po.QuotesIPAddress + "/" + po.QuotesPort + "'\r\n";
				parameters							+= "- Historical minute data server = '" + po.MinuteIPAddress + "/" + po.MinutePort + "'\r\n";
				parameters							+= "- Historical tick data server = '" + po.TickIPAddress + "/" + po.TickPort + "'\r\n";
				parameters							+= "- Trade currencies = " + po.TradeCurrencies + "\r\n";
			}
			/// <Photon options>
			else if (e.CurrentPage == pgePhoton)
			{
				// Five fields are required for the main data feed: user, password, IP address, a
				// non-zero port and account. The per-exchange fields below are not validated.
				if (txtPhotonUserId.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPhotonUserId.Focus();
					return;
				}

				if (txtPhotonPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPhotonPassword.Focus();
					return;
				}

				if (txtPhotonIpAddress.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter a valid IP address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPhotonIpAddress.Focus();
					return;
				}

				if (nudPhotonPort.Value == 0)
				{
					MessageBox.Show(this, "You must enter a valid IP port number", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					nudPhotonPort.Focus();
					return;
				}

				if (txtPhotonAccount.Text.Length == 0)
				{
					MessageBox.Show(this, "You must enter your account name", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtPhotonAccount.Focus();
					return;
				}

				// Only the main user and password are trimmed. Each exchange's user, password,
				// route and subnode are copied as typed.
				PhotonOptions po					= (options as PhotonOptions);
				po.AccountName						= txtPhotonAccount.Text;
				po.IpAddress						= txtPhotonIpAddress.Text;
				po.Password							= txtPhotonPassword.Text.Trim();
				po.Port								= (int)nudPhotonPort.Value; 
				po.SlcSubnode						= (int)nudPhotonSubnode.Value; 
				po.User								= txtPhotonUserId.Text.Trim();
				po.CbotIpAddress					= txtCbotPhotonIpAddress.Text;
				po.CbotPassword						= txtCbotPhotonPassword.Text;
				po.CbotPort							= (int)nudCbotPhotonPort.Value; 
				po.CbotRoute						= txtCbotPhotonRoute.Text;
				po.CbotSubnode						= (int)nudCbotPhotonSubnode.Value; 
				po.CbotUser							= txtCbotPhotonUserId.Text;
				po.CmeIpAddress						= txtCmePhotonIpAddress.Text;
				po.CmePassword						= txtCmePhotonPassword.Text;
				po.CmePort							= (int)nudCmePhotonPort.Value; 
				po.CmeRoute							= txtCmePhotonRoute.Text;
				po.CmeSubnode						= (int)nudCmePhotonSubnode.Value; 
				po.CmeUser							= txtCmePhotonUserId.Text;
				po.EurexIpAddress					= txtEurexPhotonIpAddress.Text;
				po.EurexPassword					= txtEurexPhotonPassword.Text;
				po.EurexPort						= (int)nudEurexPhotonPort.Value; 
				po.EurexRoute						= txtEurexPhotonRoute.Text;
				po.EurexSubnode						= (int)nudEurexPhotonSubnode.Value; 
				po.EurexUser						= txtEurexPhotonUserId.Text;
				po.LiffeIpAddress					= txtLiffePhotonIpAddress.Text;
				po.LiffePassword					= txtLiffePhotonPassword.Text;
				po.LiffePort						= (int)nudLiffePhotonPort.Value; 
				po.LiffeRoute						= txtLiffePhotonRoute.Text;
				po.LiffeSubnode						= (int)nudLiffePhotonSubnode.Value; 
				po.LiffeUser						= txtLiffePhotonUserId.Text;
				po.TracingEnabled					= cbxEnableTracing.Checked;

				parameters							= "- Data feed = '" + po.User + "/" + po.IpAddress + "/" + po.Port + "/" + po.SlcSubnode + "'\r\n";
				parameters							+= "- CBOT = '" + po.CbotUser + "/" + po.CbotIpAddress + "/" + po.CbotPort + "/" + po.CbotSubnode + "/" + po.CbotRoute + "'\r\n";
				parameters							+= "- CME = '" + po.CmeUser + "/" + po.CmeIpAddress + "/" + po.CmePort + "/" + po.CmeSubnode + "/" + po.CmeRoute + "'\r\n";
				parameters							+= "- Eurex = '" + po.EurexUser + "/" + po.EurexIpAddress + "/" + po.EurexPort + "/" + po.EurexSubnode + "/" + po.EurexRoute + "'\r\n";
				parameters							+= "- Liffe = '" + po.LiffeUser + "/" + po.LiffeIpAddress + "/" + po.LiffePort + "/" + po.LiffeSubnode + "/" + po.LiffeRoute + "'\r\n";
				parameters							+= "- Account = '" + po.AccountName + "'\r\n";
				parameters							+= "- Tracing = " + po.TracingEnabled + "\r\n";
			}
			/// </Photon options>
			/// <RAN options>
			else if (e.CurrentPage == pgeRan)
			{
				// The simplest login page: both fields are required and trimmed, and only the user
				// goes into the summary.
				if (txtRanUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtRanUserName.Focus();
					return;
				}

				if (txtRanPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtRanPassword.Focus();
					return;
				}

				RanOptions rano						= (options as RanOptions);
				rano.Password						= txtRanPassword.Text.Trim();
				rano.User							= txtRanUserName.Text.Trim();
				parameters							= "- User = '" + rano.User + "'\r\n";
			}
			/// </RAN options>
			/// <SPT options>
			else if (e.CurrentPage == pgeSharpPoint)
			{
				if (txtSharpPointUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtSharpPointUserName.Focus();
					return;
				}

				if (txtSharpPointPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtSharpPointPassword.Focus();
					return;
				}

				// Only user and password are required. The server may be empty, and the port comes
				// straight from the numeric control.
				SharpPointOptions spo				= (options as SharpPointOptions);
				spo.Password						= txtSharpPointPassword.Text.Trim();
				spo.Port							= (int)nudSharpPointPort.Value;
				spo.Server							= txtSharpPointServer.Text;
				spo.User							= txtSharpPointUserName.Text.Trim();
				
				parameters							= "- User = '" + spo.User + "'\r\n";
				parameters							+= "- Server = '" + spo.Server + "'\r\n";
				parameters							+= "- Port = " + spo.Port + "\r\n"; 
			}
			/// </SPT options>
			/// <TDA options>
			else if (e.CurrentPage == pgeTda)
			{
				// Only user and password are required. The proxy settings are stored as entered
				// whether or not the proxy is enabled.
				if (txtTdaUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtTdaUserName.Focus();
					return;
				}

				if (txtTdaPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtTdaPassword.Focus();
					return;
				}
				
				TdaOptions tdao						= (options as TdaOptions);
				tdao.LoginSite						= txtTdaLoginSite.Text;
				tdao.LogLevel						= (int)nudTdaLogLevel.Value; 
				tdao.Password						= txtTdaPassword.Text.Trim();
				tdao.ProxyHttpPort					= (int)nudTdaProxyHttpPort.Value; 
				tdao.ProxyHttpUrl					= txtTdaProxyHttpUrl.Text;
				tdao.ProxyHttpsPort					= (int)nudTdaProxyHttpsPort.Value; 
				tdao.ProxyHttpsUrl					= txtTdaProxyHttpsUrl.Text;
				tdao.ProxyPassword					= txtTdaProxyPassword.Text;
				tdao.ProxyUseSocks					= cbxTdaUseSocks.Checked;
				tdao.ProxyUser						= txtTdaProxyUser.Text;
				// This is the visibility-aware historical-data rule, which replaces the
				// general-page value.
				tdao.UseHistoricalDataServers		= btnHistoricalDataNative.Checked && grpHistoricalData.Visible;
				tdao.UseProxy						= cbxTdaUseProxy.Checked;
				tdao.User							= txtTdaUserName.Text.Trim();

				parameters							= "- User = '" + tdao.User + "'\r\n";
				parameters							+= "- Log level = " + tdao.LogLevel + "\r\n";
				parameters							+= "- Login site = " + tdao.LoginSite + "\r\n";
				// The proxy details are added to the summary only when the proxy is switched on.
				// The proxy password is never included.
				if (tdao.UseProxy)
				{
					parameters						+= "- HTTP proxy = " + tdao.ProxyHttpUrl + "/" + tdao.ProxyHttpPort + "\r\n";
					parameters						+= "- HTTPS proxy = " + tdao.ProxyHttpsUrl + "/" + tdao.ProxyHttpsPort + "\r\n";
					parameters						+= "- Proxy user = " + tdao.ProxyUser + "\r\n";
					parameters						+= "- Use socks = " + tdao.ProxyUseSocks + "\r\n";
				}
			}
			/// </TDA options>
			/// <TT options>
			else if (e.CurrentPage == pgeTT)
			{
				// Host, password, sender ID and target ID are required for the orders connection,
				// then for the price connection. The first empty field stops the move.
				if (txtTTOrdersHost.Text.Length == 0)
				{
					MessageBox.Show(this, "Your must enter the orders host IP address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTOrdersHost.Focus();
					return;
				}

				if (txtTTOrdersPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTOrdersPassword.Focus();
					return;
				}

				if (txtTTOrdersSenderID.Text.Length == 0)
				{
					MessageBox.Show(this, "Your must enter the orders connection sender id", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTOrdersSenderID.Focus();
					return;
				}

				if (txtTTOrdersTargetID.Text.Length == 0)
				{
					MessageBox.Show(this, "Your must enter the orders connection target id", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTOrdersTargetID.Focus();
					return;
				}

				if (txtTTPriceHost.Text.Length == 0)
				{
					MessageBox.Show(this, "Your must enter the price feed host IP address", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTPriceHost.Focus();
					return;
				}

				if (txtTTPricePassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTPricePassword.Focus();
					return;
				}

				if (txtTTPriceSenderID.Text.Length == 0)
				{
					MessageBox.Show(this, "Your must enter the price feed connection sender id", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTPriceSenderID.Focus();
					return;
				}

				if (txtTTPriceTargetID.Text.Length == 0)
				{
					MessageBox.Show(this, "Your must enter the price feed connection target id", "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTTPriceTargetID.Focus();
					return;
				}

				// Passwords and IDs are stored as typed, with no trimming, and the mode depends
				// only on the demo checkbox.
				TTOptions tto						= (options as TTOptions);
				
				tto.Mode							= cbxTTDemoMode.Checked ? Mode.Demo : Mode.Live;
				tto.OrdersHost						= txtTTOrdersHost.Text;
				tto.OrdersPassword					= txtTTOrdersPassword.Text;
				tto.OrdersPort						= (int)nudTTOrdersPort.Value; 
				tto.OrdersSenderCompId				= txtTTOrdersSenderID.Text;
				tto.OrdersTargetCompId				= txtTTOrdersTargetID.Text;
				tto.PositionRollOver				= cbxTTPositionRollOver.Checked;
				tto.PriceHost						= txtTTPriceHost.Text;
				tto.PricePassword					= txtTTPricePassword.Text;
				tto.PricePort						= (int)nudTTPricePort.Value; 
				tto.PriceSenderCompId				= txtTTPriceSenderID.Text;
				tto.PriceTargetCompId				= txtTTPriceTargetID.Text;
				// The reset time is the picker's full DateTime value. The summary below formats
				// only its short time.
				tto.ResetAtLocalTime				= dtpTTConnectionResetTime.Value;

				// Collects the account names from the grid's first column. Cells holding DBNull or
				// an empty string are skipped, and each kept cell is cast to string.
				ArrayList a							= new ArrayList();
				for (int i = 0; i < grdTTAccounts.Rows.Count; i++)
				{
					if (!(grdTTAccounts.Rows[i].Cells[0].Value is System.DBNull) && ((string)grdTTAccounts.Rows[i].Cells[0].Value).Length > 0)
					{
						a.Add((string)grdTTAccounts.Rows[i].Cells[0].Value);
					}
				}
				// The array is sized to the number of kept accounts. For example, rows "A1",
				// DBNull, "" and "B2" give Accounts {"A1", "B2"}; with no kept rows the array is
				// empty.
				tto.Accounts = new string[a.Count];
				a.CopyTo(tto.Accounts);

				parameters							= "- Orders = " + tto.OrdersHost + "/"
													+ tto.OrdersPort + "/"
													+ tto.OrdersSenderCompId + "/"
													+ tto.OrdersTargetCompId + "\r\n";
													
				parameters							+= "- Price feed = " + tto.PriceHost + "/"
													+ tto.PricePort + "/"
													+ tto.PriceSenderCompId + "/"
													+ tto.PriceTargetCompId + "\r\n";
													
				parameters							+= "- Server type = " + tto.Mode + "\r\n";
				parameters							+= "- Position rollover = " + tto.PositionRollOver + "\r\n";
				// The time is formatted with the current culture's short time pattern, so the
				// summary text depends on the user's regional settings.
				parameters							+= "- Connection reset time = " + tto.ResetAtLocalTime.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern) + "\r\n";
				// Joins the accounts with "/" and no trailing separator. For example {"A1", "B2"}
				// gives "- Accounts = 'A1/B2'", and an empty array gives "- Accounts = ''".
				parameters							+= "- Accounts = '";
				string space						= "";
				foreach (string account in tto.Accounts)
				{
					parameters						+= (space.Length > 0 ? "/" : "") + account;
					space							= "/";
				}
				parameters							+= "'\r\n";
			}
			/// </TT options>
			/// <TrackData options>
			else if (e.CurrentPage == pgeTrack)
			{
				// Only user and password are required. The server type is parsed from the combo
				// text and must be an exact Mode name.
				if (txtTrackDataUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTrackDataUserName.Focus();
					return;
				}

				if (txtTrackDataPassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.Step = 0;
					txtTrackDataPassword.Focus();
					return;
				}

				TrackOptions trackOptions		= (options as TrackOptions);
				trackOptions.Mode				= (Mode)Enum.Parse(typeof(Mode), cboTrackDataServerType.Text);
				trackOptions.Password			= txtTrackDataPassword.Text.Trim();
				trackOptions.User				= txtTrackDataUserName.Text.Trim();

				parameters						= "- User = '" + trackOptions.User + "'\r\n";
				parameters						+= "- Server type = " + trackOptions.Mode + "\r\n";
			}
			/// </TrackData options>
			/// <Yahoo options>
			else if (e.CurrentPage == pgeYahoo)
			{
				// There is no validation on this page. Mode is always Live, and only the update
				// interval is stored and summarised.
				YahooOptions dmo						= (options as YahooOptions);
				dmo.Mode								= Mode.Live;
				dmo.UpdateMarketDataSeconds				= (int)nudYahooUpdateMarketDataSeconds.Value;
				parameters								= "- Market Data Request Intervals = '" + dmo.UpdateMarketDataSeconds + "'\r\n";
			}
			/// </Yahoo options>
			else if (e.CurrentPage == pgeZenFire)
			{
				// User and password are required. The environment text is stored as typed and may
				// be empty.
				if (txtZenFireUserName.Text.Length == 0)
				{
					MessageBox.Show(this, userNameError, "Missing Data");
					e.Step = 0;
					txtZenFireUserName.Focus();
					return;
				}

				if (txtZenFirePassword.Text.Length == 0)
				{
					MessageBox.Show(this, passwordError, "Missing Data");
					e.Step = 0;
					txtZenFirePassword.Focus();
					return;
				}

				IBigTickOptions zfo						= (options as IBigTickOptions);
				zfo.Environment							= txtZenFireEnvironment.Text;
				zfo.Password							= txtZenFirePassword.Text.Trim();
				// As on the other OCO pages, the stored flag is the inverse of the
				// local-simulation checkbox, and the summary shows the checkbox state again.
				zfo.UseNativeOcoOrders					= !cbxZenFireLocalOcoSimulation.Checked;
				zfo.User								= txtZenFireUserName.Text.Trim();
				parameters								= "- User = '" + zfo.User + "'\r\n";
				parameters								+= "- Environment = '" + zfo.Environment + "'\r\n";
				parameters								+= "- Local OCO simulation = '" + !zfo.UseNativeOcoOrders + "'\r\n";
			}

			// Reached only when a provider page passed validation, or when the page matched none
			// of the branches above. For example, with 30 pages and a current index of 12, the
			// step is 18. The welcome page keeps the step the wizard supplied.
			if (e.CurrentPage != pgeWelcome)
				e.Step = wzdConnectOptions.Pages.Count - e.CurrentPage.Index;					
		}
		#endregion
	}
}

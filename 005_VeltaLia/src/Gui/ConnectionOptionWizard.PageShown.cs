/*
 * Fills the controls of whichever connection wizard page is being shown from the form's shared
 * `options` object. A single if/else-if chain compares `e.CurrentPage` against each page field, so
 * at most one branch runs per call. Each branch casts `options` to the provider-specific options
 * type that page edits, so the object must already be of that type when its page appears. The
 * Final page builds a summary from `options` and the form's `parameters` text. The General page
 * picks a historical-data choice, and the TT branch keeps the `ttHandlerAdded` flag so one event
 * subscription survives repeated visits.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Gui.SuperDom;
using License = VeltaLia.Cbi.License;
using UtilityLibrary.Wizards;
#endregion

namespace VeltaLia.Gui
{
   public partial class ConnectionOptionWizard : System.Windows.Forms.Form
   {
		#region Connection Event Handlers

		#region wzdConnectOptions_PageShown

		/// <summary>
		/// Runs each time the wizard shows a page. Pages are matched by reference, and a page with
		/// no branch leaves its controls untouched. The casts are direct casts, so an `options`
		/// object of another type throws InvalidCastException instead of skipping the branch.
		/// </summary>
		private void wzdConnectOptions_PageShown(object sender, WizardForm.EventNextArgs e)
		{
			// BarChart
			if ( e.CurrentPage == pgeBarChart )
			{
				txtBarChartPassword.Text= ( (BarChartOptions) options ).Password;
				txtBarChartUserName.Text= ( (BarChartOptions) options ).User;
			}

				// Clear
			else if ( e.CurrentPage == pgeClear )
			{
				txtClearPassword.Text= ( (ClearOptions) options ).Password;
				txtClearAccount.Text= ( (ClearOptions) options ).User;
				cbxClearDemoData.Checked= ( (ClearOptions) options ).UseDemoData;
				// The demo-trading box is checked only when Mode equals Demo. Every other mode
				// leaves it unchecked.
				cbxClearDemoTrading.Checked= ( (ClearOptions) options ).Mode == Cbi.Mode.Demo;
			}

				// QUAREVIA
			else if ( e.CurrentPage == pgeQUAREVIA )
			{
				cbxQUAREVIAIncludeIndexData.Checked= ( (ICQGOptions)options ).IncludeIndexData;
				cbxQUAREVIADemo.Checked= ( (ICQGOptions)options ).Mode == Cbi.Mode.Demo;
				txtQUAREVIAPassword.Text= ( (ICQGOptions)options ).Password;
				// This checkbox is inverted. Local OCO simulation shows as checked when native OCO
				// orders are not used, and unchecked when they are.
				cbxQUAREVIALocalOcoSimulation.Checked= !( (ICQGOptions)options ).UseNativeOcoOrders;
				txtQUAREVIAUserName.Text= ( (ICQGOptions)options ).User;
			}

				// CyberTrader
			else if ( e.CurrentPage == pgeCyberTrader )
			{
				// SelectedItem matches items by equality, so this combo's items must hold Mode
				// values themselves. The Gain page instead stores strings and passes
				// Mode.ToString().
				cboCyberTraderServerType.SelectedItem= ( (CTOptions) options ).Mode;
				txtCyberTraderAltIpAddress.Text= ( (CTOptions) options ).IPAddressAlternate;
				txtCyberTraderAuthorizationCode.Text= ( (CTOptions) options ).AuthorizationCode;
				txtCyberTraderIpAddress.Text= ( (CTOptions) options ).IPAddress;
				txtCyberTraderPassword.Text= ( (CTOptions) options ).Password;
				txtCyberTraderUserName.Text= ( (CTOptions) options ).User;
			}

				// Esignal
			else if ( e.CurrentPage == pgeEsignal )
			{
				txtEsignalDailyServer.Text= ( (ESignalOptions) options ).DailyServer;
				cbxESignalEnableDebug.Checked= ( (ESignalOptions) options ).EnableDebug;
				txtEsignalIntTickServer.Text= ( (ESignalOptions) options ).InternationalTickServer;
				txtEsignalLevel2Server.Text= ( (ESignalOptions) options ).Level2Server;
				txtEsignalNewsServer.Text= ( (ESignalOptions) options ).NewsServer;
				txtEsignalPassword.Text= ( (ESignalOptions) options ).Password;
				txtEsignalProxyHost.Text= ( (ESignalOptions) options ).ProxyHost;
				txtEsignalProxyPassword.Text= ( (ESignalOptions) options ).ProxyPassword;
				// Assigning a NumericUpDown Value outside its Minimum..Maximum range throws
				// ArgumentOutOfRangeException. Every nud control filled in this handler depends on
				// the stored value fitting the control's limits.
				nudEsignalProxyPort.Value= ( (ESignalOptions) options ).ProxyPort;
				txtEsignalProxyUser.Text= ( (ESignalOptions) options ).ProxyUser;
				cbxUseStandardApi.Checked= ( (ESignalOptions) options ).UseStandardApi;
				txtEsignalUsername.Text= ( (ESignalOptions) options ).User;
				txtEsignalTickServer.Text= ((ESignalOptions) options).TickServer;
			}

				// Final
			else if ( e.CurrentPage == pgeFinal )
			{
				// Plain assignment resets the summary on every visit, so returning to this page
				// does not stack old text. The following lines append to it.
				pgeFinal.Description2= "Account connection information:\r\n\r\n";

				pgeFinal.Description2+= "- Connection = '" + options.Name + "'\r\n";
				pgeFinal.Description2+= "- Provider = " + Globals.Provider2Brand(options.Provider) + "\r\n";
				// An empty Backup prints as <None>. Any other value is quoted, so a backup named X
				// yields "- Backup data feed = 'X'". Backup must be non-null because Length is
				// read directly.
				pgeFinal.Description2+= "- Backup data feed = " + ( options.Backup.Length == 0 ? "<None>" : "'" + options.Backup + "'" ) + "\r\n";

				// The form's `parameters` text is appended unchanged after the three summary
				// lines. Any line breaks it needs must already be inside it.
				pgeFinal.Description2+= parameters;
			}

				// Fast fill
			else if ( e.CurrentPage == pgeFFastFill )
			{
				txtFFAccount.Text= ( (FFastFillOptions) options ).Account;
				cbxFFMode.Checked= ( (FFastFillOptions) options ).Mode == Cbi.Mode.Demo;
				txtFFOrderHost.Text= ( (FFastFillOptions) options ).OrdersHost;
				txtFFOrderPassword.Text= ( (FFastFillOptions) options ).OrdersPassword;
				nudFFOrderPort.Value= ( (FFastFillOptions) options ).OrdersPort;
				txtFFOrderSenderID.Text= ( (FFastFillOptions) options ).OrdersSenderCompId;
				txtFFOrderTargetID.Text= ( (FFastFillOptions) options ).OrdersTargetCompId;
				txtFFOrderUser.Text= ( (FFastFillOptions) options ).OrdersUsername;
				txtFFPriceHost.Text= ( (FFastFillOptions) options ).PricesHost;
				txtFFPricePassword.Text= ( (FFastFillOptions) options ).PricesPassword;
				nudFFPricePort.Value= ( (FFastFillOptions) options ).PricesPort;
				txtFFPriceSenderID.Text= ( (FFastFillOptions) options ).PricesSenderCompId;
				txtFFPriceTargetID.Text= ( (FFastFillOptions) options ).PricesTargetCompId;
				txtFFPriceUser.Text= ( (FFastFillOptions) options ).PricesUsername;
			}

				// Fxcm
			else if ( e.CurrentPage == pgeFxcm )
			{
				cbxFxcmIsDemo.Checked= ( (IFxcmOptions) options ).Mode == Cbi.Mode.Demo;
				txtFxcmPassword.Text= ( (IFxcmOptions) options ).Password;
				txtFxcmPinCode.Text= ((IFxcmOptions) options).PinCode;
				txtFxcmUserName.Text= ( (IFxcmOptions) options ).User;
			}

				// Gain
			else if ( e.CurrentPage == pgeGain )
			{
				txtGainBrandCode.Text= ( (GainOptions) options ).BrandCode;
				txtGainPassword.Text= ( (GainOptions) options ).Password;
				txtGainUserName.Text= ( (GainOptions) options ).User;
				// Gain reads Mode from the base options rather than the cast, and selects it by
				// its string form. The combo items therefore have to be strings such as "Demo" or
				// "Live".
				cbxGainMode.SelectedItem= options.Mode.ToString();
				cbxGainUserMultipleConnections.Checked = ((GainOptions) options).UseMultipleConnections;
			}

				// GFT
			else if ( e.CurrentPage == pgeGft )
			{
				txtGftPassword.Text = ( (GftOptions) options ).Password;
				txtGftUserName.Text= ( (GftOptions) options ).User;
				// Demo is chosen only when Url equals the demo endpoint string exactly. Any other
				// value, including a different port or case, is shown as Live.
				cbxGftMode.SelectedItem= ( (GftOptions) options ).Url == "iph://api.demo.gftforex.com:8080" ? Cbi.Mode.Demo.ToString() : Cbi.Mode.Live.ToString();
			}
				// General
			else if ( e.CurrentPage == pgeGeneral )
			{
				// An empty Backup is displayed as <None>, matching the wording used on the Final
				// page.
				cboBackupDatafeed.Text= options.Backup.Length == 0 ? "<None>" : options.Backup;
				cbxConnectOnStartup.Checked= options.ConnectOnStartup;
				cboProvider.SelectedItem= Globals.Provider2Brand(options.Provider);
				txtName.Text= options.Name;

				// A DataConnection of true selects the VeltaLia historical source. Otherwise None
				// is checked first, so it remains the choice unless one of the provider checks
				// below switches to Native.
				if ( options.DataConnection )
				{
					btnHistoricalDataVeltaLia.Checked= true;
				}
				 else
				{
					btnHistoricalDataNone.Checked= true;
					// Six provider types are tested in turn, and the first whose
					// UseHistoricalDataServers is true checks Native. An `options` object of none
					// of these types keeps None.
					if ( options is GainOptions && ( options as GainOptions ).UseHistoricalDataServers )
					{
						btnHistoricalDataNative.Checked= true;
					}
					else if ( options is IFxcmOptions && ( options as IFxcmOptions ).UseHistoricalDataServers )
					{
						btnHistoricalDataNative.Checked= true;
					}
					else if ( options is IBOptions && ( options as IBOptions ).UseHistoricalDataServers )
					{
						btnHistoricalDataNative.Checked= true;
					}
					else if ( options is MbtOptions && ( options as MbtOptions ).UseHistoricalDataServers )
					{
						btnHistoricalDataNative.Checked= true;
					}
					else if ( options is TeltabexOptions && ( options as TeltabexOptions ).UseHistoricalDataServers )
					{
						btnHistoricalDataNative.Checked= true;
					}
					else if ( options is TdaOptions && ( options as TdaOptions ).UseHistoricalDataServers )
					{
						btnHistoricalDataNative.Checked= true;
					}
				}

				// must be delayed here else control didn't get created
				txtName.Focus();
			}

				// Google
			else if ( e.CurrentPage == pgeGoogle )
			{
				nudGoogleUpdateMarketDataSeconds.Value= ((GoogleOptions) options).UpdateMarketDataSeconds;
			}

				// Hosted
			else if ( e.CurrentPage == pgeHosted )
			{
				IHostedOptions ho= new HostedOptions();
				if ( options.Provider == Provider.Provider4 )
					ho= new VisionOptions();
				else if (options.Provider == Provider.Provider5)
					ho = new FxcmOptions1();
				else if (options.Provider == Provider.Provider14)
					ho = new RithmicOptions();
				else if (options.Provider == Provider.Provider19)
					ho = new VeltaLiaRithmicOptions();
				// Password, user and connection are read through the shared hosted-options
				// interface, so every provider routed to this page must implement IHostedOptions.
				IHostedOptions tho= (IHostedOptions) options;

				txtHostedPassword.Text= tho.Password;
				// For Provider19, when the license lists DemoConnectionsOnly, the paper-trading
				// connection is shown whatever is stored. Otherwise the stored RithmicConnection
				// is selected. Array.IndexOf returns -1 when the feature is absent, which is why
				// the tests compare against zero.
				cbxHostedConnection.SelectedItem = (RithmicConnection)(options.Provider == Provider.Provider19 && Array.IndexOf(License.LicensedFeatures, LicensedFeature.DemoConnectionsOnly) >= 0 ? RithmicConnection.Rithmic01PaperTrading : tho.RithmicConnection);
				txtHostedUserName.Text= tho.User;
				// This uses the same license test as the selection above, inverted. With a
				// demo-only license on Provider19, both connection controls are disabled, so the
				// forced paper-trading choice cannot be changed.
				cbxHostedConnection.Enabled = options.Provider != Provider.Provider19 || Array.IndexOf(License.LicensedFeatures, LicensedFeature.DemoConnectionsOnly)< 0;
				txtHostedConnection.Enabled = options.Provider != Provider.Provider19 || Array.IndexOf(License.LicensedFeatures, LicensedFeature.DemoConnectionsOnly)< 0;
			}

				// Interactive brokers
			else if ( e.CurrentPage == pgeInteractiveBrokers )
			{
				chkInteractiveBrokersAutoLogon.Checked= ( (IBOptions) options ).EnablePopupHandling;
				nudInteractiveBrokersClientID.Value= ( (IBOptions) options ).ClientId;
				// This box is inverted. OCA simulation is checked when native OCO orders are off.
				chkInteractiveBrokersOcaSimulation.Checked= !((IBOptions) options).UseNativeOcoOrders;
				// This box is inverted too. Runtime popup handling is checked unless
				// DontHandleRuntimePopups is set.
				chkInteractiveBrokersRunTimePopUpHandling.Checked= !( (IBOptions) options ).DontHandleRuntimePopups;
				chkInteractiveBrokersSsl.Checked= ( (IBOptions) options ).UseSsl;
				chkInteractiveBrokersTriggerAfterHours.Checked= ((IBOptions) options).IgnoreRth;
				chkInteractiveBrokersUserSettings.Checked= ((IBOptions) options).UseUserSettings;
				cboInteractiveBrokersLogLevel.SelectedItem= ( (IBOptions) options ).LogLevel;
				// Port is converted to decimal because NumericUpDown.Value is decimal.
				nudInteractiveBrokersPort.Value= Convert.ToDecimal( ( (IBOptions) options ).Port );
				txtInteractiveBrokersHost.Text= ( (IBOptions) options ).Host;
				txtInteractiveBrokersPassword.Text= ( (IBOptions) options ).Password;
				cbxInteractiveBrokersTradeCurrencies.Checked= ((IBOptions) options).TradeCurrencies;
				txtInteractiveBrokersUserName.Text= ( (IBOptions) options ).User;
			}

				// IQFeed
			else if ( e.CurrentPage == pgeIQFeed )
			{
				// Dtn connections use DtnOptions and always hide the CME waiver box. All other
				// providers reaching this page are cast to NTFeedOptions.
				if (options.Provider ==  Provider.Dtn)
				{
					cbxIQFeedCmeWaiver.Hide();
					cbxIQFeedBackadjust.Checked = ((DtnOptions)options).BackadjustContinousContracts;
					txtIQFeedLogin.Text = ((DtnOptions)options).User;
					txtIQFeedPassword.Text = ((DtnOptions)options).Password;
				}
				else
				{
					// hide CME waiver for Kinetick end of day
					if ( options.Name == "Kinetick – End Of Day (Free)" ) 
						cbxIQFeedCmeWaiver.Hide();
					
					// whether to enable or disable control
					cbxIQFeedCmeWaiver.Enabled= License.LicenseType != LicenseType.SimulationOnly;

					// Back-adjust, login and password come from NTFeedOptions, so any non-Dtn
					// provider that reaches this page must be that type.
					cbxIQFeedBackadjust.Checked = ((NTFeedOptions)options).BackadjustContinousContracts;
					txtIQFeedLogin.Text = ((NTFeedOptions)options).User;
					txtIQFeedPassword.Text = ((NTFeedOptions)options).Password;
				}
			}


				// Mbtrading
			else if ( e.CurrentPage == pgeMbt )
			{
				chkMbtradingLoadNavigatorForm.Checked= ( (MbtOptions) options ).ShowMbtNavigator;
				chkMbtradingUseSnapShotData.Checked= ( (MbtOptions) options ).UseSnapShotData;
				// The server type is set through Text using the Mode name, so the combo shows that
				// name even if no item matches it.
				cboMbtradingServerType.Text= ( (MbtOptions) options ).Mode.ToString();
				txtMbtradingPassword.Text= ( (MbtOptions) options ).Password;
				txtMbtradingUserName.Text= ( (MbtOptions) options ).User;
			}

				// OpenTick
			else if ( e.CurrentPage == pgeOpenTick )
			{
				txtOpenTickDelayedHost.Text= ( (OpenTickOptions) options ).DelayedHost;
				txtOpenTickPassword.Text= ( (OpenTickOptions) options ).Password;
				txtOpenTickPrimaryHost.Text= ( (OpenTickOptions) options ).PrimaryHost;
				txtOpenTickSecondaryHost.Text= ( (OpenTickOptions) options ).SecondaryHost;
				txtOpenTickUserName.Text= ( (OpenTickOptions) options ).User;
				cbxOpenTickUseDelayedData.Checked= ( (OpenTickOptions) options ).UseDelayedData;
			}

				// PatSystems
			else if ( e.CurrentPage == pgePats )
			{
				string hold;
				// Selects the first combo item whose text starts with the stored country code, and
				// break keeps that earliest match. If nothing matches, the selection is left as it
				// was. An empty code matches the first item, a null code makes StartsWith throw,
				// and every item must be a string for the cast to succeed.
				foreach ( Object obj in cboPatsystemsCountryCode.Items )
				{
					hold= (string) obj;
					if ( hold.StartsWith(((PatsOptions) options).CountryCode) )
					{
						cboPatsystemsCountryCode.SelectedItem= hold;
						break;
					}
				}

				chkPatsystemsSsl.Checked= ((PatsOptions) options).Ssl;
				chkPatsystemsSuperTas.Checked= ((PatsOptions) options).SuperTas;

				// Index 0 is used for Live, and any other mode, not only Demo, selects index 1.
				cboPatsystemsServerType.SelectedIndex= options.Mode == Cbi.Mode.Live ? 0 : 1;
				nudPatsystemsHostInterval.Value= ((PatsOptions) options).HostHandShakeInterval;
				nudPatsystemsHostPort.Value= ((PatsOptions) options).HostPort;
				nudPatsystemsHostTimeOut.Value= ((PatsOptions) options).HostHandShakeTimeout;
				nudPatsystemsPriceInterval.Value= ((PatsOptions) options).PriceHandShakeInterval;
				nudPatsystemsPricePort.Value= ((PatsOptions) options).PricePort;
				nudPatsystemsPriceTimeOut.Value= ((PatsOptions) options).PriceHandShakeTimeout;
				// The trace-level control is filled from the Enable property.
				nudPatsystemsTraceLevel.Value= ((PatsOptions) options).Enable;
				txtPatsystemsHostAddress.Text= ((PatsOptions) options).HostAddress;
				txtPatsystemsPassword.Text= ((PatsOptions) options).Password;
				txtPatsystemsPriceAddress.Text= ((PatsOptions) options).PriceAddress;
				txtPatsystemsUserName.Text= ((PatsOptions) options).User;
			}
	
				// Teltabex
			else if ( e.CurrentPage == pgeTeltabex )
			{
				txtTeltabexAccountNumber.Text= ( (TeltabexOptions) options ).Account;
				txtTeltabexBlockId.Text= ( (TeltabexOptions) options ).BlockId;
				txtTeltabexAccessKey.Text= ( (TeltabexOptions) options ).Password;
				txtTeltabexMinuteIpAddress.Text= ( (TeltabexOptions) options ).MinuteIPAddress;
				nudTeltabexMinutePort.Value= ( (TeltabexOptions) options ).MinutePort;
				txtTeltabexQuotesIpAddress.Text= ( (TeltabexOptions) options ).QuotesIPAddress;
				nudTeltabexQuotesPort.Value= ( (TeltabexOptions) options ).QuotesPort;
				txtTeltabexTickIpAddress.Text= ( (TeltabexOptions) options ).TickIPAddress;
				nudTeltabexTickPort.Value= ( (TeltabexOptions) options ).TickPort;
				cbxTeltabexTradeCurrencies.Checked= ((TeltabexOptions) options).TradeCurrencies;
				txtTeltabexTradeIpAddress.Text= ( (TeltabexOptions) options ).TradeIPAddress;
				nudTeltabexTradePort.Value= ( (TeltabexOptions) options ).TradePort;
			}

				// Photon
			else if ( e.CurrentPage == pgePhoton )
			{
				// apex connection
				txtPhotonAccount.Text =  ( (PhotonOptions) options ).AccountName;
				// The remaining Photon fields follow the same pattern for each route: IP,
				// password, port, route, subnode and user go to their matching controls.
				txtPhotonIpAddress.Text = ( (PhotonOptions) options ).IpAddress;
				txtPhotonPassword.Text =  ( (PhotonOptions) options ).Password;
				nudPhotonPort.Value =  ( (PhotonOptions) options ).Port;
				nudPhotonSubnode.Value =  ( (PhotonOptions) options ).SlcSubnode;
				txtPhotonUserId.Text =  ( (PhotonOptions) options ).User;
				// cbot connection
				txtCbotPhotonIpAddress.Text =  ( (PhotonOptions) options ).CbotIpAddress;
				txtCbotPhotonPassword.Text = ( (PhotonOptions) options ).CbotPassword;
				nudCbotPhotonPort.Value =  ( (PhotonOptions) options ).CbotPort;
				txtCbotPhotonRoute.Text =  ( (PhotonOptions) options ).CbotRoute;
				nudCbotPhotonSubnode.Value = ( (PhotonOptions) options ).CbotSubnode;
				txtCbotPhotonUserId.Text =  ( (PhotonOptions) options ).CbotUser;
				// cme connection
				txtCmePhotonIpAddress.Text =  ( (PhotonOptions) options ).CmeIpAddress;
				txtCmePhotonPassword.Text =  ( (PhotonOptions) options ).CmePassword;
				nudCmePhotonPort.Value =  ( (PhotonOptions) options ).CmePort;
				txtCmePhotonRoute.Text =  ( (PhotonOptions) options ).CmeRoute;
				nudCmePhotonSubnode.Value =  ( (PhotonOptions) options ).CmeSubnode;
				txtCmePhotonUserId.Text =  ( (PhotonOptions) options ).CmeUser;
				// eurex connection
				txtEurexPhotonIpAddress.Text =  ( (PhotonOptions) options ).EurexIpAddress;
				txtEurexPhotonPassword.Text = ( (PhotonOptions) options ).EurexPassword;
				nudEurexPhotonPort.Value =  ( (PhotonOptions) options ).EurexPort;
				txtEurexPhotonRoute.Text =  ( (PhotonOptions) options ).EurexRoute;
				nudEurexPhotonSubnode.Value =  ( (PhotonOptions) options ).EurexSubnode;
				txtEurexPhotonUserId.Text =  ( (PhotonOptions) options ).EurexUser;
				// liffe connection
				txtLiffePhotonIpAddress.Text =  ( (PhotonOptions) options ).LiffeIpAddress;
				txtLiffePhotonPassword.Text =  ( (PhotonOptions) options ).LiffePassword;
				nudLiffePhotonPort.Value =  ( (PhotonOptions) options ).LiffePort;
				txtLiffePhotonRoute.Text =  ( (PhotonOptions) options ).LiffeRoute;
				nudLiffePhotonSubnode.Value =  ( (PhotonOptions) options ).LiffeSubnode;
				txtLiffePhotonUserId.Text =  ( (PhotonOptions) options ).LiffeUser;
				// tracing
				cbxEnableTracing.Checked =  ( (PhotonOptions) options ).TracingEnabled;
			}

				// Ran
			else if ( e.CurrentPage == pgeRan )
			{
				txtRanPassword.Text= ( (RanOptions) options ).Password;
				txtRanUserName.Text= ( (RanOptions) options ).User;
			}

				// SharpPoint
			else if ( e.CurrentPage == pgeSharpPoint )
			{
				txtSharpPointPassword.Text= ( (SharpPointOptions) options ).Password;
				nudSharpPointPort.Value= ( (SharpPointOptions) options ).Port;
				txtSharpPointServer.Text= ( (SharpPointOptions) options ).Server;
				txtSharpPointUserName.Text= ( (SharpPointOptions) options ).User;
			}

				// Tda
			else if ( e.CurrentPage == pgeTda )
			{
				txtTdaLoginSite.Text=((TdaOptions) options).LoginSite;
				// LogLevel is shown in a numeric control, so it must fall within that control's
				// range.
				nudTdaLogLevel.Value= ( (TdaOptions) options ).LogLevel;
				txtTdaPassword.Text= ( (TdaOptions) options ).Password;
				nudTdaProxyHttpPort.Value=((TdaOptions) options).ProxyHttpPort;
				txtTdaProxyHttpUrl.Text= ( (TdaOptions) options ).ProxyHttpUrl;
				nudTdaProxyHttpsPort.Value=((TdaOptions) options).ProxyHttpsPort;
				txtTdaProxyHttpsUrl.Text= ( (TdaOptions) options ).ProxyHttpsUrl;
				txtTdaProxyPassword.Text= ( (TdaOptions) options ).ProxyPassword;
				txtTdaProxyUser.Text= ( (TdaOptions) options ).ProxyUser;
				cbxTdaUseSocks.Checked= ((TdaOptions) options).ProxyUseSocks;
				cbxTdaUseProxy.Checked= ((TdaOptions) options).UseProxy;
				txtTdaUserName.Text= ( (TdaOptions) options ).User;
			}

				// Track Data
			else if ( e.CurrentPage == pgeTrack )
			{
				txtTrackDataPassword.Text = ( (TrackOptions) options ).Password;

				// The server type is set through Text to the Mode name, as on the MB Trading page.
				cboTrackDataServerType.Text = ( (TrackOptions) options ).Mode.ToString();

				txtTrackDataUserName.Text = ( (TrackOptions) options ).User;
			}

				// Trade Technology
			else if ( e.CurrentPage == pgeTT )
			{
				cbxTTDemoMode.Checked= ( (TTOptions) options ).Mode == Cbi.Mode.Demo;
				txtTTOrdersHost.Text= ( (TTOptions) options ).OrdersHost;
				txtTTOrdersPassword.Text= ( (TTOptions) options ).OrdersPassword;
				nudTTOrdersPort.Value= ( (TTOptions) options ).OrdersPort;
				txtTTOrdersSenderID.Text= ( (TTOptions) options ).OrdersSenderCompId;
				txtTTOrdersTargetID.Text= ( (TTOptions) options ).OrdersTargetCompId;
				cbxTTPositionRollOver.Checked= ( (TTOptions) options ).PositionRollOver;
				txtTTPriceHost.Text= ( (TTOptions) options ).PriceHost;
				txtTTPricePassword.Text= ( (TTOptions) options ).PricePassword;
				nudTTPricePort.Value= ( (TTOptions) options ).PricePort;
				txtTTPriceSenderID.Text= ( (TTOptions) options ).PriceSenderCompId;
				txtTTPriceTargetID.Text= ( (TTOptions) options ).PriceTargetCompId;
				// DateTimePicker.Value throws if ResetAtLocalTime lies outside the picker's
				// MinDate..MaxDate.
				dtpTTConnectionResetTime.Value=( (TTOptions) options ).ResetAtLocalTime;

				// The grid is rebuilt from scratch on each visit. Each stored account becomes a
				// row whose first column is true and whose second is the account.
				grdTTAccounts.DataTable.Rows.Clear();
				for ( int i= 0; i < ( (TTOptions) options ).Accounts.Length; i++ )
					grdTTAccounts.DataTable.Rows.Add(true, ( (TTOptions) options ).Accounts[i] );

				// Blank rows with the first column true pad the grid to ten rows. Three accounts
				// give three filled rows plus seven blank ones. Twelve accounts give twelve rows
				// and no padding.
				for ( int i= grdTTAccounts.DataTable.Rows.Count; i < 10; i++ )
					grdTTAccounts.DataTable.Rows.Add(true);

				// The flag stops repeated visits from subscribing the handler again, which would
				// make OnTTPositionRollOverChanged run once per visit for a single change.
				// Subscribing after the checkbox is set means the first fill does not raise the
				// event. Later visits can raise it when the stored value differs from the box.
				if ( ! ttHandlerAdded )
					cbxTTPositionRollOver.CheckedChanged += new EventHandler(OnTTPositionRollOverChanged);

				ttHandlerAdded= true;
			}

				// Yahoo
			else if ( e.CurrentPage == pgeYahoo )
			{
				// UpdateMarketDataSeconds must fit the numeric control's range, as on the Google
				// page.
				nudYahooUpdateMarketDataSeconds.Value= ((YahooOptions) options).UpdateMarketDataSeconds;
			}

			// ZenFire
			else if ( e.CurrentPage == pgeZenFire )
			{
				// ZenFire fields are read through IBigTickOptions, so any options type shown on
				// this page must implement that interface.
				txtZenFireEnvironment.Text = ( (IBigTickOptions) options).Environment;
				txtZenFirePassword.Text = ( (IBigTickOptions) options).Password;
				txtZenFireUserName.Text = ( (IBigTickOptions) options ).User;
				// This box is inverted. Local OCO simulation is checked when native OCO orders are
				// not used.
				cbxZenFireLocalOcoSimulation.Checked= !( (IBigTickOptions) options ).UseNativeOcoOrders;
			}
		}
		#endregion
		#endregion
   }
}

/*
 * Lays out the connection wizard: welcome and general pages, per-provider settings pages, then a
 * final page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using UtilityLibrary.Wizards;

namespace VeltaLia.Gui
{
	public partial class ConnectionOptionWizard : Form
	{
		/// <summary>
		/// Creates every control and suspends layouts first; InitializeComponentPart2 to Part4 then
		/// continue the configuration.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionOptionWizard));
			this.wzdConnectOptions = new UtilityLibrary.Wizards.WizardForm();
			this.pgeWelcome = new UtilityLibrary.Wizards.WizardWelcomePage();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.pgeGeneral = new UtilityLibrary.Wizards.WizardPageBase();
			this.grpHistoricalData = new System.Windows.Forms.GroupBox();
			this.btnHistoricalDataNone = new System.Windows.Forms.RadioButton();
			this.btnHistoricalDataVeltaLia = new System.Windows.Forms.RadioButton();
			this.btnHistoricalDataNative = new System.Windows.Forms.RadioButton();
			this.cbxConnectOnStartup = new System.Windows.Forms.CheckBox();
			this.lblConnectOnStartup = new System.Windows.Forms.Label();
			this.cboBackupDatafeed = new System.Windows.Forms.ComboBox();
			this.txtBackupDatafeed = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.txtName = new System.Windows.Forms.TextBox();
			this.cboProvider = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.pgeBarChart = new UtilityLibrary.Wizards.WizardPageBase();
			this.label62 = new System.Windows.Forms.Label();
			this.txtBarChartPassword = new System.Windows.Forms.TextBox();
			this.label63 = new System.Windows.Forms.Label();
			this.txtBarChartUserName = new System.Windows.Forms.TextBox();
			this.pgeClear = new UtilityLibrary.Wizards.WizardPageBase();
			this.label87 = new System.Windows.Forms.Label();
			this.txtClearAccount = new System.Windows.Forms.TextBox();
			this.cbxClearDemoData = new System.Windows.Forms.CheckBox();
			this.cbxClearDemoTrading = new System.Windows.Forms.CheckBox();
			this.label86 = new System.Windows.Forms.Label();
			this.txtClearPassword = new System.Windows.Forms.TextBox();
			this.pgeQUAREVIA = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxQUAREVIAIncludeIndexData = new System.Windows.Forms.CheckBox();
			this.cbxQUAREVIALocalOcoSimulation = new System.Windows.Forms.CheckBox();
			this.cbxQUAREVIADemo = new System.Windows.Forms.CheckBox();
			this.label76 = new System.Windows.Forms.Label();
			this.txtQUAREVIAPassword = new System.Windows.Forms.TextBox();
			this.label77 = new System.Windows.Forms.Label();
			this.txtQUAREVIAUserName = new System.Windows.Forms.TextBox();
			this.pgeCyberTrader = new UtilityLibrary.Wizards.WizardPageBase();
			this.label4 = new System.Windows.Forms.Label();
			this.cboCyberTraderServerType = new System.Windows.Forms.ComboBox();
			this.lblAltIpAddress = new System.Windows.Forms.Label();
			this.txtCyberTraderAltIpAddress = new System.Windows.Forms.TextBox();
			this.lblCyberTraderIpAddress = new System.Windows.Forms.Label();
			this.txtCyberTraderIpAddress = new System.Windows.Forms.TextBox();
			this.lblCyberTraderAuthorizationCode = new System.Windows.Forms.Label();
			this.txtCyberTraderAuthorizationCode = new System.Windows.Forms.TextBox();
			this.lblCyberTraderPassword = new System.Windows.Forms.Label();
			this.txtCyberTraderPassword = new System.Windows.Forms.TextBox();
			this.lblCyberTraderUserName = new System.Windows.Forms.Label();
			this.txtCyberTraderUserName = new System.Windows.Forms.TextBox();
			this.pgeEsignal = new UtilityLibrary.Wizards.WizardPageBase();
			this.groupBox9 = new System.Windows.Forms.GroupBox();
			this.nudEsignalProxyPort = new System.Windows.Forms.NumericUpDown();
			this.label50 = new System.Windows.Forms.Label();
			this.label49 = new System.Windows.Forms.Label();
			this.txtEsignalProxyHost = new System.Windows.Forms.TextBox();
			this.label33 = new System.Windows.Forms.Label();
			this.txtEsignalProxyUser = new System.Windows.Forms.TextBox();
			this.label48 = new System.Windows.Forms.Label();
			this.txtEsignalProxyPassword = new System.Windows.Forms.TextBox();
			this.label23 = new System.Windows.Forms.Label();
			this.cbxESignalEnableDebug = new System.Windows.Forms.CheckBox();
			this.lblEsignalNewsServer = new System.Windows.Forms.Label();
			this.txtEsignalNewsServer = new System.Windows.Forms.TextBox();
			this.lblEsignalIntTickServer = new System.Windows.Forms.Label();
			this.txtEsignalIntTickServer = new System.Windows.Forms.TextBox();
			this.lblEsignalLevel2Server = new System.Windows.Forms.Label();
			this.txtEsignalLevel2Server = new System.Windows.Forms.TextBox();
			this.lblEsignalDailyServer = new System.Windows.Forms.Label();
			this.txtEsignalDailyServer = new System.Windows.Forms.TextBox();
			this.cbxUseStandardApi = new System.Windows.Forms.CheckBox();
			this.lblEsignalTickServer = new System.Windows.Forms.Label();
			this.txtEsignalTickServer = new System.Windows.Forms.TextBox();
			this.lblEsignalUsername = new System.Windows.Forms.Label();
			this.txtEsignalUsername = new System.Windows.Forms.TextBox();
			this.lblEsignalPassword = new System.Windows.Forms.Label();
			this.txtEsignalPassword = new System.Windows.Forms.TextBox();
			this.pgeFFastFill = new UtilityLibrary.Wizards.WizardPageBase();
			this.txtFFAccount = new System.Windows.Forms.TextBox();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.txtFFPriceUser = new System.Windows.Forms.TextBox();
			this.label34 = new System.Windows.Forms.Label();
			this.label37 = new System.Windows.Forms.Label();
			this.label38 = new System.Windows.Forms.Label();
			this.label45 = new System.Windows.Forms.Label();
			this.nudFFPricePort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.txtFFPriceTargetID = new System.Windows.Forms.TextBox();
			this.txtFFPricePassword = new System.Windows.Forms.TextBox();
			this.label46branch = new System.Windows.Forms.Label();
			this.txtFFPriceSenderID = new System.Windows.Forms.TextBox();
			this.label47branch = new System.Windows.Forms.Label();
			this.txtFFPriceHost = new System.Windows.Forms.TextBox();
			this.label51branch = new System.Windows.Forms.Label();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.txtFFOrderUser = new System.Windows.Forms.TextBox();
			this.label39 = new System.Windows.Forms.Label();
			this.label40 = new System.Windows.Forms.Label();
			this.label41 = new System.Windows.Forms.Label();
			this.label48branch = new System.Windows.Forms.Label();
			this.nudFFOrderPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.txtFFOrderTargetID = new System.Windows.Forms.TextBox();
			this.txtFFOrderPassword = new System.Windows.Forms.TextBox();
			this.label49branch = new System.Windows.Forms.Label();
			this.txtFFOrderSenderID = new System.Windows.Forms.TextBox();
			this.label50branch = new System.Windows.Forms.Label();
			this.txtFFOrderHost = new System.Windows.Forms.TextBox();
			this.cbxFFMode = new System.Windows.Forms.CheckBox();
			this.pgeFxcm = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxFxcmIsDemo = new System.Windows.Forms.CheckBox();
			this.txtFxcmIsDemo = new System.Windows.Forms.Label();
			this.label82 = new System.Windows.Forms.Label();
			this.txtFxcmPinCode = new System.Windows.Forms.TextBox();
			this.label75 = new System.Windows.Forms.Label();
			this.txtFxcmPassword = new System.Windows.Forms.TextBox();
			this.label81 = new System.Windows.Forms.Label();
			this.txtFxcmUserName = new System.Windows.Forms.TextBox();
			this.pgeGain = new UtilityLibrary.Wizards.WizardPageBase();
			this.label78 = new System.Windows.Forms.Label();
			this.txtGainBrandCode = new System.Windows.Forms.TextBox();
			this.cbxGainUserMultipleConnections = new System.Windows.Forms.CheckBox();
			this.cbxGainMode = new System.Windows.Forms.ComboBox();
			this.label42 = new System.Windows.Forms.Label();
			this.lblGainUserName = new System.Windows.Forms.Label();
			this.txtGainUserName = new System.Windows.Forms.TextBox();
			this.lblGainPassword = new System.Windows.Forms.Label();
			this.txtGainPassword = new System.Windows.Forms.TextBox();
			this.pgeGft = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxGftMode = new System.Windows.Forms.ComboBox();
			this.label80 = new System.Windows.Forms.Label();
			this.label73 = new System.Windows.Forms.Label();
			this.txtGftPassword = new System.Windows.Forms.TextBox();
			this.label74 = new System.Windows.Forms.Label();
			this.txtGftUserName = new System.Windows.Forms.TextBox();
			this.pgeGoogle = new UtilityLibrary.Wizards.WizardPageBase();
			this.label69 = new System.Windows.Forms.Label();
			this.lblGoogleDescription = new System.Windows.Forms.Label();
			this.nudGoogleUpdateMarketDataSeconds = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblGoogleUpdateMarketDataSeconds = new System.Windows.Forms.Label();
			this.pgeHosted = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxHostedConnection = new System.Windows.Forms.ComboBox();
			this.txtHostedConnection = new System.Windows.Forms.Label();
			this.label24 = new System.Windows.Forms.Label();
			this.txtHostedUserName = new System.Windows.Forms.TextBox();
			this.label31 = new System.Windows.Forms.Label();
			this.txtHostedPassword = new System.Windows.Forms.TextBox();
			this.pgeInteractiveBrokers = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxInteractiveBrokersTradeCurrencies = new System.Windows.Forms.CheckBox();
			this.nudInteractiveBrokersClientID = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label30 = new System.Windows.Forms.Label();
			this.cboInteractiveBrokersLogLevel = new System.Windows.Forms.ComboBox();
			this.chkInteractiveBrokersRunTimePopUpHandling = new System.Windows.Forms.CheckBox();
			this.chkInteractiveBrokersUserSettings = new System.Windows.Forms.CheckBox();
			this.chkInteractiveBrokersOcaSimulation = new System.Windows.Forms.CheckBox();
			this.chkInteractiveBrokersSsl = new System.Windows.Forms.CheckBox();
			this.chkInteractiveBrokersAutoLogon = new System.Windows.Forms.CheckBox();
			this.chkInteractiveBrokersTriggerAfterHours = new System.Windows.Forms.CheckBox();
			this.lblInteractiveBrokersLogLevel = new System.Windows.Forms.Label();
			this.nudInteractiveBrokersPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblInteractiveBrokersPort = new System.Windows.Forms.Label();
			this.lblInteractiveBrokersHost = new System.Windows.Forms.Label();
			this.txtInteractiveBrokersHost = new System.Windows.Forms.TextBox();
			this.lblInteractiveBrokersPassword = new System.Windows.Forms.Label();
			this.txtInteractiveBrokersPassword = new System.Windows.Forms.TextBox();
			this.lblInteractiveBrokersUserName = new System.Windows.Forms.Label();
			this.txtInteractiveBrokersUserName = new System.Windows.Forms.TextBox();
			this.pgeIQFeed = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxIQFeedCmeWaiver = new System.Windows.Forms.CheckBox();
			this.cbxIQFeedBackadjust = new System.Windows.Forms.CheckBox();
			this.label71 = new System.Windows.Forms.Label();
			this.txtIQFeedLogin = new System.Windows.Forms.TextBox();
			this.label72 = new System.Windows.Forms.Label();
			this.txtIQFeedPassword = new System.Windows.Forms.TextBox();
			this.pgeMbt = new UtilityLibrary.Wizards.WizardPageBase();
			this.chkMbtradingUseSnapShotData = new System.Windows.Forms.CheckBox();
			this.lblMbtradingServerType = new System.Windows.Forms.Label();
			this.cboMbtradingServerType = new System.Windows.Forms.ComboBox();
			this.chkMbtradingLoadNavigatorForm = new System.Windows.Forms.CheckBox();
			this.lblMbtradingPassword = new System.Windows.Forms.Label();
			this.txtMbtradingPassword = new System.Windows.Forms.TextBox();
			this.lblMbtradingUserName = new System.Windows.Forms.Label();
			this.txtMbtradingUserName = new System.Windows.Forms.TextBox();
			this.pgeOpenTick = new UtilityLibrary.Wizards.WizardPageBase();
			this.label65 = new System.Windows.Forms.Label();
			this.txtOpenTickDelayedHost = new System.Windows.Forms.TextBox();
			this.label64 = new System.Windows.Forms.Label();
			this.txtOpenTickSecondaryHost = new System.Windows.Forms.TextBox();
			this.label55 = new System.Windows.Forms.Label();
			this.txtOpenTickPrimaryHost = new System.Windows.Forms.TextBox();
			this.cbxOpenTickUseDelayedData = new System.Windows.Forms.CheckBox();
			this.label10 = new System.Windows.Forms.Label();
			this.txtOpenTickPassword = new System.Windows.Forms.TextBox();
			this.label32 = new System.Windows.Forms.Label();
			this.txtOpenTickUserName = new System.Windows.Forms.TextBox();
			this.pgePats = new UtilityLibrary.Wizards.WizardPageBase();
			this.label79 = new System.Windows.Forms.Label();
			this.cboPatsystemsCountryCode = new System.Windows.Forms.ComboBox();
			this.chkPatsystemsSsl = new System.Windows.Forms.CheckBox();
			this.lblPatsystemsServerType = new System.Windows.Forms.Label();
			this.cboPatsystemsServerType = new System.Windows.Forms.ComboBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.chkPatsystemsChangePassword = new System.Windows.Forms.CheckBox();
			this.lblPatsystemsChangePassword = new System.Windows.Forms.Label();
			this.txtPatsystemsChangePassword = new System.Windows.Forms.TextBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.nudPatsystemsPriceInterval = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblPatsystemsPriceTimeOut = new System.Windows.Forms.Label();
			this.nudPatsystemsPriceTimeOut = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblPatsystemsPriceAddress = new System.Windows.Forms.Label();
			this.txtPatsystemsPriceAddress = new System.Windows.Forms.TextBox();
			this.lbPatsystemsPricePort = new System.Windows.Forms.Label();
			this.nudPatsystemsPricePort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblPatsystemsPriceInterval = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.nudPatsystemsHostPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.nudPatsystemsHostInterval = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblPatsystemsHostTimeOut = new System.Windows.Forms.Label();
			this.txtPatsystemsHostAddress = new System.Windows.Forms.TextBox();
			this.lblPatsystemsHostPort = new System.Windows.Forms.Label();
			this.nudPatsystemsHostTimeOut = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblPatsystemsHostInterval = new System.Windows.Forms.Label();
			this.lblPatsystemsHostAddress = new System.Windows.Forms.Label();
			this.chkPatsystemsSuperTas = new System.Windows.Forms.CheckBox();
			this.lblPatsystemsTraceLevel = new System.Windows.Forms.Label();
			this.nudPatsystemsTraceLevel = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblPatsystemsPassword = new System.Windows.Forms.Label();
			this.txtPatsystemsPassword = new System.Windows.Forms.TextBox();
			this.lblPatsystemsUserName = new System.Windows.Forms.Label();
			this.txtPatsystemsUserName = new System.Windows.Forms.TextBox();
			this.pgeTeltabex = new UtilityLibrary.Wizards.WizardPageBase();
			this.label66 = new System.Windows.Forms.Label();
			this.txtTeltabexBlockId = new System.Windows.Forms.TextBox();
			this.cbxTeltabexTradeCurrencies = new System.Windows.Forms.CheckBox();
			this.groupBox13 = new System.Windows.Forms.GroupBox();
			this.txtTeltabexTickIpAddress = new System.Windows.Forms.TextBox();
			this.label60 = new System.Windows.Forms.Label();
			this.label61 = new System.Windows.Forms.Label();
			this.nudTeltabexTickPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.groupBox12 = new System.Windows.Forms.GroupBox();
			this.txtTeltabexMinuteIpAddress = new System.Windows.Forms.TextBox();
			this.label58 = new System.Windows.Forms.Label();
			this.label59 = new System.Windows.Forms.Label();
			this.nudTeltabexMinutePort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.groupBox11 = new System.Windows.Forms.GroupBox();
			this.txtTeltabexQuotesIpAddress = new System.Windows.Forms.TextBox();
			this.label56 = new System.Windows.Forms.Label();
			this.label57 = new System.Windows.Forms.Label();
			this.nudTeltabexQuotesPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.groupBox10 = new System.Windows.Forms.GroupBox();
			this.txtTeltabexTradeIpAddress = new System.Windows.Forms.TextBox();
			this.label53 = new System.Windows.Forms.Label();
			this.label52 = new System.Windows.Forms.Label();
			this.nudTeltabexTradePort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label51 = new System.Windows.Forms.Label();
			this.txtTeltabexAccountNumber = new System.Windows.Forms.TextBox();
			this.label54 = new System.Windows.Forms.Label();
			this.txtTeltabexAccessKey = new System.Windows.Forms.TextBox();
			this.pgePhoton = new UtilityLibrary.Wizards.WizardPageBase();
			this.txtPhotonAccount = new System.Windows.Forms.TextBox();
			this.label22 = new System.Windows.Forms.Label();
			this.txtLiffePhotonRoute = new System.Windows.Forms.TextBox();
			this.txtEurexPhotonRoute = new System.Windows.Forms.TextBox();
			this.txtCmePhotonRoute = new System.Windows.Forms.TextBox();
			this.txtCbotPhotonRoute = new System.Windows.Forms.TextBox();
			this.label14 = new System.Windows.Forms.Label();
			this.nudLiffePhotonSubnode = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.nudEurexPhotonSubnode = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.nudCmePhotonSubnode = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.nudCbotPhotonSubnode = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.nudPhotonSubnode = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label13 = new System.Windows.Forms.Label();
			this.btnPhotonSetAsDefault = new System.Windows.Forms.Button();
			this.label21 = new System.Windows.Forms.Label();
			this.txtLiffePhotonUserId = new System.Windows.Forms.TextBox();
			this.txtLiffePhotonPassword = new System.Windows.Forms.TextBox();
			this.txtLiffePhotonIpAddress = new System.Windows.Forms.TextBox();
			this.nudLiffePhotonPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label20 = new System.Windows.Forms.Label();
			this.txtEurexPhotonUserId = new System.Windows.Forms.TextBox();
			this.txtEurexPhotonPassword = new System.Windows.Forms.TextBox();
			this.txtEurexPhotonIpAddress = new System.Windows.Forms.TextBox();
			this.nudEurexPhotonPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label19 = new System.Windows.Forms.Label();
			this.txtCbotPhotonUserId = new System.Windows.Forms.TextBox();
			this.txtCbotPhotonPassword = new System.Windows.Forms.TextBox();
			this.txtCbotPhotonIpAddress = new System.Windows.Forms.TextBox();
			this.nudCbotPhotonPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label18 = new System.Windows.Forms.Label();
			this.txtCmePhotonUserId = new System.Windows.Forms.TextBox();
			this.txtCmePhotonPassword = new System.Windows.Forms.TextBox();
			this.txtCmePhotonIpAddress = new System.Windows.Forms.TextBox();
			this.nudCmePhotonPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label17 = new System.Windows.Forms.Label();
			this.cbxEnableTracing = new System.Windows.Forms.CheckBox();
			this.txtPhotonUserId = new System.Windows.Forms.TextBox();
			this.label7 = new System.Windows.Forms.Label();
			this.txtPhotonPassword = new System.Windows.Forms.TextBox();
			this.label6 = new System.Windows.Forms.Label();
			this.txtPhotonIpAddress = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.nudPhotonPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.pgeRan = new UtilityLibrary.Wizards.WizardPageBase();
			this.label35 = new System.Windows.Forms.Label();
			this.txtRanUserName = new System.Windows.Forms.TextBox();
			this.label36 = new System.Windows.Forms.Label();
			this.txtRanPassword = new System.Windows.Forms.TextBox();
			this.pgeSharpPoint = new UtilityLibrary.Wizards.WizardPageBase();
			this.nudSharpPointPort = new System.Windows.Forms.NumericUpDown();
			this.label3 = new System.Windows.Forms.Label();
			this.label83 = new System.Windows.Forms.Label();
			this.txtSharpPointServer = new System.Windows.Forms.TextBox();
			this.label135 = new System.Windows.Forms.Label();
			this.txtSharpPointUserName = new System.Windows.Forms.TextBox();
			this.label136 = new System.Windows.Forms.Label();
			this.txtSharpPointPassword = new System.Windows.Forms.TextBox();
			this.pgeTda = new UtilityLibrary.Wizards.WizardPageBase();
			this.cbxTdaUseProxy = new System.Windows.Forms.CheckBox();
			this.grpTdaProxy = new System.Windows.Forms.GroupBox();
			this.cbxTdaUseSocks = new System.Windows.Forms.CheckBox();
			this.label50trunc = new System.Windows.Forms.Label();
			this.txtTdaProxyPassword = new System.Windows.Forms.TextBox();
			this.label51trunc = new System.Windows.Forms.Label();
			this.txtTdaProxyUser = new System.Windows.Forms.TextBox();
			this.nudTdaProxyHttpsPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.txtTdaProxyHttpsUrl = new System.Windows.Forms.TextBox();
			this.label48trunc = new System.Windows.Forms.Label();
			this.label49trunc = new System.Windows.Forms.Label();
			this.nudTdaProxyHttpPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.txtTdaProxyHttpUrl = new System.Windows.Forms.TextBox();
			this.label46 = new System.Windows.Forms.Label();
			this.label47 = new System.Windows.Forms.Label();
			this.nudTdaLogLevel = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblTdaLogLevel = new System.Windows.Forms.Label();
			this.lblTdaLoginSite = new System.Windows.Forms.Label();
			this.txtTdaLoginSite = new System.Windows.Forms.TextBox();
			this.btnTdaSettings = new System.Windows.Forms.Button();
			this.label43 = new System.Windows.Forms.Label();
			this.txtTdaPassword = new System.Windows.Forms.TextBox();
			this.label44 = new System.Windows.Forms.Label();
			this.txtTdaUserName = new System.Windows.Forms.TextBox();
			this.pgeTrack = new UtilityLibrary.Wizards.WizardPageBase();
			this.lblTrackDataServerTye = new System.Windows.Forms.Label();
			this.cboTrackDataServerType = new System.Windows.Forms.ComboBox();
			this.lblTrackDataPassword = new System.Windows.Forms.Label();
			this.txtTrackDataPassword = new System.Windows.Forms.TextBox();
			this.lblTrackDataUserName = new System.Windows.Forms.Label();
			this.txtTrackDataUserName = new System.Windows.Forms.TextBox();
			this.pgeTT = new UtilityLibrary.Wizards.WizardPageBase();
			this.grpMisc = new System.Windows.Forms.GroupBox();
			this.label70 = new System.Windows.Forms.Label();
			this.cbxTTPositionRollOver = new System.Windows.Forms.CheckBox();
			this.label68 = new System.Windows.Forms.Label();
			this.label67 = new System.Windows.Forms.Label();
			this.dtpTTConnectionResetTime = new System.Windows.Forms.DateTimePicker();
			this.cbxTTDemoMode = new System.Windows.Forms.CheckBox();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.grdTTAccounts = new VeltaLia.Gui.Grid.NTGrid2(this.components);
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label16 = new System.Windows.Forms.Label();
			this.txtTTOrdersTargetID = new System.Windows.Forms.TextBox();
			this.label15 = new System.Windows.Forms.Label();
			this.txtTTOrdersSenderID = new System.Windows.Forms.TextBox();
			this.txtTTOrdersHost = new System.Windows.Forms.TextBox();
			this.label12 = new System.Windows.Forms.Label();
			this.label9 = new System.Windows.Forms.Label();
			this.txtTTOrdersPassword = new System.Windows.Forms.TextBox();
			this.nudTTOrdersPort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label11 = new System.Windows.Forms.Label();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.label25 = new System.Windows.Forms.Label();
			this.txtTTPriceTargetID = new System.Windows.Forms.TextBox();
			this.label26 = new System.Windows.Forms.Label();
			this.txtTTPriceSenderID = new System.Windows.Forms.TextBox();
			this.txtTTPriceHost = new System.Windows.Forms.TextBox();
			this.label27 = new System.Windows.Forms.Label();
			this.label28 = new System.Windows.Forms.Label();
			this.txtTTPricePassword = new System.Windows.Forms.TextBox();
			this.nudTTPricePort = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.label29 = new System.Windows.Forms.Label();
			this.pgeYahoo = new UtilityLibrary.Wizards.WizardPageBase();
			this.lblYahooDescription = new System.Windows.Forms.Label();
			this.nudYahooUpdateMarketDataSeconds = new VeltaLia.Gui.NumericUpDownFix(this.components);
			this.lblYahooUpdateMarketDataSeconds = new System.Windows.Forms.Label();
			this.pgeZenFire = new UtilityLibrary.Wizards.WizardPageBase();
			this.lblZenFireEnvironment = new System.Windows.Forms.Label();
			this.txtZenFireEnvironment = new System.Windows.Forms.TextBox();
			this.btnZenFireSettings = new System.Windows.Forms.Button();
			this.cbxZenFireLocalOcoSimulation = new System.Windows.Forms.CheckBox();
			this.label84 = new System.Windows.Forms.Label();
			this.txtZenFirePassword = new System.Windows.Forms.TextBox();
			this.label85 = new System.Windows.Forms.Label();
			this.txtZenFireUserName = new System.Windows.Forms.TextBox();
			this.pgeFinal = new UtilityLibrary.Wizards.WizardFinalPage();
			this.pgeGeneral.SuspendLayout();
			this.grpHistoricalData.SuspendLayout();
			this.pgeBarChart.SuspendLayout();
			this.pgeClear.SuspendLayout();
			this.pgeQUAREVIA.SuspendLayout();
			this.pgeCyberTrader.SuspendLayout();
			this.pgeEsignal.SuspendLayout();
			this.groupBox9.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudEsignalProxyPort)).BeginInit();
			this.pgeFFastFill.SuspendLayout();
			this.groupBox8.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFFPricePort)).BeginInit();
			this.groupBox6.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudFFOrderPort)).BeginInit();
			this.pgeFxcm.SuspendLayout();
			this.pgeGain.SuspendLayout();
			this.pgeGft.SuspendLayout();
			this.pgeGoogle.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudGoogleUpdateMarketDataSeconds)).BeginInit();
			this.pgeHosted.SuspendLayout();
			this.pgeInteractiveBrokers.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudInteractiveBrokersClientID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudInteractiveBrokersPort)).BeginInit();
			this.pgeIQFeed.SuspendLayout();
			this.pgeMbt.SuspendLayout();
			this.pgeOpenTick.SuspendLayout();
			this.pgePats.SuspendLayout();
			this.groupBox3.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsPriceInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsPriceTimeOut)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsPricePort)).BeginInit();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsHostPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsHostInterval)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsHostTimeOut)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsTraceLevel)).BeginInit();
			this.pgeTeltabex.SuspendLayout();
			this.groupBox13.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexTickPort)).BeginInit();
			this.groupBox12.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexMinutePort)).BeginInit();
			this.groupBox11.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexQuotesPort)).BeginInit();
			this.groupBox10.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexTradePort)).BeginInit();
			this.pgePhoton.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudLiffePhotonSubnode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEurexPhotonSubnode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCmePhotonSubnode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCbotPhotonSubnode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPhotonSubnode)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLiffePhotonPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEurexPhotonPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCbotPhotonPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCmePhotonPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPhotonPort)).BeginInit();
			this.pgeRan.SuspendLayout();
			this.pgeSharpPoint.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudSharpPointPort)).BeginInit();
			this.pgeTda.SuspendLayout();
			this.grpTdaProxy.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTdaProxyHttpsPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTdaProxyHttpPort)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTdaLogLevel)).BeginInit();
			this.pgeTrack.SuspendLayout();
			this.pgeTT.SuspendLayout();
			this.grpMisc.SuspendLayout();
			this.groupBox4.SuspendLayout();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.grdTTAccounts)).BeginInit();
			this.groupBox5.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTTOrdersPort)).BeginInit();
			this.groupBox7.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTTPricePort)).BeginInit();
			this.pgeYahoo.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudYahooUpdateMarketDataSeconds)).BeginInit();
			this.pgeZenFire.SuspendLayout();
			this.SuspendLayout();
			// 
			// wzdConnectOptions
			// 
			this.wzdConnectOptions.Dock = System.Windows.Forms.DockStyle.Fill;
			this.wzdConnectOptions.Location = new System.Drawing.Point(0, 0);
			this.wzdConnectOptions.Name = "wzdConnectOptions";
			this.wzdConnectOptions.PageIndex = 21;
			this.wzdConnectOptions.Pages.AddRange(new UtilityLibrary.Wizards.WizardPageBase[] {
            this.pgeWelcome,
            this.pgeGeneral,
            this.pgeBarChart,
            this.pgeClear,
            this.pgeQUAREVIA,
            this.pgeCyberTrader,
            this.pgeEsignal,
            this.pgeFFastFill,
            this.pgeFxcm,
            this.pgeGain,
            this.pgeGft,
            this.pgeGoogle,
            this.pgeHosted,
            this.pgeInteractiveBrokers,
            this.pgeIQFeed,
            this.pgeMbt,
            this.pgeOpenTick,
            this.pgePats,
            this.pgeTeltabex,
            this.pgePhoton,
            this.pgeRan,
            this.pgeSharpPoint,
            this.pgeTda,
            this.pgeTrack,
            this.pgeTT,
            this.pgeYahoo,
            this.pgeZenFire,
            this.pgeFinal});
			this.wzdConnectOptions.ShowCancelConfirm = false;
			this.wzdConnectOptions.Size = new System.Drawing.Size(650, 444);
			this.wzdConnectOptions.TabIndex = 0;
			this.wzdConnectOptions.Load += new System.EventHandler(this.wzdConnectOptions_Load);
			this.wzdConnectOptions.Finish += new UtilityLibrary.Wizards.WizardForm.WizardNextEventHandler(this.wzdConnectOptions_Finish);
			this.wzdConnectOptions.Cancel += new UtilityLibrary.Wizards.WizardForm.WizardCancelEventHandler(this.wzdConnectOptions_Cancel);
			this.wzdConnectOptions.Back += new UtilityLibrary.Wizards.WizardForm.WizardNextEventHandler(this.wzdConnectOptions_Back);
			this.wzdConnectOptions.Next += new UtilityLibrary.Wizards.WizardForm.WizardNextEventHandler(this.wzdConnectOptions_Next);
			this.wzdConnectOptions.PageShown += new UtilityLibrary.Wizards.WizardForm.WizardNextEventHandler(this.wzdConnectOptions_PageShown);
			// 
			// pgeWelcome
			// 
			this.pgeWelcome.BackColor = System.Drawing.SystemColors.Control;
			this.pgeWelcome.Description = "This wizard will guide you through the process of creating a new account connecti" +
				"on.";
			this.pgeWelcome.Description2 = "";
			this.pgeWelcome.HeaderImage = ((System.Drawing.Image)(resources.GetObject("pgeWelcome.HeaderImage")));
			this.pgeWelcome.ImageIndex = 0;
			this.pgeWelcome.ImageList = this.imageList;
			this.pgeWelcome.Index = 0;
			this.pgeWelcome.Name = "pgeWelcome";
			this.pgeWelcome.Size = new System.Drawing.Size(650, 397);
			this.pgeWelcome.TabIndex = 0;
			this.pgeWelcome.Title = "Create a new connection";
			this.pgeWelcome.WizardPageParent = this.wzdConnectOptions;
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imageList.ImageSize = new System.Drawing.Size(64, 64);
			this.imageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// pgeGeneral
			// 
			this.pgeGeneral.Controls.Add(this.grpHistoricalData);
			this.pgeGeneral.Controls.Add(this.cbxConnectOnStartup);
			this.pgeGeneral.Controls.Add(this.lblConnectOnStartup);
			this.pgeGeneral.Controls.Add(this.cboBackupDatafeed);
			this.pgeGeneral.Controls.Add(this.txtBackupDatafeed);
			this.pgeGeneral.Controls.Add(this.label2);
			this.pgeGeneral.Controls.Add(this.txtName);
			this.pgeGeneral.Controls.Add(this.cboProvider);
			this.pgeGeneral.Controls.Add(this.label1);
			this.pgeGeneral.Description = "Enter your general account connection information.";
			this.pgeGeneral.Index = 1;
			this.pgeGeneral.Name = "pgeGeneral";
			this.pgeGeneral.Size = new System.Drawing.Size(634, 333);
			this.pgeGeneral.TabIndex = 0;
			this.pgeGeneral.Title = "General";
			this.pgeGeneral.WizardPageParent = this.wzdConnectOptions;
			// 
			// grpHistoricalData
			// 
			this.grpHistoricalData.Controls.Add(this.btnHistoricalDataNone);
			this.grpHistoricalData.Controls.Add(this.btnHistoricalDataVeltaLia);
			this.grpHistoricalData.Controls.Add(this.btnHistoricalDataNative);
			this.grpHistoricalData.Location = new System.Drawing.Point(95, 201);
			this.grpHistoricalData.Name = "grpHistoricalData";
			this.grpHistoricalData.Size = new System.Drawing.Size(440, 120);
			this.grpHistoricalData.TabIndex = 13;
			this.grpHistoricalData.TabStop = false;
			this.grpHistoricalData.Text = "Historical Data";
			// 
			// btnHistoricalDataNone
			// 
			this.btnHistoricalDataNone.AutoSize = true;
			this.btnHistoricalDataNone.Checked = true;
			this.btnHistoricalDataNone.Location = new System.Drawing.Point(29, 88);
			this.btnHistoricalDataNone.Name = "btnHistoricalDataNone";
			this.btnHistoricalDataNone.Size = new System.Drawing.Size(383, 21);
			this.btnHistoricalDataNone.TabIndex = 2;
			this.btnHistoricalDataNone.TabStop = true;
			this.btnHistoricalDataNone.Text = "Disabled, I will use another connection for historical data";
			this.btnHistoricalDataNone.UseVisualStyleBackColor = false;
			// 
			// btnHistoricalDataVeltaLia
			// 
			this.btnHistoricalDataVeltaLia.AutoSize = true;
			this.btnHistoricalDataVeltaLia.Location = new System.Drawing.Point(29, 56);
			this.btnHistoricalDataVeltaLia.Name = "btnHistoricalDataVeltaLia";
			this.btnHistoricalDataVeltaLia.Size = new System.Drawing.Size(104, 21);
			this.btnHistoricalDataVeltaLia.TabIndex = 1;
			this.btnHistoricalDataVeltaLia.Text = "VeltaLia";
			this.btnHistoricalDataVeltaLia.UseVisualStyleBackColor = false;
			// 
			// btnHistoricalDataNative
			// 
			this.btnHistoricalDataNative.AutoSize = true;
			this.btnHistoricalDataNative.Location = new System.Drawing.Point(29, 24);
			this.btnHistoricalDataNative.Name = "btnHistoricalDataNative";
			this.btnHistoricalDataNative.Size = new System.Drawing.Size(69, 21);
			this.btnHistoricalDataNative.TabIndex = 0;
			this.btnHistoricalDataNative.Text = "Native";
			this.btnHistoricalDataNative.UseVisualStyleBackColor = false;
			// 
			// cbxConnectOnStartup
			// 
			this.cbxConnectOnStartup.Location = new System.Drawing.Point(312, 160);
			this.cbxConnectOnStartup.Name = "cbxConnectOnStartup";
			this.cbxConnectOnStartup.Size = new System.Drawing.Size(32, 24);
			this.cbxConnectOnStartup.TabIndex = 5;
			// 
			// lblConnectOnStartup
			// 
			this.lblConnectOnStartup.Location = new System.Drawing.Point(112, 160);
			this.lblConnectOnStartup.Name = "lblConnectOnStartup";
			this.lblConnectOnStartup.Size = new System.Drawing.Size(188, 23);
			this.lblConnectOnStartup.TabIndex = 12;
			this.lblConnectOnStartup.Text = "Connect on startup:";
			this.lblConnectOnStartup.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboBackupDatafeed
			// 
			this.cboBackupDatafeed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboBackupDatafeed.Location = new System.Drawing.Point(312, 120);
			this.cboBackupDatafeed.Name = "cboBackupDatafeed";
			this.cboBackupDatafeed.Size = new System.Drawing.Size(204, 24);
			this.cboBackupDatafeed.Sorted = true;
			this.cboBackupDatafeed.TabIndex = 3;
			// 
			// txtBackupDatafeed
			// 
			this.txtBackupDatafeed.Location = new System.Drawing.Point(112, 120);
			this.txtBackupDatafeed.Name = "txtBackupDatafeed";
			this.txtBackupDatafeed.Size = new System.Drawing.Size(200, 23);
			this.txtBackupDatafeed.TabIndex = 11;
			this.txtBackupDatafeed.Text = "Backup datafeed connection:";
			this.txtBackupDatafeed.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(112, 40);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(140, 23);
			this.label2.TabIndex = 10;
			this.label2.Text = "Connection name:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtName
			// 
			this.txtName.Location = new System.Drawing.Point(312, 40);
			this.txtName.Name = "txtName";
			this.txtName.Size = new System.Drawing.Size(204, 22);
			this.txtName.TabIndex = 1;
			this.txtName.Text = "MyConnection";
			// 
			// cboProvider
			// 
			this.cboProvider.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboProvider.Location = new System.Drawing.Point(312, 80);
			this.cboProvider.MaxDropDownItems = 16;
			this.cboProvider.Name = "cboProvider";
			this.cboProvider.Size = new System.Drawing.Size(204, 24);
			this.cboProvider.Sorted = true;
			this.cboProvider.TabIndex = 2;
			this.cboProvider.SelectedIndexChanged += new System.EventHandler(this.cboProvider_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(112, 80);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(92, 23);
			this.label1.TabIndex = 7;
			this.label1.Text = "Provider:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pgeBarChart
			// 
			this.pgeBarChart.Controls.Add(this.label62);
			this.pgeBarChart.Controls.Add(this.txtBarChartPassword);
			this.pgeBarChart.Controls.Add(this.label63);
			this.pgeBarChart.Controls.Add(this.txtBarChartUserName);
			this.pgeBarChart.Description = "Enter your BarChart account information.";
			this.pgeBarChart.Index = 2;
			this.pgeBarChart.Name = "pgeBarChart";
			this.pgeBarChart.Size = new System.Drawing.Size(634, 333);
			this.pgeBarChart.TabIndex = 0;
			this.pgeBarChart.Title = "BarChart";
			this.pgeBarChart.WizardPageParent = this.wzdConnectOptions;
			// 
			// label62
			// 
			this.label62.Location = new System.Drawing.Point(177, 178);
			this.label62.Name = "label62";
			this.label62.Size = new System.Drawing.Size(120, 24);
			this.label62.TabIndex = 117;
			this.label62.Text = "Password:";
			this.label62.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtBarChartPassword
			// 
			this.txtBarChartPassword.Location = new System.Drawing.Point(337, 178);
			this.txtBarChartPassword.Name = "txtBarChartPassword";
			this.txtBarChartPassword.PasswordChar = '*';
			this.txtBarChartPassword.Size = new System.Drawing.Size(120, 22);
			this.txtBarChartPassword.TabIndex = 115;
			// 
			// label63
			// 
			this.label63.Location = new System.Drawing.Point(177, 130);
			this.label63.Name = "label63";
			this.label63.Size = new System.Drawing.Size(120, 24);
			this.label63.TabIndex = 116;
			this.label63.Text = "User Name:";
			this.label63.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtBarChartUserName
			// 
			this.txtBarChartUserName.Location = new System.Drawing.Point(337, 130);
			this.txtBarChartUserName.Name = "txtBarChartUserName";
			this.txtBarChartUserName.Size = new System.Drawing.Size(120, 22);
			this.txtBarChartUserName.TabIndex = 114;
			// 
			// pgeClear
			// 
			this.pgeClear.Controls.Add(this.label87);
			this.pgeClear.Controls.Add(this.txtClearAccount);
			this.pgeClear.Controls.Add(this.cbxClearDemoData);
			this.pgeClear.Controls.Add(this.cbxClearDemoTrading);
			this.pgeClear.Controls.Add(this.label86);
			this.pgeClear.Controls.Add(this.txtClearPassword);
			this.pgeClear.Description = "Enter your Clear Corretora account information.";
			this.pgeClear.Index = 3;
			this.pgeClear.Name = "pgeClear";
			this.pgeClear.Size = new System.Drawing.Size(634, 333);
			this.pgeClear.TabIndex = 0;
			this.pgeClear.Title = "Clear Corretora";
			this.pgeClear.WizardPageParent = this.wzdConnectOptions;
			// 
			// label87
			// 
			this.label87.Location = new System.Drawing.Point(177, 100);
			this.label87.Name = "label87";
			this.label87.Size = new System.Drawing.Size(96, 24);
			this.label87.TabIndex = 126;
			this.label87.Text = "Account:";
			this.label87.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtClearAccount
			// 
			this.txtClearAccount.Location = new System.Drawing.Point(337, 98);
			this.txtClearAccount.Name = "txtClearAccount";
			this.txtClearAccount.Size = new System.Drawing.Size(120, 22);
			this.txtClearAccount.TabIndex = 120;
			// 
			// cbxClearDemoData
			// 
			this.cbxClearDemoData.AutoSize = true;
			this.cbxClearDemoData.Location = new System.Drawing.Point(337, 238);
			this.cbxClearDemoData.Name = "cbxClearDemoData";
			this.cbxClearDemoData.Size = new System.Drawing.Size(99, 21);
			this.cbxClearDemoData.TabIndex = 125;
			this.cbxClearDemoData.Text = "Demo data";
			this.cbxClearDemoData.UseVisualStyleBackColor = true;
			// 
			// cbxClearDemoTrading
			// 
			this.cbxClearDemoTrading.AutoSize = true;
			this.cbxClearDemoTrading.Location = new System.Drawing.Point(337, 201);
			this.cbxClearDemoTrading.Name = "cbxClearDemoTrading";
			this.cbxClearDemoTrading.Size = new System.Drawing.Size(115, 21);
			this.cbxClearDemoTrading.TabIndex = 124;
			this.cbxClearDemoTrading.Text = "Demo trading";
			this.cbxClearDemoTrading.UseVisualStyleBackColor = true;
			// 
			// label86
			// 
			this.label86.Location = new System.Drawing.Point(177, 154);
			this.label86.Name = "label86";
			this.label86.Size = new System.Drawing.Size(120, 24);
			this.label86.TabIndex = 123;
			this.label86.Text = "Password:";
			this.label86.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtClearPassword
			// 
			this.txtClearPassword.Location = new System.Drawing.Point(337, 154);
			this.txtClearPassword.Name = "txtClearPassword";
			this.txtClearPassword.PasswordChar = '*';
			this.txtClearPassword.Size = new System.Drawing.Size(120, 22);
			this.txtClearPassword.TabIndex = 122;
			// 
			// pgeQUAREVIA
			// 
			this.pgeQUAREVIA.Controls.Add(this.cbxQUAREVIAIncludeIndexData);
			this.pgeQUAREVIA.Controls.Add(this.cbxQUAREVIALocalOcoSimulation);
			this.pgeQUAREVIA.Controls.Add(this.cbxQUAREVIADemo);
			this.pgeQUAREVIA.Controls.Add(this.label76);
			this.pgeQUAREVIA.Controls.Add(this.txtQUAREVIAPassword);
			this.pgeQUAREVIA.Controls.Add(this.label77);
			this.pgeQUAREVIA.Controls.Add(this.txtQUAREVIAUserName);
			this.pgeQUAREVIA.Description = "Enter your QUAREVIA account information.";
			this.pgeQUAREVIA.Index = 4;
			this.pgeQUAREVIA.Name = "pgeQUAREVIA";
			this.pgeQUAREVIA.Size = new System.Drawing.Size(634, 333);
			this.pgeQUAREVIA.TabIndex = 0;
			this.pgeQUAREVIA.Title = "QUAREVIA";
			this.pgeQUAREVIA.WizardPageParent = this.wzdConnectOptions;
			// 
			// cbxQUAREVIAIncludeIndexData
			// 
			this.cbxQUAREVIAIncludeIndexData.Location = new System.Drawing.Point(306, 224);
			this.cbxQUAREVIAIncludeIndexData.Name = "cbxQUAREVIAIncludeIndexData";
			this.cbxQUAREVIAIncludeIndexData.Size = new System.Drawing.Size(229, 24);
			this.cbxQUAREVIAIncludeIndexData.TabIndex = 93;
			this.cbxQUAREVIAIncludeIndexData.Text = "Include index data";
			// 
			// cbxQUAREVIALocalOcoSimulation
			// 
			this.cbxQUAREVIALocalOcoSimulation.Location = new System.Drawing.Point(306, 271);
			this.cbxQUAREVIALocalOcoSimulation.Name = "cbxQUAREVIALocalOcoSimulation";
			this.cbxQUAREVIALocalOcoSimulation.Size = new System.Drawing.Size(229, 24);
			this.cbxQUAREVIALocalOcoSimulation.TabIndex = 94;
			this.cbxQUAREVIALocalOcoSimulation.Text = "Local OCO simulation";
			// 
			// cbxQUAREVIADemo
			// 
			this.cbxQUAREVIADemo.Location = new System.Drawing.Point(306, 177);
			this.cbxQUAREVIADemo.Name = "cbxQUAREVIADemo";
			this.cbxQUAREVIADemo.Size = new System.Drawing.Size(115, 24);
			this.cbxQUAREVIADemo.TabIndex = 92;
			this.cbxQUAREVIADemo.Text = "Demo mode";
			// 
			// label76
			// 
			this.label76.Location = new System.Drawing.Point(178, 120);
			this.label76.Name = "label76";
			this.label76.Size = new System.Drawing.Size(88, 24);
			this.label76.TabIndex = 89;
			this.label76.Text = "Password:";
			this.label76.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtQUAREVIAPassword
			// 
			this.txtQUAREVIAPassword.Location = new System.Drawing.Point(306, 120);
			this.txtQUAREVIAPassword.Name = "txtQUAREVIAPassword";
			this.txtQUAREVIAPassword.PasswordChar = '*';
			this.txtQUAREVIAPassword.Size = new System.Drawing.Size(120, 22);
			this.txtQUAREVIAPassword.TabIndex = 91;
			// 
			// label77
			// 
			this.label77.Location = new System.Drawing.Point(178, 64);
			this.label77.Name = "label77";
			this.label77.Size = new System.Drawing.Size(96, 24);
			this.label77.TabIndex = 88;
			this.label77.Text = "User Name:";
			this.label77.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtQUAREVIAUserName
			// 
			this.txtQUAREVIAUserName.Location = new System.Drawing.Point(306, 64);
			this.txtQUAREVIAUserName.Name = "txtQUAREVIAUserName";
			this.txtQUAREVIAUserName.Size = new System.Drawing.Size(120, 22);
			this.txtQUAREVIAUserName.TabIndex = 90;
			// 
			// pgeCyberTrader
			// 
			this.pgeCyberTrader.Controls.Add(this.label4);
			this.pgeCyberTrader.Controls.Add(this.cboCyberTraderServerType);
			this.pgeCyberTrader.Controls.Add(this.lblAltIpAddress);
			this.pgeCyberTrader.Controls.Add(this.txtCyberTraderAltIpAddress);
			this.pgeCyberTrader.Controls.Add(this.lblCyberTraderIpAddress);
			this.pgeCyberTrader.Controls.Add(this.txtCyberTraderIpAddress);
			this.pgeCyberTrader.Controls.Add(this.lblCyberTraderAuthorizationCode);
			this.pgeCyberTrader.Controls.Add(this.txtCyberTraderAuthorizationCode);
			this.pgeCyberTrader.Controls.Add(this.lblCyberTraderPassword);
			this.pgeCyberTrader.Controls.Add(this.txtCyberTraderPassword);
			this.pgeCyberTrader.Controls.Add(this.lblCyberTraderUserName);
			this.pgeCyberTrader.Controls.Add(this.txtCyberTraderUserName);
			this.pgeCyberTrader.Description = "Enter your CyberTrader account information.";
			this.pgeCyberTrader.Index = 5;
			this.pgeCyberTrader.Name = "pgeCyberTrader";
			this.pgeCyberTrader.Size = new System.Drawing.Size(634, 333);
			this.pgeCyberTrader.TabIndex = 0;
			this.pgeCyberTrader.Title = "CyberTrader";
			this.pgeCyberTrader.WizardPageParent = this.wzdConnectOptions;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(177, 274);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(120, 24);
			this.label4.TabIndex = 117;
			this.label4.Text = "Server Type:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboCyberTraderServerType
			// 
			this.cboCyberTraderServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboCyberTraderServerType.Location = new System.Drawing.Point(337, 274);
			this.cboCyberTraderServerType.Name = "cboCyberTraderServerType";
			this.cboCyberTraderServerType.Size = new System.Drawing.Size(120, 24);
			this.cboCyberTraderServerType.Sorted = true;
			this.cboCyberTraderServerType.TabIndex = 111;
			// 
			// lblAltIpAddress
			// 
			this.lblAltIpAddress.Location = new System.Drawing.Point(177, 226);
			this.lblAltIpAddress.Name = "lblAltIpAddress";
			this.lblAltIpAddress.Size = new System.Drawing.Size(120, 24);
			this.lblAltIpAddress.TabIndex = 116;
			this.lblAltIpAddress.Text = "Alt IP Address:";
			this.lblAltIpAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCyberTraderAltIpAddress
			// 
			this.txtCyberTraderAltIpAddress.Location = new System.Drawing.Point(337, 226);
			this.txtCyberTraderAltIpAddress.Name = "txtCyberTraderAltIpAddress";
			this.txtCyberTraderAltIpAddress.Size = new System.Drawing.Size(120, 22);
			this.txtCyberTraderAltIpAddress.TabIndex = 110;
			// 
			// lblCyberTraderIpAddress
			// 
			this.lblCyberTraderIpAddress.Location = new System.Drawing.Point(177, 178);
			this.lblCyberTraderIpAddress.Name = "lblCyberTraderIpAddress";
			this.lblCyberTraderIpAddress.Size = new System.Drawing.Size(120, 24);
			this.lblCyberTraderIpAddress.TabIndex = 115;
			this.lblCyberTraderIpAddress.Text = "IP Address:";
			this.lblCyberTraderIpAddress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCyberTraderIpAddress
			// 
			this.txtCyberTraderIpAddress.Location = new System.Drawing.Point(337, 178);
			this.txtCyberTraderIpAddress.Name = "txtCyberTraderIpAddress";
			this.txtCyberTraderIpAddress.Size = new System.Drawing.Size(120, 22);
			this.txtCyberTraderIpAddress.TabIndex = 109;
			// 
			// lblCyberTraderAuthorizationCode
			// 
			this.lblCyberTraderAuthorizationCode.Location = new System.Drawing.Point(177, 130);
			this.lblCyberTraderAuthorizationCode.Name = "lblCyberTraderAuthorizationCode";
			this.lblCyberTraderAuthorizationCode.Size = new System.Drawing.Size(125, 24);
			this.lblCyberTraderAuthorizationCode.TabIndex = 114;
			this.lblCyberTraderAuthorizationCode.Text = "Authorization Code:";
			this.lblCyberTraderAuthorizationCode.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCyberTraderAuthorizationCode
			// 
			this.txtCyberTraderAuthorizationCode.Location = new System.Drawing.Point(337, 130);
			this.txtCyberTraderAuthorizationCode.Name = "txtCyberTraderAuthorizationCode";
			this.txtCyberTraderAuthorizationCode.Size = new System.Drawing.Size(120, 22);
			this.txtCyberTraderAuthorizationCode.TabIndex = 108;
			// 
			// lblCyberTraderPassword
			// 
			this.lblCyberTraderPassword.Location = new System.Drawing.Point(177, 82);
			this.lblCyberTraderPassword.Name = "lblCyberTraderPassword";
			this.lblCyberTraderPassword.Size = new System.Drawing.Size(120, 24);
			this.lblCyberTraderPassword.TabIndex = 113;
			this.lblCyberTraderPassword.Text = "Password:";
			this.lblCyberTraderPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCyberTraderPassword
			// 
			this.txtCyberTraderPassword.Location = new System.Drawing.Point(337, 82);
			this.txtCyberTraderPassword.Name = "txtCyberTraderPassword";
			this.txtCyberTraderPassword.PasswordChar = '*';
			this.txtCyberTraderPassword.Size = new System.Drawing.Size(120, 22);
			this.txtCyberTraderPassword.TabIndex = 107;
			// 
			// lblCyberTraderUserName
			// 
			this.lblCyberTraderUserName.Location = new System.Drawing.Point(177, 34);
			this.lblCyberTraderUserName.Name = "lblCyberTraderUserName";
			this.lblCyberTraderUserName.Size = new System.Drawing.Size(120, 24);
			this.lblCyberTraderUserName.TabIndex = 112;
			this.lblCyberTraderUserName.Text = "User Name:";
			this.lblCyberTraderUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtCyberTraderUserName
			// 
			this.txtCyberTraderUserName.Location = new System.Drawing.Point(337, 34);
			this.txtCyberTraderUserName.Name = "txtCyberTraderUserName";
			this.txtCyberTraderUserName.Size = new System.Drawing.Size(120, 22);
			this.txtCyberTraderUserName.TabIndex = 106;
			// 
			// pgeEsignal
			// 
			this.pgeEsignal.Controls.Add(this.groupBox9);
			this.pgeEsignal.Controls.Add(this.label23);
			this.pgeEsignal.Controls.Add(this.cbxESignalEnableDebug);
			this.pgeEsignal.Controls.Add(this.lblEsignalNewsServer);
			this.pgeEsignal.Controls.Add(this.txtEsignalNewsServer);
			this.pgeEsignal.Controls.Add(this.lblEsignalIntTickServer);
			this.pgeEsignal.Controls.Add(this.txtEsignalIntTickServer);
			this.pgeEsignal.Controls.Add(this.lblEsignalLevel2Server);
			this.pgeEsignal.Controls.Add(this.txtEsignalLevel2Server);
			this.pgeEsignal.Controls.Add(this.lblEsignalDailyServer);
			this.pgeEsignal.Controls.Add(this.txtEsignalDailyServer);
			this.pgeEsignal.Controls.Add(this.cbxUseStandardApi);
			this.pgeEsignal.Controls.Add(this.lblEsignalTickServer);
			this.pgeEsignal.Controls.Add(this.txtEsignalTickServer);
			this.pgeEsignal.Controls.Add(this.lblEsignalUsername);
			this.pgeEsignal.Controls.Add(this.txtEsignalUsername);
			this.pgeEsignal.Controls.Add(this.lblEsignalPassword);
			this.pgeEsignal.Controls.Add(this.txtEsignalPassword);
			this.pgeEsignal.Description = "Enter your eSignal account information.";
			this.pgeEsignal.Index = 6;
			this.pgeEsignal.Name = "pgeEsignal";
			this.pgeEsignal.Size = new System.Drawing.Size(634, 333);
			this.pgeEsignal.TabIndex = 0;
			this.pgeEsignal.Title = "eSignal";
			this.pgeEsignal.WizardPageParent = this.wzdConnectOptions;
			// 
			// groupBox9
			// 
			this.groupBox9.Controls.Add(this.nudEsignalProxyPort);
			this.groupBox9.Controls.Add(this.label50);
			this.groupBox9.Controls.Add(this.label49);
			this.groupBox9.Controls.Add(this.txtEsignalProxyHost);
			this.groupBox9.Controls.Add(this.label33);
			this.groupBox9.Controls.Add(this.txtEsignalProxyUser);
			this.groupBox9.Controls.Add(this.label48);
			this.groupBox9.Controls.Add(this.txtEsignalProxyPassword);
			this.groupBox9.Location = new System.Drawing.Point(59, 168);
			this.groupBox9.Name = "groupBox9";
			this.groupBox9.Size = new System.Drawing.Size(254, 153);
			this.groupBox9.TabIndex = 93;
			this.groupBox9.TabStop = false;
			this.groupBox9.Text = "Proxy (optional)";
			// 
			// nudEsignalProxyPort
			// 
			this.nudEsignalProxyPort.Location = new System.Drawing.Point(113, 54);
			this.nudEsignalProxyPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.nudEsignalProxyPort.Name = "nudEsignalProxyPort";
			this.nudEsignalProxyPort.Size = new System.Drawing.Size(120, 22);
			this.nudEsignalProxyPort.TabIndex = 73;
			// 
			// label50
			// 
			this.label50.Location = new System.Drawing.Point(10, 54);
			this.label50.Name = "label50";
			this.label50.Size = new System.Drawing.Size(84, 24);
			this.label50.TabIndex = 88;
			this.label50.Text = "Port:";
			this.label50.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label49
			// 
			this.label49.Location = new System.Drawing.Point(10, 21);
			this.label49.Name = "label49";
			this.label49.Size = new System.Drawing.Size(87, 24);
			this.label49.TabIndex = 87;
			this.label49.Text = "Host:";
			this.label49.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalProxyHost
			// 
			this.txtEsignalProxyHost.Location = new System.Drawing.Point(113, 21);
			this.txtEsignalProxyHost.Name = "txtEsignalProxyHost";
			this.txtEsignalProxyHost.Size = new System.Drawing.Size(120, 22);
			this.txtEsignalProxyHost.TabIndex = 72;
			// 
			// label33
			// 
			this.label33.Location = new System.Drawing.Point(10, 87);
			this.label33.Name = "label33";
			this.label33.Size = new System.Drawing.Size(94, 24);
			this.label33.TabIndex = 85;
			this.label33.Text = "User Name:";
			this.label33.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalProxyUser
			// 
			this.txtEsignalProxyUser.Location = new System.Drawing.Point(113, 87);
			this.txtEsignalProxyUser.Name = "txtEsignalProxyUser";
			this.txtEsignalProxyUser.Size = new System.Drawing.Size(120, 22);
			this.txtEsignalProxyUser.TabIndex = 74;
			// 
			// label48
			// 
			this.label48.Location = new System.Drawing.Point(10, 120);
			this.label48.Name = "label48";
			this.label48.Size = new System.Drawing.Size(92, 24);
			this.label48.TabIndex = 84;
			this.label48.Text = "Password:";
			this.label48.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalProxyPassword
			// 
			this.txtEsignalProxyPassword.Location = new System.Drawing.Point(113, 120);
			this.txtEsignalProxyPassword.Name = "txtEsignalProxyPassword";
			this.txtEsignalProxyPassword.PasswordChar = '*';
			this.txtEsignalProxyPassword.Size = new System.Drawing.Size(120, 22);
			this.txtEsignalProxyPassword.TabIndex = 75;
			// 
			// label23
			// 
			this.label23.Location = new System.Drawing.Point(13, 16);
			InitializeComponentPart2();
			InitializeComponentPart3();
			InitializeComponentPart4();
		}
	}
}

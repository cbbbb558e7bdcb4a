/*
 * Holds every control field of the connection options wizard together with its editing state, and
 * builds the starting form. The constructor creates the controls, fills cboProvider with the brand
 * names of the licensed providers that Makes accepts, selects the first of them and hooks the
 * form's help request. Makes is static and internal, so the same provider filter can be asked for
 * without an instance. Dispose releases the components container before the base Form runs its own
 * cleanup.
 */
using System.ComponentModel;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Declaration part of the connection wizard: the controls InitializeComponent and its parts
	/// create, the options being edited and the wizard's state.
	/// </summary>
	public partial class ConnectionOptionWizard : Form
	{
		#region Variables
		/// <summary>
		/// Container for components that are disposed with the form; Dispose releases it only when
		/// disposing is true and the field has been assigned, since it stays null otherwise.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button btnPhotonSetAsDefault;
		private System.Windows.Forms.Button btnTdaSettings;
		private System.Windows.Forms.Button btnZenFireSettings;
		/// <summary>
		/// Both the cbx and the chk prefix name CheckBox fields here, and cbx also names three
		/// ComboBoxes below, so a field's declared type, not its prefix, decides whether it offers
		/// Checked or SelectedItem.
		/// </summary>
		private System.Windows.Forms.CheckBox cbxClearDemoData;
		private System.Windows.Forms.CheckBox cbxClearDemoTrading;
		private System.Windows.Forms.CheckBox cbxConnectOnStartup;
		private System.Windows.Forms.CheckBox cbxESignalEnableDebug;
		private System.Windows.Forms.CheckBox cbxEnableTracing;
		private System.Windows.Forms.CheckBox cbxFFMode;
		private System.Windows.Forms.CheckBox cbxFxcmIsDemo;
		private System.Windows.Forms.CheckBox cbxGainUserMultipleConnections;
		private System.Windows.Forms.CheckBox cbxIQFeedBackadjust;
		private System.Windows.Forms.CheckBox cbxIQFeedCmeWaiver;
		private System.Windows.Forms.CheckBox cbxInteractiveBrokersTradeCurrencies;
		private System.Windows.Forms.CheckBox cbxOpenTickUseDelayedData;
		private System.Windows.Forms.CheckBox cbxQUAREVIADemo;
		private System.Windows.Forms.CheckBox cbxQUAREVIAIncludeIndexData;
		private System.Windows.Forms.CheckBox cbxQUAREVIALocalOcoSimulation;
		private System.Windows.Forms.CheckBox cbxTTDemoMode;
		private System.Windows.Forms.CheckBox cbxTTPositionRollOver;
		private System.Windows.Forms.CheckBox cbxTdaUseProxy;
		private System.Windows.Forms.CheckBox cbxTdaUseSocks;
		private System.Windows.Forms.CheckBox cbxTeltabexTradeCurrencies;
		private System.Windows.Forms.CheckBox cbxUseStandardApi;
		private System.Windows.Forms.CheckBox cbxZenFireLocalOcoSimulation;
		private System.Windows.Forms.CheckBox chkInteractiveBrokersAutoLogon;
		private System.Windows.Forms.CheckBox chkInteractiveBrokersOcaSimulation;
		private System.Windows.Forms.CheckBox chkInteractiveBrokersRunTimePopUpHandling;
		private System.Windows.Forms.CheckBox chkInteractiveBrokersSsl;
		private System.Windows.Forms.CheckBox chkInteractiveBrokersTriggerAfterHours;
		private System.Windows.Forms.CheckBox chkInteractiveBrokersUserSettings;
		private System.Windows.Forms.CheckBox chkMbtradingLoadNavigatorForm;
		private System.Windows.Forms.CheckBox chkMbtradingUseSnapShotData;
		private System.Windows.Forms.CheckBox chkPatsystemsChangePassword;
		private System.Windows.Forms.CheckBox chkPatsystemsSsl;
		private System.Windows.Forms.CheckBox chkPatsystemsSuperTas;
		/// <summary>
		/// A ComboBox reports its choice through SelectedIndex or SelectedItem, and SelectedIndex
		/// is -1 while nothing is chosen.
		/// </summary>
		private System.Windows.Forms.ComboBox cboBackupDatafeed;
		private System.Windows.Forms.ComboBox cboCyberTraderServerType;
		private System.Windows.Forms.ComboBox cboInteractiveBrokersLogLevel;
		private System.Windows.Forms.ComboBox cboMbtradingServerType;
		private System.Windows.Forms.ComboBox cboPatsystemsCountryCode;
		private System.Windows.Forms.ComboBox cboPatsystemsServerType;
		/// <summary>
		/// Filled by the constructor with Globals.Provider2Brand strings rather than Provider
		/// values, in the order of Cbi.License.LicensedProviders minus the providers Makes rejects;
		/// an item's index therefore need not match the Provider enumeration, so map the brand text
		/// back to a provider instead of casting the index.
		/// </summary>
		private System.Windows.Forms.ComboBox cboProvider;
		private System.Windows.Forms.ComboBox cboTrackDataServerType;
		/// <summary>
		/// cbxGainMode, cbxGftMode and cbxHostedConnection are ComboBoxes, not CheckBoxes, despite
		/// their prefix; they have no Checked property, so code written for a check box will not
		/// compile against them.
		/// </summary>
		private System.Windows.Forms.ComboBox cbxGainMode;
		private System.Windows.Forms.ComboBox cbxGftMode;
		private System.Windows.Forms.ComboBox cbxHostedConnection;
		/// <summary>
		/// The only DateTimePicker on the form; its Value is always a full DateTime, date part
		/// included, whatever format the control displays.
		/// </summary>
		private System.Windows.Forms.DateTimePicker dtpTTConnectionResetTime;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox10;
		private System.Windows.Forms.GroupBox groupBox11;
		private System.Windows.Forms.GroupBox groupBox12;
		private System.Windows.Forms.GroupBox groupBox13;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.GroupBox groupBox9;
		private System.Windows.Forms.GroupBox grpHistoricalData;
		private System.Windows.Forms.GroupBox grpMisc;
		private System.Windows.Forms.GroupBox grpTdaProxy;
		private System.Windows.Forms.ImageList imageList;
		/// <summary>
		/// Labels named only by number carry no hint of their text, and the numbers are not
		/// contiguous (label135 and label136 sit beside label13 in name order), so find a label by
		/// the control it describes rather than by its number.
		/// </summary>
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label13;
		private System.Windows.Forms.Label label135;
		private System.Windows.Forms.Label label136;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label label19;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label20;
		private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label25;
		private System.Windows.Forms.Label label26;
		private System.Windows.Forms.Label label27;
		private System.Windows.Forms.Label label28;
		private System.Windows.Forms.Label label29;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label30;
		private System.Windows.Forms.Label label31;
		private System.Windows.Forms.Label label32;
		private System.Windows.Forms.Label label33;
		private System.Windows.Forms.Label label34;
		private System.Windows.Forms.Label label35;
		private System.Windows.Forms.Label label36;
		private System.Windows.Forms.Label label37;
		private System.Windows.Forms.Label label38;
		private System.Windows.Forms.Label label39;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.Label label40;
		private System.Windows.Forms.Label label41;
		private System.Windows.Forms.Label label42;
		private System.Windows.Forms.Label label43;
		private System.Windows.Forms.Label label44;
		private System.Windows.Forms.Label label45;
		private System.Windows.Forms.Label label46;
		private System.Windows.Forms.Label label46branch;
		private System.Windows.Forms.Label label47;
		private System.Windows.Forms.Label label47branch;
		private System.Windows.Forms.Label label48;
		private System.Windows.Forms.Label label48branch;
		private System.Windows.Forms.Label label48trunc;
		private System.Windows.Forms.Label label49;
		private System.Windows.Forms.Label label49branch;
		private System.Windows.Forms.Label label49trunc;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label50;
		private System.Windows.Forms.Label label50branch;
		private System.Windows.Forms.Label label50trunc;
		private System.Windows.Forms.Label label51;
		private System.Windows.Forms.Label label51branch;
		private System.Windows.Forms.Label label51trunc;
		private System.Windows.Forms.Label label52;
		private System.Windows.Forms.Label label53;
		private System.Windows.Forms.Label label54;
		private System.Windows.Forms.Label label55;
		private System.Windows.Forms.Label label56;
		private System.Windows.Forms.Label label57;
		private System.Windows.Forms.Label label58;
		private System.Windows.Forms.Label label59;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label60;
		private System.Windows.Forms.Label label61;
		private System.Windows.Forms.Label label62;
		private System.Windows.Forms.Label label63;
		private System.Windows.Forms.Label label64;
		private System.Windows.Forms.Label label65;
		private System.Windows.Forms.Label label66;
		private System.Windows.Forms.Label label67;
		private System.Windows.Forms.Label label68;
		private System.Windows.Forms.Label label69;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label70;
		private System.Windows.Forms.Label label71;
		private System.Windows.Forms.Label label72;
		private System.Windows.Forms.Label label73;
		private System.Windows.Forms.Label label74;
		private System.Windows.Forms.Label label75;
		private System.Windows.Forms.Label label76;
		private System.Windows.Forms.Label label77;
		private System.Windows.Forms.Label label78;
		private System.Windows.Forms.Label label79;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label80;
		private System.Windows.Forms.Label label81;
		private System.Windows.Forms.Label label82;
		private System.Windows.Forms.Label label83;
		private System.Windows.Forms.Label label84;
		private System.Windows.Forms.Label label85;
		private System.Windows.Forms.Label label86;
		private System.Windows.Forms.Label label87;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label lbPatsystemsPricePort;
		private System.Windows.Forms.Label lblAltIpAddress;
		private System.Windows.Forms.Label lblConnectOnStartup;
		private System.Windows.Forms.Label lblCyberTraderAuthorizationCode;
		private System.Windows.Forms.Label lblCyberTraderIpAddress;
		private System.Windows.Forms.Label lblCyberTraderPassword;
		private System.Windows.Forms.Label lblCyberTraderUserName;
		private System.Windows.Forms.Label lblEsignalDailyServer;
		private System.Windows.Forms.Label lblEsignalIntTickServer;
		private System.Windows.Forms.Label lblEsignalLevel2Server;
		private System.Windows.Forms.Label lblEsignalNewsServer;
		private System.Windows.Forms.Label lblEsignalPassword;
		private System.Windows.Forms.Label lblEsignalTickServer;
		private System.Windows.Forms.Label lblEsignalUsername;
		private System.Windows.Forms.Label lblGainPassword;
		private System.Windows.Forms.Label lblGainUserName;
		private System.Windows.Forms.Label lblGoogleDescription;
		private System.Windows.Forms.Label lblGoogleUpdateMarketDataSeconds;
		private System.Windows.Forms.Label lblInteractiveBrokersHost;
		private System.Windows.Forms.Label lblInteractiveBrokersLogLevel;
		private System.Windows.Forms.Label lblInteractiveBrokersPassword;
		private System.Windows.Forms.Label lblInteractiveBrokersPort;
		private System.Windows.Forms.Label lblInteractiveBrokersUserName;
		private System.Windows.Forms.Label lblMbtradingPassword;
		private System.Windows.Forms.Label lblMbtradingServerType;
		private System.Windows.Forms.Label lblMbtradingUserName;
		private System.Windows.Forms.Label lblPatsystemsChangePassword;
		private System.Windows.Forms.Label lblPatsystemsHostAddress;
		private System.Windows.Forms.Label lblPatsystemsHostInterval;
		private System.Windows.Forms.Label lblPatsystemsHostPort;
		private System.Windows.Forms.Label lblPatsystemsHostTimeOut;
		private System.Windows.Forms.Label lblPatsystemsPassword;
		private System.Windows.Forms.Label lblPatsystemsPriceAddress;
		private System.Windows.Forms.Label lblPatsystemsPriceInterval;
		private System.Windows.Forms.Label lblPatsystemsPriceTimeOut;
		private System.Windows.Forms.Label lblPatsystemsServerType;
		private System.Windows.Forms.Label lblPatsystemsTraceLevel;
		private System.Windows.Forms.Label lblPatsystemsUserName;
		private System.Windows.Forms.Label lblTdaLogLevel;
		private System.Windows.Forms.Label lblTdaLoginSite;
		private System.Windows.Forms.Label lblTrackDataPassword;
		private System.Windows.Forms.Label lblTrackDataServerTye;
		private System.Windows.Forms.Label lblTrackDataUserName;
		private System.Windows.Forms.Label lblYahooDescription;
		private System.Windows.Forms.Label lblYahooUpdateMarketDataSeconds;
		private System.Windows.Forms.Label lblZenFireEnvironment;
		/// <summary>
		/// txtBackupDatafeed, txtFxcmIsDemo and txtHostedConnection are Labels, not TextBoxes,
		/// despite their prefix: they show text the user cannot edit, so nothing typed can be read
		/// back from them.
		/// </summary>
		private System.Windows.Forms.Label txtBackupDatafeed;
		private System.Windows.Forms.Label txtFxcmIsDemo;
		private System.Windows.Forms.Label txtHostedConnection;
		/// <summary>
		/// nudEsignalProxyPort and nudSharpPointPort are plain NumericUpDown controls, while every
		/// other numeric input here is a VeltaLia.Gui.NumericUpDownFix; whatever that type does
		/// differently does not apply to these two, so a change meant for all numeric inputs has to
		/// handle both types.
		/// </summary>
		private System.Windows.Forms.NumericUpDown nudEsignalProxyPort;
		private System.Windows.Forms.NumericUpDown nudSharpPointPort;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// RadioButtons despite the btn prefix; WinForms lets only one radio button within the same
		/// parent container be checked at a time, so if these three share a parent, checking one
		/// clears the other two.
		/// </summary>
		private System.Windows.Forms.RadioButton btnHistoricalDataNative;
		private System.Windows.Forms.RadioButton btnHistoricalDataNone;
		private System.Windows.Forms.RadioButton btnHistoricalDataVeltaLia;
		/// <summary>
		/// Every txt field from here on is an editable TextBox; the three txt fields declared above
		/// as Labels are the only exceptions.
		/// </summary>
		private System.Windows.Forms.TextBox txtBarChartPassword;
		private System.Windows.Forms.TextBox txtBarChartUserName;
		private System.Windows.Forms.TextBox txtCbotPhotonIpAddress;
		private System.Windows.Forms.TextBox txtCbotPhotonPassword;
		private System.Windows.Forms.TextBox txtCbotPhotonRoute;
		private System.Windows.Forms.TextBox txtCbotPhotonUserId;
		private System.Windows.Forms.TextBox txtClearAccount;
		private System.Windows.Forms.TextBox txtClearPassword;
		private System.Windows.Forms.TextBox txtCmePhotonIpAddress;
		private System.Windows.Forms.TextBox txtCmePhotonPassword;
		private System.Windows.Forms.TextBox txtCmePhotonRoute;
		private System.Windows.Forms.TextBox txtCmePhotonUserId;
		private System.Windows.Forms.TextBox txtCyberTraderAltIpAddress;
		private System.Windows.Forms.TextBox txtCyberTraderAuthorizationCode;
		private System.Windows.Forms.TextBox txtCyberTraderIpAddress;
		private System.Windows.Forms.TextBox txtCyberTraderPassword;
		private System.Windows.Forms.TextBox txtCyberTraderUserName;
		private System.Windows.Forms.TextBox txtEsignalDailyServer;
		private System.Windows.Forms.TextBox txtEsignalIntTickServer;
		private System.Windows.Forms.TextBox txtEsignalLevel2Server;
		private System.Windows.Forms.TextBox txtEsignalNewsServer;
		private System.Windows.Forms.TextBox txtEsignalPassword;
		private System.Windows.Forms.TextBox txtEsignalProxyHost;
		private System.Windows.Forms.TextBox txtEsignalProxyPassword;
		private System.Windows.Forms.TextBox txtEsignalProxyUser;
		private System.Windows.Forms.TextBox txtEsignalTickServer;
		private System.Windows.Forms.TextBox txtEsignalUsername;
		private System.Windows.Forms.TextBox txtEurexPhotonIpAddress;
		private System.Windows.Forms.TextBox txtEurexPhotonPassword;
		private System.Windows.Forms.TextBox txtEurexPhotonRoute;
		private System.Windows.Forms.TextBox txtEurexPhotonUserId;
		private System.Windows.Forms.TextBox txtFFAccount;
		private System.Windows.Forms.TextBox txtFFOrderHost;
		private System.Windows.Forms.TextBox txtFFOrderPassword;
		private System.Windows.Forms.TextBox txtFFOrderSenderID;
		private System.Windows.Forms.TextBox txtFFOrderTargetID;
		private System.Windows.Forms.TextBox txtFFOrderUser;
		private System.Windows.Forms.TextBox txtFFPriceHost;
		private System.Windows.Forms.TextBox txtFFPricePassword;
		private System.Windows.Forms.TextBox txtFFPriceSenderID;
		private System.Windows.Forms.TextBox txtFFPriceTargetID;
		private System.Windows.Forms.TextBox txtFFPriceUser;
		private System.Windows.Forms.TextBox txtFxcmPassword;
		private System.Windows.Forms.TextBox txtFxcmPinCode;
		private System.Windows.Forms.TextBox txtFxcmUserName;
		private System.Windows.Forms.TextBox txtGainBrandCode;
		private System.Windows.Forms.TextBox txtGainPassword;
		private System.Windows.Forms.TextBox txtGainUserName;
		private System.Windows.Forms.TextBox txtGftPassword;
		private System.Windows.Forms.TextBox txtGftUserName;
		private System.Windows.Forms.TextBox txtHostedPassword;
		private System.Windows.Forms.TextBox txtHostedUserName;
		private System.Windows.Forms.TextBox txtIQFeedLogin;
		private System.Windows.Forms.TextBox txtIQFeedPassword;
		private System.Windows.Forms.TextBox txtInteractiveBrokersHost;
		private System.Windows.Forms.TextBox txtInteractiveBrokersPassword;
		private System.Windows.Forms.TextBox txtInteractiveBrokersUserName;
		private System.Windows.Forms.TextBox txtLiffePhotonIpAddress;
		private System.Windows.Forms.TextBox txtLiffePhotonPassword;
		private System.Windows.Forms.TextBox txtLiffePhotonRoute;
		private System.Windows.Forms.TextBox txtLiffePhotonUserId;
		private System.Windows.Forms.TextBox txtMbtradingPassword;
		private System.Windows.Forms.TextBox txtMbtradingUserName;
		private System.Windows.Forms.TextBox txtName;
		private System.Windows.Forms.TextBox txtOpenTickDelayedHost;
		private System.Windows.Forms.TextBox txtOpenTickPassword;
		private System.Windows.Forms.TextBox txtOpenTickPrimaryHost;
		private System.Windows.Forms.TextBox txtOpenTickSecondaryHost;
		private System.Windows.Forms.TextBox txtOpenTickUserName;
		private System.Windows.Forms.TextBox txtPatsystemsChangePassword;
		private System.Windows.Forms.TextBox txtPatsystemsHostAddress;
		private System.Windows.Forms.TextBox txtPatsystemsPassword;
		private System.Windows.Forms.TextBox txtPatsystemsPriceAddress;
		private System.Windows.Forms.TextBox txtPatsystemsUserName;
		private System.Windows.Forms.TextBox txtPhotonAccount;
		private System.Windows.Forms.TextBox txtPhotonIpAddress;
		private System.Windows.Forms.TextBox txtPhotonPassword;
		private System.Windows.Forms.TextBox txtPhotonUserId;
		private System.Windows.Forms.TextBox txtQUAREVIAPassword;
		private System.Windows.Forms.TextBox txtQUAREVIAUserName;
		private System.Windows.Forms.TextBox txtRanPassword;
		private System.Windows.Forms.TextBox txtRanUserName;
		private System.Windows.Forms.TextBox txtSharpPointPassword;
		private System.Windows.Forms.TextBox txtSharpPointServer;
		private System.Windows.Forms.TextBox txtSharpPointUserName;
		private System.Windows.Forms.TextBox txtTTOrdersHost;
		private System.Windows.Forms.TextBox txtTTOrdersPassword;
		private System.Windows.Forms.TextBox txtTTOrdersSenderID;
		private System.Windows.Forms.TextBox txtTTOrdersTargetID;
		private System.Windows.Forms.TextBox txtTTPriceHost;
		private System.Windows.Forms.TextBox txtTTPricePassword;
		private System.Windows.Forms.TextBox txtTTPriceSenderID;
		private System.Windows.Forms.TextBox txtTTPriceTargetID;
		private System.Windows.Forms.TextBox txtTdaLoginSite;
		private System.Windows.Forms.TextBox txtTdaPassword;
		private System.Windows.Forms.TextBox txtTdaProxyHttpUrl;
		private System.Windows.Forms.TextBox txtTdaProxyHttpsUrl;
		private System.Windows.Forms.TextBox txtTdaProxyPassword;
		private System.Windows.Forms.TextBox txtTdaProxyUser;
		private System.Windows.Forms.TextBox txtTdaUserName;
		private System.Windows.Forms.TextBox txtTeltabexAccessKey;
		private System.Windows.Forms.TextBox txtTeltabexAccountNumber;
		private System.Windows.Forms.TextBox txtTeltabexBlockId;
		private System.Windows.Forms.TextBox txtTeltabexMinuteIpAddress;
		private System.Windows.Forms.TextBox txtTeltabexQuotesIpAddress;
		private System.Windows.Forms.TextBox txtTeltabexTickIpAddress;
		private System.Windows.Forms.TextBox txtTeltabexTradeIpAddress;
		private System.Windows.Forms.TextBox txtTrackDataPassword;
		private System.Windows.Forms.TextBox txtTrackDataUserName;
		private System.Windows.Forms.TextBox txtZenFireEnvironment;
		private System.Windows.Forms.TextBox txtZenFirePassword;
		private System.Windows.Forms.TextBox txtZenFireUserName;
		/// <summary>
		/// pgeWelcome and pgeFinal use the wizard library's welcome and final page types, while
		/// every other page, from pgeBarChart to pgeZenFire, is a plain WizardPageBase;
		/// wzdConnectOptions is the single WizardForm field.
		/// </summary>
		private UtilityLibrary.Wizards.WizardFinalPage pgeFinal;
		private UtilityLibrary.Wizards.WizardForm wzdConnectOptions;
		private UtilityLibrary.Wizards.WizardPageBase pgeBarChart;
		private UtilityLibrary.Wizards.WizardPageBase pgeClear;
		private UtilityLibrary.Wizards.WizardPageBase pgeCyberTrader;
		private UtilityLibrary.Wizards.WizardPageBase pgeEsignal;
		private UtilityLibrary.Wizards.WizardPageBase pgeFFastFill;
		private UtilityLibrary.Wizards.WizardPageBase pgeFxcm;
		private UtilityLibrary.Wizards.WizardPageBase pgeGain;
		private UtilityLibrary.Wizards.WizardPageBase pgeGeneral;
		private UtilityLibrary.Wizards.WizardPageBase pgeGft;
		private UtilityLibrary.Wizards.WizardPageBase pgeGoogle;
		private UtilityLibrary.Wizards.WizardPageBase pgeHosted;
		private UtilityLibrary.Wizards.WizardPageBase pgeIQFeed;
		private UtilityLibrary.Wizards.WizardPageBase pgeInteractiveBrokers;
		private UtilityLibrary.Wizards.WizardPageBase pgeMbt;
		private UtilityLibrary.Wizards.WizardPageBase pgeOpenTick;
		private UtilityLibrary.Wizards.WizardPageBase pgePats;
		private UtilityLibrary.Wizards.WizardPageBase pgePhoton;
		private UtilityLibrary.Wizards.WizardPageBase pgeQUAREVIA;
		private UtilityLibrary.Wizards.WizardPageBase pgeRan;
		private UtilityLibrary.Wizards.WizardPageBase pgeSharpPoint;
		private UtilityLibrary.Wizards.WizardPageBase pgeTT;
		private UtilityLibrary.Wizards.WizardPageBase pgeTda;
		private UtilityLibrary.Wizards.WizardPageBase pgeTeltabex;
		private UtilityLibrary.Wizards.WizardPageBase pgeTrack;
		private UtilityLibrary.Wizards.WizardPageBase pgeYahoo;
		private UtilityLibrary.Wizards.WizardPageBase pgeZenFire;
		private UtilityLibrary.Wizards.WizardWelcomePage pgeWelcome;
		private VeltaLia.Gui.Grid.NTGrid2 grdTTAccounts;
		private VeltaLia.Gui.NumericUpDownFix nudCbotPhotonPort;
		private VeltaLia.Gui.NumericUpDownFix nudCbotPhotonSubnode;
		private VeltaLia.Gui.NumericUpDownFix nudCmePhotonPort;
		private VeltaLia.Gui.NumericUpDownFix nudCmePhotonSubnode;
		private VeltaLia.Gui.NumericUpDownFix nudEurexPhotonPort;
		private VeltaLia.Gui.NumericUpDownFix nudEurexPhotonSubnode;
		private VeltaLia.Gui.NumericUpDownFix nudFFOrderPort;
		private VeltaLia.Gui.NumericUpDownFix nudFFPricePort;
		private VeltaLia.Gui.NumericUpDownFix nudGoogleUpdateMarketDataSeconds;
		private VeltaLia.Gui.NumericUpDownFix nudInteractiveBrokersClientID;
		private VeltaLia.Gui.NumericUpDownFix nudInteractiveBrokersPort;
		private VeltaLia.Gui.NumericUpDownFix nudLiffePhotonPort;
		private VeltaLia.Gui.NumericUpDownFix nudLiffePhotonSubnode;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsHostInterval;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsHostPort;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsHostTimeOut;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsPriceInterval;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsPricePort;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsPriceTimeOut;
		private VeltaLia.Gui.NumericUpDownFix nudPatsystemsTraceLevel;
		private VeltaLia.Gui.NumericUpDownFix nudPhotonPort;
		private VeltaLia.Gui.NumericUpDownFix nudPhotonSubnode;
		private VeltaLia.Gui.NumericUpDownFix nudTTOrdersPort;
		private VeltaLia.Gui.NumericUpDownFix nudTTPricePort;
		private VeltaLia.Gui.NumericUpDownFix nudTdaLogLevel;
		private VeltaLia.Gui.NumericUpDownFix nudTdaProxyHttpPort;
		private VeltaLia.Gui.NumericUpDownFix nudTdaProxyHttpsPort;
		private VeltaLia.Gui.NumericUpDownFix nudTeltabexMinutePort;
		private VeltaLia.Gui.NumericUpDownFix nudTeltabexQuotesPort;
		private VeltaLia.Gui.NumericUpDownFix nudTeltabexTickPort;
		private VeltaLia.Gui.NumericUpDownFix nudTeltabexTradePort;
		private VeltaLia.Gui.NumericUpDownFix nudYahooUpdateMarketDataSeconds;

		/// <summary>
		/// change, closing, tdaExpanded, ttHandlerAdded and zenFireExpanded all start false, the C#
		/// default for bool fields, and each wizard instance keeps its own copies.
		/// </summary>
		private bool						change;
		private bool						closing;
		/// <summary>
		/// The only flag that starts true: field initializers run before the constructor body, so
		/// it is already true while InitializeComponent runs and cboProvider is filled, and any
		/// check of it during construction sees the form as still loading until some code sets it
		/// false.
		/// </summary>
		private bool						loading				= true;
		/// <summary>
		/// The options being edited; as a reference field it is null until assigned, and the
		/// constructor does not assign it.
		/// </summary>
		private ConnectOptions				options;
		/// <summary>
		/// Starts as a non-null string, unlike options, so it can be compared or appended to before
		/// anything assigns it.
		/// </summary>
		private string						parameters			= string.Empty;
		private bool						tdaExpanded;
		private bool						ttHandlerAdded;
		private bool						zenFireExpanded;

		/// <summary>
		/// Shared error texts for a missing password and a missing user name; as private constants
		/// their values are compiled into each use within this class, so editing one string changes
		/// every message that uses it.
		/// </summary>
		private const string				passwordError		= "You must enter a password.";
		private const string				userNameError		= "You must enter a user name.";

		/// <summary>
		/// Patsystems country codes in the form "CODE (Country)"; the wizard stores the part
		/// before the parenthesis.
		/// </summary>
		private static readonly string[]	CountryCode			= new string[] {
			"AU (Australia)", "AT (Austria)", "BE (Belgium)", "BR (Brazil)", "CA (Canada)", "CH (Switzerland)", "CN (China)",
			"DE (Germany)", "DK (Denmark)", "ES (Spain)", "FI (Finland)", "FR (France)", "GB (United Kingdom)", "HK (Hong Kong)",
			"IE (Ireland)", "IN (India)", "IT (Italy)", "JP (Japan)", "KR (Korea)", "LU (Luxembourg)", "MX (Mexico)",
			"NL (Netherlands)", "NO (Norway)", "NZ (New Zealand)", "PT (Portugal)", "SE (Sweden)", "SG (Singapore)",
			"US (United States)", "ZA (South Africa)" };
		#endregion

		/// <summary>
		/// Builds the control tree, then offers one entry per acceptable licensed provider and
		/// selects the first; with no acceptable provider the list stays empty and nothing is
		/// selected.
		/// </summary>
		public ConnectionOptionWizard()
		{
			// Control fields are null until assigned, so this must run before the loop below
			// touches cboProvider; running the loop first would throw NullReferenceException.
			InitializeComponent();

			// Items follow the order of LicensedProviders, and ComboBox.Items.Add does not skip
			// duplicates, so a provider listed twice would appear twice. Example: if the licence
			// lists Simulator and one other provider, only the other provider's brand is added,
			// since Makes rejects Simulator.
			foreach (Provider provider in Cbi.License.LicensedProviders)
				if (Makes(provider))
					cboProvider.Items.Add(Globals.Provider2Brand(provider));
			// A new connection starts on the first provider, whose options the pages fill (Load reads them).
			if (cboProvider.Items.Count > 0)
				cboProvider.SelectedIndex = 0;

			// The form subscribes to its own HelpRequested event, raised when the user presses F1;
			// since publisher and subscriber are the same object, no unsubscribe is needed for the
			// form to be collected.
			HelpRequested += new HelpEventHandler(OnHelpRequested);
		}

		/// <summary>
		/// The wizard makes (and edits) connections of the providers the licence allows, but those the
		/// program connects by itself (simulation, replay, external and Collective2 need no account
		/// settings here).
		/// </summary>
		internal static bool Makes(Provider provider)
		{
			// True only when the provider is in the licensed list (Array.IndexOf returns -1 when
			// it is absent) and is none of the four excluded providers. Example: a licensed
			// Provider.Replay passes the IndexOf test but fails provider != Provider.Replay, so
			// the result is false; an unlicensed provider is rejected by the short-circuiting &&
			// before the exclusions are tested. The constructor passes only licensed providers, so
			// for it the membership test always holds; other internal callers may pass any
			// Provider.
			return System.Array.IndexOf(Cbi.License.LicensedProviders, provider) >= 0 && provider != Provider.Collective2
				&& provider != Provider.External && provider != Provider.Replay && provider != Provider.Simulator;
		}

		/// <summary>
		/// Standard Form disposal: disposing is true on an explicit Dispose call and false on the
		/// finalizer path, where managed objects such as the container must not be touched.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// components stays null unless assigned, so the check avoids a NullReferenceException
			// here.
			if (disposing && components != null)
				components.Dispose();
			// Called on both paths, so the base Form always runs its own cleanup after the
			// container is released.
			base.Dispose(disposing);
		}
	}
}

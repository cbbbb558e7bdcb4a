/*
 * Sets up several connection pages and the finish page, then resumes layout.
 */
namespace VeltaLia.Gui
{
	public partial class ConnectionOptionWizard : System.Windows.Forms.Form
	{
		#region Windows Form Designer generated code
		/// <summary>
		/// Layout resumes only after every control's properties are set.
		/// </summary>
		private void InitializeComponentPart4()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionOptionWizard));
			Infragistics.Win.Appearance appearance116 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance117 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance122 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance118 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance119 = new Infragistics.Win.Appearance();
			Infragistics.Win.Appearance appearance120 = new Infragistics.Win.Appearance();
			this.pgeTrack.Size = new System.Drawing.Size(634, 333);
			this.pgeTrack.TabIndex = 0;
			this.pgeTrack.Title = "Track Data";
			this.pgeTrack.WizardPageParent = this.wzdConnectOptions;
			// 
			// lblTrackDataServerTye
			// 
			this.lblTrackDataServerTye.Location = new System.Drawing.Point(193, 210);
			this.lblTrackDataServerTye.Name = "lblTrackDataServerTye";
			this.lblTrackDataServerTye.Size = new System.Drawing.Size(96, 24);
			this.lblTrackDataServerTye.TabIndex = 85;
			this.lblTrackDataServerTye.Text = "Server Type:";
			this.lblTrackDataServerTye.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboTrackDataServerType
			// 
			this.cboTrackDataServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTrackDataServerType.Location = new System.Drawing.Point(321, 210);
			this.cboTrackDataServerType.Name = "cboTrackDataServerType";
			this.cboTrackDataServerType.Size = new System.Drawing.Size(120, 25);
			this.cboTrackDataServerType.Sorted = true;
			this.cboTrackDataServerType.TabIndex = 88;
			// 
			// lblTrackDataPassword
			// 
			this.lblTrackDataPassword.Location = new System.Drawing.Point(193, 154);
			this.lblTrackDataPassword.Name = "lblTrackDataPassword";
			this.lblTrackDataPassword.Size = new System.Drawing.Size(88, 24);
			this.lblTrackDataPassword.TabIndex = 84;
			this.lblTrackDataPassword.Text = "Password:";
			this.lblTrackDataPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTrackDataPassword
			// 
			this.txtTrackDataPassword.Location = new System.Drawing.Point(321, 154);
			this.txtTrackDataPassword.Name = "txtTrackDataPassword";
			this.txtTrackDataPassword.PasswordChar = '*';
			this.txtTrackDataPassword.Size = new System.Drawing.Size(120, 22);
			this.txtTrackDataPassword.TabIndex = 87;
			// 
			// lblTrackDataUserName
			// 
			this.lblTrackDataUserName.Location = new System.Drawing.Point(193, 98);
			this.lblTrackDataUserName.Name = "lblTrackDataUserName";
			this.lblTrackDataUserName.Size = new System.Drawing.Size(96, 24);
			this.lblTrackDataUserName.TabIndex = 83;
			this.lblTrackDataUserName.Text = "User Name:";
			this.lblTrackDataUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTrackDataUserName
			// 
			this.txtTrackDataUserName.Location = new System.Drawing.Point(321, 98);
			this.txtTrackDataUserName.Name = "txtTrackDataUserName";
			this.txtTrackDataUserName.Size = new System.Drawing.Size(120, 22);
			this.txtTrackDataUserName.TabIndex = 86;
			// 
			// pgeTT
			// 
			this.pgeTT.Controls.Add(this.grpMisc);

			this.pgeTT.Controls.Add(this.groupBox4);
			this.pgeTT.Controls.Add(this.groupBox5);
			this.pgeTT.Controls.Add(this.groupBox7);
			this.pgeTT.Description = "Enter your Trading Technologies account information.";
			this.pgeTT.Index = 24;
			this.pgeTT.Name = "pgeTT";
			this.pgeTT.Size = new System.Drawing.Size(634, 333);
			this.pgeTT.TabIndex = 0;
			this.pgeTT.Title = "Trading Technologies";
			this.pgeTT.WizardPageParent = this.wzdConnectOptions;

			const int yOffset = 8;

			// Misc
			this.grpMisc.Controls.Add(this.label70);
			this.grpMisc.Controls.Add(this.cbxTTPositionRollOver);
			this.grpMisc.Controls.Add(this.label68);
			this.grpMisc.Controls.Add(this.label67);
			this.grpMisc.Controls.Add(this.dtpTTConnectionResetTime);
			this.grpMisc.Controls.Add(this.cbxTTDemoMode);
			this.grpMisc.Location = new System.Drawing.Point(328, 200);
			this.grpMisc.Name = "grpMisc";
			this.grpMisc.Size = new System.Drawing.Size(231, 112);
			this.grpMisc.TabIndex = 125;
			this.grpMisc.TabStop = false;
			this.grpMisc.Text = "Misc";

			// Position rollover
			this.label70.Location = new System.Drawing.Point(24, 24);
			this.label70.Name = "label70";
			this.label70.Size = new System.Drawing.Size(153, 22);
			this.label70.TabIndex = 129;
			this.label70.Text = "Position rollover";
			this.label70.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label70.Visible = false;
			// 
			// cbxTTPositionRollOver
			// 
			this.cbxTTPositionRollOver.Location = new System.Drawing.Point(185, 24);
			this.cbxTTPositionRollOver.Name = "cbxTTPositionRollOver";
			this.cbxTTPositionRollOver.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.cbxTTPositionRollOver.Size = new System.Drawing.Size(27, 24);
			this.cbxTTPositionRollOver.TabIndex = 124;
			this.cbxTTPositionRollOver.Visible = false;
			// 
			// label68
			// 
			this.label68.Location = new System.Drawing.Point(24, 48);
			this.label68.Name = "label68";
			this.label68.Size = new System.Drawing.Size(123, 22);
			this.label68.TabIndex = 127;
			this.label68.Text = "Demo mode";
			this.label68.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label67
			// 
			this.label67.Location = new System.Drawing.Point(24, 70);
			this.label67.Name = "label67";
			this.label67.Size = new System.Drawing.Size(95, 38);
			this.label67.TabIndex = 126;
			this.label67.Text = "Connection reset time:";
			this.label67.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// dtpTTConnectionResetTime
			// 
			this.dtpTTConnectionResetTime.Location = new System.Drawing.Point(125, 78);
			this.dtpTTConnectionResetTime.Name = "dtpTTConnectionResetTime";
			this.dtpTTConnectionResetTime.ShowUpDown = true;
			this.dtpTTConnectionResetTime.Size = new System.Drawing.Size(87, 22);
			this.dtpTTConnectionResetTime.TabIndex = 126;
			// 
			// cbxTTDemoMode
			// 
			this.cbxTTDemoMode.Location = new System.Drawing.Point(185, 48);
			this.cbxTTDemoMode.Name = "cbxTTDemoMode";
			this.cbxTTDemoMode.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.cbxTTDemoMode.Size = new System.Drawing.Size(27, 24);
			this.cbxTTDemoMode.TabIndex = 125;
	
			// Accounts
			this.groupBox4.Controls.Add(this.panel1);
			this.groupBox4.Location = new System.Drawing.Point(78, 200);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(232, 112);
			this.groupBox4.TabIndex = 123;
			this.groupBox4.TabStop = false;
			this.groupBox4.Text = "Accounts";
			// 
			// panel1
			// 
			this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panel1.Controls.Add(this.grdTTAccounts);
			this.panel1.Location = new System.Drawing.Point(16, 24);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(200, 80);
			this.panel1.TabIndex = 0;
			// 
			// grdTTAccounts
			// 
			this.grdTTAccounts.AvoidDeselectOnRightClick = false;
			this.grdTTAccounts.ColumnRatios = ((System.Collections.ArrayList)(resources.GetObject("grdTTAccounts.ColumnRatios")));
			appearance116.BackColor = System.Drawing.Color.DarkGray;
			this.grdTTAccounts.DisplayLayout.Appearance = appearance116;
			this.grdTTAccounts.DisplayLayout.AutoFitStyle = Infragistics.Win.UltraWinGrid.AutoFitStyle.ExtendLastColumn;
			this.grdTTAccounts.DisplayLayout.CaptionVisible = Infragistics.Win.DefaultableBoolean.False;
			this.grdTTAccounts.DisplayLayout.MaxColScrollRegions = 1;
			this.grdTTAccounts.DisplayLayout.MaxRowScrollRegions = 1;
			appearance117.BackColor = System.Drawing.Color.White;
			appearance117.ForeColor = System.Drawing.Color.Black;
			this.grdTTAccounts.DisplayLayout.Override.ActiveCellAppearance = appearance117;
			appearance122.BackColor = System.Drawing.Color.LightBlue;
			appearance122.ForeColor = System.Drawing.Color.Black;
			this.grdTTAccounts.DisplayLayout.Override.ActiveRowAppearance = appearance122;
			this.grdTTAccounts.DisplayLayout.Override.AllowColMoving = Infragistics.Win.UltraWinGrid.AllowColMoving.NotAllowed;
			this.grdTTAccounts.DisplayLayout.Override.AllowDelete = Infragistics.Win.DefaultableBoolean.False;
			this.grdTTAccounts.DisplayLayout.Override.AllowRowSummaries = Infragistics.Win.UltraWinGrid.AllowRowSummaries.False;
			this.grdTTAccounts.DisplayLayout.Override.AllowUpdate = Infragistics.Win.DefaultableBoolean.False;
			appearance118.TextVAlignAsString = "Middle";
			this.grdTTAccounts.DisplayLayout.Override.CellAppearance = appearance118;
			this.grdTTAccounts.DisplayLayout.Override.CellClickAction = Infragistics.Win.UltraWinGrid.CellClickAction.RowSelect;
			this.grdTTAccounts.DisplayLayout.Override.ColumnAutoSizeMode = Infragistics.Win.UltraWinGrid.ColumnAutoSizeMode.WhenItemsChange;
			appearance119.TextVAlignAsString = "Middle";
			this.grdTTAccounts.DisplayLayout.Override.EditCellAppearance = appearance119;
			appearance120.TextHAlignAsString = "Left";
			appearance120.TextVAlignAsString = "Middle";
			this.grdTTAccounts.DisplayLayout.Override.HeaderAppearance = appearance120;
			this.grdTTAccounts.DisplayLayout.Override.HeaderClickAction = Infragistics.Win.UltraWinGrid.HeaderClickAction.Select;
			this.grdTTAccounts.DisplayLayout.Override.RowSelectors = Infragistics.Win.DefaultableBoolean.False;
			this.grdTTAccounts.DisplayLayout.Override.SelectTypeCell = Infragistics.Win.UltraWinGrid.SelectType.SingleAutoDrag;
			this.grdTTAccounts.DisplayLayout.Override.SelectTypeCol = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdTTAccounts.DisplayLayout.Override.SelectTypeRow = Infragistics.Win.UltraWinGrid.SelectType.Single;
			this.grdTTAccounts.DisplayLayout.ScrollStyle = Infragistics.Win.UltraWinGrid.ScrollStyle.Immediate;
			this.grdTTAccounts.DisplayLayout.ViewStyle = Infragistics.Win.UltraWinGrid.ViewStyle.SingleBand;
			this.grdTTAccounts.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grdTTAccounts.FilterColumn = "Account";
			this.grdTTAccounts.Location = new System.Drawing.Point(0, 0);
			this.grdTTAccounts.LockGridColumns = false;
			this.grdTTAccounts.Name = "grdTTAccounts";
			this.grdTTAccounts.RowFilter = "";
			this.grdTTAccounts.Size = new System.Drawing.Size(196, 76);
			this.grdTTAccounts.TabIndex = 0;
			this.grdTTAccounts.Text = "ntGrid21";
			this.grdTTAccounts.WorkspaceOptions = null;
			this.grdTTAccounts.AfterInitializeLayout += new VeltaLia.Gui.Grid.NTGrid2.AfterInitializeLayoutEventHandler(this.OnAfterInitializeLayout);
			// 
			// groupBox5
			// 
			this.groupBox5.Controls.Add(this.label16);
			this.groupBox5.Controls.Add(this.txtTTOrdersTargetID);
			this.groupBox5.Controls.Add(this.label15);
			this.groupBox5.Controls.Add(this.txtTTOrdersSenderID);
			this.groupBox5.Controls.Add(this.txtTTOrdersHost);
			this.groupBox5.Controls.Add(this.label12);
			this.groupBox5.Controls.Add(this.label9);
			this.groupBox5.Controls.Add(this.txtTTOrdersPassword);
			this.groupBox5.Controls.Add(this.nudTTOrdersPort);
			this.groupBox5.Controls.Add(this.label11);
			this.groupBox5.Location = new System.Drawing.Point(78, yOffset);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(231, 184);
			this.groupBox5.TabIndex = 121;
			this.groupBox5.TabStop = false;
			this.groupBox5.Text = "Orders";
			// 
			// label16
			// 
			this.label16.Location = new System.Drawing.Point(19, 56);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(80, 24);
			this.label16.TabIndex = 107;
			this.label16.Text = "Target ID:";
			this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTTOrdersTargetID
			// 
			this.txtTTOrdersTargetID.Location = new System.Drawing.Point(115, 56);
			this.txtTTOrdersTargetID.Name = "txtTTOrdersTargetID";
			this.txtTTOrdersTargetID.Size = new System.Drawing.Size(96, 22);
			this.txtTTOrdersTargetID.TabIndex = 111;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(19, 24);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(80, 24);
			this.label15.TabIndex = 105;
			this.label15.Text = "Sender ID:";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTTOrdersSenderID
			// 
			this.txtTTOrdersSenderID.Location = new System.Drawing.Point(115, 24);
			this.txtTTOrdersSenderID.Name = "txtTTOrdersSenderID";
			this.txtTTOrdersSenderID.Size = new System.Drawing.Size(96, 22);
			this.txtTTOrdersSenderID.TabIndex = 110;
			// 
			// txtTTOrdersHost
			// 
			this.txtTTOrdersHost.Location = new System.Drawing.Point(115, 120);
			this.txtTTOrdersHost.Name = "txtTTOrdersHost";
			this.txtTTOrdersHost.Size = new System.Drawing.Size(96, 22);
			this.txtTTOrdersHost.TabIndex = 113;
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(19, 120);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(78, 22);
			this.label12.TabIndex = 96;
			this.label12.Text = "Host:";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(19, 88);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(80, 24);
			this.label9.TabIndex = 95;
			this.label9.Text = "Password:";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTTOrdersPassword
			// 
			this.txtTTOrdersPassword.Location = new System.Drawing.Point(115, 88);
			this.txtTTOrdersPassword.Name = "txtTTOrdersPassword";
			this.txtTTOrdersPassword.PasswordChar = '*';
			this.txtTTOrdersPassword.Size = new System.Drawing.Size(96, 22);
			this.txtTTOrdersPassword.TabIndex = 112;
			// 
			// nudTTOrdersPort
			// 
			this.nudTTOrdersPort.Location = new System.Drawing.Point(115, 152);
			this.nudTTOrdersPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.nudTTOrdersPort.Name = "nudTTOrdersPort";
			this.nudTTOrdersPort.Size = new System.Drawing.Size(96, 22);
			this.nudTTOrdersPort.TabIndex = 114;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(19, 152);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(80, 24);
			this.label11.TabIndex = 97;
			this.label11.Text = "Port:";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox7
			// 
			this.groupBox7.Controls.Add(this.label25);
			this.groupBox7.Controls.Add(this.txtTTPriceTargetID);
			this.groupBox7.Controls.Add(this.label26);
			this.groupBox7.Controls.Add(this.txtTTPriceSenderID);
			this.groupBox7.Controls.Add(this.txtTTPriceHost);
			this.groupBox7.Controls.Add(this.label27);
			this.groupBox7.Controls.Add(this.label28);
			this.groupBox7.Controls.Add(this.txtTTPricePassword);
			this.groupBox7.Controls.Add(this.nudTTPricePort);
			this.groupBox7.Controls.Add(this.label29);
			this.groupBox7.Location = new System.Drawing.Point(326, yOffset);
			this.groupBox7.Name = "groupBox7";
			this.groupBox7.Size = new System.Drawing.Size(231, 184);
			this.groupBox7.TabIndex = 122;
			this.groupBox7.TabStop = false;
			this.groupBox7.Text = "Price feed";
			// 
			// label25
			// 
			this.label25.Location = new System.Drawing.Point(19, 56);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(80, 24);
			this.label25.TabIndex = 107;
			this.label25.Text = "Target ID:";
			this.label25.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTTPriceTargetID
			// 
			this.txtTTPriceTargetID.Location = new System.Drawing.Point(115, 56);
			this.txtTTPriceTargetID.Name = "txtTTPriceTargetID";
			this.txtTTPriceTargetID.Size = new System.Drawing.Size(96, 22);
			this.txtTTPriceTargetID.TabIndex = 119;
			// 
			// label26
			// 
			this.label26.Location = new System.Drawing.Point(19, 24);
			this.label26.Name = "label26";
			this.label26.Size = new System.Drawing.Size(80, 24);
			this.label26.TabIndex = 105;
			this.label26.Text = "Sender ID:";
			this.label26.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTTPriceSenderID
			// 
			this.txtTTPriceSenderID.Location = new System.Drawing.Point(115, 24);
			this.txtTTPriceSenderID.Name = "txtTTPriceSenderID";
			this.txtTTPriceSenderID.Size = new System.Drawing.Size(96, 22);
			this.txtTTPriceSenderID.TabIndex = 118;
			// 
			// txtTTPriceHost
			// 
			this.txtTTPriceHost.Location = new System.Drawing.Point(115, 120);
			this.txtTTPriceHost.Name = "txtTTPriceHost";
			this.txtTTPriceHost.Size = new System.Drawing.Size(96, 22);
			this.txtTTPriceHost.TabIndex = 121;
			// 
			// label27
			// 
			this.label27.Location = new System.Drawing.Point(19, 120);
			this.label27.Name = "label27";
			this.label27.Size = new System.Drawing.Size(78, 22);
			this.label27.TabIndex = 96;
			this.label27.Text = "Host:";
			this.label27.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label28
			// 
			this.label28.Location = new System.Drawing.Point(19, 88);
			this.label28.Name = "label28";
			this.label28.Size = new System.Drawing.Size(80, 24);
			this.label28.TabIndex = 95;
			this.label28.Text = "Password:";
			this.label28.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtTTPricePassword
			// 
			this.txtTTPricePassword.Location = new System.Drawing.Point(115, 88);
			this.txtTTPricePassword.Name = "txtTTPricePassword";
			this.txtTTPricePassword.PasswordChar = '*';
			this.txtTTPricePassword.Size = new System.Drawing.Size(96, 22);
			this.txtTTPricePassword.TabIndex = 120;
			// 
			// nudTTPricePort
			// 
			this.nudTTPricePort.Location = new System.Drawing.Point(115, 152);
			this.nudTTPricePort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.nudTTPricePort.Name = "nudTTPricePort";
			this.nudTTPricePort.Size = new System.Drawing.Size(96, 22);
			this.nudTTPricePort.TabIndex = 122;
			// 
			// label29
			// 
			this.label29.Location = new System.Drawing.Point(19, 152);
			this.label29.Name = "label29";
			this.label29.Size = new System.Drawing.Size(80, 24);
			this.label29.TabIndex = 97;
			this.label29.Text = "Port:";
			this.label29.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pgeYahoo
			// 
			this.pgeYahoo.Controls.Add(this.lblYahooDescription);
			this.pgeYahoo.Controls.Add(this.nudYahooUpdateMarketDataSeconds);
			this.pgeYahoo.Controls.Add(this.lblYahooUpdateMarketDataSeconds);
			this.pgeYahoo.Description = "Enter your Yahoo account information.";
			this.pgeYahoo.Index = 25;
			this.pgeYahoo.Name = "pgeYahoo";
			this.pgeYahoo.Size = new System.Drawing.Size(634, 333);
			this.pgeYahoo.TabIndex = 0;
			this.pgeYahoo.Title = "Yahoo";
			this.pgeYahoo.WizardPageParent = this.wzdConnectOptions;
			// 
			// lblYahooDescription
			// 
			this.lblYahooDescription.Location = new System.Drawing.Point(101, 72);
			this.lblYahooDescription.Name = "lblYahooDescription";
			this.lblYahooDescription.Size = new System.Drawing.Size(432, 32);
			this.lblYahooDescription.TabIndex = 97;
			this.lblYahooDescription.Text = "Yahoo connections are simulated real-time price feeds.";
			this.lblYahooDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// nudYahooUpdateMarketDataSeconds
			// 
			this.nudYahooUpdateMarketDataSeconds.Location = new System.Drawing.Point(373, 128);
			this.nudYahooUpdateMarketDataSeconds.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.nudYahooUpdateMarketDataSeconds.Name = "nudYahooUpdateMarketDataSeconds";
			this.nudYahooUpdateMarketDataSeconds.Size = new System.Drawing.Size(67, 22);
			this.nudYahooUpdateMarketDataSeconds.TabIndex = 95;
			this.nudYahooUpdateMarketDataSeconds.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
			// 
			// lblYahooUpdateMarketDataSeconds
			// 
			this.lblYahooUpdateMarketDataSeconds.Location = new System.Drawing.Point(141, 128);
			this.lblYahooUpdateMarketDataSeconds.Name = "lblYahooUpdateMarketDataSeconds";
			this.lblYahooUpdateMarketDataSeconds.Size = new System.Drawing.Size(224, 24);
			this.lblYahooUpdateMarketDataSeconds.TabIndex = 96;
			this.lblYahooUpdateMarketDataSeconds.Text = "Market Data Request Interval (secs):";
			this.lblYahooUpdateMarketDataSeconds.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// pgeZenFire
			// 
			this.pgeZenFire.Controls.Add(this.lblZenFireEnvironment);
			this.pgeZenFire.Controls.Add(this.txtZenFireEnvironment);
			this.pgeZenFire.Controls.Add(this.btnZenFireSettings);
			this.pgeZenFire.Controls.Add(this.cbxZenFireLocalOcoSimulation);
			this.pgeZenFire.Controls.Add(this.label84);
			this.pgeZenFire.Controls.Add(this.txtZenFirePassword);
			this.pgeZenFire.Controls.Add(this.label85);
			this.pgeZenFire.Controls.Add(this.txtZenFireUserName);
			this.pgeZenFire.Description = "Enter your ZenFire account information.";
			this.pgeZenFire.Index = 26;
			this.pgeZenFire.Name = "pgeZenFire";
			this.pgeZenFire.Size = new System.Drawing.Size(634, 333);
			this.pgeZenFire.TabIndex = 0;
			this.pgeZenFire.Title = "ZenFire";
			this.pgeZenFire.WizardPageParent = this.wzdConnectOptions;
			// 
			// lblZenFireEnvironment
			// 
			this.lblZenFireEnvironment.Location = new System.Drawing.Point(141, 226);
			this.lblZenFireEnvironment.Name = "lblZenFireEnvironment";
			this.lblZenFireEnvironment.Size = new System.Drawing.Size(120, 24);
			this.lblZenFireEnvironment.TabIndex = 123;
			this.lblZenFireEnvironment.Text = "Environment:";
			this.lblZenFireEnvironment.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.lblZenFireEnvironment.Visible = false;
			// 
			// txtZenFireEnvironment
			// 
			this.txtZenFireEnvironment.Location = new System.Drawing.Point(301, 226);
			this.txtZenFireEnvironment.Name = "txtZenFireEnvironment";
			this.txtZenFireEnvironment.Size = new System.Drawing.Size(120, 22);
			this.txtZenFireEnvironment.TabIndex = 121;
			this.txtZenFireEnvironment.Visible = false;
			// 
			// btnZenFireSettings
			// 
			this.btnZenFireSettings.Location = new System.Drawing.Point(301, 173);
			this.btnZenFireSettings.Name = "btnZenFireSettings";
			this.btnZenFireSettings.Size = new System.Drawing.Size(120, 25);
			this.btnZenFireSettings.TabIndex = 120;
			this.btnZenFireSettings.Text = "Settings >>";
			this.btnZenFireSettings.Click += new System.EventHandler(this.OnZenFireSettingsClick);
			// 
			// cbxZenFireLocalOcoSimulation
			// 
			this.cbxZenFireLocalOcoSimulation.Location = new System.Drawing.Point(301, 279);
			this.cbxZenFireLocalOcoSimulation.Name = "cbxZenFireLocalOcoSimulation";
			this.cbxZenFireLocalOcoSimulation.Size = new System.Drawing.Size(192, 24);
			this.cbxZenFireLocalOcoSimulation.TabIndex = 122;
			this.cbxZenFireLocalOcoSimulation.Text = "Local OCO simulation";
			this.cbxZenFireLocalOcoSimulation.Visible = false;
			// 
			// label84
			// 
			this.label84.Location = new System.Drawing.Point(141, 125);
			this.label84.Name = "label84";
			this.label84.Size = new System.Drawing.Size(120, 24);
			this.label84.TabIndex = 121;
			this.label84.Text = "Password:";
			this.label84.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtZenFirePassword
			// 
			this.txtZenFirePassword.Location = new System.Drawing.Point(301, 125);
			this.txtZenFirePassword.Name = "txtZenFirePassword";
			this.txtZenFirePassword.PasswordChar = '*';
			this.txtZenFirePassword.Size = new System.Drawing.Size(120, 22);
			this.txtZenFirePassword.TabIndex = 119;
			// 
			// label85
			// 
			this.label85.Location = new System.Drawing.Point(141, 77);
			this.label85.Name = "label85";
			this.label85.Size = new System.Drawing.Size(120, 24);
			this.label85.TabIndex = 120;
			this.label85.Text = "User Name:";
			this.label85.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtZenFireUserName
			// 
			this.txtZenFireUserName.Location = new System.Drawing.Point(301, 77);
			this.txtZenFireUserName.Name = "txtZenFireUserName";
			this.txtZenFireUserName.Size = new System.Drawing.Size(120, 22);
			this.txtZenFireUserName.TabIndex = 118;
			// 
			// pgeFinal
			// 
			this.pgeFinal.BackColor = System.Drawing.SystemColors.Control;
			this.pgeFinal.Description = "You have successfully set up your new account connection.";
			this.pgeFinal.Description2 = "Account connection information:";
			this.pgeFinal.FinishPage = true;
			this.pgeFinal.HeaderImage = ((System.Drawing.Image)(resources.GetObject("pgeFinal.HeaderImage")));
			this.pgeFinal.ImageIndex = 0;
			this.pgeFinal.ImageList = this.imageList;
			this.pgeFinal.Index = 27;
			this.pgeFinal.Name = "pgeFinal";
			this.pgeFinal.Size = new System.Drawing.Size(650, 397);
			this.pgeFinal.TabIndex = 0;
			this.pgeFinal.Title = "Creating a new connection";
			this.pgeFinal.WelcomePage = true;
			this.pgeFinal.WizardPageParent = this.wzdConnectOptions;
			// 
			// ConnectionOptionWizard
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.ClientSize = new System.Drawing.Size(650, 444);
			this.Controls.Add(this.wzdConnectOptions);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "ConnectionOptionWizard";
			this.ShowInTaskbar = false;
			this.Text = "Connection Options";
			this.pgeGeneral.ResumeLayout(false);
			this.pgeGeneral.PerformLayout();
			this.grpHistoricalData.ResumeLayout(false);
			this.grpHistoricalData.PerformLayout();
			this.pgeBarChart.ResumeLayout(false);
			this.pgeBarChart.PerformLayout();
			this.pgeClear.ResumeLayout(false);
			this.pgeClear.PerformLayout();
			this.pgeQUAREVIA.ResumeLayout(false);
			this.pgeQUAREVIA.PerformLayout();
			this.pgeCyberTrader.ResumeLayout(false);
			this.pgeCyberTrader.PerformLayout();
			this.pgeEsignal.ResumeLayout(false);
			this.pgeEsignal.PerformLayout();
			this.groupBox9.ResumeLayout(false);
			this.groupBox9.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudEsignalProxyPort)).EndInit();
			this.pgeFFastFill.ResumeLayout(false);
			this.pgeFFastFill.PerformLayout();
			this.groupBox8.ResumeLayout(false);
			this.groupBox8.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudFFPricePort)).EndInit();
			this.groupBox6.ResumeLayout(false);
			this.groupBox6.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudFFOrderPort)).EndInit();
			this.pgeFxcm.ResumeLayout(false);
			this.pgeFxcm.PerformLayout();
			this.pgeGain.ResumeLayout(false);
			this.pgeGain.PerformLayout();
			this.pgeGft.ResumeLayout(false);
			this.pgeGft.PerformLayout();
			this.pgeGoogle.ResumeLayout(false);

			((System.ComponentModel.ISupportInitialize)(this.nudGoogleUpdateMarketDataSeconds)).EndInit();
			this.pgeHosted.ResumeLayout(false);
			this.pgeHosted.PerformLayout();
			this.pgeInteractiveBrokers.ResumeLayout(false);
			this.pgeInteractiveBrokers.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudInteractiveBrokersClientID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudInteractiveBrokersPort)).EndInit();
			this.pgeIQFeed.ResumeLayout(false);
			this.pgeIQFeed.PerformLayout();
			this.pgeMbt.ResumeLayout(false);
			this.pgeMbt.PerformLayout();
			this.pgeOpenTick.ResumeLayout(false);
			this.pgeOpenTick.PerformLayout();
			this.pgePats.ResumeLayout(false);
			this.pgePats.PerformLayout();

			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();

			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsPriceInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsPriceTimeOut)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsPricePort)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsHostPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsHostInterval)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsHostTimeOut)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPatsystemsTraceLevel)).EndInit();
			this.pgeTeltabex.ResumeLayout(false);
			this.pgeTeltabex.PerformLayout();

			this.groupBox13.ResumeLayout(false);
			this.groupBox13.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexTickPort)).EndInit();
			this.groupBox12.ResumeLayout(false);
			this.groupBox12.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexMinutePort)).EndInit();
			this.groupBox11.ResumeLayout(false);
			this.groupBox11.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexQuotesPort)).EndInit();
			this.groupBox10.ResumeLayout(false);
			this.groupBox10.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudTeltabexTradePort)).EndInit();
			this.pgePhoton.ResumeLayout(false);
			this.pgePhoton.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudLiffePhotonSubnode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEurexPhotonSubnode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCmePhotonSubnode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCbotPhotonSubnode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPhotonSubnode)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudLiffePhotonPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudEurexPhotonPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCbotPhotonPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudCmePhotonPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudPhotonPort)).EndInit();
			this.pgeRan.ResumeLayout(false);
			this.pgeRan.PerformLayout();
			this.pgeSharpPoint.ResumeLayout(false);
			this.pgeSharpPoint.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudSharpPointPort)).EndInit();
			this.pgeTda.ResumeLayout(false);
			this.pgeTda.PerformLayout();
			this.grpTdaProxy.ResumeLayout(false);
			this.grpTdaProxy.PerformLayout();

			((System.ComponentModel.ISupportInitialize)(this.nudTdaProxyHttpsPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTdaProxyHttpPort)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudTdaLogLevel)).EndInit();
			this.pgeTrack.ResumeLayout(false);
			this.pgeTrack.PerformLayout();
			this.pgeTT.ResumeLayout(false);
			this.grpMisc.ResumeLayout(false);
			this.groupBox4.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.grdTTAccounts)).EndInit();
			this.groupBox5.ResumeLayout(false);
			this.groupBox5.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTTOrdersPort)).EndInit();
			this.groupBox7.ResumeLayout(false);
			this.groupBox7.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudTTPricePort)).EndInit();
			this.pgeYahoo.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudYahooUpdateMarketDataSeconds)).EndInit();
			this.pgeZenFire.ResumeLayout(false);
			this.pgeZenFire.PerformLayout();

			this.ResumeLayout(false);
		}
		#endregion
	}
}

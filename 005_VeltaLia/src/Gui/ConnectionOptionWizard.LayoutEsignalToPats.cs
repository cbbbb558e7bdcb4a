/*
 * Lays out several broker-connection wizard pages: control positions, sizes, tab order and
 * captions.
 */
namespace VeltaLia.Gui
{
    public partial class ConnectionOptionWizard : System.Windows.Forms.Form
    {
        /// <summary>
        /// Only sets properties, so every control used here must already exist.
        /// </summary>
        private void InitializeComponentPart2()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionOptionWizard));
			// 
			// label23
			// 
			label23.Name = "label23";
			label23.Size = new System.Drawing.Size(608, 64);
			label23.TabIndex = 92;
			label23.Text = resources.GetString("label23.Text");
			label23.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

			// 
			// cbxESignalEnableDebug
			// 
			cbxESignalEnableDebug.Location = new System.Drawing.Point(456, 285);
			cbxESignalEnableDebug.Name = "cbxESignalEnableDebug";
			cbxESignalEnableDebug.RightToLeft = System.Windows.Forms.RightToLeft.No;
			cbxESignalEnableDebug.Size = new System.Drawing.Size(136, 24);
			cbxESignalEnableDebug.TabIndex = 85;
			cbxESignalEnableDebug.Text = "Enable Tracing";
			// 
			// lblEsignalNewsServer
			// 
			lblEsignalNewsServer.Location = new System.Drawing.Point(320, 248);
			lblEsignalNewsServer.Name = "lblEsignalNewsServer";
			lblEsignalNewsServer.Size = new System.Drawing.Size(128, 24);
			lblEsignalNewsServer.TabIndex = 91;
			lblEsignalNewsServer.Text = "News server host:";
			lblEsignalNewsServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalNewsServer
			// 
			txtEsignalNewsServer.Location = new System.Drawing.Point(456, 248);
			txtEsignalNewsServer.Name = "txtEsignalNewsServer";
			txtEsignalNewsServer.Size = new System.Drawing.Size(120, 22);
			txtEsignalNewsServer.TabIndex = 84;
			// 
			// lblEsignalIntTickServer
			// 
			lblEsignalIntTickServer.Location = new System.Drawing.Point(320, 208);
			lblEsignalIntTickServer.Name = "lblEsignalIntTickServer";
			lblEsignalIntTickServer.Size = new System.Drawing.Size(136, 24);
			lblEsignalIntTickServer.TabIndex = 89;
			lblEsignalIntTickServer.Text = "Int. tick server host:";
			lblEsignalIntTickServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalIntTickServer
			// 
			txtEsignalIntTickServer.Location = new System.Drawing.Point(456, 208);
			txtEsignalIntTickServer.Name = "txtEsignalIntTickServer";
			txtEsignalIntTickServer.Size = new System.Drawing.Size(120, 22);
			txtEsignalIntTickServer.TabIndex = 83;
			// 
			// lblEsignalLevel2Server
			// 
			lblEsignalLevel2Server.Location = new System.Drawing.Point(320, 168);
			lblEsignalLevel2Server.Name = "lblEsignalLevel2Server";
			lblEsignalLevel2Server.Size = new System.Drawing.Size(136, 24);
			lblEsignalLevel2Server.TabIndex = 87;
			lblEsignalLevel2Server.Text = "Level II server host:";
			lblEsignalLevel2Server.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalLevel2Server
			// 
			txtEsignalLevel2Server.Location = new System.Drawing.Point(456, 168);
			txtEsignalLevel2Server.Name = "txtEsignalLevel2Server";
			txtEsignalLevel2Server.Size = new System.Drawing.Size(120, 22);
			txtEsignalLevel2Server.TabIndex = 82;
			// 
			// lblEsignalDailyServer
			// 
			lblEsignalDailyServer.Location = new System.Drawing.Point(320, 128);
			lblEsignalDailyServer.Name = "lblEsignalDailyServer";
			lblEsignalDailyServer.Size = new System.Drawing.Size(120, 24);
			lblEsignalDailyServer.TabIndex = 85;
			lblEsignalDailyServer.Text = "Daily server host:";
			lblEsignalDailyServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalDailyServer
			// 
			txtEsignalDailyServer.Location = new System.Drawing.Point(456, 128);
			txtEsignalDailyServer.Name = "txtEsignalDailyServer";
			txtEsignalDailyServer.Size = new System.Drawing.Size(120, 22);
			txtEsignalDailyServer.TabIndex = 81;
			// 
			// cbxUseStandardApi
			// 
			cbxUseStandardApi.Location = new System.Drawing.Point(456, 309);
			cbxUseStandardApi.Name = "cbxUseStandardApi";
			cbxUseStandardApi.RightToLeft = System.Windows.Forms.RightToLeft.No;
			cbxUseStandardApi.Size = new System.Drawing.Size(136, 24);
			cbxUseStandardApi.TabIndex = 86;
			cbxUseStandardApi.Text = "Use Standard API";
			// 
			// lblEsignalTickServer
			// 
			lblEsignalTickServer.Location = new System.Drawing.Point(320, 88);
			lblEsignalTickServer.Name = "lblEsignalTickServer";
			lblEsignalTickServer.Size = new System.Drawing.Size(120, 24);
			lblEsignalTickServer.TabIndex = 83;
			lblEsignalTickServer.Text = "Tick server host:";
			lblEsignalTickServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalTickServer
			// 
			txtEsignalTickServer.Location = new System.Drawing.Point(456, 88);
			txtEsignalTickServer.Name = "txtEsignalTickServer";
			txtEsignalTickServer.Size = new System.Drawing.Size(120, 22);
			txtEsignalTickServer.TabIndex = 80;
			// 
			// lblEsignalUsername
			// 
			lblEsignalUsername.Location = new System.Drawing.Point(69, 88);
			lblEsignalUsername.Name = "lblEsignalUsername";
			lblEsignalUsername.Size = new System.Drawing.Size(104, 24);
			lblEsignalUsername.TabIndex = 81;
			lblEsignalUsername.Text = "User Name:";
			lblEsignalUsername.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalUsername
			// 
			txtEsignalUsername.Location = new System.Drawing.Point(173, 88);
			txtEsignalUsername.Name = "txtEsignalUsername";
			txtEsignalUsername.Size = new System.Drawing.Size(120, 22);
			txtEsignalUsername.TabIndex = 70;
			// 
			// lblEsignalPassword
			// 
			lblEsignalPassword.Location = new System.Drawing.Point(69, 128);
			lblEsignalPassword.Name = "lblEsignalPassword";
			lblEsignalPassword.Size = new System.Drawing.Size(104, 24);
			lblEsignalPassword.TabIndex = 79;
			lblEsignalPassword.Text = "Password:";
			lblEsignalPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtEsignalPassword
			// 
			txtEsignalPassword.Location = new System.Drawing.Point(173, 128);
			txtEsignalPassword.Name = "txtEsignalPassword";
			txtEsignalPassword.PasswordChar = '*';
			txtEsignalPassword.Size = new System.Drawing.Size(120, 22);
			txtEsignalPassword.TabIndex = 71;

			// 
			// pgeFFastFill
			// 
			pgeFFastFill.Controls.Add(this.txtFFAccount);
			pgeFFastFill.Controls.Add(this.groupBox8);
			pgeFFastFill.Controls.Add(this.label51branch);
			pgeFFastFill.Controls.Add(this.groupBox6);
			pgeFFastFill.Controls.Add(this.cbxFFMode);
			pgeFFastFill.Description = "Enter your FFastFill account information.";
			pgeFFastFill.Index = 7;
			pgeFFastFill.Name = "pgeFFastFill";
			pgeFFastFill.Size = new System.Drawing.Size(634, 333);
			pgeFFastFill.TabIndex = 0;
			pgeFFastFill.Title = "FFastFill";
			pgeFFastFill.WizardPageParent = wzdConnectOptions;
			// 
			// txtFFAccount
			// 
			this.txtFFAccount.Location = new System.Drawing.Point(156, 282);
			this.txtFFAccount.Name = "txtFFAccount";
			this.txtFFAccount.Size = new System.Drawing.Size(131, 22);
			this.txtFFAccount.TabIndex = 142;
			// 
			// groupBox8
			// 
			this.groupBox8.Controls.Add(this.txtFFPriceUser);
			this.groupBox8.Controls.Add(this.label34);
			this.groupBox8.Controls.Add(this.label37);
			this.groupBox8.Controls.Add(this.label38);
			this.groupBox8.Controls.Add(this.label45);
			this.groupBox8.Controls.Add(this.nudFFPricePort);
			this.groupBox8.Controls.Add(this.txtFFPriceTargetID);
			this.groupBox8.Controls.Add(this.txtFFPricePassword);
			this.groupBox8.Controls.Add(this.label46branch);
			this.groupBox8.Controls.Add(this.txtFFPriceSenderID);
			this.groupBox8.Controls.Add(this.label47branch);
			this.groupBox8.Controls.Add(this.txtFFPriceHost);
			this.groupBox8.Location = new System.Drawing.Point(325, 18);
			this.groupBox8.Name = "groupBox8";
			this.groupBox8.Size = new System.Drawing.Size(248, 256);
			this.groupBox8.TabIndex = 136;
			this.groupBox8.TabStop = false;
			this.groupBox8.Text = "Price";
			// 
			// txtFFPriceUser
			// 
			this.txtFFPriceUser.Location = new System.Drawing.Point(96, 104);
			this.txtFFPriceUser.Name = "txtFFPriceUser";
			this.txtFFPriceUser.Size = new System.Drawing.Size(131, 22);
			this.txtFFPriceUser.TabIndex = 138;
			// 
			// label34
			// 
			this.label34.Location = new System.Drawing.Point(16, 104);
			this.label34.Name = "label34";
			this.label34.Size = new System.Drawing.Size(80, 24);
			this.label34.TabIndex = 136;
			this.label34.Text = "User:";
			this.label34.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label37
			// 
			this.label37.Location = new System.Drawing.Point(16, 24);
			this.label37.Name = "label37";
			this.label37.Size = new System.Drawing.Size(80, 24);
			this.label37.TabIndex = 128;
			this.label37.Text = "Sender ID:";
			this.label37.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label38
			// 
			this.label38.Location = new System.Drawing.Point(16, 224);
			this.label38.Name = "label38";
			this.label38.Size = new System.Drawing.Size(80, 24);
			this.label38.TabIndex = 127;
			this.label38.Text = "Port:";
			this.label38.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label45
			// 
			this.label45.Location = new System.Drawing.Point(16, 64);
			this.label45.Name = "label45";
			this.label45.Size = new System.Drawing.Size(80, 24);
			this.label45.TabIndex = 129;
			this.label45.Text = "Target ID:";
			this.label45.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudFFPricePort
			// 
			this.nudFFPricePort.Location = new System.Drawing.Point(96, 224);
			this.nudFFPricePort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.nudFFPricePort.Name = "nudFFPricePort";
			this.nudFFPricePort.Size = new System.Drawing.Size(131, 22);
			this.nudFFPricePort.TabIndex = 141;
			// 
			// txtFFPriceTargetID
			// 
			this.txtFFPriceTargetID.Location = new System.Drawing.Point(96, 64);
			this.txtFFPriceTargetID.Name = "txtFFPriceTargetID";
			this.txtFFPriceTargetID.Size = new System.Drawing.Size(131, 22);
			this.txtFFPriceTargetID.TabIndex = 137;
			// 
			// txtFFPricePassword
			// 
			this.txtFFPricePassword.Location = new System.Drawing.Point(96, 144);
			this.txtFFPricePassword.Name = "txtFFPricePassword";
			this.txtFFPricePassword.PasswordChar = '*';
			this.txtFFPricePassword.Size = new System.Drawing.Size(131, 22);
			this.txtFFPricePassword.TabIndex = 139;
			// 
			// label46branch
			// 
			this.label46branch.Location = new System.Drawing.Point(16, 144);
			this.label46branch.Name = "label46branch";
			this.label46branch.Size = new System.Drawing.Size(80, 24);
			this.label46branch.TabIndex = 125;
			this.label46branch.Text = "Password:";
			this.label46branch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFFPriceSenderID
			// 
			this.txtFFPriceSenderID.Location = new System.Drawing.Point(96, 24);
			this.txtFFPriceSenderID.Name = "txtFFPriceSenderID";
			this.txtFFPriceSenderID.Size = new System.Drawing.Size(131, 22);
			this.txtFFPriceSenderID.TabIndex = 136;
			// 
			// label47branch
			// 
			this.label47branch.Location = new System.Drawing.Point(16, 184);
			this.label47branch.Name = "label47branch";
			this.label47branch.Size = new System.Drawing.Size(78, 22);
			this.label47branch.TabIndex = 126;
			this.label47branch.Text = "Host:";
			this.label47branch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFFPriceHost
			// 
			this.txtFFPriceHost.Location = new System.Drawing.Point(96, 184);
			this.txtFFPriceHost.Name = "txtFFPriceHost";
			this.txtFFPriceHost.Size = new System.Drawing.Size(131, 22);
			this.txtFFPriceHost.TabIndex = 140;
			// 
			// label51branch
			// 
			this.label51branch.Location = new System.Drawing.Point(75, 282);
			this.label51branch.Name = "label51branch";
			this.label51branch.Size = new System.Drawing.Size(80, 24);
			this.label51branch.TabIndex = 138;
			this.label51branch.Text = "Account:";
			this.label51branch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox6
			// 
			this.groupBox6.Controls.Add(this.txtFFOrderUser);
			this.groupBox6.Controls.Add(this.label39);
			this.groupBox6.Controls.Add(this.label40);
			this.groupBox6.Controls.Add(this.label41);
			this.groupBox6.Controls.Add(this.label48branch);
			this.groupBox6.Controls.Add(this.nudFFOrderPort);
			this.groupBox6.Controls.Add(this.txtFFOrderTargetID);
			this.groupBox6.Controls.Add(this.txtFFOrderPassword);
			this.groupBox6.Controls.Add(this.label49branch);
			this.groupBox6.Controls.Add(this.txtFFOrderSenderID);
			this.groupBox6.Controls.Add(this.label50branch);
			this.groupBox6.Controls.Add(this.txtFFOrderHost);
			this.groupBox6.Location = new System.Drawing.Point(61, 18);
			this.groupBox6.Name = "groupBox6";
			this.groupBox6.Size = new System.Drawing.Size(248, 256);
			this.groupBox6.TabIndex = 130;
			this.groupBox6.TabStop = false;
			this.groupBox6.Text = "Order";
			// 
			// txtFFOrderUser
			// 
			this.txtFFOrderUser.Location = new System.Drawing.Point(96, 104);
			this.txtFFOrderUser.Name = "txtFFOrderUser";
			this.txtFFOrderUser.Size = new System.Drawing.Size(131, 22);
			this.txtFFOrderUser.TabIndex = 132;
			// 
			// label39
			// 
			this.label39.Location = new System.Drawing.Point(16, 104);
			this.label39.Name = "label39";
			this.label39.Size = new System.Drawing.Size(80, 24);
			this.label39.TabIndex = 136;
			this.label39.Text = "User:";
			this.label39.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label40
			// 
			this.label40.Location = new System.Drawing.Point(16, 24);
			this.label40.Name = "label40";
			this.label40.Size = new System.Drawing.Size(80, 24);
			this.label40.TabIndex = 128;
			this.label40.Text = "Sender ID:";
			this.label40.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label41
			// 
			this.label41.Location = new System.Drawing.Point(16, 224);
			this.label41.Name = "label41";
			this.label41.Size = new System.Drawing.Size(80, 24);
			this.label41.TabIndex = 127;
			this.label41.Text = "Port:";
			this.label41.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label48branch
			// 
			this.label48branch.Location = new System.Drawing.Point(16, 64);
			this.label48branch.Name = "label48branch";
			this.label48branch.Size = new System.Drawing.Size(80, 24);
			this.label48branch.TabIndex = 129;
			this.label48branch.Text = "Target ID:";
			this.label48branch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudFFOrderPort
			// 
			this.nudFFOrderPort.Location = new System.Drawing.Point(96, 224);
			this.nudFFOrderPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.nudFFOrderPort.Name = "nudFFOrderPort";
			this.nudFFOrderPort.Size = new System.Drawing.Size(131, 22);
			this.nudFFOrderPort.TabIndex = 135;
			// 
			// txtFFOrderTargetID
			// 
			this.txtFFOrderTargetID.Location = new System.Drawing.Point(96, 64);
			this.txtFFOrderTargetID.Name = "txtFFOrderTargetID";
			this.txtFFOrderTargetID.Size = new System.Drawing.Size(131, 22);
			this.txtFFOrderTargetID.TabIndex = 131;
			// 
			// txtFFOrderPassword
			// 
			this.txtFFOrderPassword.Location = new System.Drawing.Point(96, 144);
			this.txtFFOrderPassword.Name = "txtFFOrderPassword";
			this.txtFFOrderPassword.PasswordChar = '*';
			this.txtFFOrderPassword.Size = new System.Drawing.Size(131, 22);
			this.txtFFOrderPassword.TabIndex = 133;
			// 
			// label49branch
			// 
			this.label49branch.Location = new System.Drawing.Point(16, 144);
			this.label49branch.Name = "label49branch";
			this.label49branch.Size = new System.Drawing.Size(80, 24);
			this.label49branch.TabIndex = 125;
			this.label49branch.Text = "Password:";
			this.label49branch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFFOrderSenderID
			// 
			this.txtFFOrderSenderID.Location = new System.Drawing.Point(96, 24);
			this.txtFFOrderSenderID.Name = "txtFFOrderSenderID";
			this.txtFFOrderSenderID.Size = new System.Drawing.Size(131, 22);
			this.txtFFOrderSenderID.TabIndex = 130;
			// 
			// label50branch
			// 
			this.label50branch.Location = new System.Drawing.Point(16, 184);
			this.label50branch.Name = "label50branch";
			this.label50branch.Size = new System.Drawing.Size(78, 22);
			this.label50branch.TabIndex = 126;
			this.label50branch.Text = "Host:";
			this.label50branch.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFFOrderHost
			// 
			this.txtFFOrderHost.Location = new System.Drawing.Point(96, 184);
			this.txtFFOrderHost.Name = "txtFFOrderHost";
			this.txtFFOrderHost.Size = new System.Drawing.Size(131, 22);
			this.txtFFOrderHost.TabIndex = 134;
			// 
			// cbxFFMode
			// 
			this.cbxFFMode.Location = new System.Drawing.Point(397, 283);
			this.cbxFFMode.Name = "cbxFFMode";
			this.cbxFFMode.Size = new System.Drawing.Size(115, 24);
			this.cbxFFMode.TabIndex = 145;
			this.cbxFFMode.Text = "Demo mode";

            
			// 
			// pgeFxcm
			// 
			pgeFxcm.Controls.Add(this.cbxFxcmIsDemo);
			pgeFxcm.Controls.Add(this.txtFxcmIsDemo);
			pgeFxcm.Controls.Add(this.label82);
			pgeFxcm.Controls.Add(this.txtFxcmPinCode);
			pgeFxcm.Controls.Add(this.label75);
			pgeFxcm.Controls.Add(this.txtFxcmPassword);
			pgeFxcm.Controls.Add(this.label81);
			pgeFxcm.Controls.Add(this.txtFxcmUserName);
			pgeFxcm.Description = "Enter your FXCM account information.";
			pgeFxcm.Index = 8;
			pgeFxcm.Name = "pgeFxcm";
			pgeFxcm.Size = new System.Drawing.Size(634, 333);
			pgeFxcm.TabIndex = 0;
			pgeFxcm.Title = "FXCM";
			pgeFxcm.WizardPageParent = wzdConnectOptions;
			// 
			// cbxFxcmIsDemo
			// 
			this.cbxFxcmIsDemo.AutoSize = true;
			this.cbxFxcmIsDemo.Location = new System.Drawing.Point(347, 227);
			this.cbxFxcmIsDemo.Name = "cbxFxcmIsDemo";
			this.cbxFxcmIsDemo.Size = new System.Drawing.Size(18, 17);
			this.cbxFxcmIsDemo.TabIndex = 207;
			this.cbxFxcmIsDemo.UseVisualStyleBackColor = true;
			// 
			// txtFxcmIsDemo
			// 
			this.txtFxcmIsDemo.Location = new System.Drawing.Point(167, 227);
			this.txtFxcmIsDemo.Name = "txtFxcmIsDemo";
			this.txtFxcmIsDemo.Size = new System.Drawing.Size(162, 23);
			this.txtFxcmIsDemo.TabIndex = 208;
			this.txtFxcmIsDemo.Text = "Demo:";
			this.txtFxcmIsDemo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label82
			// 
			this.label82.Location = new System.Drawing.Point(167, 179);
			this.label82.Name = "label82";
			this.label82.Size = new System.Drawing.Size(165, 24);
			this.label82.TabIndex = 123;
			this.label82.Text = "PIN Code (optional):";
			this.label82.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFxcmPinCode
			// 
			this.txtFxcmPinCode.Location = new System.Drawing.Point(347, 179);
			this.txtFxcmPinCode.Name = "txtFxcmPinCode";
			this.txtFxcmPinCode.Size = new System.Drawing.Size(120, 22);
			this.txtFxcmPinCode.TabIndex = 122;
			// 
			// label75
			// 
			this.label75.Location = new System.Drawing.Point(167, 131);
			this.label75.Name = "label75";
			this.label75.Size = new System.Drawing.Size(165, 24);
			this.label75.TabIndex = 121;
			this.label75.Text = "Password:";
			this.label75.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFxcmPassword
			// 
			this.txtFxcmPassword.Location = new System.Drawing.Point(347, 131);
			this.txtFxcmPassword.Name = "txtFxcmPassword";
			this.txtFxcmPassword.PasswordChar = '*';
			this.txtFxcmPassword.Size = new System.Drawing.Size(120, 22);
			this.txtFxcmPassword.TabIndex = 119;
			// 
			// label81
			// 
			this.label81.Location = new System.Drawing.Point(167, 83);
			this.label81.Name = "label81";
			this.label81.Size = new System.Drawing.Size(165, 24);
			this.label81.TabIndex = 120;
			this.label81.Text = "User Name:";
			this.label81.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtFxcmUserName
			// 
			this.txtFxcmUserName.Location = new System.Drawing.Point(347, 83);
			this.txtFxcmUserName.Name = "txtFxcmUserName";
			this.txtFxcmUserName.Size = new System.Drawing.Size(120, 22);
			this.txtFxcmUserName.TabIndex = 118;

			// 
			// pgeGain
			// 
			pgeGain.Controls.Add(this.label78);
			pgeGain.Controls.Add(this.txtGainBrandCode);
			pgeGain.Controls.Add(this.cbxGainUserMultipleConnections);
			pgeGain.Controls.Add(this.cbxGainMode);
			pgeGain.Controls.Add(this.label42);
			pgeGain.Controls.Add(this.lblGainUserName);
			pgeGain.Controls.Add(this.txtGainUserName);
			pgeGain.Controls.Add(this.lblGainPassword);
			pgeGain.Controls.Add(this.txtGainPassword);
			pgeGain.Description = "Enter your FOREX.com account information.";
			pgeGain.Index = 9;
			pgeGain.Name = "pgeGain";
			pgeGain.Size = new System.Drawing.Size(634, 333);
			pgeGain.TabIndex = 0;
			pgeGain.Title = "FOREX.com";
			pgeGain.WizardPageParent = wzdConnectOptions;
			// 
			// label78
			// 
			this.label78.Location = new System.Drawing.Point(178, 209);
			this.label78.Name = "label78";
			this.label78.Size = new System.Drawing.Size(126, 24);
			this.label78.TabIndex = 92;
			this.label78.Text = "Brand code:";
			this.label78.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtGainBrandCode
			// 
			this.txtGainBrandCode.Location = new System.Drawing.Point(320, 209);
			this.txtGainBrandCode.Name = "txtGainBrandCode";
			this.txtGainBrandCode.Size = new System.Drawing.Size(131, 22);
			this.txtGainBrandCode.TabIndex = 89;
			// 
			// cbxGainUserMultipleConnections
			// 
			this.cbxGainUserMultipleConnections.Location = new System.Drawing.Point(119, 267);
			this.cbxGainUserMultipleConnections.Name = "cbxGainUserMultipleConnections";
			this.cbxGainUserMultipleConnections.Size = new System.Drawing.Size(492, 24);
			this.cbxGainUserMultipleConnections.TabIndex = 90;
			this.cbxGainUserMultipleConnections.Text = "Multiple connections (only enable if requested by VeltaLia Support)";
			// 
			// cbxGainMode
			// 
			this.cbxGainMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxGainMode.Location = new System.Drawing.Point(320, 161);
			this.cbxGainMode.Name = "cbxGainMode";
			this.cbxGainMode.Size = new System.Drawing.Size(136, 24);
			this.cbxGainMode.Sorted = true;
			this.cbxGainMode.TabIndex = 88;
			// 
			// label42
			// 
			this.label42.Location = new System.Drawing.Point(178, 161);
			this.label42.Name = "label42";
			this.label42.Size = new System.Drawing.Size(126, 24);
			this.label42.TabIndex = 90;
			this.label42.Text = "Mode:";
			this.label42.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblGainUserName
			// 
			this.lblGainUserName.Location = new System.Drawing.Point(178, 65);
			this.lblGainUserName.Name = "lblGainUserName";
			this.lblGainUserName.Size = new System.Drawing.Size(126, 24);
			this.lblGainUserName.TabIndex = 89;
			this.lblGainUserName.Text = "User name:";
			this.lblGainUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtGainUserName
			// 
			this.txtGainUserName.Location = new System.Drawing.Point(320, 65);
			this.txtGainUserName.Name = "txtGainUserName";
			this.txtGainUserName.Size = new System.Drawing.Size(131, 22);
			this.txtGainUserName.TabIndex = 86;
			// 
			// lblGainPassword
			// 
			this.lblGainPassword.Location = new System.Drawing.Point(178, 113);
			this.lblGainPassword.Name = "lblGainPassword";
			this.lblGainPassword.Size = new System.Drawing.Size(126, 24);
			this.lblGainPassword.TabIndex = 88;
			this.lblGainPassword.Text = "Password:";
			this.lblGainPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtGainPassword
			// 
			this.txtGainPassword.Location = new System.Drawing.Point(320, 113);
			this.txtGainPassword.Name = "txtGainPassword";
			this.txtGainPassword.PasswordChar = '*';
			this.txtGainPassword.Size = new System.Drawing.Size(131, 22);
			this.txtGainPassword.TabIndex = 87;


			// 
			// pgeGft
			// 
			pgeGft.Controls.Add(this.cbxGftMode);
			pgeGft.Controls.Add(this.label80);
			pgeGft.Controls.Add(this.label73);
			pgeGft.Controls.Add(this.txtGftPassword);
			pgeGft.Controls.Add(this.label74);
			pgeGft.Controls.Add(this.txtGftUserName);
			pgeGft.Description = "Enter your GFT account information.";
			pgeGft.Index = 10;
			pgeGft.Name = "pgeGft";
			pgeGft.Size = new System.Drawing.Size(634, 333);
			pgeGft.TabIndex = 0;
			pgeGft.Title = "GFT";
			pgeGft.WizardPageParent = wzdConnectOptions;
			// 
			// cbxGftMode
			// 
			this.cbxGftMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxGftMode.Location = new System.Drawing.Point(321, 210);
			this.cbxGftMode.Name = "cbxGftMode";
			this.cbxGftMode.Size = new System.Drawing.Size(120, 24);
			this.cbxGftMode.Sorted = true;
			this.cbxGftMode.TabIndex = 92;
			// 
			// label80
			// 
			this.label80.Location = new System.Drawing.Point(193, 210);
			this.label80.Name = "label80";
			this.label80.Size = new System.Drawing.Size(126, 24);
			this.label80.TabIndex = 95;
			this.label80.Text = "Mode:";
			this.label80.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label73
			// 
			this.label73.Location = new System.Drawing.Point(193, 154);
			this.label73.Name = "label73";
			this.label73.Size = new System.Drawing.Size(88, 24);
			this.label73.TabIndex = 89;
			this.label73.Text = "Password:";
			this.label73.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtGftPassword
			// 
			this.txtGftPassword.Location = new System.Drawing.Point(321, 154);
			this.txtGftPassword.Name = "txtGftPassword";
			this.txtGftPassword.PasswordChar = '*';
			this.txtGftPassword.Size = new System.Drawing.Size(120, 22);
			this.txtGftPassword.TabIndex = 91;
			// 
			// label74
			// 
			this.label74.Location = new System.Drawing.Point(193, 98);
			this.label74.Name = "label74";
			this.label74.Size = new System.Drawing.Size(96, 24);
			this.label74.TabIndex = 88;
			this.label74.Text = "User Name:";
			this.label74.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtGftUserName
			// 
			this.txtGftUserName.Location = new System.Drawing.Point(321, 98);
			this.txtGftUserName.Name = "txtGftUserName";
			this.txtGftUserName.Size = new System.Drawing.Size(120, 22);
			this.txtGftUserName.TabIndex = 90;
			// 
			// pgeGoogle
			// 
			pgeGoogle.Controls.Add(this.label69);
			pgeGoogle.Controls.Add(this.lblGoogleDescription);
			pgeGoogle.Controls.Add(this.nudGoogleUpdateMarketDataSeconds);
			pgeGoogle.Controls.Add(this.lblGoogleUpdateMarketDataSeconds);
			pgeGoogle.Description = "Enter your Google account information.";
			pgeGoogle.Index = 11;
			pgeGoogle.Name = "pgeGoogle";
			pgeGoogle.Size = new System.Drawing.Size(634, 333);
			pgeGoogle.TabIndex = 0;
			pgeGoogle.Title = "Google";
			pgeGoogle.WizardPageParent = wzdConnectOptions;
			// 
			// label69
			// 
			this.label69.Location = new System.Drawing.Point(423, 178);
			this.label69.Name = "label69";
			this.label69.Size = new System.Drawing.Size(51, 24);
			this.label69.TabIndex = 122;
			this.label69.Text = "secs";
			this.label69.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblGoogleDescription
			// 
			this.lblGoogleDescription.Location = new System.Drawing.Point(101, 131);
			this.lblGoogleDescription.Name = "lblGoogleDescription";
			this.lblGoogleDescription.Size = new System.Drawing.Size(432, 32);
			this.lblGoogleDescription.TabIndex = 97;
			this.lblGoogleDescription.Text = "Google connections are simulated real-time price feeds.";
			this.lblGoogleDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// nudGoogleUpdateMarketDataSeconds
			// 
			this.nudGoogleUpdateMarketDataSeconds.Location = new System.Drawing.Point(367, 178);
			this.nudGoogleUpdateMarketDataSeconds.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
			this.nudGoogleUpdateMarketDataSeconds.Name = "nudGoogleUpdateMarketDataSeconds";
			this.nudGoogleUpdateMarketDataSeconds.Size = new System.Drawing.Size(48, 22);
			this.nudGoogleUpdateMarketDataSeconds.TabIndex = 95;
			this.nudGoogleUpdateMarketDataSeconds.Value = new decimal(new int[] {
            60,
            0,
            0,
            0});
			// 
			// lblGoogleUpdateMarketDataSeconds
			// 
			this.lblGoogleUpdateMarketDataSeconds.Location = new System.Drawing.Point(160, 178);
			this.lblGoogleUpdateMarketDataSeconds.Name = "lblGoogleUpdateMarketDataSeconds";
			this.lblGoogleUpdateMarketDataSeconds.Size = new System.Drawing.Size(197, 24);
			this.lblGoogleUpdateMarketDataSeconds.TabIndex = 96;
			this.lblGoogleUpdateMarketDataSeconds.Text = "Market Data Request Interval:";
			this.lblGoogleUpdateMarketDataSeconds.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;

			// 
			// pgeHosted
			// 
			pgeHosted.Controls.Add(this.cbxHostedConnection);
			pgeHosted.Controls.Add(this.txtHostedConnection);
			pgeHosted.Controls.Add(this.label24);
			pgeHosted.Controls.Add(this.txtHostedUserName);
			pgeHosted.Controls.Add(this.label31);
			pgeHosted.Controls.Add(this.txtHostedPassword);
			pgeHosted.Description = "Enter your account information.";
			pgeHosted.Index = 12;
			pgeHosted.Name = "pgeHosted";
			pgeHosted.Size = new System.Drawing.Size(634, 333);
			pgeHosted.TabIndex = 0;
			pgeHosted.Title = "Hosted";
			pgeHosted.WizardPageParent = wzdConnectOptions;
			// 
			// cbxHostedConnection
			// 
			this.cbxHostedConnection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbxHostedConnection.Location = new System.Drawing.Point(256, 204);
			this.cbxHostedConnection.Name = "cbxHostedConnection";
			this.cbxHostedConnection.Size = new System.Drawing.Size(245, 24);
			this.cbxHostedConnection.Sorted = true;
			this.cbxHostedConnection.TabIndex = 89;
			// 
			// txtHostedConnection
			// 
			this.txtHostedConnection.Location = new System.Drawing.Point(135, 204);
			this.txtHostedConnection.Name = "txtHostedConnection";
			this.txtHostedConnection.Size = new System.Drawing.Size(104, 24);
			this.txtHostedConnection.TabIndex = 86;
			this.txtHostedConnection.Text = "System:";
			this.txtHostedConnection.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label24
			// 
			this.label24.Location = new System.Drawing.Point(134, 104);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(104, 24);
			this.label24.TabIndex = 85;
			this.label24.Text = "User name:";
			this.label24.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtHostedUserName
			// 
			this.txtHostedUserName.Location = new System.Drawing.Point(254, 104);
			this.txtHostedUserName.Name = "txtHostedUserName";
			this.txtHostedUserName.Size = new System.Drawing.Size(245, 22);
			this.txtHostedUserName.TabIndex = 81;
			// 
			// label31
			// 
			this.label31.Location = new System.Drawing.Point(135, 154);
			this.label31.Name = "label31";
			this.label31.Size = new System.Drawing.Size(104, 24);
			this.label31.TabIndex = 84;
			this.label31.Text = "Password:";
			this.label31.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtHostedPassword
			// 
			this.txtHostedPassword.Location = new System.Drawing.Point(255, 154);
			this.txtHostedPassword.Name = "txtHostedPassword";
			this.txtHostedPassword.PasswordChar = '*';
			this.txtHostedPassword.Size = new System.Drawing.Size(245, 22);
			this.txtHostedPassword.TabIndex = 82;

			// 
			// pgeInteractiveBrokers
			// 
			pgeInteractiveBrokers.Controls.Add(this.cbxInteractiveBrokersTradeCurrencies);
			pgeInteractiveBrokers.Controls.Add(this.nudInteractiveBrokersClientID);
			pgeInteractiveBrokers.Controls.Add(this.label30);
			pgeInteractiveBrokers.Controls.Add(this.cboInteractiveBrokersLogLevel);
			pgeInteractiveBrokers.Controls.Add(this.chkInteractiveBrokersRunTimePopUpHandling);
			pgeInteractiveBrokers.Controls.Add(this.chkInteractiveBrokersUserSettings);
			pgeInteractiveBrokers.Controls.Add(this.chkInteractiveBrokersOcaSimulation);
			pgeInteractiveBrokers.Controls.Add(this.chkInteractiveBrokersSsl);
			pgeInteractiveBrokers.Controls.Add(this.chkInteractiveBrokersAutoLogon);
			pgeInteractiveBrokers.Controls.Add(this.chkInteractiveBrokersTriggerAfterHours);
			pgeInteractiveBrokers.Controls.Add(this.lblInteractiveBrokersLogLevel);
			pgeInteractiveBrokers.Controls.Add(this.nudInteractiveBrokersPort);
			pgeInteractiveBrokers.Controls.Add(this.lblInteractiveBrokersPort);
			pgeInteractiveBrokers.Controls.Add(this.lblInteractiveBrokersHost);
			pgeInteractiveBrokers.Controls.Add(this.txtInteractiveBrokersHost);
			pgeInteractiveBrokers.Controls.Add(this.lblInteractiveBrokersPassword);
			pgeInteractiveBrokers.Controls.Add(this.txtInteractiveBrokersPassword);
			pgeInteractiveBrokers.Controls.Add(this.lblInteractiveBrokersUserName);
			pgeInteractiveBrokers.Controls.Add(this.txtInteractiveBrokersUserName);
			pgeInteractiveBrokers.Description = "Enter your Interactive Brokers account information.";
			pgeInteractiveBrokers.Index = 13;
			pgeInteractiveBrokers.Name = "pgeInteractiveBrokers";
			pgeInteractiveBrokers.Size = new System.Drawing.Size(634, 333);
			pgeInteractiveBrokers.TabIndex = 0;
			pgeInteractiveBrokers.Title = "Interactive Brokers";
			pgeInteractiveBrokers.WizardPageParent = wzdConnectOptions;
			// 
			// cbxInteractiveBrokersTradeCurrencies
			// 
			this.cbxInteractiveBrokersTradeCurrencies.Checked = true;
			this.cbxInteractiveBrokersTradeCurrencies.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbxInteractiveBrokersTradeCurrencies.Location = new System.Drawing.Point(359, 248);
			this.cbxInteractiveBrokersTradeCurrencies.Name = "cbxInteractiveBrokersTradeCurrencies";
			this.cbxInteractiveBrokersTradeCurrencies.Size = new System.Drawing.Size(249, 18);
			this.cbxInteractiveBrokersTradeCurrencies.TabIndex = 58;
			this.cbxInteractiveBrokersTradeCurrencies.Text = "Trade Currencies (FX)";
			// 
			// nudInteractiveBrokersClientID
			// 
			this.nudInteractiveBrokersClientID.Location = new System.Drawing.Point(183, 256);
			this.nudInteractiveBrokersClientID.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudInteractiveBrokersClientID.Name = "nudInteractiveBrokersClientID";
			this.nudInteractiveBrokersClientID.Size = new System.Drawing.Size(120, 22);
			this.nudInteractiveBrokersClientID.TabIndex = 51;
			// 
			// label30
			// 
			this.label30.Location = new System.Drawing.Point(49, 254);
			this.label30.Name = "label30";
			this.label30.Size = new System.Drawing.Size(96, 24);
			this.label30.TabIndex = 57;
			this.label30.Text = "Client ID:";
			this.label30.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboInteractiveBrokersLogLevel
			// 
			this.cboInteractiveBrokersLogLevel.Location = new System.Drawing.Point(183, 176);
			this.cboInteractiveBrokersLogLevel.Name = "cboInteractiveBrokersLogLevel";
			this.cboInteractiveBrokersLogLevel.Size = new System.Drawing.Size(120, 24);
			this.cboInteractiveBrokersLogLevel.TabIndex = 49;
			// 
			// chkInteractiveBrokersRunTimePopUpHandling
			// 
			this.chkInteractiveBrokersRunTimePopUpHandling.Location = new System.Drawing.Point(359, 120);
			this.chkInteractiveBrokersRunTimePopUpHandling.Name = "chkInteractiveBrokersRunTimePopUpHandling";
			this.chkInteractiveBrokersRunTimePopUpHandling.Size = new System.Drawing.Size(226, 19);
			this.chkInteractiveBrokersRunTimePopUpHandling.TabIndex = 54;
			this.chkInteractiveBrokersRunTimePopUpHandling.Text = "Run-time pop up handling";
			// 
			// chkInteractiveBrokersUserSettings
			// 
			this.chkInteractiveBrokersUserSettings.Checked = true;
			this.chkInteractiveBrokersUserSettings.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInteractiveBrokersUserSettings.Location = new System.Drawing.Point(359, 216);
			this.chkInteractiveBrokersUserSettings.Name = "chkInteractiveBrokersUserSettings";
			this.chkInteractiveBrokersUserSettings.Size = new System.Drawing.Size(249, 18);
			this.chkInteractiveBrokersUserSettings.TabIndex = 57;
			this.chkInteractiveBrokersUserSettings.Text = "Use user settings (leave checked)";
			// 
			// chkInteractiveBrokersOcaSimulation
			// 
			this.chkInteractiveBrokersOcaSimulation.Location = new System.Drawing.Point(359, 184);
			this.chkInteractiveBrokersOcaSimulation.Name = "chkInteractiveBrokersOcaSimulation";
			this.chkInteractiveBrokersOcaSimulation.Size = new System.Drawing.Size(226, 19);
			this.chkInteractiveBrokersOcaSimulation.TabIndex = 56;
			this.chkInteractiveBrokersOcaSimulation.Text = "Local OCO simulation";
			// 
			// chkInteractiveBrokersSsl
			// 
			this.chkInteractiveBrokersSsl.Checked = true;
			this.chkInteractiveBrokersSsl.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInteractiveBrokersSsl.Location = new System.Drawing.Point(359, 152);
			this.chkInteractiveBrokersSsl.Name = "chkInteractiveBrokersSsl";
			this.chkInteractiveBrokersSsl.Size = new System.Drawing.Size(226, 18);
			this.chkInteractiveBrokersSsl.TabIndex = 55;
			this.chkInteractiveBrokersSsl.Text = "SSL";
			// 
			// chkInteractiveBrokersAutoLogon
			// 
			this.chkInteractiveBrokersAutoLogon.Checked = true;
			this.chkInteractiveBrokersAutoLogon.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInteractiveBrokersAutoLogon.Location = new System.Drawing.Point(359, 88);
			this.chkInteractiveBrokersAutoLogon.Name = "chkInteractiveBrokersAutoLogon";
			this.chkInteractiveBrokersAutoLogon.Size = new System.Drawing.Size(226, 18);
			this.chkInteractiveBrokersAutoLogon.TabIndex = 53;
			this.chkInteractiveBrokersAutoLogon.Text = "Auto logon";
			// 
			// chkInteractiveBrokersTriggerAfterHours
			// 
			this.chkInteractiveBrokersTriggerAfterHours.Checked = true;
			this.chkInteractiveBrokersTriggerAfterHours.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkInteractiveBrokersTriggerAfterHours.Location = new System.Drawing.Point(359, 56);
			this.chkInteractiveBrokersTriggerAfterHours.Name = "chkInteractiveBrokersTriggerAfterHours";
			this.chkInteractiveBrokersTriggerAfterHours.Size = new System.Drawing.Size(226, 19);
			this.chkInteractiveBrokersTriggerAfterHours.TabIndex = 52;
			this.chkInteractiveBrokersTriggerAfterHours.Text = "Trigger after hours";
			// 
			// lblInteractiveBrokersLogLevel
			// 
			this.lblInteractiveBrokersLogLevel.Location = new System.Drawing.Point(49, 174);
			this.lblInteractiveBrokersLogLevel.Name = "lblInteractiveBrokersLogLevel";
			this.lblInteractiveBrokersLogLevel.Size = new System.Drawing.Size(96, 24);
			this.lblInteractiveBrokersLogLevel.TabIndex = 45;
			this.lblInteractiveBrokersLogLevel.Text = "Log level:";
			this.lblInteractiveBrokersLogLevel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// nudInteractiveBrokersPort
			// 
			this.nudInteractiveBrokersPort.Location = new System.Drawing.Point(183, 216);
			this.nudInteractiveBrokersPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
			this.nudInteractiveBrokersPort.Name = "nudInteractiveBrokersPort";
			this.nudInteractiveBrokersPort.Size = new System.Drawing.Size(120, 22);
			this.nudInteractiveBrokersPort.TabIndex = 50;
			this.nudInteractiveBrokersPort.Value = new decimal(new int[] {
            7496,
            0,
            0,
            0});
			// 
			// lblInteractiveBrokersPort
			// 
			this.lblInteractiveBrokersPort.Location = new System.Drawing.Point(49, 214);
			this.lblInteractiveBrokersPort.Name = "lblInteractiveBrokersPort";
			this.lblInteractiveBrokersPort.Size = new System.Drawing.Size(96, 24);
			this.lblInteractiveBrokersPort.TabIndex = 44;
			this.lblInteractiveBrokersPort.Text = "Port:";
			this.lblInteractiveBrokersPort.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblInteractiveBrokersHost
			// 
			this.lblInteractiveBrokersHost.Location = new System.Drawing.Point(49, 134);
			this.lblInteractiveBrokersHost.Name = "lblInteractiveBrokersHost";
			this.lblInteractiveBrokersHost.Size = new System.Drawing.Size(96, 24);
			this.lblInteractiveBrokersHost.TabIndex = 43;
			this.lblInteractiveBrokersHost.Text = "Host (optional):";
			this.lblInteractiveBrokersHost.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtInteractiveBrokersHost
			// 
			this.txtInteractiveBrokersHost.Location = new System.Drawing.Point(183, 136);
			this.txtInteractiveBrokersHost.Name = "txtInteractiveBrokersHost";
			this.txtInteractiveBrokersHost.Size = new System.Drawing.Size(120, 22);
			this.txtInteractiveBrokersHost.TabIndex = 48;
			// 
			// lblInteractiveBrokersPassword
			// 
			this.lblInteractiveBrokersPassword.Location = new System.Drawing.Point(49, 94);
			this.lblInteractiveBrokersPassword.Name = "lblInteractiveBrokersPassword";
			this.lblInteractiveBrokersPassword.Size = new System.Drawing.Size(134, 24);
			this.lblInteractiveBrokersPassword.TabIndex = 42;
			this.lblInteractiveBrokersPassword.Text = "Password (optional):";
			this.lblInteractiveBrokersPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtInteractiveBrokersPassword
			// 
			this.txtInteractiveBrokersPassword.Location = new System.Drawing.Point(183, 96);
			this.txtInteractiveBrokersPassword.Name = "txtInteractiveBrokersPassword";
			this.txtInteractiveBrokersPassword.PasswordChar = '*';
			this.txtInteractiveBrokersPassword.Size = new System.Drawing.Size(120, 22);
			this.txtInteractiveBrokersPassword.TabIndex = 47;
			// 
			// lblInteractiveBrokersUserName
			// 
			this.lblInteractiveBrokersUserName.Location = new System.Drawing.Point(49, 56);
			this.lblInteractiveBrokersUserName.Name = "lblInteractiveBrokersUserName";
			this.lblInteractiveBrokersUserName.Size = new System.Drawing.Size(134, 24);
			this.lblInteractiveBrokersUserName.TabIndex = 41;
			this.lblInteractiveBrokersUserName.Text = "User name (optional):";
			this.lblInteractiveBrokersUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtInteractiveBrokersUserName
			// 
			this.txtInteractiveBrokersUserName.Location = new System.Drawing.Point(183, 56);
			this.txtInteractiveBrokersUserName.Name = "txtInteractiveBrokersUserName";
			this.txtInteractiveBrokersUserName.Size = new System.Drawing.Size(120, 22);
			this.txtInteractiveBrokersUserName.TabIndex = 46;

			// 
			// pgeIQFeed
			// 
			pgeIQFeed.Controls.Add(this.cbxIQFeedCmeWaiver);
			pgeIQFeed.Controls.Add(this.cbxIQFeedBackadjust);
			pgeIQFeed.Controls.Add(this.label71);
			pgeIQFeed.Controls.Add(this.txtIQFeedLogin);
			pgeIQFeed.Controls.Add(this.label72);
			pgeIQFeed.Controls.Add(this.txtIQFeedPassword);
			pgeIQFeed.Description = "Enter your IQFeed account information.";
			pgeIQFeed.Index = 14;
			pgeIQFeed.Name = "pgeIQFeed";
			pgeIQFeed.Size = new System.Drawing.Size(634, 333);
			pgeIQFeed.TabIndex = 0;
			pgeIQFeed.Title = "IQFeed";
			pgeIQFeed.WizardPageParent = wzdConnectOptions;
			// 
			// cbxIQFeedCmeWaiver
			// 
			this.cbxIQFeedCmeWaiver.Location = new System.Drawing.Point(192, 258);
			this.cbxIQFeedCmeWaiver.Name = "cbxIQFeedCmeWaiver";
			this.cbxIQFeedCmeWaiver.Size = new System.Drawing.Size(440, 19);
			this.cbxIQFeedCmeWaiver.TabIndex = 91;
			this.cbxIQFeedCmeWaiver.Text = "Participate in the Globex Non-Pro Fees";
			this.cbxIQFeedCmeWaiver.CheckedChanged += new System.EventHandler(this.OnKinetickCmeWaiverChanged);
			// 
			// cbxIQFeedBackadjust
			// 
			this.cbxIQFeedBackadjust.Location = new System.Drawing.Point(192, 221);
			this.cbxIQFeedBackadjust.Name = "cbxIQFeedBackadjust";
			this.cbxIQFeedBackadjust.Size = new System.Drawing.Size(285, 19);
			this.cbxIQFeedBackadjust.TabIndex = 90;
			this.cbxIQFeedBackadjust.Text = "Use back adjusted data";
			// 
			// label71
			// 
			this.label71.Location = new System.Drawing.Point(192, 134);
			this.label71.Name = "label71";
			this.label71.Size = new System.Drawing.Size(104, 24);
			this.label71.TabIndex = 89;
			this.label71.Text = "Login:";
			this.label71.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtIQFeedLogin
			// 
			this.txtIQFeedLogin.Location = new System.Drawing.Point(312, 134);
			this.txtIQFeedLogin.Name = "txtIQFeedLogin";
			this.txtIQFeedLogin.Size = new System.Drawing.Size(131, 22);
			this.txtIQFeedLogin.TabIndex = 86;
			// 
			// label72
			// 
			this.label72.Location = new System.Drawing.Point(192, 174);
			this.label72.Name = "label72";
			this.label72.Size = new System.Drawing.Size(104, 24);
			this.label72.TabIndex = 88;
			this.label72.Text = "Password:";
			this.label72.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtIQFeedPassword
			// 
			this.txtIQFeedPassword.Location = new System.Drawing.Point(312, 174);
			this.txtIQFeedPassword.Name = "txtIQFeedPassword";
			this.txtIQFeedPassword.PasswordChar = '*';
			this.txtIQFeedPassword.Size = new System.Drawing.Size(131, 22);
			this.txtIQFeedPassword.TabIndex = 87;
            
			// 
			// pgeMbt
			// 
			pgeMbt.Controls.Add(this.chkMbtradingUseSnapShotData);
			pgeMbt.Controls.Add(this.lblMbtradingServerType);
			pgeMbt.Controls.Add(this.cboMbtradingServerType);
			pgeMbt.Controls.Add(this.chkMbtradingLoadNavigatorForm);
			pgeMbt.Controls.Add(this.lblMbtradingPassword);
			pgeMbt.Controls.Add(this.txtMbtradingPassword);
			pgeMbt.Controls.Add(this.lblMbtradingUserName);
			pgeMbt.Controls.Add(this.txtMbtradingUserName);
			pgeMbt.Description = "Enter your MB Trading account information.";
			pgeMbt.Index = 15;
			pgeMbt.Name = "pgeMbt";
			pgeMbt.Size = new System.Drawing.Size(634, 333);
			pgeMbt.TabIndex = 0;
			pgeMbt.Title = "MB Trading";
			pgeMbt.WizardPageParent = wzdConnectOptions;
			// 
			// chkMbtradingUseSnapShotData
			// 
			this.chkMbtradingUseSnapShotData.Checked = true;
			this.chkMbtradingUseSnapShotData.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkMbtradingUseSnapShotData.Location = new System.Drawing.Point(212, 268);
			this.chkMbtradingUseSnapShotData.Name = "chkMbtradingUseSnapShotData";
			this.chkMbtradingUseSnapShotData.Size = new System.Drawing.Size(281, 28);
			this.chkMbtradingUseSnapShotData.TabIndex = 75;
			this.chkMbtradingUseSnapShotData.Text = "Use snapshot data for real-time level I data";
			// 
			// lblMbtradingServerType
			// 
			this.lblMbtradingServerType.Location = new System.Drawing.Point(185, 180);
			this.lblMbtradingServerType.Name = "lblMbtradingServerType";
			this.lblMbtradingServerType.Size = new System.Drawing.Size(120, 24);
			this.lblMbtradingServerType.TabIndex = 74;
			this.lblMbtradingServerType.Text = "Server Type:";
			this.lblMbtradingServerType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboMbtradingServerType
			// 
			this.cboMbtradingServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboMbtradingServerType.Location = new System.Drawing.Point(345, 180);
			this.cboMbtradingServerType.Name = "cboMbtradingServerType";
			this.cboMbtradingServerType.Size = new System.Drawing.Size(120, 24);
			this.cboMbtradingServerType.Sorted = true;
			this.cboMbtradingServerType.TabIndex = 72;
			// 
			// chkMbtradingLoadNavigatorForm
			// 
			this.chkMbtradingLoadNavigatorForm.Location = new System.Drawing.Point(212, 234);
			this.chkMbtradingLoadNavigatorForm.Name = "chkMbtradingLoadNavigatorForm";
			this.chkMbtradingLoadNavigatorForm.Size = new System.Drawing.Size(281, 28);
			this.chkMbtradingLoadNavigatorForm.TabIndex = 73;
			this.chkMbtradingLoadNavigatorForm.Text = "Load navigator window on connection";
			// 
			// lblMbtradingPassword
			// 
			this.lblMbtradingPassword.Location = new System.Drawing.Point(185, 124);
			this.lblMbtradingPassword.Name = "lblMbtradingPassword";
			this.lblMbtradingPassword.Size = new System.Drawing.Size(120, 24);
			this.lblMbtradingPassword.TabIndex = 69;
			this.lblMbtradingPassword.Text = "Password:";
			this.lblMbtradingPassword.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtMbtradingPassword
			// 
			this.txtMbtradingPassword.Location = new System.Drawing.Point(345, 124);
			this.txtMbtradingPassword.Name = "txtMbtradingPassword";
			this.txtMbtradingPassword.PasswordChar = '*';
			this.txtMbtradingPassword.Size = new System.Drawing.Size(120, 22);
			this.txtMbtradingPassword.TabIndex = 71;
			// 
			// lblMbtradingUserName
			// 
			this.lblMbtradingUserName.Location = new System.Drawing.Point(185, 68);
			this.lblMbtradingUserName.Name = "lblMbtradingUserName";
			this.lblMbtradingUserName.Size = new System.Drawing.Size(120, 24);
			this.lblMbtradingUserName.TabIndex = 68;
			this.lblMbtradingUserName.Text = "User Name:";
			this.lblMbtradingUserName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtMbtradingUserName
			// 
			this.txtMbtradingUserName.Location = new System.Drawing.Point(345, 68);
			this.txtMbtradingUserName.Name = "txtMbtradingUserName";
			this.txtMbtradingUserName.Size = new System.Drawing.Size(120, 22);
			this.txtMbtradingUserName.TabIndex = 70;

			// 
			// pgeOpenTick
			// 
			pgeOpenTick.Controls.Add(this.label65);
			pgeOpenTick.Controls.Add(this.txtOpenTickDelayedHost);
			pgeOpenTick.Controls.Add(this.label64);
			pgeOpenTick.Controls.Add(this.txtOpenTickSecondaryHost);
			pgeOpenTick.Controls.Add(this.label55);
			pgeOpenTick.Controls.Add(this.txtOpenTickPrimaryHost);
			pgeOpenTick.Controls.Add(this.cbxOpenTickUseDelayedData);
			pgeOpenTick.Controls.Add(this.label10);
			pgeOpenTick.Controls.Add(this.txtOpenTickPassword);
			pgeOpenTick.Controls.Add(this.label32);
			pgeOpenTick.Controls.Add(this.txtOpenTickUserName);
			pgeOpenTick.Description = "Enter your OpenTick account information.";
			pgeOpenTick.Index = 16;
			pgeOpenTick.Name = "pgeOpenTick";
			pgeOpenTick.Size = new System.Drawing.Size(634, 333);
			pgeOpenTick.TabIndex = 0;
			pgeOpenTick.Title = "OpenTick";
			pgeOpenTick.WizardPageParent = wzdConnectOptions;
			// 
			// label65
			// 
			this.label65.Location = new System.Drawing.Point(162, 201);
			this.label65.Name = "label65";
			this.label65.Size = new System.Drawing.Size(139, 24);
			this.label65.TabIndex = 81;
			this.label65.Text = "Delayed server:";
			this.label65.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtOpenTickDelayedHost
			// 
			this.txtOpenTickDelayedHost.Location = new System.Drawing.Point(313, 201);
			this.txtOpenTickDelayedHost.Name = "txtOpenTickDelayedHost";
			this.txtOpenTickDelayedHost.Size = new System.Drawing.Size(160, 22);
			this.txtOpenTickDelayedHost.TabIndex = 78;
			// 
			// label64
			// 
			this.label64.Location = new System.Drawing.Point(162, 167);
			this.label64.Name = "label64";
			this.label64.Size = new System.Drawing.Size(139, 24);
			this.label64.TabIndex = 79;
			this.label64.Text = "Secondary server:";
			this.label64.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtOpenTickSecondaryHost
			// 
			this.txtOpenTickSecondaryHost.Location = new System.Drawing.Point(313, 167);
			this.txtOpenTickSecondaryHost.Name = "txtOpenTickSecondaryHost";
			this.txtOpenTickSecondaryHost.Size = new System.Drawing.Size(160, 22);
			this.txtOpenTickSecondaryHost.TabIndex = 77;
			// 
			// label55
			// 
			this.label55.Location = new System.Drawing.Point(162, 133);
			this.label55.Name = "label55";
			this.label55.Size = new System.Drawing.Size(139, 24);
			this.label55.TabIndex = 77;
			this.label55.Text = "Primary server:";
			this.label55.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtOpenTickPrimaryHost
			// 
			this.txtOpenTickPrimaryHost.Location = new System.Drawing.Point(313, 133);
			this.txtOpenTickPrimaryHost.Name = "txtOpenTickPrimaryHost";
			this.txtOpenTickPrimaryHost.Size = new System.Drawing.Size(160, 22);
			this.txtOpenTickPrimaryHost.TabIndex = 76;
			// 
			// cbxOpenTickUseDelayedData
			// 
			this.cbxOpenTickUseDelayedData.AutoSize = true;
			this.cbxOpenTickUseDelayedData.Location = new System.Drawing.Point(241, 246);
			this.cbxOpenTickUseDelayedData.Name = "cbxOpenTickUseDelayedData";
			this.cbxOpenTickUseDelayedData.Size = new System.Drawing.Size(192, 21);
			this.cbxOpenTickUseDelayedData.TabIndex = 79;
			this.cbxOpenTickUseDelayedData.Text = "Use delayed data servers";
			this.cbxOpenTickUseDelayedData.UseVisualStyleBackColor = true;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(162, 99);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(139, 24);
			this.label10.TabIndex = 73;
			this.label10.Text = "Password:";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtOpenTickPassword
			// 
			this.txtOpenTickPassword.Location = new System.Drawing.Point(313, 99);
			this.txtOpenTickPassword.Name = "txtOpenTickPassword";
			this.txtOpenTickPassword.PasswordChar = '*';
			this.txtOpenTickPassword.Size = new System.Drawing.Size(160, 22);
			this.txtOpenTickPassword.TabIndex = 75;
			// 
			// label32
			// 
			this.label32.Location = new System.Drawing.Point(162, 65);
			this.label32.Name = "label32";
			this.label32.Size = new System.Drawing.Size(139, 24);
			this.label32.TabIndex = 72;
			this.label32.Text = "User Name:";
			this.label32.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// txtOpenTickUserName
			// 
			this.txtOpenTickUserName.Location = new System.Drawing.Point(313, 65);
			this.txtOpenTickUserName.Name = "txtOpenTickUserName";
			this.txtOpenTickUserName.Size = new System.Drawing.Size(160, 22);
			this.txtOpenTickUserName.TabIndex = 74;



			// 
			// pgePats
			// 
			pgePats.Controls.Add(this.label79);
			pgePats.Controls.Add(this.cboPatsystemsCountryCode);
			pgePats.Controls.Add(this.chkPatsystemsSsl);
			pgePats.Controls.Add(this.lblPatsystemsServerType);
			pgePats.Controls.Add(this.cboPatsystemsServerType);
			pgePats.Controls.Add(this.groupBox3);
			pgePats.Controls.Add(this.groupBox2);
			pgePats.Controls.Add(this.groupBox1);
			pgePats.Controls.Add(this.chkPatsystemsSuperTas);
			pgePats.Controls.Add(this.lblPatsystemsTraceLevel);
			pgePats.Controls.Add(this.nudPatsystemsTraceLevel);
			pgePats.Controls.Add(this.lblPatsystemsPassword);
			pgePats.Controls.Add(this.txtPatsystemsPassword);
			pgePats.Controls.Add(this.lblPatsystemsUserName);
			pgePats.Controls.Add(this.txtPatsystemsUserName);
			pgePats.Description = "Enter your Patsystems account information.";
			pgePats.Index = 17;
			pgePats.Name = "pgePats";
			pgePats.Size = new System.Drawing.Size(634, 333);
			pgePats.TabIndex = 0;
			pgePats.Title = "Patsystems";
			pgePats.WizardPageParent = wzdConnectOptions;
			//
			// label79
			// 
			this.label79.Location = new System.Drawing.Point(51, 124);
			this.label79.Name = "label79";
			this.label79.Size = new System.Drawing.Size(96, 24);
			this.label79.TabIndex = 98;
			this.label79.Text = "Country code:";
			this.label79.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboPatsystemsCountryCode
			// 
			this.cboPatsystemsCountryCode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboPatsystemsCountryCode.DropDownWidth = 140;
			this.cboPatsystemsCountryCode.Location = new System.Drawing.Point(163, 124);
			this.cboPatsystemsCountryCode.Name = "cboPatsystemsCountryCode";
			this.cboPatsystemsCountryCode.Size = new System.Drawing.Size(120, 24);
			this.cboPatsystemsCountryCode.Sorted = true;
			this.cboPatsystemsCountryCode.TabIndex = 83;
			// 
			// chkPatsystemsSsl
			// 
			this.chkPatsystemsSsl.Location = new System.Drawing.Point(163, 186);
			this.chkPatsystemsSsl.Name = "chkPatsystemsSsl";
			this.chkPatsystemsSsl.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.chkPatsystemsSsl.Size = new System.Drawing.Size(120, 19);
			this.chkPatsystemsSsl.TabIndex = 86;
			this.chkPatsystemsSsl.Text = "SSL";
			// 
			// lblPatsystemsServerType
			// 
			this.lblPatsystemsServerType.Enabled = false;
			this.lblPatsystemsServerType.Location = new System.Drawing.Point(51, 93);
			this.lblPatsystemsServerType.Name = "lblPatsystemsServerType";
			this.lblPatsystemsServerType.Size = new System.Drawing.Size(96, 24);
			this.lblPatsystemsServerType.TabIndex = 96;
			this.lblPatsystemsServerType.Text = "Server Type:";
			this.lblPatsystemsServerType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboPatsystemsServerType
			// 
			this.cboPatsystemsServerType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboPatsystemsServerType.Enabled = false;
			this.cboPatsystemsServerType.Location = new System.Drawing.Point(163, 93);
        }
    }
}

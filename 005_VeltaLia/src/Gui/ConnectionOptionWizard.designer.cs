using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;

namespace VeltaLia.Gui
{
    public partial class ConnectionOptionWizard : Form
    {
        private void InitializeComponentPart3()
        {
            this.cboPatsystemsServerType.Name = "cboPatsystemsServerType";
            this.cboPatsystemsServerType.Size = new System.Drawing.Size(120, 24);
            this.cboPatsystemsServerType.Sorted = true;
            this.cboPatsystemsServerType.TabIndex = 82;
            this.groupBox3.Controls.Add(this.chkPatsystemsChangePassword);
            this.groupBox3.Controls.Add(this.lblPatsystemsChangePassword);
            this.groupBox3.Controls.Add(this.txtPatsystemsChangePassword);
            this.groupBox3.Location = new System.Drawing.Point(47, 224);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(248, 96);
            this.groupBox3.TabIndex = 95;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Change password";
            this.chkPatsystemsChangePassword.Location = new System.Drawing.Point(16, 24);
            this.chkPatsystemsChangePassword.Name = "chkPatsystemsChangePassword";
            this.chkPatsystemsChangePassword.Size = new System.Drawing.Size(144, 19);
            this.chkPatsystemsChangePassword.TabIndex = 87;
            this.chkPatsystemsChangePassword.Text = "Change Password";
            this.chkPatsystemsChangePassword.CheckedChanged += new System.EventHandler(this.chkPatsystemsChangePassword_CheckedChanged);
            this.lblPatsystemsChangePassword.Location = new System.Drawing.Point(16, 48);
            this.lblPatsystemsChangePassword.Name = "lblPatsystemsChangePassword";
            this.lblPatsystemsChangePassword.Size = new System.Drawing.Size(104, 24);
            this.lblPatsystemsChangePassword.TabIndex = 78;
            this.lblPatsystemsChangePassword.Text = "New Password:";
            this.lblPatsystemsChangePassword.TextAlign = ContentAlignment.MiddleLeft;
            this.lblPatsystemsChangePassword.Visible = false;
            this.txtPatsystemsChangePassword.Location = new System.Drawing.Point(128, 48);
            this.txtPatsystemsChangePassword.Name = "txtPatsystemsChangePassword";
            this.txtPatsystemsChangePassword.PasswordChar = '*';
            this.txtPatsystemsChangePassword.Size = new System.Drawing.Size(104, 22);
            this.txtPatsystemsChangePassword.TabIndex = 88;
            this.txtPatsystemsChangePassword.Visible = false;
            this.groupBox2.Controls.Add(this.nudPatsystemsPriceInterval);
            this.groupBox2.Controls.Add(this.lblPatsystemsPriceTimeOut);
            this.groupBox2.Controls.Add(this.nudPatsystemsPriceTimeOut);
            this.groupBox2.Controls.Add(this.lblPatsystemsPriceAddress);
            this.groupBox2.Controls.Add(this.txtPatsystemsPriceAddress);
            this.groupBox2.Controls.Add(this.lbPatsystemsPricePort);
            this.groupBox2.Controls.Add(this.nudPatsystemsPricePort);
            this.groupBox2.Controls.Add(this.lblPatsystemsPriceInterval);
            this.groupBox2.Location = new System.Drawing.Point(331, 168);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(256, 152);
            this.groupBox2.TabIndex = 94;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Price Server";
            this.nudPatsystemsPriceInterval.Location = new System.Drawing.Point(120, 88);
            this.nudPatsystemsPriceInterval.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPatsystemsPriceInterval.Name = "nudPatsystemsPriceInterval";
            this.nudPatsystemsPriceInterval.Size = new System.Drawing.Size(67, 22);
            this.nudPatsystemsPriceInterval.TabIndex = 95;
            this.lblPatsystemsPriceTimeOut.Location = new System.Drawing.Point(24, 120);
            this.lblPatsystemsPriceTimeOut.Name = "lblPatsystemsPriceTimeOut";
            this.lblPatsystemsPriceTimeOut.Size = new System.Drawing.Size(88, 24);
            this.lblPatsystemsPriceTimeOut.TabIndex = 41;
            this.lblPatsystemsPriceTimeOut.Text = "Time Out:";
            this.lblPatsystemsPriceTimeOut.TextAlign = ContentAlignment.MiddleLeft;
            this.nudPatsystemsPriceTimeOut.Location = new System.Drawing.Point(120, 120);
            this.nudPatsystemsPriceTimeOut.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPatsystemsPriceTimeOut.Name = "nudPatsystemsPriceTimeOut";
            this.nudPatsystemsPriceTimeOut.Size = new System.Drawing.Size(68, 22);
            this.nudPatsystemsPriceTimeOut.TabIndex = 96;
            this.lblPatsystemsPriceAddress.Location = new System.Drawing.Point(24, 24);
            this.lblPatsystemsPriceAddress.Name = "lblPatsystemsPriceAddress";
            this.lblPatsystemsPriceAddress.Size = new System.Drawing.Size(86, 24);
            this.lblPatsystemsPriceAddress.TabIndex = 31;
            this.lblPatsystemsPriceAddress.Text = "Address:";
            this.lblPatsystemsPriceAddress.TextAlign = ContentAlignment.MiddleLeft;
            this.txtPatsystemsPriceAddress.Location = new System.Drawing.Point(120, 24);
            this.txtPatsystemsPriceAddress.Name = "txtPatsystemsPriceAddress";
            this.txtPatsystemsPriceAddress.Size = new System.Drawing.Size(112, 22);
            this.txtPatsystemsPriceAddress.TabIndex = 93;
            this.lbPatsystemsPricePort.Location = new System.Drawing.Point(24, 56);
            this.lbPatsystemsPricePort.Name = "lbPatsystemsPricePort";
            this.lbPatsystemsPricePort.Size = new System.Drawing.Size(80, 24);
            this.lbPatsystemsPricePort.TabIndex = 35;
            this.lbPatsystemsPricePort.Text = "Port:";
            this.lbPatsystemsPricePort.TextAlign = ContentAlignment.MiddleLeft;
            this.nudPatsystemsPricePort.Location = new System.Drawing.Point(120, 56);
            this.nudPatsystemsPricePort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudPatsystemsPricePort.Name = "nudPatsystemsPricePort";
            this.nudPatsystemsPricePort.Size = new System.Drawing.Size(112, 22);
            this.nudPatsystemsPricePort.TabIndex = 94;
            this.lblPatsystemsPriceInterval.Location = new System.Drawing.Point(24, 88);
            this.lblPatsystemsPriceInterval.Name = "lblPatsystemsPriceInterval";
            this.lblPatsystemsPriceInterval.Size = new System.Drawing.Size(58, 24);
            this.lblPatsystemsPriceInterval.TabIndex = 43;
            this.lblPatsystemsPriceInterval.Text = "Interval:";
            this.lblPatsystemsPriceInterval.TextAlign = ContentAlignment.MiddleLeft;
            this.groupBox1.Controls.Add(this.nudPatsystemsHostPort);
            this.groupBox1.Controls.Add(this.nudPatsystemsHostInterval);
            this.groupBox1.Controls.Add(this.lblPatsystemsHostTimeOut);
            this.groupBox1.Controls.Add(this.txtPatsystemsHostAddress);
            this.groupBox1.Controls.Add(this.lblPatsystemsHostPort);
            this.groupBox1.Controls.Add(this.nudPatsystemsHostTimeOut);
            this.groupBox1.Controls.Add(this.lblPatsystemsHostInterval);
            this.groupBox1.Controls.Add(this.lblPatsystemsHostAddress);
            this.groupBox1.Location = new System.Drawing.Point(331, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(256, 154);
            this.groupBox1.TabIndex = 93;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Host Server";
            this.nudPatsystemsHostPort.Location = new System.Drawing.Point(120, 56);
            this.nudPatsystemsHostPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudPatsystemsHostPort.Name = "nudPatsystemsHostPort";
            this.nudPatsystemsHostPort.Size = new System.Drawing.Size(112, 22);
            this.nudPatsystemsHostPort.TabIndex = 90;
            this.nudPatsystemsHostInterval.Location = new System.Drawing.Point(120, 88);
            this.nudPatsystemsHostInterval.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPatsystemsHostInterval.Name = "nudPatsystemsHostInterval";
            this.nudPatsystemsHostInterval.Size = new System.Drawing.Size(67, 22);
            this.nudPatsystemsHostInterval.TabIndex = 91;
            this.lblPatsystemsHostTimeOut.Location = new System.Drawing.Point(24, 120);
            this.lblPatsystemsHostTimeOut.Name = "lblPatsystemsHostTimeOut";
            this.lblPatsystemsHostTimeOut.Size = new System.Drawing.Size(88, 24);
            this.lblPatsystemsHostTimeOut.TabIndex = 39;
            this.lblPatsystemsHostTimeOut.Text = "Time Out:";
            this.lblPatsystemsHostTimeOut.TextAlign = ContentAlignment.MiddleLeft;
            this.txtPatsystemsHostAddress.Location = new System.Drawing.Point(120, 24);
            this.txtPatsystemsHostAddress.Name = "txtPatsystemsHostAddress";
            this.txtPatsystemsHostAddress.Size = new System.Drawing.Size(112, 22);
            this.txtPatsystemsHostAddress.TabIndex = 89;
            this.lblPatsystemsHostPort.Location = new System.Drawing.Point(24, 56);
            this.lblPatsystemsHostPort.Name = "lblPatsystemsHostPort";
            this.lblPatsystemsHostPort.Size = new System.Drawing.Size(80, 24);
            this.lblPatsystemsHostPort.TabIndex = 34;
            this.lblPatsystemsHostPort.Text = "Port:";
            this.lblPatsystemsHostPort.TextAlign = ContentAlignment.MiddleLeft;
            this.nudPatsystemsHostTimeOut.Location = new System.Drawing.Point(120, 120);
            this.nudPatsystemsHostTimeOut.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPatsystemsHostTimeOut.Name = "nudPatsystemsHostTimeOut";
            this.nudPatsystemsHostTimeOut.Size = new System.Drawing.Size(68, 22);
            this.nudPatsystemsHostTimeOut.TabIndex = 92;
            this.lblPatsystemsHostInterval.Location = new System.Drawing.Point(24, 88);
            this.lblPatsystemsHostInterval.Name = "lblPatsystemsHostInterval";
            this.lblPatsystemsHostInterval.Size = new System.Drawing.Size(88, 24);
            this.lblPatsystemsHostInterval.TabIndex = 37;
            this.lblPatsystemsHostInterval.Text = "Interval:";
            this.lblPatsystemsHostInterval.TextAlign = ContentAlignment.MiddleLeft;
            this.lblPatsystemsHostAddress.Location = new System.Drawing.Point(24, 24);
            this.lblPatsystemsHostAddress.Name = "lblPatsystemsHostAddress";
            this.lblPatsystemsHostAddress.Size = new System.Drawing.Size(78, 22);
            this.lblPatsystemsHostAddress.TabIndex = 29;
            this.lblPatsystemsHostAddress.Text = "Address:";
            this.lblPatsystemsHostAddress.TextAlign = ContentAlignment.MiddleLeft;
            this.chkPatsystemsSuperTas.Location = new System.Drawing.Point(51, 186);
            this.chkPatsystemsSuperTas.Name = "chkPatsystemsSuperTas";
            this.chkPatsystemsSuperTas.RightToLeft = RightToLeft.No;
            this.chkPatsystemsSuperTas.Size = new System.Drawing.Size(105, 19);
            this.chkPatsystemsSuperTas.TabIndex = 85;
            this.chkPatsystemsSuperTas.Text = "Super TAS";
            this.lblPatsystemsTraceLevel.Location = new System.Drawing.Point(51, 155);
            this.lblPatsystemsTraceLevel.Name = "lblPatsystemsTraceLevel";
            this.lblPatsystemsTraceLevel.Size = new System.Drawing.Size(87, 24);
            this.lblPatsystemsTraceLevel.TabIndex = 92;
            this.lblPatsystemsTraceLevel.Text = "Trace Level:";
            this.lblPatsystemsTraceLevel.TextAlign = ContentAlignment.MiddleLeft;
            this.nudPatsystemsTraceLevel.Location = new System.Drawing.Point(163, 155);
            this.nudPatsystemsTraceLevel.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.nudPatsystemsTraceLevel.Name = "nudPatsystemsTraceLevel";
            this.nudPatsystemsTraceLevel.Size = new System.Drawing.Size(67, 22);
            this.nudPatsystemsTraceLevel.TabIndex = 84;
            this.lblPatsystemsPassword.Location = new System.Drawing.Point(51, 62);
            this.lblPatsystemsPassword.Name = "lblPatsystemsPassword";
            this.lblPatsystemsPassword.Size = new System.Drawing.Size(80, 24);
            this.lblPatsystemsPassword.TabIndex = 91;
            this.lblPatsystemsPassword.Text = "Password:";
            this.lblPatsystemsPassword.TextAlign = ContentAlignment.MiddleLeft;
            this.txtPatsystemsPassword.Location = new System.Drawing.Point(163, 62);
            this.txtPatsystemsPassword.Name = "txtPatsystemsPassword";
            this.txtPatsystemsPassword.PasswordChar = '*';
            this.txtPatsystemsPassword.Size = new System.Drawing.Size(120, 22);
            this.txtPatsystemsPassword.TabIndex = 81;
            this.lblPatsystemsUserName.Location = new System.Drawing.Point(51, 30);
            this.lblPatsystemsUserName.Name = "lblPatsystemsUserName";
            this.lblPatsystemsUserName.Size = new System.Drawing.Size(110, 24);
            this.lblPatsystemsUserName.TabIndex = 90;
            this.lblPatsystemsUserName.Text = "User Name:";
            this.lblPatsystemsUserName.TextAlign = ContentAlignment.MiddleLeft;
            this.txtPatsystemsUserName.Location = new System.Drawing.Point(163, 30);
            this.txtPatsystemsUserName.Name = "txtPatsystemsUserName";
            this.txtPatsystemsUserName.Size = new System.Drawing.Size(120, 22);
            this.txtPatsystemsUserName.TabIndex = 80;
            this.pgeTeltabex.Controls.Add(this.label66);
            this.pgeTeltabex.Controls.Add(this.txtTeltabexBlockId);
            this.pgeTeltabex.Controls.Add(this.cbxTeltabexTradeCurrencies);
            this.pgeTeltabex.Controls.Add(this.groupBox13);
            this.pgeTeltabex.Controls.Add(this.groupBox12);
            this.pgeTeltabex.Controls.Add(this.groupBox11);
            this.pgeTeltabex.Controls.Add(this.groupBox10);
            this.pgeTeltabex.Controls.Add(this.label51);
            this.pgeTeltabex.Controls.Add(this.txtTeltabexAccountNumber);
            this.pgeTeltabex.Controls.Add(this.label54);
            this.pgeTeltabex.Controls.Add(this.txtTeltabexAccessKey);
            this.pgeTeltabex.Description = "Enter your TELTABEX account information.";
            this.pgeTeltabex.Index = 18;
            this.pgeTeltabex.Name = "pgeTeltabex";
            this.pgeTeltabex.Size = new System.Drawing.Size(634, 333);
            this.pgeTeltabex.TabIndex = 0;
            this.pgeTeltabex.Title = "TELTABEX";
            this.pgeTeltabex.WizardPageParent = this.wzdConnectOptions;
            this.label66.Location = new System.Drawing.Point(191, 80);
            this.label66.Name = "label66";
            this.label66.Size = new System.Drawing.Size(127, 24);
            this.label66.TabIndex = 78;
            this.label66.Text = "Block ID (optional):";
            this.label66.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTeltabexBlockId.Location = new System.Drawing.Point(325, 80);
            this.txtTeltabexBlockId.Name = "txtTeltabexBlockId";
            this.txtTeltabexBlockId.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexBlockId.TabIndex = 59;
            this.cbxTeltabexTradeCurrencies.Checked = true;
            this.cbxTeltabexTradeCurrencies.CheckState = CheckState.Checked;
            this.cbxTeltabexTradeCurrencies.Location = new System.Drawing.Point(237, 308);
            this.cbxTeltabexTradeCurrencies.Name = "cbxTeltabexTradeCurrencies";
            this.cbxTeltabexTradeCurrencies.Size = new System.Drawing.Size(195, 28);
            this.cbxTeltabexTradeCurrencies.TabIndex = 77;
            this.cbxTeltabexTradeCurrencies.Text = "Trade Currencies (FX)";
            this.groupBox13.Controls.Add(this.txtTeltabexTickIpAddress);
            this.groupBox13.Controls.Add(this.label60);
            this.groupBox13.Controls.Add(this.label61);
            this.groupBox13.Controls.Add(this.nudTeltabexTickPort);
            this.groupBox13.Location = new System.Drawing.Point(327, 210);
            this.groupBox13.Name = "groupBox13";
            this.groupBox13.Size = new System.Drawing.Size(224, 92);
            this.groupBox13.TabIndex = 65;
            this.groupBox13.TabStop = false;
            this.groupBox13.Text = "Historical tick data server";
            this.txtTeltabexTickIpAddress.Location = new System.Drawing.Point(95, 22);
            this.txtTeltabexTickIpAddress.Name = "txtTeltabexTickIpAddress";
            this.txtTeltabexTickIpAddress.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexTickIpAddress.TabIndex = 66;
            this.label60.Location = new System.Drawing.Point(7, 22);
            this.label60.Name = "label60";
            this.label60.Size = new System.Drawing.Size(91, 24);
            this.label60.TabIndex = 53;
            this.label60.Text = "IP Address:";
            this.label60.TextAlign = ContentAlignment.MiddleLeft;
            this.label61.Location = new System.Drawing.Point(7, 54);
            this.label61.Name = "label61";
            this.label61.Size = new System.Drawing.Size(78, 24);
            this.label61.TabIndex = 54;
            this.label61.Text = "Port:";
            this.label61.TextAlign = ContentAlignment.MiddleLeft;
            this.nudTeltabexTickPort.Location = new System.Drawing.Point(95, 54);
            this.nudTeltabexTickPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudTeltabexTickPort.Name = "nudTeltabexTickPort";
            this.nudTeltabexTickPort.Size = new System.Drawing.Size(120, 22);
            this.nudTeltabexTickPort.TabIndex = 67;
            this.nudTeltabexTickPort.Value = new decimal(new int[] {
            7496,
            0,
            0,
            0});
            this.groupBox12.Controls.Add(this.txtTeltabexMinuteIpAddress);
            this.groupBox12.Controls.Add(this.label58);
            this.groupBox12.Controls.Add(this.label59);
            this.groupBox12.Controls.Add(this.nudTeltabexMinutePort);
            this.groupBox12.Location = new System.Drawing.Point(327, 112);
            this.groupBox12.Name = "groupBox12";
            this.groupBox12.Size = new System.Drawing.Size(224, 92);
            this.groupBox12.TabIndex = 64;
            this.groupBox12.TabStop = false;
            this.groupBox12.Text = "Historical minute data server";
            this.txtTeltabexMinuteIpAddress.Location = new System.Drawing.Point(95, 22);
            this.txtTeltabexMinuteIpAddress.Name = "txtTeltabexMinuteIpAddress";
            this.txtTeltabexMinuteIpAddress.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexMinuteIpAddress.TabIndex = 64;
            this.label58.Location = new System.Drawing.Point(7, 22);
            this.label58.Name = "label58";
            this.label58.Size = new System.Drawing.Size(91, 24);
            this.label58.TabIndex = 53;
            this.label58.Text = "IP Address:";
            this.label58.TextAlign = ContentAlignment.MiddleLeft;
            this.label59.Location = new System.Drawing.Point(7, 54);
            this.label59.Name = "label59";
            this.label59.Size = new System.Drawing.Size(78, 24);
            this.label59.TabIndex = 54;
            this.label59.Text = "Port:";
            this.label59.TextAlign = ContentAlignment.MiddleLeft;
            this.nudTeltabexMinutePort.Location = new System.Drawing.Point(95, 54);
            this.nudTeltabexMinutePort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudTeltabexMinutePort.Name = "nudTeltabexMinutePort";
            this.nudTeltabexMinutePort.Size = new System.Drawing.Size(120, 22);
            this.nudTeltabexMinutePort.TabIndex = 65;
            this.nudTeltabexMinutePort.Value = new decimal(new int[] {
            7496,
            0,
            0,
            0});
            this.groupBox11.Controls.Add(this.txtTeltabexQuotesIpAddress);
            this.groupBox11.Controls.Add(this.label56);
            this.groupBox11.Controls.Add(this.label57);
            this.groupBox11.Controls.Add(this.nudTeltabexQuotesPort);
            this.groupBox11.Location = new System.Drawing.Point(81, 210);
            this.groupBox11.Name = "groupBox11";
            this.groupBox11.Size = new System.Drawing.Size(224, 92);
            this.groupBox11.TabIndex = 63;
            this.groupBox11.TabStop = false;
            this.groupBox11.Text = "Quotes server";
            this.txtTeltabexQuotesIpAddress.Location = new System.Drawing.Point(95, 22);
            this.txtTeltabexQuotesIpAddress.Name = "txtTeltabexQuotesIpAddress";
            this.txtTeltabexQuotesIpAddress.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexQuotesIpAddress.TabIndex = 62;
            this.label56.Location = new System.Drawing.Point(7, 22);
            this.label56.Name = "label56";
            this.label56.Size = new System.Drawing.Size(91, 24);
            this.label56.TabIndex = 53;
            this.label56.Text = "IP Address:";
            this.label56.TextAlign = ContentAlignment.MiddleLeft;
            this.label57.Location = new System.Drawing.Point(7, 54);
            this.label57.Name = "label57";
            this.label57.Size = new System.Drawing.Size(78, 24);
            this.label57.TabIndex = 54;
            this.label57.Text = "Port:";
            this.label57.TextAlign = ContentAlignment.MiddleLeft;
            this.nudTeltabexQuotesPort.Location = new System.Drawing.Point(95, 54);
            this.nudTeltabexQuotesPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudTeltabexQuotesPort.Name = "nudTeltabexQuotesPort";
            this.nudTeltabexQuotesPort.Size = new System.Drawing.Size(120, 22);
            this.nudTeltabexQuotesPort.TabIndex = 63;
            this.nudTeltabexQuotesPort.Value = new decimal(new int[] {
            7496,
            0,
            0,
            0});
            this.groupBox10.Controls.Add(this.txtTeltabexTradeIpAddress);
            this.groupBox10.Controls.Add(this.label53);
            this.groupBox10.Controls.Add(this.label52);
            this.groupBox10.Controls.Add(this.nudTeltabexTradePort);
            this.groupBox10.Location = new System.Drawing.Point(81, 112);
            this.groupBox10.Name = "groupBox10";
            this.groupBox10.Size = new System.Drawing.Size(224, 92);
            this.groupBox10.TabIndex = 62;
            this.groupBox10.TabStop = false;
            this.groupBox10.Text = "Order server";
            this.txtTeltabexTradeIpAddress.Location = new System.Drawing.Point(95, 22);
            this.txtTeltabexTradeIpAddress.Name = "txtTeltabexTradeIpAddress";
            this.txtTeltabexTradeIpAddress.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexTradeIpAddress.TabIndex = 60;
            this.label53.Location = new System.Drawing.Point(7, 22);
            this.label53.Name = "label53";
            this.label53.Size = new System.Drawing.Size(91, 24);
            this.label53.TabIndex = 53;
            this.label53.Text = "IP Address:";
            this.label53.TextAlign = ContentAlignment.MiddleLeft;
            this.label52.Location = new System.Drawing.Point(7, 54);
            this.label52.Name = "label52";
            this.label52.Size = new System.Drawing.Size(78, 24);
            this.label52.TabIndex = 54;
            this.label52.Text = "Port:";
            this.label52.TextAlign = ContentAlignment.MiddleLeft;
            this.nudTeltabexTradePort.Location = new System.Drawing.Point(95, 54);
            this.nudTeltabexTradePort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudTeltabexTradePort.Name = "nudTeltabexTradePort";
            this.nudTeltabexTradePort.Size = new System.Drawing.Size(120, 22);
            this.nudTeltabexTradePort.TabIndex = 61;
            this.nudTeltabexTradePort.Value = new decimal(new int[] {
            7496,
            0,
            0,
            0});
            this.label51.Location = new System.Drawing.Point(190, 16);
            this.label51.Name = "label51";
            this.label51.Size = new System.Drawing.Size(134, 24);
            this.label51.TabIndex = 61;
            this.label51.Text = "Account number:";
            this.label51.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTeltabexAccountNumber.Location = new System.Drawing.Point(324, 16);
            this.txtTeltabexAccountNumber.Name = "txtTeltabexAccountNumber";
            this.txtTeltabexAccountNumber.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexAccountNumber.TabIndex = 57;
            this.label54.Location = new System.Drawing.Point(191, 48);
            this.label54.Name = "label54";
            this.label54.Size = new System.Drawing.Size(127, 24);
            this.label54.TabIndex = 52;
            this.label54.Text = "Access key:";
            this.label54.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTeltabexAccessKey.Location = new System.Drawing.Point(325, 48);
            this.txtTeltabexAccessKey.Name = "txtTeltabexAccessKey";
            this.txtTeltabexAccessKey.PasswordChar = '*';
            this.txtTeltabexAccessKey.Size = new System.Drawing.Size(120, 22);
            this.txtTeltabexAccessKey.TabIndex = 58;
            this.pgePhoton.Controls.Add(this.txtPhotonAccount);
            this.pgePhoton.Controls.Add(this.label22);
            this.pgePhoton.Controls.Add(this.txtLiffePhotonRoute);
            this.pgePhoton.Controls.Add(this.txtEurexPhotonRoute);
            this.pgePhoton.Controls.Add(this.txtCmePhotonRoute);
            this.pgePhoton.Controls.Add(this.txtCbotPhotonRoute);
            this.pgePhoton.Controls.Add(this.label14);
            this.pgePhoton.Controls.Add(this.nudLiffePhotonSubnode);
            this.pgePhoton.Controls.Add(this.nudEurexPhotonSubnode);
            this.pgePhoton.Controls.Add(this.nudCmePhotonSubnode);
            this.pgePhoton.Controls.Add(this.nudCbotPhotonSubnode);
            this.pgePhoton.Controls.Add(this.nudPhotonSubnode);
            this.pgePhoton.Controls.Add(this.label13);
            this.pgePhoton.Controls.Add(this.btnPhotonSetAsDefault);
            this.pgePhoton.Controls.Add(this.label21);
            this.pgePhoton.Controls.Add(this.txtLiffePhotonUserId);
            this.pgePhoton.Controls.Add(this.txtLiffePhotonPassword);
            this.pgePhoton.Controls.Add(this.txtLiffePhotonIpAddress);
            this.pgePhoton.Controls.Add(this.nudLiffePhotonPort);
            this.pgePhoton.Controls.Add(this.label20);
            this.pgePhoton.Controls.Add(this.txtEurexPhotonUserId);
            this.pgePhoton.Controls.Add(this.txtEurexPhotonPassword);
            this.pgePhoton.Controls.Add(this.txtEurexPhotonIpAddress);
            this.pgePhoton.Controls.Add(this.nudEurexPhotonPort);
            this.pgePhoton.Controls.Add(this.label19);
            this.pgePhoton.Controls.Add(this.txtCbotPhotonUserId);
            this.pgePhoton.Controls.Add(this.txtCbotPhotonPassword);
            this.pgePhoton.Controls.Add(this.txtCbotPhotonIpAddress);
            this.pgePhoton.Controls.Add(this.nudCbotPhotonPort);
            this.pgePhoton.Controls.Add(this.label18);
            this.pgePhoton.Controls.Add(this.txtCmePhotonUserId);
            this.pgePhoton.Controls.Add(this.txtCmePhotonPassword);
            this.pgePhoton.Controls.Add(this.txtCmePhotonIpAddress);
            this.pgePhoton.Controls.Add(this.nudCmePhotonPort);
            this.pgePhoton.Controls.Add(this.label17);
            this.pgePhoton.Controls.Add(this.cbxEnableTracing);
            this.pgePhoton.Controls.Add(this.txtPhotonUserId);
            this.pgePhoton.Controls.Add(this.label7);
            this.pgePhoton.Controls.Add(this.txtPhotonPassword);
            this.pgePhoton.Controls.Add(this.label6);
            this.pgePhoton.Controls.Add(this.txtPhotonIpAddress);
            this.pgePhoton.Controls.Add(this.label5);
            this.pgePhoton.Controls.Add(this.label8);
            this.pgePhoton.Controls.Add(this.nudPhotonPort);
            this.pgePhoton.Description = "Enter your Photon account information.";
            this.pgePhoton.Index = 19;
            this.pgePhoton.Name = "pgePhoton";
            this.pgePhoton.Size = new System.Drawing.Size(634, 333);
            this.pgePhoton.TabIndex = 0;
            this.pgePhoton.Title = "Photon";
            this.pgePhoton.WizardPageParent = this.wzdConnectOptions;
            this.txtPhotonAccount.Location = new System.Drawing.Point(119, 279);
            this.txtPhotonAccount.Name = "txtPhotonAccount";
            this.txtPhotonAccount.Size = new System.Drawing.Size(104, 22);
            this.txtPhotonAccount.TabIndex = 160;
            this.label22.Location = new System.Drawing.Point(47, 279);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(72, 23);
            this.label22.TabIndex = 162;
            this.label22.Text = "Account:";
            this.label22.TextAlign = ContentAlignment.MiddleLeft;
            this.txtLiffePhotonRoute.Location = new System.Drawing.Point(532, 237);
            this.txtLiffePhotonRoute.Name = "txtLiffePhotonRoute";
            this.txtLiffePhotonRoute.Size = new System.Drawing.Size(56, 22);
            this.txtLiffePhotonRoute.TabIndex = 155;
            this.txtEurexPhotonRoute.Location = new System.Drawing.Point(532, 205);
            this.txtEurexPhotonRoute.Name = "txtEurexPhotonRoute";
            this.txtEurexPhotonRoute.Size = new System.Drawing.Size(56, 22);
            this.txtEurexPhotonRoute.TabIndex = 144;
            this.txtCmePhotonRoute.Location = new System.Drawing.Point(532, 173);
            this.txtCmePhotonRoute.Name = "txtCmePhotonRoute";
            this.txtCmePhotonRoute.Size = new System.Drawing.Size(56, 22);
            this.txtCmePhotonRoute.TabIndex = 135;
            this.txtCbotPhotonRoute.Location = new System.Drawing.Point(532, 141);
            this.txtCbotPhotonRoute.Name = "txtCbotPhotonRoute";
            this.txtCbotPhotonRoute.Size = new System.Drawing.Size(56, 22);
            this.txtCbotPhotonRoute.TabIndex = 129;
            this.label14.Location = new System.Drawing.Point(532, 109);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(56, 24);
            this.label14.TabIndex = 148;
            this.label14.Text = "Route:";
            this.label14.TextAlign = ContentAlignment.MiddleCenter;
            this.nudLiffePhotonSubnode.Location = new System.Drawing.Point(460, 237);
            this.nudLiffePhotonSubnode.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudLiffePhotonSubnode.Name = "nudLiffePhotonSubnode";
            this.nudLiffePhotonSubnode.Size = new System.Drawing.Size(63, 22);
            this.nudLiffePhotonSubnode.TabIndex = 154;
            this.nudEurexPhotonSubnode.Location = new System.Drawing.Point(460, 205);
            this.nudEurexPhotonSubnode.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudEurexPhotonSubnode.Name = "nudEurexPhotonSubnode";
            this.nudEurexPhotonSubnode.Size = new System.Drawing.Size(63, 22);
            this.nudEurexPhotonSubnode.TabIndex = 143;
            this.nudCmePhotonSubnode.Location = new System.Drawing.Point(460, 173);
            this.nudCmePhotonSubnode.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudCmePhotonSubnode.Name = "nudCmePhotonSubnode";
            this.nudCmePhotonSubnode.Size = new System.Drawing.Size(63, 22);
            this.nudCmePhotonSubnode.TabIndex = 134;
            this.nudCbotPhotonSubnode.Location = new System.Drawing.Point(460, 141);
            this.nudCbotPhotonSubnode.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudCbotPhotonSubnode.Name = "nudCbotPhotonSubnode";
            this.nudCbotPhotonSubnode.Size = new System.Drawing.Size(63, 22);
            this.nudCbotPhotonSubnode.TabIndex = 128;
            this.nudPhotonSubnode.Location = new System.Drawing.Point(460, 61);
            this.nudPhotonSubnode.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.nudPhotonSubnode.Name = "nudPhotonSubnode";
            this.nudPhotonSubnode.Size = new System.Drawing.Size(63, 22);
            this.nudPhotonSubnode.TabIndex = 104;
            this.label13.Location = new System.Drawing.Point(460, 29);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(64, 24);
            this.label13.TabIndex = 146;
            this.label13.Text = "Subnode:";
            this.label13.TextAlign = ContentAlignment.MiddleCenter;
            this.btnPhotonSetAsDefault.Location = new System.Drawing.Point(284, 101);
            this.btnPhotonSetAsDefault.Name = "btnPhotonSetAsDefault";
            this.btnPhotonSetAsDefault.Size = new System.Drawing.Size(104, 23);
            this.btnPhotonSetAsDefault.TabIndex = 105;
            this.btnPhotonSetAsDefault.Text = "Set as Default";
            this.btnPhotonSetAsDefault.Click += new System.EventHandler(this.btnPhotonSetAsDefault_Click);
            this.label21.Location = new System.Drawing.Point(44, 237);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(72, 23);
            this.label21.TabIndex = 143;
            this.label21.Text = "Liffe:";
            this.label21.TextAlign = ContentAlignment.MiddleLeft;
            this.txtLiffePhotonUserId.Location = new System.Drawing.Point(117, 237);
            this.txtLiffePhotonUserId.Name = "txtLiffePhotonUserId";
            this.txtLiffePhotonUserId.Size = new System.Drawing.Size(55, 22);
            this.txtLiffePhotonUserId.TabIndex = 150;
            this.txtLiffePhotonPassword.Location = new System.Drawing.Point(180, 237);
            this.txtLiffePhotonPassword.Name = "txtLiffePhotonPassword";
            this.txtLiffePhotonPassword.PasswordChar = '*';
            this.txtLiffePhotonPassword.Size = new System.Drawing.Size(88, 22);
            this.txtLiffePhotonPassword.TabIndex = 151;
            this.txtLiffePhotonIpAddress.Location = new System.Drawing.Point(276, 237);
            this.txtLiffePhotonIpAddress.Name = "txtLiffePhotonIpAddress";
            this.txtLiffePhotonIpAddress.Size = new System.Drawing.Size(112, 22);
            this.txtLiffePhotonIpAddress.TabIndex = 152;
            this.nudLiffePhotonPort.Location = new System.Drawing.Point(396, 237);
            this.nudLiffePhotonPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudLiffePhotonPort.Name = "nudLiffePhotonPort";
            this.nudLiffePhotonPort.Size = new System.Drawing.Size(56, 22);
            this.nudLiffePhotonPort.TabIndex = 153;
            this.label20.Location = new System.Drawing.Point(44, 205);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(72, 23);
            this.label20.TabIndex = 138;
            this.label20.Text = "Eurex:";
            this.label20.TextAlign = ContentAlignment.MiddleLeft;
            this.txtEurexPhotonUserId.Location = new System.Drawing.Point(117, 205);
            this.txtEurexPhotonUserId.Name = "txtEurexPhotonUserId";
            this.txtEurexPhotonUserId.Size = new System.Drawing.Size(55, 22);
            this.txtEurexPhotonUserId.TabIndex = 140;
            this.txtEurexPhotonPassword.Location = new System.Drawing.Point(180, 205);
            this.txtEurexPhotonPassword.Name = "txtEurexPhotonPassword";
            this.txtEurexPhotonPassword.PasswordChar = '*';
            this.txtEurexPhotonPassword.Size = new System.Drawing.Size(88, 22);
            this.txtEurexPhotonPassword.TabIndex = 140;
            this.txtEurexPhotonIpAddress.Location = new System.Drawing.Point(276, 205);
            this.txtEurexPhotonIpAddress.Name = "txtEurexPhotonIpAddress";
            this.txtEurexPhotonIpAddress.Size = new System.Drawing.Size(112, 22);
            this.txtEurexPhotonIpAddress.TabIndex = 141;
            this.nudEurexPhotonPort.Location = new System.Drawing.Point(396, 205);
            this.nudEurexPhotonPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudEurexPhotonPort.Name = "nudEurexPhotonPort";
            this.nudEurexPhotonPort.Size = new System.Drawing.Size(56, 22);
            this.nudEurexPhotonPort.TabIndex = 142;
            this.label19.Location = new System.Drawing.Point(44, 141);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(72, 23);
            this.label19.TabIndex = 133;
            this.label19.Text = "CBOT:";
            this.label19.TextAlign = ContentAlignment.MiddleLeft;
            this.txtCbotPhotonUserId.Location = new System.Drawing.Point(117, 141);
            this.txtCbotPhotonUserId.Name = "txtCbotPhotonUserId";
            this.txtCbotPhotonUserId.Size = new System.Drawing.Size(55, 22);
            this.txtCbotPhotonUserId.TabIndex = 124;
            this.txtCbotPhotonPassword.Location = new System.Drawing.Point(180, 141);
            this.txtCbotPhotonPassword.Name = "txtCbotPhotonPassword";
            this.txtCbotPhotonPassword.PasswordChar = '*';
            this.txtCbotPhotonPassword.Size = new System.Drawing.Size(88, 22);
            this.txtCbotPhotonPassword.TabIndex = 125;
            this.txtCbotPhotonIpAddress.Location = new System.Drawing.Point(276, 141);
            this.txtCbotPhotonIpAddress.Name = "txtCbotPhotonIpAddress";
            this.txtCbotPhotonIpAddress.Size = new System.Drawing.Size(112, 22);
            this.txtCbotPhotonIpAddress.TabIndex = 126;
            this.nudCbotPhotonPort.Location = new System.Drawing.Point(396, 141);
            this.nudCbotPhotonPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudCbotPhotonPort.Name = "nudCbotPhotonPort";
            this.nudCbotPhotonPort.Size = new System.Drawing.Size(56, 22);
            this.nudCbotPhotonPort.TabIndex = 127;
            this.label18.Location = new System.Drawing.Point(44, 173);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(72, 23);
            this.label18.TabIndex = 128;
            this.label18.Text = "CME:";
            this.label18.TextAlign = ContentAlignment.MiddleLeft;
            this.txtCmePhotonUserId.Location = new System.Drawing.Point(117, 173);
            this.txtCmePhotonUserId.Name = "txtCmePhotonUserId";
            this.txtCmePhotonUserId.Size = new System.Drawing.Size(55, 22);
            this.txtCmePhotonUserId.TabIndex = 130;
            this.txtCmePhotonPassword.Location = new System.Drawing.Point(180, 173);
            this.txtCmePhotonPassword.Name = "txtCmePhotonPassword";
            this.txtCmePhotonPassword.PasswordChar = '*';
            this.txtCmePhotonPassword.Size = new System.Drawing.Size(88, 22);
            this.txtCmePhotonPassword.TabIndex = 131;
            this.txtCmePhotonIpAddress.Location = new System.Drawing.Point(276, 173);
            this.txtCmePhotonIpAddress.Name = "txtCmePhotonIpAddress";
            this.txtCmePhotonIpAddress.Size = new System.Drawing.Size(112, 22);
            this.txtCmePhotonIpAddress.TabIndex = 132;
            this.nudCmePhotonPort.Location = new System.Drawing.Point(396, 173);
            this.nudCmePhotonPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudCmePhotonPort.Name = "nudCmePhotonPort";
            this.nudCmePhotonPort.Size = new System.Drawing.Size(56, 22);
            this.nudCmePhotonPort.TabIndex = 133;
            this.label17.Location = new System.Drawing.Point(44, 61);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(72, 23);
            this.label17.TabIndex = 123;
            this.label17.Text = "Data feed:";
            this.label17.TextAlign = ContentAlignment.MiddleLeft;
            this.cbxEnableTracing.Location = new System.Drawing.Point(272, 280);
            this.cbxEnableTracing.Name = "cbxEnableTracing";
            this.cbxEnableTracing.Size = new System.Drawing.Size(120, 24);
            this.cbxEnableTracing.TabIndex = 162;
            this.cbxEnableTracing.Text = "Enable Tracing";
            this.txtPhotonUserId.Location = new System.Drawing.Point(117, 61);
            this.txtPhotonUserId.Name = "txtPhotonUserId";
            this.txtPhotonUserId.Size = new System.Drawing.Size(55, 22);
            this.txtPhotonUserId.TabIndex = 100;
            this.label7.Location = new System.Drawing.Point(117, 29);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(55, 24);
            this.label7.TabIndex = 119;
            this.label7.Text = "User ID:";
            this.label7.TextAlign = ContentAlignment.MiddleCenter;
            this.txtPhotonPassword.Location = new System.Drawing.Point(180, 61);
            this.txtPhotonPassword.Name = "txtPhotonPassword";
            this.txtPhotonPassword.PasswordChar = '*';
            this.txtPhotonPassword.Size = new System.Drawing.Size(88, 22);
            this.txtPhotonPassword.TabIndex = 101;
            this.label6.Location = new System.Drawing.Point(180, 29);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(80, 24);
            this.label6.TabIndex = 120;
            this.label6.Text = "Password:";
            this.label6.TextAlign = ContentAlignment.MiddleCenter;
            this.txtPhotonIpAddress.Location = new System.Drawing.Point(276, 61);
            this.txtPhotonIpAddress.Name = "txtPhotonIpAddress";
            this.txtPhotonIpAddress.Size = new System.Drawing.Size(112, 22);
            this.txtPhotonIpAddress.TabIndex = 102;
            this.label5.Location = new System.Drawing.Point(284, 29);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(80, 24);
            this.label5.TabIndex = 121;
            this.label5.Text = "IP Address:";
            this.label5.TextAlign = ContentAlignment.MiddleCenter;
            this.label8.Location = new System.Drawing.Point(380, 29);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(80, 24);
            this.label8.TabIndex = 122;
            this.label8.Text = "Port:";
            this.label8.TextAlign = ContentAlignment.MiddleCenter;
            this.nudPhotonPort.Location = new System.Drawing.Point(396, 61);
            this.nudPhotonPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudPhotonPort.Name = "nudPhotonPort";
            this.nudPhotonPort.Size = new System.Drawing.Size(56, 22);
            this.nudPhotonPort.TabIndex = 103;
            this.pgeRan.Controls.Add(this.label35);
            this.pgeRan.Controls.Add(this.txtRanUserName);
            this.pgeRan.Controls.Add(this.label36);
            this.pgeRan.Controls.Add(this.txtRanPassword);
            this.pgeRan.Description = "Enter your Rolfe && Nolan account information.";
            this.pgeRan.Index = 20;
            this.pgeRan.Name = "pgeRan";
            this.pgeRan.Size = new System.Drawing.Size(634, 333);
            this.pgeRan.TabIndex = 0;
            this.pgeRan.Title = "Rolfe && Nolan";
            this.pgeRan.WizardPageParent = this.wzdConnectOptions;
            this.label35.Location = new System.Drawing.Point(192, 134);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(104, 24);
            this.label35.TabIndex = 93;
            this.label35.Text = "User name:";
            this.label35.TextAlign = ContentAlignment.MiddleLeft;
            this.txtRanUserName.Location = new System.Drawing.Point(312, 134);
            this.txtRanUserName.Name = "txtRanUserName";
            this.txtRanUserName.Size = new System.Drawing.Size(131, 22);
            this.txtRanUserName.TabIndex = 90;
            this.label36.Location = new System.Drawing.Point(192, 174);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(104, 24);
            this.label36.TabIndex = 92;
            this.label36.Text = "Password:";
            this.label36.TextAlign = ContentAlignment.MiddleLeft;
            this.txtRanPassword.Location = new System.Drawing.Point(312, 174);
            this.txtRanPassword.Name = "txtRanPassword";
            this.txtRanPassword.PasswordChar = '*';
            this.txtRanPassword.Size = new System.Drawing.Size(131, 22);
            this.txtRanPassword.TabIndex = 91;
            this.pgeSharpPoint.Controls.Add(this.nudSharpPointPort);
            this.pgeSharpPoint.Controls.Add(this.label3);
            this.pgeSharpPoint.Controls.Add(this.label83);
            this.pgeSharpPoint.Controls.Add(this.txtSharpPointServer);
            this.pgeSharpPoint.Controls.Add(this.label135);
            this.pgeSharpPoint.Controls.Add(this.txtSharpPointUserName);
            this.pgeSharpPoint.Controls.Add(this.label136);
            this.pgeSharpPoint.Controls.Add(this.txtSharpPointPassword);
            this.pgeSharpPoint.Description = "Enter your Quam account information.";
            this.pgeSharpPoint.Index = 21;
            this.pgeSharpPoint.Name = "pgeSharpPoint";
            this.pgeSharpPoint.Size = new System.Drawing.Size(634, 333);
            this.pgeSharpPoint.TabIndex = 0;
            this.pgeSharpPoint.Title = "Quam";
            this.pgeSharpPoint.WizardPageParent = this.wzdConnectOptions;
            this.nudSharpPointPort.Location = new System.Drawing.Point(312, 214);
            this.nudSharpPointPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudSharpPointPort.Name = "nudSharpPointPort";
            this.nudSharpPointPort.Size = new System.Drawing.Size(131, 22);
            this.nudSharpPointPort.TabIndex = 95;
            this.label3.Location = new System.Drawing.Point(192, 214);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(84, 24);
            this.label3.TabIndex = 97;
            this.label3.Text = "Port:";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            this.label83.Location = new System.Drawing.Point(192, 174);
            this.label83.Name = "label83";
            this.label83.Size = new System.Drawing.Size(87, 24);
            this.label83.TabIndex = 96;
            this.label83.Text = "Server:";
            this.label83.TextAlign = ContentAlignment.MiddleLeft;
            this.txtSharpPointServer.Location = new System.Drawing.Point(312, 174);
            this.txtSharpPointServer.Name = "txtSharpPointServer";
            this.txtSharpPointServer.Size = new System.Drawing.Size(131, 22);
            this.txtSharpPointServer.TabIndex = 94;
            this.label135.Location = new System.Drawing.Point(192, 94);
            this.label135.Name = "label135";
            this.label135.Size = new System.Drawing.Size(104, 24);
            this.label135.TabIndex = 93;
            this.label135.Text = "User name:";
            this.label135.TextAlign = ContentAlignment.MiddleLeft;
            this.txtSharpPointUserName.Location = new System.Drawing.Point(312, 94);
            this.txtSharpPointUserName.Name = "txtSharpPointUserName";
            this.txtSharpPointUserName.Size = new System.Drawing.Size(131, 22);
            this.txtSharpPointUserName.TabIndex = 90;
            this.label136.Location = new System.Drawing.Point(192, 134);
            this.label136.Name = "label136";
            this.label136.Size = new System.Drawing.Size(104, 24);
            this.label136.TabIndex = 92;
            this.label136.Text = "Password:";
            this.label136.TextAlign = ContentAlignment.MiddleLeft;
            this.txtSharpPointPassword.Location = new System.Drawing.Point(312, 134);
            this.txtSharpPointPassword.Name = "txtSharpPointPassword";
            this.txtSharpPointPassword.PasswordChar = '*';
            this.txtSharpPointPassword.Size = new System.Drawing.Size(131, 22);
            this.txtSharpPointPassword.TabIndex = 91;
            this.pgeTda.Controls.Add(this.cbxTdaUseProxy);
            this.pgeTda.Controls.Add(this.grpTdaProxy);
            this.pgeTda.Controls.Add(this.nudTdaLogLevel);
            this.pgeTda.Controls.Add(this.lblTdaLogLevel);
            this.pgeTda.Controls.Add(this.lblTdaLoginSite);
            this.pgeTda.Controls.Add(this.txtTdaLoginSite);
            this.pgeTda.Controls.Add(this.btnTdaSettings);
            this.pgeTda.Controls.Add(this.label43);
            this.pgeTda.Controls.Add(this.txtTdaPassword);
            this.pgeTda.Controls.Add(this.label44);
            this.pgeTda.Controls.Add(this.txtTdaUserName);
            this.pgeTda.Description = "Enter your TD AMERITRADE account information.";
            this.pgeTda.Index = 22;
            this.pgeTda.Name = "pgeTda";
            this.pgeTda.Size = new System.Drawing.Size(634, 333);
            this.pgeTda.TabIndex = 0;
            this.pgeTda.Title = "TD AMERITRADE";
            this.pgeTda.WizardPageParent = this.wzdConnectOptions;
            this.cbxTdaUseProxy.AutoSize = true;
            this.cbxTdaUseProxy.Location = new System.Drawing.Point(450, 18);
            this.cbxTdaUseProxy.Name = "cbxTdaUseProxy";
            this.cbxTdaUseProxy.Size = new System.Drawing.Size(93, 21);
            this.cbxTdaUseProxy.TabIndex = 92;
            this.cbxTdaUseProxy.Text = "Use proxy";
            this.cbxTdaUseProxy.UseVisualStyleBackColor = true;
            this.cbxTdaUseProxy.Visible = false;
            this.cbxTdaUseProxy.CheckedChanged += new System.EventHandler(this.OnTdaUseProxy);
            this.grpTdaProxy.Controls.Add(this.cbxTdaUseSocks);
            this.grpTdaProxy.Controls.Add(this.label50trunc);
            this.grpTdaProxy.Controls.Add(this.txtTdaProxyPassword);
            this.grpTdaProxy.Controls.Add(this.label51trunc);
            this.grpTdaProxy.Controls.Add(this.txtTdaProxyUser);
            this.grpTdaProxy.Controls.Add(this.nudTdaProxyHttpsPort);
            this.grpTdaProxy.Controls.Add(this.txtTdaProxyHttpsUrl);
            this.grpTdaProxy.Controls.Add(this.label48trunc);
            this.grpTdaProxy.Controls.Add(this.label49trunc);
            this.grpTdaProxy.Controls.Add(this.nudTdaProxyHttpPort);
            this.grpTdaProxy.Controls.Add(this.txtTdaProxyHttpUrl);
            this.grpTdaProxy.Controls.Add(this.label46);
            this.grpTdaProxy.Controls.Add(this.label47);
            this.grpTdaProxy.Enabled = false;
            this.grpTdaProxy.Location = new System.Drawing.Point(358, 44);
            this.grpTdaProxy.Name = "grpTdaProxy";
            this.grpTdaProxy.Size = new System.Drawing.Size(256, 251);
            this.grpTdaProxy.TabIndex = 91;
            this.grpTdaProxy.TabStop = false;
            this.grpTdaProxy.Text = "Proxy Settings";
            this.grpTdaProxy.Visible = false;
            this.cbxTdaUseSocks.AutoSize = true;
            this.cbxTdaUseSocks.Location = new System.Drawing.Point(120, 220);
            this.cbxTdaUseSocks.Name = "cbxTdaUseSocks";
            this.cbxTdaUseSocks.Size = new System.Drawing.Size(95, 21);
            this.cbxTdaUseSocks.TabIndex = 101;
            this.cbxTdaUseSocks.Text = "Use socks";
            this.cbxTdaUseSocks.UseVisualStyleBackColor = true;
            this.cbxTdaUseSocks.Visible = false;
            this.label50trunc.Location = new System.Drawing.Point(16, 192);
            this.label50trunc.Name = "label50trunc";
            this.label50trunc.Size = new System.Drawing.Size(96, 24);
            this.label50trunc.TabIndex = 98;
            this.label50trunc.Text = "Proxy pwd:";
            this.label50trunc.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTdaProxyPassword.Location = new System.Drawing.Point(120, 192);
            this.txtTdaProxyPassword.Name = "txtTdaProxyPassword";
            this.txtTdaProxyPassword.PasswordChar = '*';
            this.txtTdaProxyPassword.Size = new System.Drawing.Size(112, 22);
            this.txtTdaProxyPassword.TabIndex = 100;
            this.label51trunc.Location = new System.Drawing.Point(16, 160);
            this.label51trunc.Name = "label51trunc";
            this.label51trunc.Size = new System.Drawing.Size(103, 24);
            this.label51trunc.TabIndex = 97;
            this.label51trunc.Text = "Proxy user:";
            this.label51trunc.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTdaProxyUser.Location = new System.Drawing.Point(120, 160);
            this.txtTdaProxyUser.Name = "txtTdaProxyUser";
            this.txtTdaProxyUser.Size = new System.Drawing.Size(112, 22);
            this.txtTdaProxyUser.TabIndex = 99;
            this.nudTdaProxyHttpsPort.Location = new System.Drawing.Point(120, 128);
            this.nudTdaProxyHttpsPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudTdaProxyHttpsPort.Name = "nudTdaProxyHttpsPort";
            this.nudTdaProxyHttpsPort.Size = new System.Drawing.Size(112, 22);
            this.nudTdaProxyHttpsPort.TabIndex = 96;
            this.txtTdaProxyHttpsUrl.Location = new System.Drawing.Point(120, 96);
            this.txtTdaProxyHttpsUrl.Name = "txtTdaProxyHttpsUrl";
            this.txtTdaProxyHttpsUrl.Size = new System.Drawing.Size(112, 22);
            this.txtTdaProxyHttpsUrl.TabIndex = 95;
            this.label48trunc.Location = new System.Drawing.Point(16, 128);
            this.label48trunc.Name = "label48trunc";
            this.label48trunc.Size = new System.Drawing.Size(96, 24);
            this.label48trunc.TabIndex = 94;
            this.label48trunc.Text = "HTTPS Port:";
            this.label48trunc.TextAlign = ContentAlignment.MiddleLeft;
            this.label49trunc.Location = new System.Drawing.Point(16, 96);
            this.label49trunc.Name = "label49trunc";
            this.label49trunc.Size = new System.Drawing.Size(96, 22);
            this.label49trunc.TabIndex = 93;
            this.label49trunc.Text = "HTTPS URL:";
            this.label49trunc.TextAlign = ContentAlignment.MiddleLeft;
            this.nudTdaProxyHttpPort.Location = new System.Drawing.Point(120, 64);
            this.nudTdaProxyHttpPort.Maximum = new decimal(new int[] {
            999999,
            0,
            0,
            0});
            this.nudTdaProxyHttpPort.Name = "nudTdaProxyHttpPort";
            this.nudTdaProxyHttpPort.Size = new System.Drawing.Size(112, 22);
            this.nudTdaProxyHttpPort.TabIndex = 92;
            this.txtTdaProxyHttpUrl.Location = new System.Drawing.Point(120, 32);
            this.txtTdaProxyHttpUrl.Name = "txtTdaProxyHttpUrl";
            this.txtTdaProxyHttpUrl.Size = new System.Drawing.Size(112, 22);
            this.txtTdaProxyHttpUrl.TabIndex = 91;
            this.label46.Location = new System.Drawing.Point(16, 64);
            this.label46.Name = "label46";
            this.label46.Size = new System.Drawing.Size(96, 24);
            this.label46.TabIndex = 90;
            this.label46.Text = "HTTP Port:";
            this.label46.TextAlign = ContentAlignment.MiddleLeft;
            this.label47.Location = new System.Drawing.Point(16, 32);
            this.label47.Name = "label47";
            this.label47.Size = new System.Drawing.Size(96, 22);
            this.label47.TabIndex = 89;
            this.label47.Text = "HTTP URL:";
            this.label47.TextAlign = ContentAlignment.MiddleLeft;
            this.nudTdaLogLevel.Location = new System.Drawing.Point(171, 224);
            this.nudTdaLogLevel.Maximum = new decimal(new int[] {
            101,
            0,
            0,
            0});
            this.nudTdaLogLevel.Name = "nudTdaLogLevel";
            this.nudTdaLogLevel.Size = new System.Drawing.Size(141, 22);
            this.nudTdaLogLevel.TabIndex = 90;
            this.nudTdaLogLevel.Visible = false;
            this.lblTdaLogLevel.Location = new System.Drawing.Point(72, 224);
            this.lblTdaLogLevel.Name = "lblTdaLogLevel";
            this.lblTdaLogLevel.Size = new System.Drawing.Size(80, 24);
            this.lblTdaLogLevel.TabIndex = 89;
            this.lblTdaLogLevel.Text = "Log level:";
            this.lblTdaLogLevel.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTdaLogLevel.Visible = false;
            this.lblTdaLoginSite.Location = new System.Drawing.Point(72, 184);
            this.lblTdaLoginSite.Name = "lblTdaLoginSite";
            this.lblTdaLoginSite.Size = new System.Drawing.Size(89, 24);
            this.lblTdaLoginSite.TabIndex = 86;
            this.lblTdaLoginSite.Text = "Site:";
            this.lblTdaLoginSite.TextAlign = ContentAlignment.MiddleLeft;
            this.lblTdaLoginSite.Visible = false;
            this.txtTdaLoginSite.Location = new System.Drawing.Point(171, 184);
            this.txtTdaLoginSite.Name = "txtTdaLoginSite";
            this.txtTdaLoginSite.Size = new System.Drawing.Size(141, 22);
            this.txtTdaLoginSite.TabIndex = 87;
            this.txtTdaLoginSite.Visible = false;
            this.btnTdaSettings.Location = new System.Drawing.Point(170, 112);
            this.btnTdaSettings.Name = "btnTdaSettings";
            this.btnTdaSettings.Size = new System.Drawing.Size(96, 23);
            this.btnTdaSettings.TabIndex = 85;
            this.btnTdaSettings.Text = "Settings >>";
            this.btnTdaSettings.Click += new System.EventHandler(this.OnTdaSettingsChanged);
            this.label43.Location = new System.Drawing.Point(72, 72);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(86, 24);
            this.label43.TabIndex = 76;
            this.label43.Text = "Password:";
            this.label43.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTdaPassword.Location = new System.Drawing.Point(171, 72);
            this.txtTdaPassword.Name = "txtTdaPassword";
            this.txtTdaPassword.PasswordChar = '*';
            this.txtTdaPassword.Size = new System.Drawing.Size(141, 22);
            this.txtTdaPassword.TabIndex = 78;
            this.label44.Location = new System.Drawing.Point(73, 34);
            this.label44.Name = "label44";
            this.label44.Size = new System.Drawing.Size(88, 24);
            this.label44.TabIndex = 75;
            this.label44.Text = "User Name:";
            this.label44.TextAlign = ContentAlignment.MiddleLeft;
            this.txtTdaUserName.Location = new System.Drawing.Point(171, 32);
            this.txtTdaUserName.Name = "txtTdaUserName";
            this.txtTdaUserName.Size = new System.Drawing.Size(141, 22);
            this.txtTdaUserName.TabIndex = 77;
            this.pgeTrack.Controls.Add(this.lblTrackDataServerTye);
            this.pgeTrack.Controls.Add(this.cboTrackDataServerType);
            this.pgeTrack.Controls.Add(this.lblTrackDataPassword);
            this.pgeTrack.Controls.Add(this.txtTrackDataPassword);
            this.pgeTrack.Controls.Add(this.lblTrackDataUserName);
            this.pgeTrack.Controls.Add(this.txtTrackDataUserName);
            this.pgeTrack.Description = "Enter your TrackData account information.";
            this.pgeTrack.Index = 23;
            this.pgeTrack.Name = "pgeTrack";
        }
    }
}

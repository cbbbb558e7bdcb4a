/*
 * Builds the Fibonacci properties dialog. The General tab has ten level rows (active, percentage,
 * color, width, dash style) plus anchor-line, text, extend and pitchfork/Gann options. The Data
 * tab holds a tag and anchor times and prices.
 */
#region Namespaces
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Infragistics.Win.UltraWinGrid;
using Infragistics.Win;
using UtilityLibrary.WinControls;
#endregion

namespace VeltaLia.Gui.Chart
{
	internal partial class FibonacciProperties : Form
	{
		/// <summary>
		/// Layout stays suspended and the numeric boxes stay in BeginInit until all properties are
		/// set, then both resume. Decimal literals use scale bits: 131072 is scale 2, so the
		/// points-per-bar increment is 0.01, and 5000 at scale 5 (327680) gives a default of 0.05.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.cboColor0 = new UtilityLibrary.WinControls.ColorComboBox();
			this.cboDashStyle0 = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnApply = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblPercentage = new System.Windows.Forms.Label();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.cboDashStyle1 = new System.Windows.Forms.ComboBox();
			this.cboColor1 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label7 = new System.Windows.Forms.Label();
			this.cboDashStyle2 = new System.Windows.Forms.ComboBox();
			this.cboColor2 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.cboDashStyle3 = new System.Windows.Forms.ComboBox();
			this.cboColor3 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label9 = new System.Windows.Forms.Label();
			this.cboDashStyle4 = new System.Windows.Forms.ComboBox();
			this.cboColor4 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label10 = new System.Windows.Forms.Label();
			this.cboDashStyle5 = new System.Windows.Forms.ComboBox();
			this.cboColor5 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label11 = new System.Windows.Forms.Label();
			this.cboDashStyle6 = new System.Windows.Forms.ComboBox();
			this.cboColor6 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label12 = new System.Windows.Forms.Label();
			this.cboDashStyle7 = new System.Windows.Forms.ComboBox();
			this.cboColor7 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label13 = new System.Windows.Forms.Label();
			this.cboDashStyle8 = new System.Windows.Forms.ComboBox();
			this.cboColor8 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label14 = new System.Windows.Forms.Label();
			this.cboDashStyle9 = new System.Windows.Forms.ComboBox();
			this.cboColor9 = new UtilityLibrary.WinControls.ColorComboBox();
			this.label15 = new System.Windows.Forms.Label();
			this.cbxActive0 = new System.Windows.Forms.CheckBox();
			this.cbxActive1 = new System.Windows.Forms.CheckBox();
			this.cbxActive2 = new System.Windows.Forms.CheckBox();
			this.cbxActive3 = new System.Windows.Forms.CheckBox();
			this.cbxActive4 = new System.Windows.Forms.CheckBox();
			this.cbxActive5 = new System.Windows.Forms.CheckBox();
			this.cbxActive6 = new System.Windows.Forms.CheckBox();
			this.cbxActive7 = new System.Windows.Forms.CheckBox();
			this.cbxActive8 = new System.Windows.Forms.CheckBox();
			this.cbxActive9 = new System.Windows.Forms.CheckBox();
			this.pnlPitchforkText = new System.Windows.Forms.Panel();
			this.lblTine2 = new System.Windows.Forms.Label();
			this.lblTine1 = new System.Windows.Forms.Label();
			this.lblRetracement = new System.Windows.Forms.Label();
			this.lblTrend = new System.Windows.Forms.Label();
			this.lblHandle = new System.Windows.Forms.Label();
			this.pnlGannFanText = new System.Windows.Forms.Panel();
			this.label24 = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.label22 = new System.Windows.Forms.Label();
			this.label21 = new System.Windows.Forms.Label();
			this.label20 = new System.Windows.Forms.Label();
			this.label19 = new System.Windows.Forms.Label();
			this.label18 = new System.Windows.Forms.Label();
			this.label17 = new System.Windows.Forms.Label();
			this.label16 = new System.Windows.Forms.Label();
			this.gbGeneral = new System.Windows.Forms.GroupBox();
			this.chkDivide = new System.Windows.Forms.CheckBox();
			this.chkAutoScale = new System.Windows.Forms.CheckBox();
			this.chkShowText = new System.Windows.Forms.CheckBox();
			this.chkLock = new System.Windows.Forms.CheckBox();
			this.gbExtend = new System.Windows.Forms.GroupBox();
			this.chkExtendRight = new System.Windows.Forms.CheckBox();
			this.chkExtendLeft = new System.Windows.Forms.CheckBox();
			this.gbCalculationMethod = new System.Windows.Forms.GroupBox();
			this.rbModifiedSchiff = new System.Windows.Forms.RadioButton();
			this.rbSchiff = new System.Windows.Forms.RadioButton();
			this.rbStandardPitchfork = new System.Windows.Forms.RadioButton();
			this.gbGannFan = new System.Windows.Forms.GroupBox();
			this.label4 = new System.Windows.Forms.Label();
			this.rbDownRight = new System.Windows.Forms.RadioButton();
			this.rbUpRight = new System.Windows.Forms.RadioButton();
			this.nudfPointsPerBar = new NumericUpDownFix(this.components);
			this.rbDownLeft = new System.Windows.Forms.RadioButton();
			this.rbUpLeft = new System.Windows.Forms.RadioButton();
			this.cboAttachTo = new System.Windows.Forms.ComboBox();
			this.label25 = new System.Windows.Forms.Label();
			this.tabProperties = new System.Windows.Forms.TabControl();
			this.tpbGeneral = new System.Windows.Forms.TabPage();
			this.lblAnchorLine = new System.Windows.Forms.Label();
			this.chkAnchorActive = new System.Windows.Forms.CheckBox();
			this.cboAnchorColor = new UtilityLibrary.WinControls.ColorComboBox();
			this.pnlAttachToAndTemplate = new System.Windows.Forms.Panel();
			this.lblTemplate = new System.Windows.Forms.Label();
			this.cboTemplate = new System.Windows.Forms.ComboBox();
			this.nudAnchorWidth = new NumericUpDownFix(this.components);
			this.gbTextLocation = new System.Windows.Forms.GroupBox();
			this.rbtnExtremeRight = new System.Windows.Forms.RadioButton();
			this.rbtnDoNotShow = new System.Windows.Forms.RadioButton();
			this.rbtnInsideRight = new System.Windows.Forms.RadioButton();
			this.rbtnInsideLeft = new System.Windows.Forms.RadioButton();
			this.rbtnExtremeLeft = new System.Windows.Forms.RadioButton();
			this.cboAnchorDashStyle = new System.Windows.Forms.ComboBox();
			this.pnlColorSettings = new System.Windows.Forms.Panel();
			this.nudWidth3 = new NumericUpDownFix(this.components);
			this.nudValue2 = new NumericUpDownFix(this.components);
			this.nudWidth0 = new NumericUpDownFix(this.components);
			this.nudValue6 = new NumericUpDownFix(this.components);
			this.nudValue9 = new NumericUpDownFix(this.components);
			this.nudValue3 = new NumericUpDownFix(this.components);
			this.nudWidth6 = new NumericUpDownFix(this.components);
			this.nudWidth2 = new NumericUpDownFix(this.components);
			this.nudWidth7 = new NumericUpDownFix(this.components);
			this.nudWidth9 = new NumericUpDownFix(this.components);
			this.nudValue5 = new NumericUpDownFix(this.components);
			this.nudValue0 = new NumericUpDownFix(this.components);
			this.nudValue7 = new NumericUpDownFix(this.components);
			this.nudWidth4 = new NumericUpDownFix(this.components);
			this.nudWidth5 = new NumericUpDownFix(this.components);
			this.nudValue1 = new NumericUpDownFix(this.components);
			this.nudValue8 = new NumericUpDownFix(this.components);
			this.nudWidth8 = new NumericUpDownFix(this.components);
			this.nudValue4 = new NumericUpDownFix(this.components);
			this.nudWidth1 = new NumericUpDownFix(this.components);
			this.tpbData = new System.Windows.Forms.TabPage();
			this.nudAnchor3Y = new NumericUpDownFix(this.components);
			this.anchor3YLabel = new System.Windows.Forms.Label();
			this.dtpAnchor3Time = new System.Windows.Forms.DateTimePicker();
			this.anchor3TimeLabel = new System.Windows.Forms.Label();
			this.anchor2YLabel = new System.Windows.Forms.Label();
			this.anchor1YLabel = new System.Windows.Forms.Label();
			this.dtpAnchor2Time = new System.Windows.Forms.DateTimePicker();
			this.dtpAnchor1Time = new System.Windows.Forms.DateTimePicker();
			this.anchor2TimeLabel = new System.Windows.Forms.Label();
			this.anchor1TimeLabel = new System.Windows.Forms.Label();
			this.tbTag = new System.Windows.Forms.TextBox();
			this.label34 = new System.Windows.Forms.Label();
			this.nudAnchor2Y = new NumericUpDownFix(this.components);
			this.nudAnchor1Y = new NumericUpDownFix(this.components);
			this.btnSetDefault = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.pnlPitchforkText.SuspendLayout();
			this.pnlGannFanText.SuspendLayout();
			this.gbGeneral.SuspendLayout();
			this.gbExtend.SuspendLayout();
			this.gbCalculationMethod.SuspendLayout();
			this.gbGannFan.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudfPointsPerBar)).BeginInit();
			this.tabProperties.SuspendLayout();
			this.tpbGeneral.SuspendLayout();
			this.pnlAttachToAndTemplate.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchorWidth)).BeginInit();
			this.gbTextLocation.SuspendLayout();
			this.pnlColorSettings.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth0)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue6)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue9)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth6)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth7)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth9)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue0)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue7)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue8)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth8)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth1)).BeginInit();
			this.tpbData.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchor3Y)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchor2Y)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchor1Y)).BeginInit();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// cboColor0
			// 
			this.cboColor0.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor0.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor0.Location = new System.Drawing.Point(147, 3);
			this.cboColor0.Name = "cboColor0";
			this.cboColor0.ShowTransparentColor = false;
			this.cboColor0.Size = new System.Drawing.Size(144, 23);
			this.cboColor0.TabIndex = 2;
			this.cboColor0.ToolBarUse = false;
			// 
			// cboDashStyle0
			// 
			this.cboDashStyle0.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle0.Location = new System.Drawing.Point(363, 3);
			this.cboDashStyle0.Name = "cboDashStyle0";
			this.cboDashStyle0.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle0.TabIndex = 4;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(176, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(144, 23);
			this.label1.TabIndex = 3;
			this.label1.Text = "Color:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(328, 16);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(56, 23);
			this.label2.TabIndex = 4;
			this.label2.Text = "Width:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(392, 16);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(112, 23);
			this.label3.TabIndex = 5;
			this.label3.Text = "Dash Style:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// btnOk
			// 
			this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnOk.Location = new System.Drawing.Point(116, 27);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(88, 23);
			this.btnOk.TabIndex = 100;
			this.btnOk.Text = "&OK";
			this.btnOk.Click += new System.EventHandler(this.OnOK);
			// 
			// btnApply
			// 
			this.btnApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnApply.Location = new System.Drawing.Point(228, 27);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new System.Drawing.Size(88, 23);
			this.btnApply.TabIndex = 101;
			this.btnApply.Text = "&Apply";
			this.btnApply.Click += new System.EventHandler(this.OnApply);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(340, 27);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(88, 23);
			this.btnCancel.TabIndex = 103;
			this.btnCancel.Text = "&Cancel";
			// 
			// lblPercentage
			// 
			this.lblPercentage.Location = new System.Drawing.Point(73, 19);
			this.lblPercentage.Name = "lblPercentage";
			this.lblPercentage.Size = new System.Drawing.Size(88, 23);
			this.lblPercentage.TabIndex = 10;
			this.lblPercentage.Text = "Percentage:";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(115, 3);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(24, 23);
			this.label5.TabIndex = 11;
			this.label5.Text = "%";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(115, 35);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(24, 23);
			this.label6.TabIndex = 16;
			this.label6.Text = "%";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle1
			// 
			this.cboDashStyle1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle1.Location = new System.Drawing.Point(363, 35);
			this.cboDashStyle1.Name = "cboDashStyle1";
			this.cboDashStyle1.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle1.TabIndex = 15;
			// 
			// cboColor1
			// 
			this.cboColor1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor1.Location = new System.Drawing.Point(147, 35);
			this.cboColor1.Name = "cboColor1";
			this.cboColor1.ShowTransparentColor = false;
			this.cboColor1.Size = new System.Drawing.Size(144, 23);
			this.cboColor1.TabIndex = 13;
			this.cboColor1.ToolBarUse = false;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(115, 67);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(24, 23);
			this.label7.TabIndex = 21;
			this.label7.Text = "%";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle2
			// 
			this.cboDashStyle2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle2.Location = new System.Drawing.Point(363, 67);
			this.cboDashStyle2.Name = "cboDashStyle2";
			this.cboDashStyle2.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle2.TabIndex = 20;
			// 
			// cboColor2
			// 
			this.cboColor2.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor2.Location = new System.Drawing.Point(147, 67);
			this.cboColor2.Name = "cboColor2";
			this.cboColor2.ShowTransparentColor = false;
			this.cboColor2.Size = new System.Drawing.Size(144, 23);
			this.cboColor2.TabIndex = 18;
			this.cboColor2.ToolBarUse = false;
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(115, 99);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(24, 23);
			this.label8.TabIndex = 26;
			this.label8.Text = "%";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle3
			// 
			this.cboDashStyle3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle3.Location = new System.Drawing.Point(363, 99);
			this.cboDashStyle3.Name = "cboDashStyle3";
			this.cboDashStyle3.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle3.TabIndex = 25;
			// 
			// cboColor3
			// 
			this.cboColor3.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor3.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor3.Location = new System.Drawing.Point(147, 99);
			this.cboColor3.Name = "cboColor3";
			this.cboColor3.ShowTransparentColor = false;
			this.cboColor3.Size = new System.Drawing.Size(144, 23);
			this.cboColor3.TabIndex = 23;
			this.cboColor3.ToolBarUse = false;
			// 
			// label9
			// 
			this.label9.Location = new System.Drawing.Point(115, 131);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(24, 23);
			this.label9.TabIndex = 31;
			this.label9.Text = "%";
			this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle4
			// 
			this.cboDashStyle4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle4.Location = new System.Drawing.Point(363, 131);
			this.cboDashStyle4.Name = "cboDashStyle4";
			this.cboDashStyle4.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle4.TabIndex = 30;
			// 
			// cboColor4
			// 
			this.cboColor4.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor4.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor4.Location = new System.Drawing.Point(147, 131);
			this.cboColor4.Name = "cboColor4";
			this.cboColor4.ShowTransparentColor = false;
			this.cboColor4.Size = new System.Drawing.Size(144, 23);
			this.cboColor4.TabIndex = 28;
			this.cboColor4.ToolBarUse = false;
			// 
			// label10
			// 
			this.label10.Location = new System.Drawing.Point(115, 163);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(24, 23);
			this.label10.TabIndex = 36;
			this.label10.Text = "%";
			this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle5
			// 
			this.cboDashStyle5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle5.Location = new System.Drawing.Point(363, 163);
			this.cboDashStyle5.Name = "cboDashStyle5";
			this.cboDashStyle5.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle5.TabIndex = 35;
			// 
			// cboColor5
			// 
			this.cboColor5.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor5.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor5.Location = new System.Drawing.Point(147, 163);
			this.cboColor5.Name = "cboColor5";
			this.cboColor5.ShowTransparentColor = false;
			this.cboColor5.Size = new System.Drawing.Size(144, 23);
			this.cboColor5.TabIndex = 33;
			this.cboColor5.ToolBarUse = false;
			// 
			// label11
			// 
			this.label11.Location = new System.Drawing.Point(115, 195);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(24, 23);
			this.label11.TabIndex = 41;
			this.label11.Text = "%";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle6
			// 
			this.cboDashStyle6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle6.Location = new System.Drawing.Point(363, 195);
			this.cboDashStyle6.Name = "cboDashStyle6";
			this.cboDashStyle6.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle6.TabIndex = 40;
			// 
			// cboColor6
			// 
			this.cboColor6.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor6.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor6.Location = new System.Drawing.Point(147, 195);
			this.cboColor6.Name = "cboColor6";
			this.cboColor6.ShowTransparentColor = false;
			this.cboColor6.Size = new System.Drawing.Size(144, 23);
			this.cboColor6.TabIndex = 38;
			this.cboColor6.ToolBarUse = false;
			// 
			// label12
			// 
			this.label12.Location = new System.Drawing.Point(115, 227);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(24, 23);
			this.label12.TabIndex = 46;
			this.label12.Text = "%";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle7
			// 
			this.cboDashStyle7.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle7.Location = new System.Drawing.Point(363, 227);
			this.cboDashStyle7.Name = "cboDashStyle7";
			this.cboDashStyle7.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle7.TabIndex = 45;
			// 
			// cboColor7
			// 
			this.cboColor7.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor7.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor7.Location = new System.Drawing.Point(147, 227);
			this.cboColor7.Name = "cboColor7";
			this.cboColor7.ShowTransparentColor = false;
			this.cboColor7.Size = new System.Drawing.Size(144, 23);
			this.cboColor7.TabIndex = 43;
			this.cboColor7.ToolBarUse = false;
			// 
			// label13
			// 
			this.label13.Location = new System.Drawing.Point(115, 259);
			this.label13.Name = "label13";
			this.label13.Size = new System.Drawing.Size(24, 23);
			this.label13.TabIndex = 51;
			this.label13.Text = "%";
			this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle8
			// 
			this.cboDashStyle8.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle8.Location = new System.Drawing.Point(363, 259);
			this.cboDashStyle8.Name = "cboDashStyle8";
			this.cboDashStyle8.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle8.TabIndex = 50;
			// 
			// cboColor8
			// 
			this.cboColor8.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor8.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor8.Location = new System.Drawing.Point(147, 259);
			this.cboColor8.Name = "cboColor8";
			this.cboColor8.ShowTransparentColor = false;
			this.cboColor8.Size = new System.Drawing.Size(144, 23);
			this.cboColor8.TabIndex = 48;
			this.cboColor8.ToolBarUse = false;
			// 
			// label14
			// 
			this.label14.Location = new System.Drawing.Point(115, 291);
			this.label14.Name = "label14";
			this.label14.Size = new System.Drawing.Size(24, 23);
			this.label14.TabIndex = 56;
			this.label14.Text = "%";
			this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// cboDashStyle9
			// 
			this.cboDashStyle9.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboDashStyle9.Location = new System.Drawing.Point(363, 291);
			this.cboDashStyle9.Name = "cboDashStyle9";
			this.cboDashStyle9.Size = new System.Drawing.Size(112, 24);
			this.cboDashStyle9.TabIndex = 55;
			// 
			// cboColor9
			// 
			this.cboColor9.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboColor9.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboColor9.Location = new System.Drawing.Point(147, 291);
			this.cboColor9.Name = "cboColor9";
			this.cboColor9.ShowTransparentColor = false;
			this.cboColor9.Size = new System.Drawing.Size(144, 23);
			this.cboColor9.TabIndex = 53;
			this.cboColor9.ToolBarUse = false;
			// 
			// label15
			// 
			this.label15.Location = new System.Drawing.Point(8, 16);
			this.label15.Name = "label15";
			this.label15.Size = new System.Drawing.Size(64, 23);
			this.label15.TabIndex = 105;
			this.label15.Text = "Active:";
			this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// cbxActive0
			// 
			this.cbxActive0.AutoSize = true;
			this.cbxActive0.Checked = true;
			this.cbxActive0.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbxActive0.Location = new System.Drawing.Point(3, 3);
			this.cbxActive0.Name = "cbxActive0";
			this.cbxActive0.Size = new System.Drawing.Size(18, 17);
			this.cbxActive0.TabIndex = 0;
			this.cbxActive0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive0.UseVisualStyleBackColor = true;
			// 
			// cbxActive1
			// 
			this.cbxActive1.AutoSize = true;
			this.cbxActive1.Checked = true;
			this.cbxActive1.CheckState = System.Windows.Forms.CheckState.Checked;
			this.cbxActive1.Location = new System.Drawing.Point(3, 35);
			this.cbxActive1.Name = "cbxActive1";
			this.cbxActive1.Size = new System.Drawing.Size(18, 17);
			this.cbxActive1.TabIndex = 11;
			this.cbxActive1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive1.UseVisualStyleBackColor = true;
			// 
			// cbxActive2
			// 
			this.cbxActive2.AutoSize = true;
			this.cbxActive2.Location = new System.Drawing.Point(3, 67);
			this.cbxActive2.Name = "cbxActive2";
			this.cbxActive2.Size = new System.Drawing.Size(18, 17);
			this.cbxActive2.TabIndex = 16;
			this.cbxActive2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive2.UseVisualStyleBackColor = true;
			// 
			// cbxActive3
			// 
			this.cbxActive3.AutoSize = true;
			this.cbxActive3.Location = new System.Drawing.Point(3, 99);
			this.cbxActive3.Name = "cbxActive3";
			this.cbxActive3.Size = new System.Drawing.Size(18, 17);
			this.cbxActive3.TabIndex = 21;
			this.cbxActive3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive3.UseVisualStyleBackColor = true;
			// 
			// cbxActive4
			// 
			this.cbxActive4.AutoSize = true;
			this.cbxActive4.Location = new System.Drawing.Point(3, 131);
			this.cbxActive4.Name = "cbxActive4";
			this.cbxActive4.Size = new System.Drawing.Size(18, 17);
			this.cbxActive4.TabIndex = 26;
			this.cbxActive4.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive4.UseVisualStyleBackColor = true;
			// 
			// cbxActive5
			// 
			this.cbxActive5.AutoSize = true;
			this.cbxActive5.Location = new System.Drawing.Point(3, 163);
			this.cbxActive5.Name = "cbxActive5";
			this.cbxActive5.Size = new System.Drawing.Size(18, 17);
			this.cbxActive5.TabIndex = 31;
			this.cbxActive5.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive5.UseVisualStyleBackColor = true;
			// 
			// cbxActive6
			// 
			this.cbxActive6.AutoSize = true;
			this.cbxActive6.Location = new System.Drawing.Point(3, 195);
			this.cbxActive6.Name = "cbxActive6";
			this.cbxActive6.Size = new System.Drawing.Size(18, 17);
			this.cbxActive6.TabIndex = 36;
			this.cbxActive6.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive6.UseVisualStyleBackColor = true;
			// 
			// cbxActive7
			// 
			this.cbxActive7.AutoSize = true;
			this.cbxActive7.Location = new System.Drawing.Point(3, 227);
			this.cbxActive7.Name = "cbxActive7";
			this.cbxActive7.Size = new System.Drawing.Size(18, 17);
			this.cbxActive7.TabIndex = 41;
			this.cbxActive7.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive7.UseVisualStyleBackColor = true;
			// 
			// cbxActive8
			// 
			this.cbxActive8.AutoSize = true;
			this.cbxActive8.Location = new System.Drawing.Point(3, 259);
			this.cbxActive8.Name = "cbxActive8";
			this.cbxActive8.Size = new System.Drawing.Size(18, 17);
			this.cbxActive8.TabIndex = 46;
			this.cbxActive8.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive8.UseVisualStyleBackColor = true;
			// 
			// cbxActive9
			// 
			this.cbxActive9.AutoSize = true;
			this.cbxActive9.Location = new System.Drawing.Point(3, 291);
			this.cbxActive9.Name = "cbxActive9";
			this.cbxActive9.Size = new System.Drawing.Size(18, 17);
			this.cbxActive9.TabIndex = 51;
			this.cbxActive9.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.cbxActive9.UseVisualStyleBackColor = true;
			// 
			// pnlPitchforkText
			// 
			this.pnlPitchforkText.Controls.Add(this.lblTine2);
			this.pnlPitchforkText.Controls.Add(this.lblTine1);
			this.pnlPitchforkText.Controls.Add(this.lblRetracement);
			this.pnlPitchforkText.Controls.Add(this.lblTrend);
			this.pnlPitchforkText.Controls.Add(this.lblHandle);
			this.pnlPitchforkText.Location = new System.Drawing.Point(28, -4);
			this.pnlPitchforkText.Name = "pnlPitchforkText";
			this.pnlPitchforkText.Size = new System.Drawing.Size(116, 162);
			this.pnlPitchforkText.TabIndex = 107;
			this.pnlPitchforkText.Visible = false;
			// 
			// lblTine2
			// 
			this.lblTine2.AutoSize = true;
			this.lblTine2.Location = new System.Drawing.Point(16, 134);
			this.lblTine2.Name = "lblTine2";
			this.lblTine2.Size = new System.Drawing.Size(82, 17);
			this.lblTine2.TabIndex = 4;
			this.lblTine2.Text = "Tine 2 (0%)";
			// 
			// lblTine1
			// 
			this.lblTine1.AutoSize = true;
			this.lblTine1.Location = new System.Drawing.Point(16, 102);
			this.lblTine1.Name = "lblTine1";
			this.lblTine1.Size = new System.Drawing.Size(98, 17);
			this.lblTine1.TabIndex = 3;
			this.lblTine1.Text = "Tine 1 (100%)";
			// 
			// lblRetracement
			// 
			this.lblRetracement.AutoSize = true;
			this.lblRetracement.Location = new System.Drawing.Point(16, 38);
			this.lblRetracement.Name = "lblRetracement";
			this.lblRetracement.Size = new System.Drawing.Size(89, 17);
			this.lblRetracement.TabIndex = 1;
			this.lblRetracement.Text = "Retracement";
			// 
			// lblTrend
			// 
			this.lblTrend.AutoSize = true;
			this.lblTrend.Location = new System.Drawing.Point(16, 6);
			this.lblTrend.Name = "lblTrend";
			this.lblTrend.Size = new System.Drawing.Size(46, 17);
			this.lblTrend.TabIndex = 0;
			this.lblTrend.Text = "Trend";
			// 
			// lblHandle
			// 
			this.lblHandle.AutoSize = true;
			this.lblHandle.Location = new System.Drawing.Point(16, 70);
			this.lblHandle.Name = "lblHandle";
			this.lblHandle.Size = new System.Drawing.Size(53, 17);
			this.lblHandle.TabIndex = 2;
			this.lblHandle.Text = "Handle";
			// 
			// pnlGannFanText
			// 
			this.pnlGannFanText.Controls.Add(this.label24);
			this.pnlGannFanText.Controls.Add(this.label23);
			this.pnlGannFanText.Controls.Add(this.label22);
			this.pnlGannFanText.Controls.Add(this.label21);
			this.pnlGannFanText.Controls.Add(this.label20);
			this.pnlGannFanText.Controls.Add(this.label19);
			this.pnlGannFanText.Controls.Add(this.label18);
			this.pnlGannFanText.Controls.Add(this.label17);
			this.pnlGannFanText.Controls.Add(this.label16);
			this.pnlGannFanText.Location = new System.Drawing.Point(27, 0);
			this.pnlGannFanText.Name = "pnlGannFanText";
			this.pnlGannFanText.Size = new System.Drawing.Size(106, 288);
			this.pnlGannFanText.TabIndex = 106;
			this.pnlGannFanText.Visible = false;
			// 
			// label24
			// 
			this.label24.AutoSize = true;
			this.label24.Location = new System.Drawing.Point(37, 262);
			this.label24.Name = "label24";
			this.label24.Size = new System.Drawing.Size(30, 17);
			this.label24.TabIndex = 8;
			this.label24.Text = "8x1";
			// 
			// label23
			// 
			this.label23.AutoSize = true;
			this.label23.Location = new System.Drawing.Point(37, 230);
			this.label23.Name = "label23";
			this.label23.Size = new System.Drawing.Size(30, 17);
			this.label23.TabIndex = 7;
			this.label23.Text = "4x1";
			// 
			// label22
			// 
			this.label22.AutoSize = true;
			this.label22.Location = new System.Drawing.Point(37, 198);
			this.label22.Name = "label22";
			this.label22.Size = new System.Drawing.Size(30, 17);
			this.label22.TabIndex = 6;
			this.label22.Text = "3x1";
			// 
			// label21
			// 
			this.label21.AutoSize = true;
			this.label21.Location = new System.Drawing.Point(37, 166);
			this.label21.Name = "label21";
			this.label21.Size = new System.Drawing.Size(30, 17);
			this.label21.TabIndex = 5;
			this.label21.Text = "2x1";
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Location = new System.Drawing.Point(37, 134);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(30, 17);
			this.label20.TabIndex = 4;
			this.label20.Text = "1x1";
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Location = new System.Drawing.Point(37, 102);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(30, 17);
			this.label19.TabIndex = 3;
			this.label19.Text = "1x2";
			// 
			// label18
			// 
			this.label18.AutoSize = true;
			this.label18.Location = new System.Drawing.Point(37, 70);
			this.label18.Name = "label18";
			this.label18.Size = new System.Drawing.Size(30, 17);
			this.label18.TabIndex = 2;
			this.label18.Text = "1x3";
			// 
			// label17
			// 
			this.label17.AutoSize = true;
			this.label17.Location = new System.Drawing.Point(37, 38);
			this.label17.Name = "label17";
			this.label17.Size = new System.Drawing.Size(30, 17);
			this.label17.TabIndex = 1;
			this.label17.Text = "1x4";
			// 
			// label16
			// 
			this.label16.AutoSize = true;
			this.label16.Location = new System.Drawing.Point(37, 6);
			this.label16.Name = "label16";
			this.label16.Size = new System.Drawing.Size(30, 17);
			this.label16.TabIndex = 0;
			this.label16.Text = "1x8";
			// 
			// gbGeneral
			// 
			this.gbGeneral.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.gbGeneral.Controls.Add(this.chkDivide);
			this.gbGeneral.Controls.Add(this.chkAutoScale);
			this.gbGeneral.Controls.Add(this.chkShowText);
			this.gbGeneral.Controls.Add(this.chkLock);
			this.gbGeneral.Location = new System.Drawing.Point(374, 402);
			this.gbGeneral.Name = "gbGeneral";
			this.gbGeneral.Size = new System.Drawing.Size(130, 165);
			this.gbGeneral.TabIndex = 109;
			this.gbGeneral.TabStop = false;
			this.gbGeneral.Text = "General";
			// 
			// chkDivide
			// 
			this.chkDivide.AutoSize = true;
			this.chkDivide.Location = new System.Drawing.Point(6, 102);
			this.chkDivide.Name = "chkDivide";
			this.chkDivide.Size = new System.Drawing.Size(210, 21);
			this.chkDivide.TabIndex = 110;
			this.chkDivide.Text = "Divide Time/Price seperately";
			this.chkDivide.UseVisualStyleBackColor = true;
			this.chkDivide.Visible = false;
			// 
			// chkAutoScale
			// 
			this.chkAutoScale.AutoSize = true;
			this.chkAutoScale.Location = new System.Drawing.Point(6, 21);
			this.chkAutoScale.Name = "chkAutoScale";
			this.chkAutoScale.Size = new System.Drawing.Size(96, 21);
			this.chkAutoScale.TabIndex = 109;
			this.chkAutoScale.Text = "Auto scale";
			this.chkAutoScale.UseVisualStyleBackColor = true;
			// 
			// chkShowText
			// 
			this.chkShowText.AutoSize = true;
			this.chkShowText.Location = new System.Drawing.Point(6, 48);
			this.chkShowText.Name = "chkShowText";
			this.chkShowText.Size = new System.Drawing.Size(95, 21);
			this.chkShowText.TabIndex = 60;
			this.chkShowText.Text = "Show Text";
			this.chkShowText.UseVisualStyleBackColor = true;
			// 
			// chkLock
			// 
			this.chkLock.AutoSize = true;
			this.chkLock.Location = new System.Drawing.Point(6, 75);
			this.chkLock.Name = "chkLock";
			this.chkLock.Size = new System.Drawing.Size(60, 21);
			this.chkLock.TabIndex = 115;
			this.chkLock.Text = "Lock";
			this.chkLock.UseVisualStyleBackColor = true;
			// 
			// gbExtend
			// 
			this.gbExtend.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.gbExtend.Controls.Add(this.chkExtendRight);
			this.gbExtend.Controls.Add(this.chkExtendLeft);
			this.gbExtend.Location = new System.Drawing.Point(238, 402);
			this.gbExtend.Name = "gbExtend";
			this.gbExtend.Size = new System.Drawing.Size(130, 165);
			this.gbExtend.TabIndex = 110;
			this.gbExtend.TabStop = false;
			this.gbExtend.Text = "Extend lines";
			// 
			// chkExtendRight
			// 
			this.chkExtendRight.Location = new System.Drawing.Point(6, 48);
			this.chkExtendRight.Name = "chkExtendRight";
			this.chkExtendRight.Size = new System.Drawing.Size(114, 24);
			this.chkExtendRight.TabIndex = 93;
			this.chkExtendRight.Text = "Right";
			// 
			// chkExtendLeft
			// 
			this.chkExtendLeft.Location = new System.Drawing.Point(6, 21);
			this.chkExtendLeft.Name = "chkExtendLeft";
			this.chkExtendLeft.Size = new System.Drawing.Size(114, 24);
			this.chkExtendLeft.TabIndex = 92;
			this.chkExtendLeft.Text = "Left";
			// 
			// gbCalculationMethod
			// 
			this.gbCalculationMethod.Controls.Add(this.rbModifiedSchiff);
			this.gbCalculationMethod.Controls.Add(this.rbSchiff);
			this.gbCalculationMethod.Controls.Add(this.rbStandardPitchfork);
			this.gbCalculationMethod.Location = new System.Drawing.Point(618, 198);
			this.gbCalculationMethod.Name = "gbCalculationMethod";
			this.gbCalculationMethod.Size = new System.Drawing.Size(339, 105);
			this.gbCalculationMethod.TabIndex = 111;
			this.gbCalculationMethod.TabStop = false;
			this.gbCalculationMethod.Text = "Calculation method";
			// 
			// rbModifiedSchiff
			// 
			this.rbModifiedSchiff.AutoSize = true;
			this.rbModifiedSchiff.Location = new System.Drawing.Point(20, 73);
			this.rbModifiedSchiff.Name = "rbModifiedSchiff";
			this.rbModifiedSchiff.Size = new System.Drawing.Size(121, 21);
			this.rbModifiedSchiff.TabIndex = 64;
			this.rbModifiedSchiff.TabStop = true;
			this.rbModifiedSchiff.Text = "Modified Schiff";
			this.rbModifiedSchiff.UseVisualStyleBackColor = true;
			this.rbModifiedSchiff.CheckedChanged += new System.EventHandler(this.OnPitchforkCalculationMethod_CheckedChanged);
			// 
			// rbSchiff
			// 
			this.rbSchiff.AutoSize = true;
			this.rbSchiff.Location = new System.Drawing.Point(20, 47);
			this.rbSchiff.Name = "rbSchiff";
			this.rbSchiff.Size = new System.Drawing.Size(64, 21);
			this.rbSchiff.TabIndex = 63;
			this.rbSchiff.TabStop = true;
			this.rbSchiff.Text = "Schiff";
			this.rbSchiff.UseVisualStyleBackColor = true;
			this.rbSchiff.CheckedChanged += new System.EventHandler(this.OnPitchforkCalculationMethod_CheckedChanged);
			// 
			// rbStandardPitchfork
			// 
			this.rbStandardPitchfork.AutoSize = true;
			this.rbStandardPitchfork.Location = new System.Drawing.Point(20, 21);
			this.rbStandardPitchfork.Name = "rbStandardPitchfork";
			this.rbStandardPitchfork.Size = new System.Drawing.Size(146, 21);
			this.rbStandardPitchfork.TabIndex = 62;
			this.rbStandardPitchfork.TabStop = true;
			this.rbStandardPitchfork.Text = "Standard Pitchfork";
			this.rbStandardPitchfork.UseVisualStyleBackColor = true;
			this.rbStandardPitchfork.CheckedChanged += new System.EventHandler(this.OnPitchforkCalculationMethod_CheckedChanged);
			// 
			// gbGannFan
			// 
			this.gbGannFan.Controls.Add(this.label4);
			this.gbGannFan.Controls.Add(this.rbDownRight);
			this.gbGannFan.Controls.Add(this.rbUpRight);
			this.gbGannFan.Controls.Add(this.nudfPointsPerBar);
			this.gbGannFan.Controls.Add(this.rbDownLeft);
			this.gbGannFan.Controls.Add(this.rbUpLeft);
			this.gbGannFan.Location = new System.Drawing.Point(561, 370);
			this.gbGannFan.Name = "gbGannFan";
			this.gbGannFan.Size = new System.Drawing.Size(339, 115);
			this.gbGannFan.TabIndex = 112;
			this.gbGannFan.TabStop = false;
			this.gbGannFan.Text = "Gann fan";
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(137, 82);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(97, 17);
			this.label4.TabIndex = 79;
			this.label4.Text = "Points per bar";
			// 
			// rbDownRight
			// 
			this.rbDownRight.AutoSize = true;
			this.rbDownRight.Location = new System.Drawing.Point(140, 50);
			this.rbDownRight.Name = "rbDownRight";
			this.rbDownRight.Size = new System.Drawing.Size(101, 21);
			this.rbDownRight.TabIndex = 78;
			this.rbDownRight.TabStop = true;
			this.rbDownRight.Text = "Down Right";
			this.rbDownRight.UseVisualStyleBackColor = true;
			this.rbDownRight.CheckedChanged += new System.EventHandler(this.OnGannFanDirection_CheckedChanged);
			// 
			// rbUpRight
			// 
			this.rbUpRight.AutoSize = true;
			this.rbUpRight.Location = new System.Drawing.Point(140, 24);
			this.rbUpRight.Name = "rbUpRight";
			this.rbUpRight.Size = new System.Drawing.Size(84, 21);
			this.rbUpRight.TabIndex = 77;
			this.rbUpRight.TabStop = true;
			this.rbUpRight.Text = "Up Right";
			this.rbUpRight.UseVisualStyleBackColor = true;
			this.rbUpRight.CheckedChanged += new System.EventHandler(this.OnGannFanDirection_CheckedChanged);
			// 
			// nudfPointsPerBar
			// 
			this.nudfPointsPerBar.DecimalPlaces = 5;
			this.nudfPointsPerBar.Increment = new decimal(new int[] {
            1,
            0,
            0,
            131072});
			this.nudfPointsPerBar.Location = new System.Drawing.Point(20, 80);
			this.nudfPointsPerBar.Name = "nudfPointsPerBar";
			this.nudfPointsPerBar.Size = new System.Drawing.Size(72, 22);
			this.nudfPointsPerBar.TabIndex = 76;
			this.nudfPointsPerBar.Value = new decimal(new int[] {
            5000,
            0,
            0,
            327680});
			// 
			// rbDownLeft
			// 
			this.rbDownLeft.AutoSize = true;
			this.rbDownLeft.Location = new System.Drawing.Point(20, 50);
			this.rbDownLeft.Name = "rbDownLeft";
			this.rbDownLeft.Size = new System.Drawing.Size(92, 21);
			this.rbDownLeft.TabIndex = 74;
			this.rbDownLeft.TabStop = true;
			this.rbDownLeft.Text = "Down Left";
			this.rbDownLeft.UseVisualStyleBackColor = true;
			this.rbDownLeft.CheckedChanged += new System.EventHandler(this.OnGannFanDirection_CheckedChanged);
			// 
			// rbUpLeft
			// 
			this.rbUpLeft.AutoSize = true;
			this.rbUpLeft.Location = new System.Drawing.Point(20, 24);
			this.rbUpLeft.Name = "rbUpLeft";
			this.rbUpLeft.Size = new System.Drawing.Size(75, 21);
			this.rbUpLeft.TabIndex = 72;
			this.rbUpLeft.TabStop = true;
			this.rbUpLeft.Text = "Up Left";
			this.rbUpLeft.UseVisualStyleBackColor = true;
			this.rbUpLeft.CheckedChanged += new System.EventHandler(this.OnGannFanDirection_CheckedChanged);
			// 
			// cboAttachTo
			// 
			this.cboAttachTo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cboAttachTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAttachTo.DropDownWidth = 186;
			this.cboAttachTo.FormattingEnabled = true;
			this.cboAttachTo.Location = new System.Drawing.Point(77, 4);
			this.cboAttachTo.Name = "cboAttachTo";
			this.cboAttachTo.Size = new System.Drawing.Size(144, 24);
			this.cboAttachTo.TabIndex = 114;
			this.cboAttachTo.SelectedIndexChanged += new System.EventHandler(this.OnAttachToChanged);
			// 
			// label25
			// 
			this.label25.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label25.AutoSize = true;
			this.label25.Location = new System.Drawing.Point(3, 8);
			this.label25.Name = "label25";
			this.label25.Size = new System.Drawing.Size(68, 17);
			this.label25.TabIndex = 113;
			this.label25.Text = "Attach to:";
			// 
			// tabProperties
			// 
			this.tabProperties.Controls.Add(this.tpbGeneral);
			this.tabProperties.Controls.Add(this.tpbData);
			this.tabProperties.Location = new System.Drawing.Point(0, 0);
			this.tabProperties.Name = "tabProperties";
			this.tabProperties.SelectedIndex = 0;
			this.tabProperties.Size = new System.Drawing.Size(545, 660);
			this.tabProperties.TabIndex = 116;
			// 
			// tpbGeneral
			// 
			this.tpbGeneral.BackColor = System.Drawing.SystemColors.Control;
			this.tpbGeneral.Controls.Add(this.lblAnchorLine);
			this.tpbGeneral.Controls.Add(this.chkAnchorActive);
			this.tpbGeneral.Controls.Add(this.cboAnchorColor);
			this.tpbGeneral.Controls.Add(this.pnlAttachToAndTemplate);
			this.tpbGeneral.Controls.Add(this.nudAnchorWidth);
			this.tpbGeneral.Controls.Add(this.gbTextLocation);
			this.tpbGeneral.Controls.Add(this.cboAnchorDashStyle);
			this.tpbGeneral.Controls.Add(this.gbGannFan);
			this.tpbGeneral.Controls.Add(this.pnlColorSettings);
			this.tpbGeneral.Controls.Add(this.label15);
			this.tpbGeneral.Controls.Add(this.label1);
			this.tpbGeneral.Controls.Add(this.gbCalculationMethod);
			this.tpbGeneral.Controls.Add(this.label2);
			this.tpbGeneral.Controls.Add(this.gbExtend);
			this.tpbGeneral.Controls.Add(this.label3);
			this.tpbGeneral.Controls.Add(this.gbGeneral);
			this.tpbGeneral.Controls.Add(this.lblPercentage);
			this.tpbGeneral.Location = new System.Drawing.Point(4, 25);
			this.tpbGeneral.Name = "tpbGeneral";
			this.tpbGeneral.Padding = new System.Windows.Forms.Padding(3);
			this.tpbGeneral.Size = new System.Drawing.Size(537, 631);
			this.tpbGeneral.TabIndex = 0;
			this.tpbGeneral.Text = "General";
			// 
			// lblAnchorLine
			// 
			this.lblAnchorLine.Location = new System.Drawing.Point(73, 47);
			this.lblAnchorLine.Name = "lblAnchorLine";
			this.lblAnchorLine.Size = new System.Drawing.Size(88, 23);
			this.lblAnchorLine.TabIndex = 120;
			this.lblAnchorLine.Text = "Anchor line";
			// 
			// chkAnchorActive
			// 
			this.chkAnchorActive.AutoSize = true;
			this.chkAnchorActive.Checked = true;
			this.chkAnchorActive.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkAnchorActive.Enabled = false;
			this.chkAnchorActive.Location = new System.Drawing.Point(32, 48);
			this.chkAnchorActive.Name = "chkAnchorActive";
			this.chkAnchorActive.Size = new System.Drawing.Size(18, 17);
			this.chkAnchorActive.TabIndex = 107;
			this.chkAnchorActive.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.chkAnchorActive.UseVisualStyleBackColor = true;
			// 
			// cboAnchorColor
			// 
			this.cboAnchorColor.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cboAnchorColor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAnchorColor.Location = new System.Drawing.Point(176, 48);
			this.cboAnchorColor.Name = "cboAnchorColor";
			this.cboAnchorColor.ShowTransparentColor = false;
			this.cboAnchorColor.Size = new System.Drawing.Size(144, 23);
			this.cboAnchorColor.TabIndex = 109;
			this.cboAnchorColor.ToolBarUse = false;
			// 
			// pnlAttachToAndTemplate
			// 
			this.pnlAttachToAndTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.pnlAttachToAndTemplate.Controls.Add(this.label25);
			this.pnlAttachToAndTemplate.Controls.Add(this.cboAttachTo);
			this.pnlAttachToAndTemplate.Controls.Add(this.lblTemplate);
			this.pnlAttachToAndTemplate.Controls.Add(this.cboTemplate);
			this.pnlAttachToAndTemplate.Location = new System.Drawing.Point(29, 581);
			this.pnlAttachToAndTemplate.Name = "pnlAttachToAndTemplate";
			this.pnlAttachToAndTemplate.Size = new System.Drawing.Size(490, 36);
			this.pnlAttachToAndTemplate.TabIndex = 119;
			// 
			// lblTemplate
			// 
			this.lblTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.lblTemplate.AutoSize = true;
			this.lblTemplate.Location = new System.Drawing.Point(252, 8);
			this.lblTemplate.Name = "lblTemplate";
			this.lblTemplate.Size = new System.Drawing.Size(71, 17);
			this.lblTemplate.TabIndex = 116;
			this.lblTemplate.Text = "Template:";
			// 
			// cboTemplate
			// 
			this.cboTemplate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.cboTemplate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboTemplate.DropDownWidth = 144;
			this.cboTemplate.FormattingEnabled = true;
			this.cboTemplate.Location = new System.Drawing.Point(331, 4);
			this.cboTemplate.Name = "cboTemplate";
			this.cboTemplate.Size = new System.Drawing.Size(144, 24);
			this.cboTemplate.TabIndex = 117;
			// 
			// nudAnchorWidth
			// 
			this.nudAnchorWidth.Location = new System.Drawing.Point(328, 48);
			this.nudAnchorWidth.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudAnchorWidth.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudAnchorWidth.Name = "nudAnchorWidth";
			this.nudAnchorWidth.Size = new System.Drawing.Size(56, 22);
			this.nudAnchorWidth.TabIndex = 110;
			this.nudAnchorWidth.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// gbTextLocation
			// 
			this.gbTextLocation.Anchor = System.Windows.Forms.AnchorStyles.Top;
			this.gbTextLocation.Controls.Add(this.rbtnExtremeRight);
			this.gbTextLocation.Controls.Add(this.rbtnDoNotShow);
			this.gbTextLocation.Controls.Add(this.rbtnInsideRight);
			this.gbTextLocation.Controls.Add(this.rbtnInsideLeft);
			this.gbTextLocation.Controls.Add(this.rbtnExtremeLeft);
			this.gbTextLocation.Location = new System.Drawing.Point(29, 402);
			this.gbTextLocation.Name = "gbTextLocation";
			this.gbTextLocation.Size = new System.Drawing.Size(203, 165);
			this.gbTextLocation.TabIndex = 116;
			this.gbTextLocation.TabStop = false;
			this.gbTextLocation.Text = "Text location";
			// 
			// rbtnExtremeRight
			// 
			this.rbtnExtremeRight.AutoSize = true;
			this.rbtnExtremeRight.Location = new System.Drawing.Point(4, 102);
			this.rbtnExtremeRight.Name = "rbtnExtremeRight";
			this.rbtnExtremeRight.Size = new System.Drawing.Size(112, 21);
			this.rbtnExtremeRight.TabIndex = 113;
			this.rbtnExtremeRight.Text = "Extreme right";
			this.rbtnExtremeRight.UseVisualStyleBackColor = true;
			// 
			// rbtnDoNotShow
			// 
			this.rbtnDoNotShow.AutoSize = true;
			this.rbtnDoNotShow.Location = new System.Drawing.Point(4, 129);
			this.rbtnDoNotShow.Name = "rbtnDoNotShow";
			this.rbtnDoNotShow.Size = new System.Drawing.Size(107, 21);
			this.rbtnDoNotShow.TabIndex = 114;
			this.rbtnDoNotShow.Text = "Do not show";
			this.rbtnDoNotShow.UseVisualStyleBackColor = true;
			// 
			// rbtnInsideRight
			// 
			this.rbtnInsideRight.AutoSize = true;
			this.rbtnInsideRight.Location = new System.Drawing.Point(6, 48);
			this.rbtnInsideRight.Name = "rbtnInsideRight";
			this.rbtnInsideRight.Size = new System.Drawing.Size(98, 21);
			this.rbtnInsideRight.TabIndex = 112;
			this.rbtnInsideRight.Text = "Inside right";
			this.rbtnInsideRight.UseVisualStyleBackColor = true;
			// 
			// rbtnInsideLeft
			// 
			this.rbtnInsideLeft.AutoSize = true;
			this.rbtnInsideLeft.Checked = true;
			this.rbtnInsideLeft.Location = new System.Drawing.Point(6, 21);
			this.rbtnInsideLeft.Name = "rbtnInsideLeft";
			this.rbtnInsideLeft.Size = new System.Drawing.Size(89, 21);
			this.rbtnInsideLeft.TabIndex = 111;
			this.rbtnInsideLeft.TabStop = true;
			this.rbtnInsideLeft.Text = "Inside left";
			this.rbtnInsideLeft.UseVisualStyleBackColor = true;
			// 
			// rbtnExtremeLeft
			// 
			this.rbtnExtremeLeft.AutoSize = true;
			this.rbtnExtremeLeft.Location = new System.Drawing.Point(4, 75);
			this.rbtnExtremeLeft.Name = "rbtnExtremeLeft";
			this.rbtnExtremeLeft.Size = new System.Drawing.Size(103, 21);
			this.rbtnExtremeLeft.TabIndex = 115;
			this.rbtnExtremeLeft.Text = "Extreme left";
			this.rbtnExtremeLeft.UseVisualStyleBackColor = true;
			// 
			// cboAnchorDashStyle
			// 
			this.cboAnchorDashStyle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cboAnchorDashStyle.Location = new System.Drawing.Point(392, 48);
			this.cboAnchorDashStyle.Name = "cboAnchorDashStyle";
			this.cboAnchorDashStyle.Size = new System.Drawing.Size(112, 24);
			this.cboAnchorDashStyle.TabIndex = 111;
			// 
			// pnlColorSettings
			// 
			this.pnlColorSettings.Controls.Add(this.pnlPitchforkText);
			this.pnlColorSettings.Controls.Add(this.cbxActive0);
			this.pnlColorSettings.Controls.Add(this.cboColor3);
			this.pnlColorSettings.Controls.Add(this.label7);
			this.pnlColorSettings.Controls.Add(this.nudWidth3);
			this.pnlColorSettings.Controls.Add(this.cboColor0);
			this.pnlColorSettings.Controls.Add(this.label14);
			this.pnlColorSettings.Controls.Add(this.nudValue2);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle3);
			this.pnlColorSettings.Controls.Add(this.nudWidth0);
			this.pnlColorSettings.Controls.Add(this.cbxActive1);
			this.pnlColorSettings.Controls.Add(this.nudValue6);
			this.pnlColorSettings.Controls.Add(this.nudValue9);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle6);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle2);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle0);
			this.pnlColorSettings.Controls.Add(this.nudValue3);
			this.pnlColorSettings.Controls.Add(this.label11);
			this.pnlColorSettings.Controls.Add(this.cbxActive2);
			this.pnlColorSettings.Controls.Add(this.nudWidth6);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle9);
			this.pnlColorSettings.Controls.Add(this.cboColor7);
			this.pnlColorSettings.Controls.Add(this.nudWidth2);
			this.pnlColorSettings.Controls.Add(this.cboColor6);
			this.pnlColorSettings.Controls.Add(this.label8);
			this.pnlColorSettings.Controls.Add(this.nudWidth7);
			this.pnlColorSettings.Controls.Add(this.cbxActive3);
			this.pnlColorSettings.Controls.Add(this.label10);
			this.pnlColorSettings.Controls.Add(this.nudWidth9);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle7);
			this.pnlColorSettings.Controls.Add(this.cboColor2);
			this.pnlColorSettings.Controls.Add(this.nudValue5);
			this.pnlColorSettings.Controls.Add(this.cboColor4);
			this.pnlColorSettings.Controls.Add(this.nudValue0);
			this.pnlColorSettings.Controls.Add(this.cbxActive4);
			this.pnlColorSettings.Controls.Add(this.nudValue7);
			this.pnlColorSettings.Controls.Add(this.cboColor9);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle5);
			this.pnlColorSettings.Controls.Add(this.label6);
			this.pnlColorSettings.Controls.Add(this.label12);
			this.pnlColorSettings.Controls.Add(this.nudWidth4);
			this.pnlColorSettings.Controls.Add(this.nudWidth5);
			this.pnlColorSettings.Controls.Add(this.cbxActive5);
			this.pnlColorSettings.Controls.Add(this.label5);
			this.pnlColorSettings.Controls.Add(this.label13);
			this.pnlColorSettings.Controls.Add(this.cboColor8);
			this.pnlColorSettings.Controls.Add(this.nudValue1);
			this.pnlColorSettings.Controls.Add(this.cbxActive9);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle4);
			this.pnlColorSettings.Controls.Add(this.cboColor5);
			this.pnlColorSettings.Controls.Add(this.cbxActive6);
			this.pnlColorSettings.Controls.Add(this.cboColor1);
			this.pnlColorSettings.Controls.Add(this.nudValue8);
			this.pnlColorSettings.Controls.Add(this.nudWidth8);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle1);
			this.pnlColorSettings.Controls.Add(this.cbxActive8);
			this.pnlColorSettings.Controls.Add(this.nudValue4);
			this.pnlColorSettings.Controls.Add(this.label9);
			this.pnlColorSettings.Controls.Add(this.cbxActive7);
			this.pnlColorSettings.Controls.Add(this.nudWidth1);
			this.pnlColorSettings.Controls.Add(this.cboDashStyle8);
			this.pnlColorSettings.Controls.Add(this.pnlGannFanText);
			this.pnlColorSettings.Location = new System.Drawing.Point(29, 77);
			this.pnlColorSettings.Name = "pnlColorSettings";
			this.pnlColorSettings.Size = new System.Drawing.Size(480, 319);
			this.pnlColorSettings.TabIndex = 118;
			// 
			// nudWidth3
			// 
			this.nudWidth3.Location = new System.Drawing.Point(299, 99);
			this.nudWidth3.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth3.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth3.Name = "nudWidth3";
			this.nudWidth3.Size = new System.Drawing.Size(56, 22);
			this.nudWidth3.TabIndex = 24;
			this.nudWidth3.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudValue2
			// 
			this.nudValue2.DecimalPlaces = 1;
			this.nudValue2.Location = new System.Drawing.Point(43, 67);
			this.nudValue2.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue2.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue2.Name = "nudValue2";
			this.nudValue2.Size = new System.Drawing.Size(72, 22);
			this.nudValue2.TabIndex = 17;
			this.nudValue2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudWidth0
			// 
			this.nudWidth0.Location = new System.Drawing.Point(299, 3);
			this.nudWidth0.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth0.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth0.Name = "nudWidth0";
			this.nudWidth0.Size = new System.Drawing.Size(56, 22);
			this.nudWidth0.TabIndex = 3;
			this.nudWidth0.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudValue6
			// 
			this.nudValue6.DecimalPlaces = 1;
			this.nudValue6.Location = new System.Drawing.Point(43, 195);
			this.nudValue6.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue6.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue6.Name = "nudValue6";
			this.nudValue6.Size = new System.Drawing.Size(72, 22);
			this.nudValue6.TabIndex = 37;
			this.nudValue6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudValue9
			// 
			this.nudValue9.DecimalPlaces = 1;
			this.nudValue9.Location = new System.Drawing.Point(43, 291);
			this.nudValue9.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue9.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue9.Name = "nudValue9";
			this.nudValue9.Size = new System.Drawing.Size(72, 22);
			this.nudValue9.TabIndex = 52;
			this.nudValue9.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudValue3
			// 
			this.nudValue3.DecimalPlaces = 1;
			this.nudValue3.Location = new System.Drawing.Point(43, 99);
			this.nudValue3.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue3.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue3.Name = "nudValue3";
			this.nudValue3.Size = new System.Drawing.Size(72, 22);
			this.nudValue3.TabIndex = 22;
			this.nudValue3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudWidth6
			// 
			this.nudWidth6.Location = new System.Drawing.Point(299, 195);
			this.nudWidth6.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth6.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth6.Name = "nudWidth6";
			this.nudWidth6.Size = new System.Drawing.Size(56, 22);
			this.nudWidth6.TabIndex = 39;
			this.nudWidth6.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudWidth2
			// 
			this.nudWidth2.Location = new System.Drawing.Point(299, 67);
			this.nudWidth2.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth2.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth2.Name = "nudWidth2";
			this.nudWidth2.Size = new System.Drawing.Size(56, 22);
			this.nudWidth2.TabIndex = 19;
			this.nudWidth2.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudWidth7
			// 
			this.nudWidth7.Location = new System.Drawing.Point(299, 227);
			this.nudWidth7.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth7.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth7.Name = "nudWidth7";
			this.nudWidth7.Size = new System.Drawing.Size(56, 22);
			this.nudWidth7.TabIndex = 44;
			this.nudWidth7.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudWidth9
			// 
			this.nudWidth9.Location = new System.Drawing.Point(299, 291);
			this.nudWidth9.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth9.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth9.Name = "nudWidth9";
			this.nudWidth9.Size = new System.Drawing.Size(56, 22);
			this.nudWidth9.TabIndex = 54;
			this.nudWidth9.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudValue5
			// 
			this.nudValue5.DecimalPlaces = 1;
			this.nudValue5.Location = new System.Drawing.Point(43, 163);
			this.nudValue5.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue5.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue5.Name = "nudValue5";
			this.nudValue5.Size = new System.Drawing.Size(72, 22);
			this.nudValue5.TabIndex = 32;
			this.nudValue5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudValue0
			// 
			this.nudValue0.DecimalPlaces = 1;
			this.nudValue0.Location = new System.Drawing.Point(43, 3);
			this.nudValue0.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue0.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue0.Name = "nudValue0";
			this.nudValue0.Size = new System.Drawing.Size(72, 22);
			this.nudValue0.TabIndex = 1;
			this.nudValue0.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudValue7
			// 
			this.nudValue7.DecimalPlaces = 1;
			this.nudValue7.Location = new System.Drawing.Point(43, 227);
			this.nudValue7.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue7.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue7.Name = "nudValue7";
			this.nudValue7.Size = new System.Drawing.Size(72, 22);
			this.nudValue7.TabIndex = 42;
			this.nudValue7.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudWidth4
			// 
			this.nudWidth4.Location = new System.Drawing.Point(299, 131);
			this.nudWidth4.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth4.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth4.Name = "nudWidth4";
			this.nudWidth4.Size = new System.Drawing.Size(56, 22);
			this.nudWidth4.TabIndex = 29;
			this.nudWidth4.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudWidth5
			// 
			this.nudWidth5.Location = new System.Drawing.Point(299, 163);
			this.nudWidth5.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth5.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth5.Name = "nudWidth5";
			this.nudWidth5.Size = new System.Drawing.Size(56, 22);
			this.nudWidth5.TabIndex = 34;
			this.nudWidth5.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudValue1
			// 
			this.nudValue1.DecimalPlaces = 1;
			this.nudValue1.Location = new System.Drawing.Point(43, 35);
			this.nudValue1.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue1.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue1.Name = "nudValue1";
			this.nudValue1.Size = new System.Drawing.Size(72, 22);
			this.nudValue1.TabIndex = 12;
			this.nudValue1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.nudValue1.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
			// 
			// nudValue8
			// 
			this.nudValue8.DecimalPlaces = 1;
			this.nudValue8.Location = new System.Drawing.Point(43, 259);
			this.nudValue8.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue8.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue8.Name = "nudValue8";
			this.nudValue8.Size = new System.Drawing.Size(72, 22);
			this.nudValue8.TabIndex = 47;
			this.nudValue8.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudWidth8
			// 
			this.nudWidth8.Location = new System.Drawing.Point(299, 259);
			this.nudWidth8.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth8.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth8.Name = "nudWidth8";
			this.nudWidth8.Size = new System.Drawing.Size(56, 22);
			this.nudWidth8.TabIndex = 49;
			this.nudWidth8.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// nudValue4
			// 
			this.nudValue4.DecimalPlaces = 1;
			this.nudValue4.Location = new System.Drawing.Point(43, 131);
			this.nudValue4.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
			this.nudValue4.Minimum = new decimal(new int[] {
            9999,
            0,
            0,
            -2147483648});
			this.nudValue4.Name = "nudValue4";
			this.nudValue4.Size = new System.Drawing.Size(72, 22);
			this.nudValue4.TabIndex = 27;
			this.nudValue4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// nudWidth1
			// 
			this.nudWidth1.Location = new System.Drawing.Point(299, 35);
			this.nudWidth1.Maximum = new decimal(new int[] {
            10,
            0,
            0,
            0});
			this.nudWidth1.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
			this.nudWidth1.Name = "nudWidth1";
			this.nudWidth1.Size = new System.Drawing.Size(56, 22);
			this.nudWidth1.TabIndex = 14;
			this.nudWidth1.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
			// 
			// tpbData
			// 
			this.tpbData.BackColor = System.Drawing.SystemColors.Control;
			this.tpbData.Controls.Add(this.nudAnchor3Y);
			this.tpbData.Controls.Add(this.anchor3YLabel);
			this.tpbData.Controls.Add(this.dtpAnchor3Time);
			this.tpbData.Controls.Add(this.anchor3TimeLabel);
			this.tpbData.Controls.Add(this.anchor2YLabel);
			this.tpbData.Controls.Add(this.anchor1YLabel);
			this.tpbData.Controls.Add(this.dtpAnchor2Time);
			this.tpbData.Controls.Add(this.dtpAnchor1Time);
			this.tpbData.Controls.Add(this.anchor2TimeLabel);
			this.tpbData.Controls.Add(this.anchor1TimeLabel);
			this.tpbData.Controls.Add(this.tbTag);
			this.tpbData.Controls.Add(this.label34);
			this.tpbData.Controls.Add(this.nudAnchor2Y);
			this.tpbData.Controls.Add(this.nudAnchor1Y);
			this.tpbData.Location = new System.Drawing.Point(4, 25);
			this.tpbData.Name = "tpbData";
			this.tpbData.Padding = new System.Windows.Forms.Padding(3);
			this.tpbData.Size = new System.Drawing.Size(537, 631);
			this.tpbData.TabIndex = 1;
			this.tpbData.Text = "Data";
			// 
			// nudAnchor3Y
			// 
			this.nudAnchor3Y.DecimalPlaces = 2;
			this.nudAnchor3Y.Location = new System.Drawing.Point(180, 260);
			this.nudAnchor3Y.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.nudAnchor3Y.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
			this.nudAnchor3Y.Name = "nudAnchor3Y";
			this.nudAnchor3Y.Size = new System.Drawing.Size(176, 22);
			this.nudAnchor3Y.TabIndex = 13;
			this.nudAnchor3Y.Visible = false;
			// 
			// anchor3YLabel
			// 
			this.anchor3YLabel.AutoSize = true;
			this.anchor3YLabel.Location = new System.Drawing.Point(70, 260);
			this.anchor3YLabel.Name = "anchor3YLabel";
			this.anchor3YLabel.Size = new System.Drawing.Size(82, 17);
			this.anchor3YLabel.TabIndex = 12;
			this.anchor3YLabel.Text = "Anchor 3 Y:";
			this.anchor3YLabel.Visible = false;
			// 
			// dtpAnchor3Time
			// 
			this.dtpAnchor3Time.Location = new System.Drawing.Point(180, 220);
			this.dtpAnchor3Time.Name = "dtpAnchor3Time";
			this.dtpAnchor3Time.Size = new System.Drawing.Size(176, 22);
			this.dtpAnchor3Time.TabIndex = 11;
			this.dtpAnchor3Time.Visible = false;
			// 
			// anchor3TimeLabel
			// 
			this.anchor3TimeLabel.AutoSize = true;
			this.anchor3TimeLabel.Location = new System.Drawing.Point(70, 220);
			this.anchor3TimeLabel.Name = "anchor3TimeLabel";
			this.anchor3TimeLabel.Size = new System.Drawing.Size(104, 17);
			this.anchor3TimeLabel.TabIndex = 10;
			this.anchor3TimeLabel.Text = "Anchor 3 Time:";
			this.anchor3TimeLabel.Visible = false;
			// 
			// anchor2YLabel
			// 
			this.anchor2YLabel.AutoSize = true;
			this.anchor2YLabel.Location = new System.Drawing.Point(70, 180);
			this.anchor2YLabel.Name = "anchor2YLabel";
			this.anchor2YLabel.Size = new System.Drawing.Size(50, 17);
			this.anchor2YLabel.TabIndex = 7;
			this.anchor2YLabel.Text = "End Y:";
			// 
			// anchor1YLabel
			// 
			this.anchor1YLabel.AutoSize = true;
			this.anchor1YLabel.Location = new System.Drawing.Point(70, 100);
			this.anchor1YLabel.Name = "anchor1YLabel";
			this.anchor1YLabel.Size = new System.Drawing.Size(55, 17);
			this.anchor1YLabel.TabIndex = 6;
			this.anchor1YLabel.Text = "Start Y:";
			// 
			// dtpAnchor2Time
			// 
			this.dtpAnchor2Time.Location = new System.Drawing.Point(157, 140);
			this.dtpAnchor2Time.Name = "dtpAnchor2Time";
			this.dtpAnchor2Time.Size = new System.Drawing.Size(176, 22);
			this.dtpAnchor2Time.TabIndex = 5;
			// 
			// dtpAnchor1Time
			// 
			this.dtpAnchor1Time.Location = new System.Drawing.Point(157, 60);
			this.dtpAnchor1Time.Name = "dtpAnchor1Time";
			this.dtpAnchor1Time.Size = new System.Drawing.Size(176, 22);
			this.dtpAnchor1Time.TabIndex = 4;
			// 
			// anchor2TimeLabel
			// 
			this.anchor2TimeLabel.AutoSize = true;
			this.anchor2TimeLabel.Location = new System.Drawing.Point(70, 140);
			this.anchor2TimeLabel.Name = "anchor2TimeLabel";
			this.anchor2TimeLabel.Size = new System.Drawing.Size(72, 17);
			this.anchor2TimeLabel.TabIndex = 3;
			this.anchor2TimeLabel.Text = "End Time:";
			// 
			// anchor1TimeLabel
			// 
			this.anchor1TimeLabel.AutoSize = true;
			this.anchor1TimeLabel.Location = new System.Drawing.Point(70, 60);
			this.anchor1TimeLabel.Name = "anchor1TimeLabel";
			this.anchor1TimeLabel.Size = new System.Drawing.Size(77, 17);
			this.anchor1TimeLabel.TabIndex = 2;
			this.anchor1TimeLabel.Text = "Start Time:";
			// 
			// tbTag
			// 
			this.tbTag.Location = new System.Drawing.Point(157, 20);
			this.tbTag.Name = "tbTag";
			this.tbTag.Size = new System.Drawing.Size(176, 22);
			this.tbTag.TabIndex = 1;
			// 
			// label34
			// 
			this.label34.AutoSize = true;
			this.label34.Location = new System.Drawing.Point(70, 20);
			this.label34.Name = "label34";
			this.label34.Size = new System.Drawing.Size(37, 17);
			this.label34.TabIndex = 0;
			this.label34.Text = "Tag:";
			// 
			// nudAnchor2Y
			// 
			this.nudAnchor2Y.DecimalPlaces = 2;
			this.nudAnchor2Y.Location = new System.Drawing.Point(157, 180);
			this.nudAnchor2Y.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.nudAnchor2Y.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
			this.nudAnchor2Y.Name = "nudAnchor2Y";
			this.nudAnchor2Y.Size = new System.Drawing.Size(176, 22);
			this.nudAnchor2Y.TabIndex = 9;
			// 
			// nudAnchor1Y
			// 
			this.nudAnchor1Y.DecimalPlaces = 2;
			this.nudAnchor1Y.Location = new System.Drawing.Point(157, 100);
			this.nudAnchor1Y.Maximum = new decimal(new int[] {
            99999,
            0,
            0,
            0});
			this.nudAnchor1Y.Minimum = new decimal(new int[] {
            99999,
            0,
            0,
            -2147483648});
			this.nudAnchor1Y.Name = "nudAnchor1Y";
			this.nudAnchor1Y.Size = new System.Drawing.Size(176, 22);
			this.nudAnchor1Y.TabIndex = 8;
			// 
			// btnSetDefault
			// 
			this.btnSetDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.btnSetDefault.Location = new System.Drawing.Point(279, 28);
			this.btnSetDefault.Name = "btnSetDefault";
			this.btnSetDefault.Size = new System.Drawing.Size(88, 23);
			this.btnSetDefault.TabIndex = 117;
			this.btnSetDefault.Text = "&Set Default";
			this.btnSetDefault.Visible = false;
			this.btnSetDefault.Click += new System.EventHandler(this.OnSetDefault);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.panel1.Controls.Add(this.btnOk);
			this.panel1.Controls.Add(this.btnSetDefault);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.btnApply);
			this.panel1.Location = new System.Drawing.Point(0, 666);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(545, 70);
			this.panel1.TabIndex = 118;
			// 
			// FibonacciProperties
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(539, 737);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.tabProperties);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "FibonacciProperties";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Fibonacci Properties";
			this.Load += new System.EventHandler(this.OnLoad);
			this.pnlPitchforkText.ResumeLayout(false);
			this.pnlPitchforkText.PerformLayout();
			this.pnlGannFanText.ResumeLayout(false);
			this.pnlGannFanText.PerformLayout();
			this.gbGeneral.ResumeLayout(false);
			this.gbGeneral.PerformLayout();
			this.gbExtend.ResumeLayout(false);
			this.gbCalculationMethod.ResumeLayout(false);
			this.gbCalculationMethod.PerformLayout();
			this.gbGannFan.ResumeLayout(false);
			this.gbGannFan.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudfPointsPerBar)).EndInit();
			this.tabProperties.ResumeLayout(false);
			this.tpbGeneral.ResumeLayout(false);
			this.tpbGeneral.PerformLayout();
			this.pnlAttachToAndTemplate.ResumeLayout(false);
			this.pnlAttachToAndTemplate.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchorWidth)).EndInit();
			this.gbTextLocation.ResumeLayout(false);
			this.gbTextLocation.PerformLayout();
			this.pnlColorSettings.ResumeLayout(false);
			this.pnlColorSettings.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth0)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue6)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue9)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth6)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth7)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth9)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue0)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue7)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue8)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth8)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudValue4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudWidth1)).EndInit();
			this.tpbData.ResumeLayout(false);
			this.tpbData.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchor3Y)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchor2Y)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAnchor1Y)).EndInit();
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}

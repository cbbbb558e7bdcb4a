/*
 * Edits the stop settings of a Bracket: auto breakeven, up to three auto-trail steps, a volume
 * trigger for a simulated stop, and a stop loss and target. The Bracket setter keeps the caller's
 * object and fills the controls through Bracket2Gui. OK runs Validate and then Gui2Bracket,
 * writing the controls back into that same object, while Cancel reloads the controls from it and
 * sets Cancelled. The step radio buttons hide and zero the unused trail rows, and that zero is how
 * Gui2Bracket knows which steps to save. A context-menu item saves the on-screen values as a stop
 * template through TemplateForm, and a handler on the static StrategyBase.StatusChanged event
 * records the name of a stop template inserted or updated while the form is visible.
 */
#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using VeltaLia.Data;
using VeltaLia.Strategy;
#endregion

// This namespace holds all objects classes and methods for the SuperDOM
namespace VeltaLia.Gui.SuperDom
{
	public class StopStrategyForm : System.Windows.Forms.Form
	{
		#region Private
		/// <summary>
		/// Row n of the trail grid uses StopLoss n, Frequency n and ProfitTrigger n. A row becomes
		/// a saved step only when its stop loss is above zero.
		/// </summary>
		private PriceUpDown nudAutoTrailStopLoss1;
		private PriceUpDown nudAutoTrailFrequency1;
		private PriceUpDown nudAutoTrailProfitTrigger1;
		private PriceUpDown nudAutoTrailProfitTrigger2;
		private PriceUpDown nudAutoTrailFrequency2;
		private PriceUpDown nudAutoTrailStopLoss2;
		private PriceUpDown nudAutoTrailProfitTrigger3;
		private PriceUpDown nudAutoTrailFrequency3;
		private PriceUpDown nudAutoTrailStopLoss3;
		private GroupBox grpAutoTrail;
		private RadioButton rdbOneStep;
		private Label lblAutoTrailStep1;
		private Label lblAutoTrailStep2;
		private Label lblAutoTrailStep3;
		private Label label1;
		private Label label2;
		private Label label3;
		private GroupBox grpAutobreakeven;
		private Label label4;
		private PriceUpDown nudAutoBreakevenProfitTrigger;
		private PriceUpDown nudAutoBreakevenPlus;
		private Label label5;
		private Button btnOk;
		private RadioButton rdbThreeStep;
		private RadioButton rdbTwoStep;
		private Label label6;
		private GroupBox groupBox1;
		/// <summary>
		/// Written to Bracket.VolumeTrigger as an int, and zero turns the simulated stop off, as
		/// its label says.
		/// </summary>
		private NumericUpDownFix nudVolumeTrigger;
		private Button btnCancel;
		private Label label7;
		private GroupBox grpStopTarget;
		private Label lblStopLoss;
		private Label lblTarget;
		/// <summary>
		/// Sits in grpStopTarget, so PercentBased leaves its decimal places and increment alone, as
		/// it does for nudTarget.
		/// </summary>
		private PriceUpDown nudStopLoss;
		private PriceUpDown nudTarget;
		/// <summary>
		/// Starts as a fresh Bracket so the form works before the setter is called. The setter then
		/// replaces it with the caller's own object.
		/// </summary>
		private VeltaLia.Strategy.Bracket bracket = new VeltaLia.Strategy.Bracket();
		private bool cancelled = false;
		private IContainer components;
		/// <summary>
		/// Not shown in any control. It is loaded from the bracket, replaced by template status
		/// events, and written back by Gui2Bracket.
		/// </summary>
		private string stopStrategyName = "";
		private bool percentBased = false;
		#endregion


		public StopStrategyForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		
			// A right-click menu on the form, used to save the current values as a stop template.
			MenuItem mi = new MenuItem("Manage Stop Strategy Templates...");
			mi.Click						+= new System.EventHandler(OnMenuItem);
			this.ContextMenu				= new System.Windows.Forms.ContextMenu();
			this.ContextMenu.MenuItems.Add(mi);
		
			// StatusChanged is static, so this subscription keeps the form reachable until Dispose
			// removes it.
			VeltaLia.Strategy.StrategyBase.StatusChanged +=new VeltaLia.Strategy.StatusChangedEventHandler(OnStrategyStatus);
			this.VisibleChanged				+= new EventHandler(StopStrategyForm_VisibleChanged);
			Icon							= Globals.Icon;
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );

			// Without this removal the static event would keep calling the handler on a disposed
			// form. A new delegate with the same target and method matches and removes the one
			// added in the constructor.
			VeltaLia.Strategy.StrategyBase.StatusChanged -= new VeltaLia.Strategy.StatusChangedEventHandler(OnStrategyStatus);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.grpAutoTrail = new System.Windows.Forms.GroupBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.lblAutoTrailStep3 = new System.Windows.Forms.Label();
			this.lblAutoTrailStep2 = new System.Windows.Forms.Label();
			this.lblAutoTrailStep1 = new System.Windows.Forms.Label();
			this.rdbThreeStep = new System.Windows.Forms.RadioButton();
			this.rdbTwoStep = new System.Windows.Forms.RadioButton();
			this.rdbOneStep = new System.Windows.Forms.RadioButton();
			this.grpAutobreakeven = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.grpStopTarget = new System.Windows.Forms.GroupBox();
			this.lblStopLoss = new System.Windows.Forms.Label();
			this.lblTarget = new System.Windows.Forms.Label();
			this.nudStopLoss = new PriceUpDown();
			this.nudTarget = new PriceUpDown();
			this.nudVolumeTrigger = new NumericUpDownFix(components);
			this.nudAutoBreakevenProfitTrigger = new PriceUpDown();
			this.nudAutoBreakevenPlus = new PriceUpDown();
			this.nudAutoTrailStopLoss3 = new PriceUpDown();
			this.nudAutoTrailProfitTrigger1 = new PriceUpDown();
			this.nudAutoTrailStopLoss1 = new PriceUpDown();
			this.nudAutoTrailProfitTrigger2 = new PriceUpDown();
			this.nudAutoTrailFrequency2 = new PriceUpDown();
			this.nudAutoTrailStopLoss2 = new PriceUpDown();
			this.nudAutoTrailFrequency1 = new PriceUpDown();
			this.nudAutoTrailProfitTrigger3 = new PriceUpDown();
			this.nudAutoTrailFrequency3 = new PriceUpDown();
			this.grpAutoTrail.SuspendLayout();
			this.grpAutobreakeven.SuspendLayout();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.nudVolumeTrigger)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoBreakevenProfitTrigger)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoBreakevenPlus)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailStopLoss3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailProfitTrigger1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailStopLoss1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailProfitTrigger2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailFrequency2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailStopLoss2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailFrequency1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailProfitTrigger3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailFrequency3)).BeginInit();
			this.SuspendLayout();
			// 
			// grpAutoTrail
			// 
			this.grpAutoTrail.Controls.Add(this.label3);
			this.grpAutoTrail.Controls.Add(this.label2);
			this.grpAutoTrail.Controls.Add(this.label1);
			this.grpAutoTrail.Controls.Add(this.lblAutoTrailStep3);
			this.grpAutoTrail.Controls.Add(this.lblAutoTrailStep2);
			this.grpAutoTrail.Controls.Add(this.lblAutoTrailStep1);
			this.grpAutoTrail.Controls.Add(this.rdbThreeStep);
			this.grpAutoTrail.Controls.Add(this.rdbTwoStep);
			this.grpAutoTrail.Controls.Add(this.rdbOneStep);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailStopLoss3);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailProfitTrigger1);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailStopLoss1);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailProfitTrigger2);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailFrequency2);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailStopLoss2);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailFrequency1);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailProfitTrigger3);
			this.grpAutoTrail.Controls.Add(this.nudAutoTrailFrequency3);
			this.grpAutoTrail.Location = new System.Drawing.Point(8, 64);
			this.grpAutoTrail.Name = "grpAutoTrail";
			this.grpAutoTrail.Size = new System.Drawing.Size(376, 152);
			this.grpAutoTrail.TabIndex = 10;
			this.grpAutoTrail.TabStop = false;
			this.grpAutoTrail.Text = "Auto trail (ticks)";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(272, 48);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(88, 24);
			this.label3.TabIndex = 17;
			this.label3.Text = "Profit trigger";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(168, 48);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(88, 24);
			this.label2.TabIndex = 16;
			this.label2.Text = "Frequency";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(64, 48);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 24);
			this.label1.TabIndex = 15;
			this.label1.Text = "Stop loss";
			// 
			// lblAutoTrailStep3
			// 
			this.lblAutoTrailStep3.Location = new System.Drawing.Point(8, 120);
			this.lblAutoTrailStep3.Name = "lblAutoTrailStep3";
			this.lblAutoTrailStep3.Size = new System.Drawing.Size(48, 24);
			this.lblAutoTrailStep3.TabIndex = 14;
			this.lblAutoTrailStep3.Text = "Step 3:";
			this.lblAutoTrailStep3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblAutoTrailStep2
			// 
			this.lblAutoTrailStep2.Location = new System.Drawing.Point(8, 96);
			this.lblAutoTrailStep2.Name = "lblAutoTrailStep2";
			this.lblAutoTrailStep2.Size = new System.Drawing.Size(48, 24);
			this.lblAutoTrailStep2.TabIndex = 13;
			this.lblAutoTrailStep2.Text = "Step 2:";
			this.lblAutoTrailStep2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// lblAutoTrailStep1
			// 
			this.lblAutoTrailStep1.Location = new System.Drawing.Point(8, 72);
			this.lblAutoTrailStep1.Name = "lblAutoTrailStep1";
			this.lblAutoTrailStep1.Size = new System.Drawing.Size(48, 24);
			this.lblAutoTrailStep1.TabIndex = 12;
			this.lblAutoTrailStep1.Text = "Step 1:";
			this.lblAutoTrailStep1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// rdbThreeStep
			// 
			this.rdbThreeStep.Checked = true;
			this.rdbThreeStep.Location = new System.Drawing.Point(272, 24);
			this.rdbThreeStep.Name = "rdbThreeStep";
			this.rdbThreeStep.Size = new System.Drawing.Size(64, 24);
			this.rdbThreeStep.TabIndex = 13;
			this.rdbThreeStep.TabStop = true;
			this.rdbThreeStep.Text = "3 step";
			this.rdbThreeStep.CheckedChanged += new System.EventHandler(this.Steps_CheckedChanged);
			// 
			// rdbTwoStep
			// 
			this.rdbTwoStep.Location = new System.Drawing.Point(168, 24);
			this.rdbTwoStep.Name = "rdbTwoStep";
			this.rdbTwoStep.Size = new System.Drawing.Size(64, 24);
			this.rdbTwoStep.TabIndex = 12;
			this.rdbTwoStep.Text = "2 step";
			this.rdbTwoStep.CheckedChanged += new System.EventHandler(this.Steps_CheckedChanged);
			// 
			// rdbOneStep
			// 
			this.rdbOneStep.Location = new System.Drawing.Point(64, 24);
			this.rdbOneStep.Name = "rdbOneStep";
			this.rdbOneStep.Size = new System.Drawing.Size(64, 24);
			this.rdbOneStep.TabIndex = 11;
			this.rdbOneStep.Text = "1 step";
			this.rdbOneStep.CheckedChanged += new System.EventHandler(this.Steps_CheckedChanged);
			// 
			// grpAutobreakeven
			// 
			this.grpAutobreakeven.Controls.Add(this.label5);
			this.grpAutobreakeven.Controls.Add(this.label4);
			this.grpAutobreakeven.Controls.Add(this.nudAutoBreakevenProfitTrigger);
			this.grpAutobreakeven.Controls.Add(this.nudAutoBreakevenPlus);
			this.grpAutobreakeven.Location = new System.Drawing.Point(8, 0);
			this.grpAutobreakeven.Name = "grpAutobreakeven";
			this.grpAutobreakeven.Size = new System.Drawing.Size(376, 56);
			this.grpAutobreakeven.TabIndex = 1;
			this.grpAutobreakeven.TabStop = false;
			this.grpAutobreakeven.Text = "Auto breakeven (ticks)";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(224, 24);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(40, 24);
			this.label5.TabIndex = 18;
			this.label5.Text = "Plus:";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 24);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(88, 24);
			this.label4.TabIndex = 17;
			this.label4.Text = "Profit trigger:";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(75, 360);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(90, 27);
			this.btnOk.TabIndex = 40;
			this.btnOk.Text = "&OK";
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 24);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(80, 24);
			this.label6.TabIndex = 18;
			this.label6.Text = "Vol Trigger:";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.label7);
			this.groupBox1.Controls.Add(this.nudVolumeTrigger);
			this.groupBox1.Controls.Add(this.label6);
			this.groupBox1.Location = new System.Drawing.Point(8, 224);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(376, 56);
			this.groupBox1.TabIndex = 30;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Simulated Stop";
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(208, 24);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(160, 24);
			this.label7.TabIndex = 19;
			this.label7.Text = "(Value of zero is disabled)";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// grpStopTarget: the stop loss and profit target of the bracket (of an ATM strategy
			// saved as a template); zero places none
			// 
			this.lblStopLoss.Location = new System.Drawing.Point(8, 24);
			this.lblStopLoss.Size = new System.Drawing.Size(88, 24);
			this.lblStopLoss.Text = "Stop loss:";
			this.lblStopLoss.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.nudStopLoss.Location = new System.Drawing.Point(104, 24);
			this.nudStopLoss.Maximum = new decimal(1000000);
			this.nudStopLoss.Name = "nudStopLoss";
			this.nudStopLoss.Size = new System.Drawing.Size(90, 22);
			this.nudStopLoss.TabIndex = 33;
			this.lblTarget.Location = new System.Drawing.Point(208, 24);
			this.lblTarget.Size = new System.Drawing.Size(56, 24);
			this.lblTarget.Text = "Target:";
			this.lblTarget.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.nudTarget.Location = new System.Drawing.Point(272, 24);
			this.nudTarget.Maximum = new decimal(1000000);
			this.nudTarget.Name = "nudTarget";
			this.nudTarget.Size = new System.Drawing.Size(90, 22);
			this.nudTarget.TabIndex = 34;
			this.grpStopTarget.Controls.AddRange(new Control[] { this.lblStopLoss, this.nudStopLoss, this.lblTarget, this.nudTarget });
			this.grpStopTarget.Location = new System.Drawing.Point(8, 288);
			this.grpStopTarget.Name = "grpStopTarget";
			this.grpStopTarget.Size = new System.Drawing.Size(376, 56);
			this.grpStopTarget.TabIndex = 32;
			this.grpStopTarget.TabStop = false;
			this.grpStopTarget.Text = "Stop loss and target (ticks)";
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(227, 360);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(90, 27);
			this.btnCancel.TabIndex = 41;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// nudVolumeTrigger
			// 
			this.nudVolumeTrigger.Location = new System.Drawing.Point(104, 24);
			this.nudVolumeTrigger.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudVolumeTrigger.Name = "nudVolumeTrigger";
			this.nudVolumeTrigger.Size = new System.Drawing.Size(90, 22);
			this.nudVolumeTrigger.TabIndex = 31;
			// 
			// nudAutoBreakevenProfitTrigger
			// 
			this.nudAutoBreakevenProfitTrigger.Instrument = null;
			this.nudAutoBreakevenProfitTrigger.Location = new System.Drawing.Point(104, 24);
			this.nudAutoBreakevenProfitTrigger.Maximum = new decimal(new int[] {
            100000000,
            0,
            0,
            0});
			this.nudAutoBreakevenProfitTrigger.Name = "nudAutoBreakevenProfitTrigger";
			this.nudAutoBreakevenProfitTrigger.Size = new System.Drawing.Size(90, 22);
			this.nudAutoBreakevenProfitTrigger.TabIndex = 1;
			// 
			// nudAutoBreakevenPlus
			// 
			this.nudAutoBreakevenPlus.Instrument = null;
			this.nudAutoBreakevenPlus.Location = new System.Drawing.Point(272, 24);
			this.nudAutoBreakevenPlus.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
			this.nudAutoBreakevenPlus.Minimum = new decimal(new int[] {
            10000000,
            0,
            0,
            -2147483648});
			this.nudAutoBreakevenPlus.Name = "nudAutoBreakevenPlus";
			this.nudAutoBreakevenPlus.Size = new System.Drawing.Size(90, 22);
			this.nudAutoBreakevenPlus.TabIndex = 2;
			// 
			// nudAutoTrailStopLoss3
			// 
			this.nudAutoTrailStopLoss3.Instrument = null;
			this.nudAutoTrailStopLoss3.Location = new System.Drawing.Point(64, 120);
			this.nudAutoTrailStopLoss3.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailStopLoss3.Name = "nudAutoTrailStopLoss3";
			this.nudAutoTrailStopLoss3.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailStopLoss3.TabIndex = 20;
			// 
			// nudAutoTrailProfitTrigger1
			// 
			this.nudAutoTrailProfitTrigger1.Instrument = null;
			this.nudAutoTrailProfitTrigger1.Location = new System.Drawing.Point(272, 72);
			this.nudAutoTrailProfitTrigger1.Maximum = new decimal(new int[] {
            10000000,
            0,
            0,
            0});
			this.nudAutoTrailProfitTrigger1.Name = "nudAutoTrailProfitTrigger1";
			this.nudAutoTrailProfitTrigger1.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailProfitTrigger1.TabIndex = 16;
			// 
			// nudAutoTrailStopLoss1
			// 
			this.nudAutoTrailStopLoss1.Instrument = null;
			this.nudAutoTrailStopLoss1.Location = new System.Drawing.Point(64, 72);
			this.nudAutoTrailStopLoss1.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailStopLoss1.Name = "nudAutoTrailStopLoss1";
			this.nudAutoTrailStopLoss1.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailStopLoss1.TabIndex = 14;
			// 
			// nudAutoTrailProfitTrigger2
			// 
			this.nudAutoTrailProfitTrigger2.Instrument = null;
			this.nudAutoTrailProfitTrigger2.Location = new System.Drawing.Point(272, 96);
			this.nudAutoTrailProfitTrigger2.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailProfitTrigger2.Name = "nudAutoTrailProfitTrigger2";
			this.nudAutoTrailProfitTrigger2.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailProfitTrigger2.TabIndex = 19;
			// 
			// nudAutoTrailFrequency2
			// 
			this.nudAutoTrailFrequency2.Instrument = null;
			this.nudAutoTrailFrequency2.Location = new System.Drawing.Point(168, 96);
			this.nudAutoTrailFrequency2.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailFrequency2.Name = "nudAutoTrailFrequency2";
			this.nudAutoTrailFrequency2.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailFrequency2.TabIndex = 18;
			// 
			// nudAutoTrailStopLoss2
			// 
			this.nudAutoTrailStopLoss2.Instrument = null;
			this.nudAutoTrailStopLoss2.Location = new System.Drawing.Point(64, 96);
			this.nudAutoTrailStopLoss2.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailStopLoss2.Name = "nudAutoTrailStopLoss2";
			this.nudAutoTrailStopLoss2.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailStopLoss2.TabIndex = 17;
			// 
			// nudAutoTrailFrequency1
			// 
			this.nudAutoTrailFrequency1.Instrument = null;
			this.nudAutoTrailFrequency1.Location = new System.Drawing.Point(168, 72);
			this.nudAutoTrailFrequency1.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailFrequency1.Name = "nudAutoTrailFrequency1";
			this.nudAutoTrailFrequency1.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailFrequency1.TabIndex = 15;
			// 
			// nudAutoTrailProfitTrigger3
			// 
			this.nudAutoTrailProfitTrigger3.Instrument = null;
			this.nudAutoTrailProfitTrigger3.Location = new System.Drawing.Point(272, 120);
			this.nudAutoTrailProfitTrigger3.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailProfitTrigger3.Name = "nudAutoTrailProfitTrigger3";
			this.nudAutoTrailProfitTrigger3.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailProfitTrigger3.TabIndex = 22;
			// 
			// nudAutoTrailFrequency3
			// 
			this.nudAutoTrailFrequency3.Instrument = null;
			this.nudAutoTrailFrequency3.Location = new System.Drawing.Point(168, 120);
			this.nudAutoTrailFrequency3.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
			this.nudAutoTrailFrequency3.Name = "nudAutoTrailFrequency3";
			this.nudAutoTrailFrequency3.Size = new System.Drawing.Size(90, 22);
			this.nudAutoTrailFrequency3.TabIndex = 21;
			// 
			// StopStrategyForm
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(394, 396);
			this.Controls.Add(this.grpStopTarget);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.grpAutobreakeven);
			this.Controls.Add(this.grpAutoTrail);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "StopStrategyForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Stop Strategy";
			this.TopMost = true;
			this.grpAutoTrail.ResumeLayout(false);
			this.grpAutobreakeven.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.nudVolumeTrigger)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoBreakevenProfitTrigger)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoBreakevenPlus)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailStopLoss3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailProfitTrigger1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailStopLoss1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailProfitTrigger2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailFrequency2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailStopLoss2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailFrequency1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailProfitTrigger3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.nudAutoTrailFrequency3)).EndInit();
			this.ResumeLayout(false);

		}

		public VeltaLia.Strategy.Bracket Bracket 
		{
			get
			{
				// The caller receives a clone, so changes it makes to the returned object do not
				// reach the object this form edits.
				VeltaLia.Strategy.Bracket b = (VeltaLia.Strategy.Bracket) bracket.Clone();
				// OriginalStop/Target are used for percent-based calculations,
				// so we don't ever want to report them back after filling orders
				b.OriginalStopLoss = 0;
				b.OriginalTarget = 0; 
				return b;
			}
			set
			{
				// The form keeps this reference, not a copy. OK later writes the edited values
				// straight into the caller's object.
				bracket = value;			
				// A null value leaves the controls as they were, because Bracket2Gui returns at
				// once.
				Bracket2Gui();
			}
		}
		
		
		/// <summary>
		/// Loads every control from bracket, and Cancel also uses it to throw away edits. The radio
		/// buttons are set first because their handler zeroes hidden rows, and the trail values are
		/// written after that so they are not wiped.
		/// </summary>
		internal void Bracket2Gui()
		{
			if (bracket == null) return;
			
			// set radio buttons
			if (bracket.AutoTrailSteps.Count > 2)
			{
				// Each branch clears the other buttons before checking the wanted one.
				// Steps_CheckedChanged acts on whichever button raised the event, not on its new
				// state, so the wanted button must be set last for its layout to stick.
				rdbOneStep.Checked = false;
				rdbTwoStep.Checked = false;
				rdbThreeStep.Checked = true;
			}
			else if (bracket.AutoTrailSteps.Count > 1)
			{
				rdbOneStep.Checked = false;
				rdbTwoStep.Checked = true;
				rdbThreeStep.Checked = false;	
			}
			else
			{
				rdbOneStep.Checked = true;
				rdbTwoStep.Checked = false;
				rdbThreeStep.Checked = false;
			}
				
			decimal t1 = nudAutoBreakevenPlus.Value;
			decimal t2 = nudAutoBreakevenProfitTrigger.Value;
			decimal t3 = nudVolumeTrigger.Value;
			decimal t4 = nudAutoTrailFrequency1.Value;
			decimal t5 = nudAutoTrailProfitTrigger1.Value;
			decimal t6 = nudAutoTrailStopLoss1.Value;
			decimal t7 = nudAutoTrailFrequency2.Value;
			decimal t8 = nudAutoTrailProfitTrigger2.Value;
			decimal t9 = nudAutoTrailStopLoss2.Value;
			decimal ta = nudAutoTrailFrequency3.Value;
			decimal tb = nudAutoTrailProfitTrigger3.Value;			
			decimal tc = nudAutoTrailStopLoss3.Value;
			
			nudAutoBreakevenPlus.Value = (decimal)bracket.AutoBreakEvenPlus;
			nudAutoBreakevenProfitTrigger.Value = (decimal)bracket.AutoBreakEvenProfitTrigger;
			nudVolumeTrigger.Value = (decimal)bracket.VolumeTrigger;
			nudStopLoss.Value = (decimal)bracket.StopLoss;
			nudTarget.Value = (decimal)bracket.Target;
			// Cancel goes through here too, so a template name picked up since the last OK is
			// discarded.
			stopStrategyName = bracket.StopStrategyName;
			
			// init with zeroes
			nudAutoTrailFrequency1.Value = 0;
			nudAutoTrailProfitTrigger1.Value = 0;
			nudAutoTrailStopLoss1.Value = 0;
			nudAutoTrailFrequency2.Value = 0;
			nudAutoTrailProfitTrigger2.Value = 0;
			nudAutoTrailStopLoss2.Value = 0;
			nudAutoTrailFrequency3.Value = 0;
			nudAutoTrailProfitTrigger3.Value = 0;
			nudAutoTrailStopLoss3.Value = 0;
			
			// Steps missing from the list stay zero. For example, a one-step bracket leaves rows 2
			// and 3 at zero, which matches what Gui2Bracket would save.
			if (bracket.AutoTrailSteps.Count > 0)
			{
				nudAutoTrailFrequency1.Value = (decimal)bracket.AutoTrailSteps[0].Frequency;
				nudAutoTrailProfitTrigger1.Value = (decimal)bracket.AutoTrailSteps[0].ProfitTrigger;
				nudAutoTrailStopLoss1.Value = (decimal)bracket.AutoTrailSteps[0].StopLoss;
			}
			if (bracket.AutoTrailSteps.Count > 1)
			{
				nudAutoTrailFrequency2.Value = (decimal)bracket.AutoTrailSteps[1].Frequency;
				nudAutoTrailProfitTrigger2.Value = (decimal)bracket.AutoTrailSteps[1].ProfitTrigger;
				nudAutoTrailStopLoss2.Value = (decimal)bracket.AutoTrailSteps[1].StopLoss;
			}
			// Steps past the third are not shown. Gui2Bracket rebuilds the list from the three
			// rows only, so OK drops any further steps.
			if (bracket.AutoTrailSteps.Count > 2)
			{
				nudAutoTrailFrequency3.Value = (decimal)bracket.AutoTrailSteps[2].Frequency;
				nudAutoTrailProfitTrigger3.Value = (decimal)bracket.AutoTrailSteps[2].ProfitTrigger;
				nudAutoTrailStopLoss3.Value = (decimal)bracket.AutoTrailSteps[2].StopLoss;
			}
		}

		/// <summary>
		/// Reloads the controls from the bracket, which still holds the values last set or
		/// confirmed, so edits made since then are lost.
		/// </summary>
		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			cancelled = true;
			// reset to value when opened
			Bracket2Gui();
			
			Close();
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// On a failed check the form stays open with a warning and the bracket is left as it
			// was.
			if(!Validate(true))
			{
				return;
			}
				
			
			cancelled = false;
			
			// update bracket params
			Gui2Bracket();
		
			Close();
		}

		/// <summary>
		/// Returns the cancelled state of the form
		/// </summary>
		public bool Cancelled
		{
			// True only after Cancel since the form was last shown. OK sets it false, and closing
			// any other way leaves the false that VisibleChanged set.
			get { return this.cancelled; }
		}
		
		/// <summary>
		/// Overwrites every edited field of bracket and rebuilds AutoTrailSteps from scratch.
		/// Because bracket may be the caller's object, these writes show up there at once.
		/// </summary>
		private void Gui2Bracket()
		{
			bracket.AutoBreakEvenPlus				= (double)nudAutoBreakevenPlus.Value;
			bracket.AutoBreakEvenProfitTrigger		= (double)nudAutoBreakevenProfitTrigger.Value;
			// The cast drops any fraction of the control value.
			bracket.VolumeTrigger					= (int)nudVolumeTrigger.Value;
			bracket.StopLoss						= (double)nudStopLoss.Value;
			bracket.Target							= (double)nudTarget.Value;
			bracket.StopStrategyName				= stopStrategyName;
			bracket.AutoTrailSteps.Clear();
			
			// Rows are added in order with no gaps. Stop loss 0 in row 1 and 4 in row 2 give a
			// one-entry list, which Bracket2Gui later shows in row 1 with "1 step" selected. The
			// constructor takes profit trigger, stop loss and frequency in that order, unlike the
			// column order on screen.
			if (nudAutoTrailStopLoss1.Value > 0)
				bracket.AutoTrailSteps.Add(new VeltaLia.Strategy.AutoTrailStep( (double)nudAutoTrailProfitTrigger1.Value, (double)nudAutoTrailStopLoss1.Value, (double)nudAutoTrailFrequency1.Value ));
			if (nudAutoTrailStopLoss2.Value > 0)
				bracket.AutoTrailSteps.Add(new VeltaLia.Strategy.AutoTrailStep( (double)nudAutoTrailProfitTrigger2.Value, (double)nudAutoTrailStopLoss2.Value, (double)nudAutoTrailFrequency2.Value ));
			if (nudAutoTrailStopLoss3.Value > 0)
				bracket.AutoTrailSteps.Add(new VeltaLia.Strategy.AutoTrailStep( (double)nudAutoTrailProfitTrigger3.Value, (double)nudAutoTrailStopLoss3.Value, (double)nudAutoTrailFrequency3.Value ));
		}
		
		private void OnMenuItem(object sender, System.EventArgs e)
		{
			// The same checks as OK, so a template cannot be saved from values that OK would
			// reject.
			if(!Validate(true))
			{
				return;
			}
			
			TemplateForm t		= new TemplateForm();
			t.Category			= VeltaLia.Strategy.Category.StopTemplate;
			t.Strategy			= new VeltaLia.Strategy.AtmStrategy();
			t.Text				= "Save as Template";
			
			// The controls are copied into a working copy of the bracket so the template gets the
			// values on screen. Bracket then adds a clone, so the template does not share this
			// form's object.
			VeltaLia.Strategy.Bracket saved = bracket;
			bracket = (VeltaLia.Strategy.Bracket) saved.Clone();
			Gui2Bracket();
			// The getter clones again and zeroes OriginalStopLoss and OriginalTarget before the
			// bracket joins the template strategy.
			t.Strategy.Brackets.Add(Bracket);
			bracket = saved;
			
			// Runs after bracket is restored, so nothing done in the template dialog changes this
			// form's object.
			t.ShowDialog(); // modal
		}
		
		/// <summary>
		/// Percent mode gives the breakeven and trail controls one decimal place and a 0.1
		/// increment, and turning it off restores whole-number steps. No Value is changed here, and
		/// only the two group titles switch their unit text.
		/// </summary>
		public bool PercentBased
		{
			get { return this.percentBased; }
			set 
			{
				this.percentBased = value;
				
				PriceUpDown d = null;
				foreach(object o in grpAutobreakeven.Controls)
				{
					if(o is PriceUpDown)
					{
						d = (PriceUpDown) o;
						d.DecimalPlaces = value ? 1 : 0;
						d.Increment = value ? new decimal(1, 0, 0, false, 1) : new decimal(1);
					}
				}
				foreach(object o in grpAutoTrail.Controls)
				{
					
					if(o is PriceUpDown)
					{
						d = (PriceUpDown) o;
						d.DecimalPlaces = value ? 1 : 0;
						d.Increment = value ? new decimal(1, 0, 0, false, 1) : new decimal(1);
					}
				}
				
				grpAutobreakeven.Text = value ? "Auto breakeven (%)" : "Auto breakeven (ticks)";
				grpAutoTrail.Text = value ? "Auto trail (%)" : "Auto trail (ticks)";
			}
		}

		/// <summary>
		/// Because the event is static, this runs for status changes raised anywhere, but it acts
		/// only while the form is visible.
		/// </summary>
		private void OnStrategyStatus(object sender, VeltaLia.Strategy.StatusChangedEventArgs e)
		{
			if (sender is VeltaLia.Strategy.AtmStrategy && Visible)
			{
				VeltaLia.Strategy.AtmStrategy strategy = (VeltaLia.Strategy.AtmStrategy) e.Strategy;
				
				// Only stop-template strategies pass this check. The name they carry is written
				// into the bracket on the next OK.
				if (strategy.Category != Category.StopTemplate)
					return;

				// A stop template inserted or updated
				if (e.StatusChange == StatusChange.InsertedAtmTemplate
					|| e.StatusChange == StatusChange.UpdatedAtmTemplate)
				{
				    // Only stored for now. It reaches the bracket on the next OK, and a Cancel
				    // before that reloads the old name.
				    stopStrategyName = strategy.Name;
				}
			}
			return;
		}
		
		/// <summary>
		/// Hides the trail rows beyond the chosen count and zeroes them. Gui2Bracket then skips
		/// those rows (stop loss 0) and Validate's per-step checks pass for them. Choosing three
		/// steps shows the rows again but leaves them at zero, and row 1 is always visible.
		/// </summary>
		private void Steps_CheckedChanged(object sender, System.EventArgs e)
		{
			if (sender.Equals(rdbOneStep))
			{
				lblAutoTrailStep2.Visible = false;
				lblAutoTrailStep3.Visible = false;
				nudAutoTrailFrequency2.Visible = false;			
				nudAutoTrailFrequency2.Value = 0;
				nudAutoTrailFrequency3.Visible = false;			
				nudAutoTrailFrequency3.Value = 0;
				nudAutoTrailProfitTrigger2.Visible = false;
				nudAutoTrailProfitTrigger2.Value = 0;
				nudAutoTrailProfitTrigger3.Visible = false;
				nudAutoTrailProfitTrigger3.Value = 0;
				
				nudAutoTrailStopLoss2.Visible = false;
				nudAutoTrailStopLoss2.Value = 0;			
				nudAutoTrailStopLoss3.Visible = false;
				nudAutoTrailStopLoss3.Value = 0;
			}
			
			if (sender.Equals(rdbTwoStep))
			{
				lblAutoTrailStep2.Visible = true;
				lblAutoTrailStep3.Visible = false;
				nudAutoTrailFrequency2.Visible = true;			
				nudAutoTrailFrequency3.Visible = false;			
				nudAutoTrailFrequency3.Value = 0;
				nudAutoTrailProfitTrigger2.Visible = true;
				nudAutoTrailProfitTrigger3.Visible = false;
				nudAutoTrailProfitTrigger3.Value = 0;
				nudAutoTrailStopLoss2.Visible = true;			
				nudAutoTrailStopLoss3.Visible = false;
				nudAutoTrailStopLoss3.Value = 0;
			}
			
			if (sender.Equals(rdbThreeStep))
			{
				lblAutoTrailStep2.Visible = true;
				lblAutoTrailStep3.Visible = true;
				nudAutoTrailFrequency2.Visible = true;			
				nudAutoTrailFrequency3.Visible = true;			
				nudAutoTrailProfitTrigger2.Visible = true;
				nudAutoTrailProfitTrigger3.Visible = true;
				nudAutoTrailStopLoss2.Visible = true;			
				nudAutoTrailStopLoss3.Visible = true;
			}
		}
		
		public void ThreeStep()
		{
			// Checked raises CheckedChanged only when its value changes, so calling this while
			// three-step is already selected does nothing.
			rdbThreeStep.Checked = true;
		}
			
		public void TwoStep()
		{
			rdbTwoStep.Checked = true;
		}

		/// <summary>
		/// The checks run in a fixed order and stop at the first failure, so at most one warning
		/// appears. Passing false makes it a silent check.
		/// </summary>
		public bool Validate(bool messageBox)
		{
			if (this.nudAutoBreakevenPlus.Value == 0
				&& this.nudAutoBreakevenProfitTrigger.Value == 0
				&& this.nudAutoTrailFrequency1.Value == 0
				&& this.nudAutoTrailFrequency2.Value == 0
				&& this.nudAutoTrailFrequency3.Value == 0
				&& this.nudAutoTrailProfitTrigger1.Value == 0
				&& this.nudAutoTrailProfitTrigger2.Value == 0
				&& this.nudAutoTrailProfitTrigger3.Value == 0
				&& this.nudAutoTrailStopLoss1.Value == 0
				&& this.nudAutoTrailStopLoss2.Value == 0
				&& this.nudAutoTrailStopLoss3.Value == 0
				&& this.nudVolumeTrigger.Value == 0
				&& this.nudStopLoss.Value == 0
				&& this.nudTarget.Value == 0)
			{
				// Fails only when every control, stop loss and target included, is zero. Any
				// single non-zero value passes this check.
				if(messageBox) MessageBox.Show(this, "You must set at least one parameter", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			
	// Auto Breakeven

			if (this.nudAutoBreakevenPlus.Value != 0 
				&& this.nudAutoBreakevenProfitTrigger.Value == 0)
			{
				// A non-zero plus needs a trigger. A trigger with plus 0 passes, and plus may be
				// negative.
				if(messageBox) MessageBox.Show("Missing auto breakeven profit trigger value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

	// Auto Trail
	
			if (this.nudAutoTrailProfitTrigger1.Value > 0 
				&& this.nudAutoTrailStopLoss1.Value == 0)
			{
				// A profit trigger above zero needs a stop loss. A stop loss with trigger 0
				// passes, and Gui2Bracket still saves it as a step.
				if(messageBox) MessageBox.Show("Missing auto trail stop loss step 1 value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			if (this.nudAutoTrailProfitTrigger2.Value > 0 
				&& this.nudAutoTrailStopLoss2.Value == 0)
			{
				if(messageBox) MessageBox.Show("Missing auto trail stop loss step 2 value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			if (this.nudAutoTrailProfitTrigger3.Value > 0 
				&& this.nudAutoTrailStopLoss3.Value == 0)
			{
				if(messageBox) MessageBox.Show("Missing auto trail stop loss step 3 value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

			if (this.nudAutoTrailProfitTrigger1.Value > 0 
				&& this.nudAutoTrailFrequency1.Value == 0)
			{
				// A profit trigger above zero also needs a frequency. A step with a stop loss but
				// no trigger or frequency passes.
				if(messageBox) MessageBox.Show("Missing auto trail frequency step 1 value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			if (this.nudAutoTrailProfitTrigger2.Value > 0 
				&& this.nudAutoTrailFrequency2.Value == 0)
			{
				if(messageBox) MessageBox.Show("Missing auto trail frequency step 2 value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			if (this.nudAutoTrailProfitTrigger3.Value > 0 
				&& this.nudAutoTrailFrequency3.Value == 0)
			{
				if(messageBox) MessageBox.Show("Missing auto trail frequency step 3 value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

	// PT2 must be greater than PT1, PT3 must be greater than PT2.
			if (this.nudAutoTrailProfitTrigger2.Value != 0 
				&& this.nudAutoTrailProfitTrigger2.Value <= this.nudAutoTrailProfitTrigger1.Value)
			{
				// For example, triggers 10 and 8 fail here, while 10 and 0 pass because a zero
				// step-2 trigger skips the check.
				if(messageBox) MessageBox.Show("Auto trail step 2 profit trigger value must be greater than step 1 profit trigger value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
			if (this.nudAutoTrailProfitTrigger3.Value != 0 
				&& this.nudAutoTrailProfitTrigger3.Value <= this.nudAutoTrailProfitTrigger2.Value)
			{
				// Step 3 is compared with step 2 even when step 2 is zero, so triggers 10, 0 and 5
				// pass both checks.
				if(messageBox) MessageBox.Show("Auto trail step 3 profit trigger value must be greater than step 2 profit trigger value.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}
	
			
			return true;
		}
		
		private void StopStrategyForm_VisibleChanged(object sender, EventArgs e)
		{
			// Cancelled describes only the latest showing of the form, because it is reset each
			// time the form becomes visible.
			if (Visible)
				cancelled = false; // reset when we open
		}
	}
}

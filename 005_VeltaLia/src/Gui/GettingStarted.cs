/*
 * Shows a fixed dialog that steps through seven introductory tips, each with a title, text and
 * picture, and remembers where the user stopped. On load it reads the last tip index from the
 * shared UI settings XML and opens on the tip after it. Next and Previous wrap around the range 1
 * to 7, and UpdateTip redraws the labels and picture for the current index. On close it writes the
 * "do not show again" choice and the index back to the XML and saves it to UI.xml in the user data
 * directory.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Cbi;
using License = VeltaLia.Cbi.License;

namespace VeltaLia.Gui
{
	/// <summary>
	/// Getting started window showing introductory tips.
	/// </summary>
	public class GettingStarted : Form
	{
		private IContainer				components;
		private Button					btnClose;
		private PictureBox				pbxContent;
		private Label					lblTitle;
		private Label					lblTipCount;
		private Label					lblContent;
		private CheckBox				cbxDontShowAgain;
		private Button					btnPrevious;
		private Button					btnNext;

		/// <summary>
		/// Set by the constructor and cleared in OnClosed, so while this window is open other code
		/// can reach it here.
		/// </summary>
		public static GettingStarted	Current { get; set; }
		/// <summary>
		/// Current tip, kept in the range 1 to 7 by OnNext and OnPrevious; 1 is used when no saved
		/// value can be read.
		/// </summary>
		private int						tipIndex		= 1;
		
		public GettingStarted()
		{
			InitializeComponent();
			Current = this;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(GettingStarted));
			btnClose			= new Button();
			pbxContent			= new PictureBox();
			lblTitle			= new Label();
			lblTipCount			= new Label();
			lblContent			= new Label();
			cbxDontShowAgain	= new CheckBox();
			btnPrevious			= new Button();
			btnNext				= new Button();
			((ISupportInitialize) pbxContent).BeginInit();
			SuspendLayout();
			// 
			// btnClose
			// 
			btnClose.BackColor					= SystemColors.Control;
			btnClose.DialogResult				= DialogResult.Cancel;
			btnClose.Location					= new Point(808, 665);
			btnClose.Margin						= new Padding(3, 2, 3, 2);
			btnClose.Name						= "btnClose";
			btnClose.Size						= new Size(107, 26);
			btnClose.TabIndex					= 10;
			btnClose.Text						= "Close";
			btnClose.UseVisualStyleBackColor	= false;
			btnClose.Click						+= new EventHandler(OnClose);
			// 
			// pbxContent
			// 
			pbxContent.BackColor				= Color.Black;
			pbxContent.Location					= new Point(128, 182);
			pbxContent.Margin					= new Padding(3, 2, 3, 2);
			pbxContent.Name						= "pbxContent";
			pbxContent.Padding					= new Padding(3, 2, 3, 2);
			pbxContent.Size						= new Size(667, 414);
			pbxContent.SizeMode					= PictureBoxSizeMode.StretchImage;
			pbxContent.TabIndex					= 3;
			pbxContent.TabStop					= false;
			// 
			// lblTitle
			// 
			lblTitle.AutoSize					= true;
			lblTitle.Font						= new Font("Microsoft Sans Serif", 16F);
			lblTitle.ForeColor					= Color.Maroon;
			lblTitle.Location					= new Point(49, 33);
			lblTitle.Name						= "lblTitle";
			lblTitle.Size						= new Size(245, 31);
			lblTitle.TabIndex					= 4;
			lblTitle.Text						= "The Control Center";
			// 
			// lblTipCount
			// 
			lblTipCount.AutoSize				= true;
			lblTipCount.Font					= new Font("Microsoft Sans Serif", 14F);
			lblTipCount.Location				= new Point(777, 33);
			lblTipCount.Name					= "lblTipCount";
			lblTipCount.Size					= new Size(113, 29);
			lblTipCount.TabIndex				= 5;
			lblTipCount.Text					= "Tip 1 of 8";
			// 
			// lblContent
			// 
			lblContent.Font						= new Font("Microsoft Sans Serif", 12F);
			lblContent.Location					= new Point(51, 82);
			lblContent.Name						= "lblContent";
			lblContent.Size						= new Size(825, 86);
			lblContent.TabIndex					= 6;
			lblContent.Text						= "The Control Center sdfg dsf dsfg dsfg sdfg sdf g";
			// 
			// cbxDontShowAgain
			// 
			cbxDontShowAgain.AutoSize					= true;
			cbxDontShowAgain.Location					= new Point(56, 665);
			cbxDontShowAgain.Margin						= new Padding(3, 2, 3, 2);
			cbxDontShowAgain.Name						= "cbxDontShowAgain";
			cbxDontShowAgain.Size						= new Size(147, 21);
			cbxDontShowAgain.TabIndex					= 7;
			cbxDontShowAgain.Text						= "Do not show again";
			cbxDontShowAgain.UseVisualStyleBackColor	= true;
			// 
			// btnPrevious
			// 
			btnPrevious.BackColor				= SystemColors.Control;
			btnPrevious.Location				= new Point(565, 665);
			btnPrevious.Margin					= new Padding(3, 2, 3, 2);
			btnPrevious.Name					= "btnPrevious";
			btnPrevious.Size					= new Size(107, 26);
			btnPrevious.TabIndex				= 8;
			btnPrevious.Text					= "Previous";
			btnPrevious.UseVisualStyleBackColor	= false;
			btnPrevious.Click					+= new EventHandler(OnPrevious);
			// 
			// btnNext
			// 
			btnNext.BackColor					= SystemColors.Control;
			btnNext.Location					= new Point(688, 665);
			btnNext.Margin						= new Padding(3, 2, 3, 2);
			btnNext.Name						= "btnNext";
			btnNext.Size						= new Size(107, 26);
			btnNext.TabIndex					= 9;
			btnNext.Text						= "Next";
			btnNext.UseVisualStyleBackColor		= false;
			btnNext.Click						+= new EventHandler(OnNext);
			// 
			// GettingStarted
			// 
			AutoScaleDimensions					= new SizeF(8F, 16F);
			AutoScaleMode						= AutoScaleMode.Font;
			CancelButton						= btnClose;
			ClientSize							= new Size(935, 706);
			Controls.Add(btnNext);
			Controls.Add(btnPrevious);
			Controls.Add(cbxDontShowAgain);
			Controls.Add(lblContent);
			Controls.Add(lblTipCount);
			Controls.Add(lblTitle);
			Controls.Add(pbxContent);
			Controls.Add(btnClose);
			FormBorderStyle						= FormBorderStyle.FixedDialog;
			Icon								= (Icon) resources.GetObject("$this.Icon");
			Margin								= new Padding(3, 2, 3, 2);
			MaximizeBox							= false;
			MinimizeBox							= false;
			Name								= "GettingStarted";
			StartPosition						= FormStartPosition.CenterScreen;
			Text								= "Getting Started";
			Load								+= new EventHandler(OnLoad);
			FormClosed							+= new FormClosedEventHandler(OnClosed);
			HelpRequested						+= new HelpEventHandler(OnHelpRequested);
			((ISupportInitialize) pbxContent).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
		
		#region Event handlers
		private void OnClose(object sender, EventArgs e)
		{			
			Close();
		}
		
		private void OnClosed(object sender, FormClosedEventArgs e)										
		{
			// Creates the GettingStarted, DontShowAgain and LastTip elements under the product
			// node if they are missing, so the assignments below always have a target.
			if (Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"] == null)
				Globals.UIFile[Cbi.Globals.ProductName].AppendChild(Globals.UIFile.CreateElement("GettingStarted"));
			if (Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"]["DontShowAgain"] == null)
				Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"].AppendChild(Globals.UIFile.CreateElement("DontShowAgain"));
			if (Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"]["LastTip"] == null)
				Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"].AppendChild(Globals.UIFile.CreateElement("LastTip"));
			
			Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"]["DontShowAgain"].InnerText = cbxDontShowAgain.Checked.ToString();
			Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"]["LastTip"].InnerText = tipIndex.ToString();
			
			// The save runs under a lock on the shared settings document.
			lock (Globals.UIFile) Globals.UIFile.Save(Cbi.Core.UserDataDir + "\\UI.xml");
			Current = null;
		}
		
		private void OnHelpRequested(object sender, HelpEventArgs e)
		{
			Help.ShowHelp(Globals.DummyHelpForm, Globals.HelpNameSpace, "Getting_Started_Window.htm");			
		}
		
		private void OnLoad(object sender, EventArgs e)
		{
			// When the executable is devenv.exe (the Visual Studio host), it returns before
			// reading settings or logging.
			if(Application.ExecutablePath.ToLower().IndexOf("devenv.exe") > -1)
				return;
			
			License.Log("GettingStarted");
			
			if(Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"] != null 
				&& Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"]["LastTip"] != null)
			{
				try
				{
					// If the text does not parse, int.Parse throws before the assignment, so
					// tipIndex stays 1 and the catch ignores the error.
					tipIndex = int.Parse(Globals.UIFile[Cbi.Globals.ProductName]["GettingStarted"]["LastTip"].InnerText);
					// Moves one past the saved tip, so the user sees a new one: a saved 3 opens on
					// 4, and a saved 7 becomes 8, which wraps to 1.
					OnNext(this, EventArgs.Empty);
				}
				catch{}
			}
			
			UpdateTip();
		}
	
		private void OnNext(object sender, EventArgs e)
		{
			// The index is incremented first and then checked, so going past 7 wraps to tip 1.
			if(++tipIndex > 7)
				tipIndex = 1;
				
			UpdateTip();
		}
			
		private void OnPrevious(object sender, EventArgs e)
		{
			// Going below 1 wraps to the last tip, 7.
			if(--tipIndex < 1)
				tipIndex = 7;
				
			UpdateTip();
		}
		#endregion
		
		private void UpdateTip()
		{
			lblTipCount.Text = "Tip " + tipIndex + " of 7";
			
			// Only indexes 1 to 7 have a case; any other value changes only the tip count label.
			switch(tipIndex)
			{
				case 1:
					lblTitle.Text 	= "Control Center";
					lblContent.Text = "The Control Center is the primary window in VeltaLia. From here you can open charts, access trading interfaces and establish market data connections.";
					pbxContent.Image = Properties.Resources.TipsControlCenter;
					break;
				case 2:
					lblTitle.Text 	= "Connections";
					lblContent.Text = "Use the \"Tools\" > \"Account Connections\" menu to create and manage your market data connections. When connected, you will see a green \"Connected\" text in the bottom-left corner of the Control Center.";
					pbxContent.Image = Properties.Resources.TipsConnections;
					break;
				case 3:
					lblTitle.Text 	= "Charts";
					lblContent.Text = "To open a new chart, select \"File\" > \"New\" > \"Chart\" in the Control Center. The Data Series window will allow you to select an instrument and modify your settings before opening a chart.";
					pbxContent.Image = Properties.Resources.TipsCharts;
					break;
				case 4:
					lblTitle.Text 	= "SuperDOM";
					lblContent.Text = "In the SuperDOM, market depth is displayed on a price ladder. Orders can be submitted quickly and easily with a click in this window.";
					pbxContent.Image = Properties.Resources.TipsSuperDOM;
					break;
				case 5:
					lblTitle.Text 	= "Workspaces";
					lblContent.Text = "Once you have arranged a variety of windows, you can save the entire layout as a workspace via the Control Center \"File\" > \"Workspaces\" menu. Any open workspaces are displayed in the menu.";
					pbxContent.Image = Properties.Resources.TipsWorkspaces;
					break;
				case 6:
					lblTitle.Text 	= "NinjaScript Add Ons";
					lblContent.Text = "Thousands of third-party apps and add-ons are available to customize your platform. New add-ons can be imported via the \"File\" > \"Utilities\" > \"Import NinjaScript\" menu item in the Control Center.";
					pbxContent.Image = Properties.Resources.TipsAddOns;
					break;
				case 7:
					lblTitle.Text 	= "Learn More";
					lblContent.Text = "Our online help guide, educational webinars, and training videos can help you quickly master any feature of the VeltaLia platform.";
					pbxContent.Image = Properties.Resources.TipsLearnMore;
					break;
			}
		}
	}
}

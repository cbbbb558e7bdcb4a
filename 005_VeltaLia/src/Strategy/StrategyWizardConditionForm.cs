/*
 * Dialog for building one strategy condition: a left item, a comparison operator and a right item,
 * with an optional look-back period for the cross operators. The Condition property loads an
 * existing condition into the controls; the combo-box and up-down handlers then write operator,
 * And/Or and look-back changes straight back into it, while Left and Right are copied in only when
 * OnOk accepts the choice. OnLoad and OnClosing restore and save the window size through the
 * workspace XML document. They also keep static tree state, so the next dialog instance reopens
 * with the same expanded groups and scroll position.
 */
namespace VeltaLia.Strategy
{
	using System;
	using System.Runtime;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Xml;
	using System.Globalization;

	internal class StrategyWizardConditionForm : Form
	{
		private System.Windows.Forms.ComboBox cbxOperator;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.ComboBox cbxAndOr;
		private StrategyWizardControl ctrLeft;

        /// <summary>
        /// Shared by every instance of the form and guarded by locking the list itself. Holds the
        /// texts of the top-level left tree nodes that were expanded when the last dialog closed.
        /// </summary>
        static private ArrayList lastExpandedLeft = new ArrayList();
        static private ArrayList lastExpandedRight = new ArrayList();
        /// <summary>
        /// Text of the first visible left tree node at the last close; OnLoad scrolls back to a
        /// node with this text.
        /// </summary>
        static private string lastTopNodeLeft = String.Empty;
        static private string lastTopNodeRight = String.Empty;

		private VeltaLia.Gui.NumericUpDownFix nudLookBackPeriod;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblLookBackPeriod;
		private StrategyWizardControl ctrRight;
				
		public StrategyWizardConditionForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            // With the lists set to DropDownList, these defaults fire the SelectedIndexChanged
            // handlers, so the new condition starts as "And" and "==".
            Icon = VeltaLia.Gui.Globals.Icon;

            cbxAndOr.SelectedItem = "And";
            cbxOperator.SelectedItem = "==";

            HelpRequested += new HelpEventHandler(OnHelpRequested);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.cbxOperator = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cbxAndOr = new System.Windows.Forms.ComboBox();
            this.ctrLeft = new VeltaLia.Strategy.StrategyWizardControl();
            this.ctrRight = new VeltaLia.Strategy.StrategyWizardControl();
            this.nudLookBackPeriod = new VeltaLia.Gui.NumericUpDownFix(this.components);
            this.lblLookBackPeriod = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.nudLookBackPeriod)).BeginInit();
            this.SuspendLayout();
            // 
            // cbxOperator
            // 
            this.cbxOperator.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxOperator.Items.AddRange(new object[] {
            "==",
            "!=",
            "<",
            ">",
            "<=",
            ">=",
            "CrossAbove",
            "CrossBelow"});
            this.cbxOperator.Location = new System.Drawing.Point(264, 184);
            this.cbxOperator.Name = "cbxOperator";
            this.cbxOperator.Size = new System.Drawing.Size(88, 24);
            this.cbxOperator.TabIndex = 3;
            this.cbxOperator.SelectedIndexChanged += new System.EventHandler(this.OnOperatorSelected);
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOk.Location = new System.Drawing.Point(149, 488);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(88, 24);
            this.btnOk.TabIndex = 17;
            this.btnOk.Text = "&OK";
            this.btnOk.Click += new System.EventHandler(this.OnOk);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(382, 488);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(88, 24);
            this.btnCancel.TabIndex = 18;
            this.btnCancel.Text = "&Cancel";
            // 
            // cbxAndOr
            // 
            this.cbxAndOr.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxAndOr.Items.AddRange(new object[] {
            "And",
            "Or"});
            this.cbxAndOr.Location = new System.Drawing.Point(264, 40);
            this.cbxAndOr.Name = "cbxAndOr";
            this.cbxAndOr.Size = new System.Drawing.Size(88, 24);
            this.cbxAndOr.Sorted = true;
            this.cbxAndOr.TabIndex = 1;
            this.cbxAndOr.Visible = false;
            this.cbxAndOr.SelectedIndexChanged += new System.EventHandler(this.OnAndOrSelected);
            // 
            // ctrLeft
            // 
            this.ctrLeft.ConditionItem = null;
            this.ctrLeft.EnabledDataSeriesOnly = false;
            this.ctrLeft.EnabledNumericsOnly = false;
            this.ctrLeft.Location = new System.Drawing.Point(8, 8);
            this.ctrLeft.Name = "ctrLeft";
            this.ctrLeft.Size = new System.Drawing.Size(240, 456);
            this.ctrLeft.TabIndex = 2;
            // 
            // ctrRight
            // 
            this.ctrRight.ConditionItem = null;
            this.ctrRight.EnabledDataSeriesOnly = false;
            this.ctrRight.EnabledNumericsOnly = false;
            this.ctrRight.Location = new System.Drawing.Point(368, 8);
            this.ctrRight.Name = "ctrRight";
            this.ctrRight.Size = new System.Drawing.Size(240, 456);
            this.ctrRight.TabIndex = 5;
            // 
            // nudLookBackPeriod
            // 
            this.nudLookBackPeriod.Location = new System.Drawing.Point(280, 272);
            this.nudLookBackPeriod.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudLookBackPeriod.Name = "nudLookBackPeriod";
            this.nudLookBackPeriod.Size = new System.Drawing.Size(56, 22);
            this.nudLookBackPeriod.TabIndex = 4;
            this.nudLookBackPeriod.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.nudLookBackPeriod.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudLookBackPeriod.Visible = false;
            this.nudLookBackPeriod.ValueChanged += new System.EventHandler(this.OnLookBackPeriodChanged);
            // 
            // lblLookBackPeriod
            // 
            this.lblLookBackPeriod.Location = new System.Drawing.Point(264, 232);
            this.lblLookBackPeriod.Name = "lblLookBackPeriod";
            this.lblLookBackPeriod.Size = new System.Drawing.Size(88, 40);
            this.lblLookBackPeriod.TabIndex = 20;
            this.lblLookBackPeriod.Text = "Look back period:";
            this.lblLookBackPeriod.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblLookBackPeriod.Visible = false;
            // 
            // StrategyWizardConditionForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(619, 529);
            this.Controls.Add(this.lblLookBackPeriod);
            this.Controls.Add(this.nudLookBackPeriod);
            this.Controls.Add(this.ctrRight);
            this.Controls.Add(this.ctrLeft);
            this.Controls.Add(this.cbxAndOr);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cbxOperator);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(578, 498);
            this.Name = "StrategyWizardConditionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Condition Builder";
            this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.OnClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            ((System.ComponentModel.ISupportInitialize)(this.nudLookBackPeriod)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Assigning a condition pushes its fields into the controls; the combo-box assignments
        /// raise the selection handlers, which write the same values back into it. A null value is
        /// stored but leaves the controls unchanged, and the handlers would then fail on the null
        /// condition.
        /// </summary>
        public StrategyWizardCondition Condition
        {
            get { return condition; }
            set
            {
                condition = value;
                if (condition == null)
                    return;

                cbxAndOr.Text = condition.AndOr;
                cbxOperator.Text = condition.Operator;
                ctrLeft.ConditionItem = condition.Left;
                nudLookBackPeriod.Value = condition.LookBackPeriod;
                ctrRight.ConditionItem = condition.Right;
            }
        }

        internal Hashtable InputParameters
        {
            get { return inputParameters; }
            // Chained assignment, so the form and both tree controls hold the same Hashtable
            // instance.
            set { inputParameters = ctrLeft.InputParameters = ctrRight.InputParameters = value; }
        }

        private StrategyWizardCondition  condition = new StrategyWizardCondition();
        private Hashtable                inputParameters = new Hashtable();

        private void OnAndOrSelected(object sender, EventArgs e)
        {
            condition.AndOr = cbxAndOr.Text;
        }

        /// <summary>
        /// Persists the form's bounds and the state of both trees for the next time the dialog
        /// opens.
        /// </summary>
        private void OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                XmlDocument document = VeltaLia.Gui.WorkspaceOptions.GetCurrentDocument();

                // Builds any missing part of the element path root, then
                // StrategyWizardConditionForm, then Location and Size, before writing. A first
                // close on an empty document therefore succeeds.
                if (document[Cbi.Globals.ProductName] == null)
                    document.AppendChild(document.CreateElement(Cbi.Globals.ProductName));

                if (document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"] == null)
                    document[Cbi.Globals.ProductName].AppendChild(document.CreateElement("StrategyWizardConditionForm"));

                if (document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"]["Location"] == null)
                    document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"].AppendChild(document.CreateElement("Location"));
                
                if (document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"]["Size"] == null)
                    document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"].AppendChild(document.CreateElement("Size"));

                    // Stored as "X;Y" and "Width;Height" in invariant culture, e.g. "619;529". Any
                    // exception is swallowed so closing is never blocked.
                    document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"]["Location"].InnerText = Location.X.ToString(CultureInfo.InvariantCulture) + ";" +
																			     Location.Y.ToString(CultureInfo.InvariantCulture);
 
				document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"]["Size"].InnerText     = Size.Width.ToString(CultureInfo.InvariantCulture) + ";" +
																			     Size.Height.ToString(CultureInfo.InvariantCulture);
            }
			catch {}

			// Only top-level nodes are recorded, by their text, so nodes with equal text are
			// treated as one.
			lock (lastExpandedLeft)
			{
				lastExpandedLeft.Clear();
				foreach (TreeNode tn in ctrLeft.TreeView.Nodes)
					if (tn.IsExpanded)
						lastExpandedLeft.Add(tn.Text);
			}

			lastTopNodeLeft = ctrLeft.TreeView.TopNode.Text;

            lock (lastExpandedRight)
            {
                lastExpandedRight.Clear();
                foreach (TreeNode tn in ctrRight.TreeView.Nodes)
                    if (tn.IsExpanded)
                        lastExpandedRight.Add(tn.Text);
            }

            lastTopNodeRight = ctrRight.TreeView.TopNode.Text;
		}

		/// <summary>
		/// Rebuilds the operator list from the return types of both selected items, then keeps the
		/// previous operator when it is still offered. Otherwise it falls back to the first entry,
		/// "==". Nothing happens until both sides have an item.
		/// </summary>
		private void OnConditionItemChanged(object sender, System.EventArgs e)
		{
			if (ctrLeft.ConditionItem != null && ctrRight.ConditionItem != null)
			{
				string currentItem = (string)cbxOperator.SelectedItem;
				cbxOperator.Items.Clear();
				cbxOperator.Items.Add("==");
				cbxOperator.Items.Add("!=");

				// If either side returns bool, only "==" and "!=" remain from the lines above.
				// Otherwise the ordering operators are added.
				if (ctrLeft.ConditionItem.ReturnType != typeof(bool) &&
					ctrRight.ConditionItem.ReturnType != typeof(bool))
				{
					cbxOperator.Items.Clear();
					cbxOperator.Items.Add("==");
					cbxOperator.Items.Add("!=");
					cbxOperator.Items.Add("<");
					cbxOperator.Items.Add(">");
					cbxOperator.Items.Add("<=");
					cbxOperator.Items.Add(">=");

					// The cross operators are added only when neither side is bool and at least
					// one side returns neither double nor int. For example, double against int
					// gives six operators, and no cross operators.
					if ((ctrLeft.ConditionItem.ReturnType != typeof(double) && 
						ctrLeft.ConditionItem.ReturnType != typeof(int))
						||
						(ctrRight.ConditionItem.ReturnType != typeof(double) &&
						ctrRight.ConditionItem.ReturnType != typeof(int)))
					{
						cbxOperator.Items.Add("CrossAbove");
						cbxOperator.Items.Add("CrossBelow");
					}
				}

				if (currentItem != null && cbxOperator.Items.Contains(currentItem))
					cbxOperator.SelectedItem = currentItem;
				else
					cbxOperator.SelectedItem = cbxOperator.Items[0];
			}

        }

        private void OnHelpRequested(object sender, HelpEventArgs e)
        {
            Help.ShowHelp(VeltaLia.Gui.Globals.DummyHelpForm,
					      VeltaLia.Gui.Globals.HelpNameSpace, 
                          "Condition_Builder.htm");
            // Marks the request handled so it is not passed on to the parent.
            e.Handled = true;
        }

        /// <summary>
        /// Process-wide flag so the log call below runs once, however many dialogs are opened. The
        /// type lock keeps two forms loading at once from both logging.
        /// </summary>
        static private bool logged = false;

        private void OnLoad(object sender, EventArgs e)
        {
			lock( typeof( StrategyWizardConditionForm ) )
			{
				if( !logged )
				{
                    VeltaLia.Cbi.License.Log( "ConditionBuilder" );
					logged = true;
				}
			}

			// Any missing element or malformed text is swallowed, and the designer size is kept.
			try
			{
				// handle form size
				XmlDocument document = VeltaLia.Gui.WorkspaceOptions.GetCurrentDocument();

				string[] locationSize;

				locationSize = document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"]["Location"].InnerText.Split(';');
 				locationSize = document[Cbi.Globals.ProductName]["StrategyWizardConditionForm"]["Size"].InnerText.Split(';');

				Size     = new Size(Convert.ToInt32(locationSize[0], CultureInfo.InvariantCulture), 
					               Convert.ToInt32(locationSize[1], CultureInfo.InvariantCulture));
			}
			catch {}

			// Attached here rather than in the constructor, so the earlier ConditionItem
			// assignments made through the Condition setter do not rebuild the operator list.
			ctrLeft.ConditionItemChanged += new EventHandler(OnConditionItemChanged);
			ctrRight.ConditionItemChanged += new EventHandler(OnConditionItemChanged);

			lock (lastExpandedLeft)
			{
				foreach (TreeNode tn in ctrLeft.TreeView.Nodes)
					if (lastExpandedLeft.Contains(tn.Text))
						tn.Expand();
			}

			// With nothing selected, the tree scrolls to the node that was on top last time. The
			// search covers top-level nodes and their direct children. Once a match is found,
			// later top-level nodes are skipped.
			if (ctrLeft.TreeView.SelectedNode == null)
			{
				bool found = false;

				foreach (TreeNode tn in ctrLeft.TreeView.Nodes)
				{
					if (!found)
					{
						if (tn.Text == lastTopNodeLeft)
						{
							tn.EnsureVisible();
							found = true;
						}
						else
						{
							foreach (TreeNode tn2 in tn.Nodes)
							{
								if (tn2.Text == lastTopNodeLeft)
								{
									tn2.EnsureVisible();
									found = true;
								}
							}						
						}
					}
				}
			}
			else
			{
				// Clearing and re-setting the same node makes the TreeView treat it as a new
				// selection. Whatever the control does on selection then runs again, after
				// OnConditionItemChanged was attached above.
				TreeNode tn = ctrLeft.TreeView.SelectedNode;
				ctrLeft.TreeView.SelectedNode = null;
				ctrLeft.TreeView.SelectedNode = tn;
			}

			lock (lastExpandedRight)
			{
				foreach (TreeNode tn in ctrRight.TreeView.Nodes)
					if (lastExpandedRight.Contains(tn.Text))
						tn.Expand();
			}

			if (ctrRight.TreeView.SelectedNode == null)
			{
				bool found = false;

				foreach (TreeNode tn in ctrRight.TreeView.Nodes)
				{
					if (!found)
					{
						if (tn.Text == lastTopNodeRight)
						{
							tn.EnsureVisible();
							found = true;
						}
						else
						{
							foreach (TreeNode tn2 in tn.Nodes)
							{
								if (tn2.Text == lastTopNodeRight)
								{
									tn2.EnsureVisible();
									found = true;
								}
							}						
						}
					}
				}
			}
			else
			{
				TreeNode tn = ctrRight.TreeView.SelectedNode;
				ctrRight.TreeView.SelectedNode = null;
				ctrRight.TreeView.SelectedNode = tn;
			}
        }

        private void OnLookBackPeriodChanged(object sender, EventArgs e)
        {
            // The control's minimum is 1, so the stored period is at least 1 unless the Condition
            // setter supplied something else.
            condition.LookBackPeriod = (int)nudLookBackPeriod.Value;
        }

        /// <summary>
        /// Validates the two selections before accepting. Each failure shows a message, focuses a
        /// tree and returns, leaving the dialog open and Left and Right unchanged.
        /// </summary>
        private void OnOk(object sender, EventArgs e)
        {                
            if (ctrLeft.ConditionItem == null)
            {
                MessageBox.Show("You need to select an item on the left.", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                ctrLeft.Focus();
                return;
            }

            if (ctrRight.ConditionItem == null)
            {
                MessageBox.Show("You need to select an item on the right.", "Error", 
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                ctrRight.Focus();
                return;
            }

			// && binds tighter than ||, so this reads: a cross operator AND (left is not a data
			// series, double or int, OR right is not). For example, CrossAbove with a DateTime on
			// either side is rejected.
			if( ( cbxOperator.Text == "CrossAbove" || cbxOperator.Text == "CrossBelow" ) && ( 
				!Cbi.Globals.IsType(ctrLeft.ConditionItem.ReturnType, typeof(Data.IDataSeries)) &&
				!Cbi.Globals.IsType(ctrLeft.ConditionItem.ReturnType, typeof(double)) &&
				!Cbi.Globals.IsType(ctrLeft.ConditionItem.ReturnType, typeof(int)) ||
				!Cbi.Globals.IsType(ctrRight.ConditionItem.ReturnType, typeof(Data.IDataSeries)) &&
				!Cbi.Globals.IsType(ctrRight.ConditionItem.ReturnType, typeof(double)) &&
				!Cbi.Globals.IsType(ctrRight.ConditionItem.ReturnType, typeof(int)) ) ) 
			{
				MessageBox.Show("You can apply the 'CrossAbove/CrossBelow' operator only to data series or numeric values.", "Error",
					MessageBoxButtons.OK, MessageBoxIcon.Error);
				ctrRight.Focus();
				return;
			}

            // A data series on one side accepts only a data series, double or int on the other.
            // The else-if chain means the MarketPosition and DateTime test below runs only when
            // neither side is a data series.
            if( Cbi.Globals.IsType( ctrLeft.ConditionItem.ReturnType, typeof( Data.IDataSeries ) ) )
            {
                if( !Cbi.Globals.IsType( ctrRight.ConditionItem.ReturnType, typeof( Data.IDataSeries ) ) &&
								             ctrRight.ConditionItem.ReturnType != typeof(double) &&
								             ctrRight.ConditionItem.ReturnType != typeof(int) )
				{
					MessageBox.Show("Return type of left expression '" + ctrLeft.ConditionItem.ReturnType.Name + 
						"' and right expression '" + ctrRight.ConditionItem.ReturnType.Name + 
						"' do not match.\r\nYou need to select a different item.", "Error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					ctrRight.Focus();
					return;
				}
			}
			else if( Cbi.Globals.IsType( ctrRight.ConditionItem.ReturnType, typeof( Data.IDataSeries ) ) )
			{
				if( !Cbi.Globals.IsType( ctrLeft.ConditionItem.ReturnType, typeof( Data.IDataSeries ) ) &&
					ctrLeft.ConditionItem.ReturnType != typeof(double) &&
					ctrLeft.ConditionItem.ReturnType != typeof(int) )
				{
					MessageBox.Show("Return type of left expression '" + ctrLeft.ConditionItem.ReturnType.Name + 
						"' and right expression '" + ctrRight.ConditionItem.ReturnType.Name + 
						"' do not match.\r\nYou need to select a different item.", "Error",
						MessageBoxButtons.OK, MessageBoxIcon.Error);
					ctrRight.Focus();
					return;
				}
			}
            else if (ctrRight.ConditionItem.ReturnType == typeof(VeltaLia.Cbi.MarketPosition) &&
                ctrLeft.ConditionItem.ReturnType != typeof(VeltaLia.Cbi.MarketPosition) ||
                ctrRight.ConditionItem.ReturnType != typeof(VeltaLia.Cbi.MarketPosition) &&
                ctrLeft.ConditionItem.ReturnType == typeof(VeltaLia.Cbi.MarketPosition) ||
				ctrRight.ConditionItem.ReturnType == typeof(DateTime) &&
                ctrLeft.ConditionItem.ReturnType != typeof(DateTime) ||
                ctrRight.ConditionItem.ReturnType != typeof(DateTime) &&
                ctrLeft.ConditionItem.ReturnType == typeof(DateTime) )
            {
                MessageBox.Show("Return type of left expression '" + ctrLeft.ConditionItem.ReturnType.Name + 
                    "' and right expression '" + ctrRight.ConditionItem.ReturnType.Name + 
                    "' do not match.\r\nYou need to select a different item.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                ctrRight.Focus();
                return;
            }

            // Only now are the chosen items stored. Operator, And/Or and look-back were already
            // written by their handlers.
            condition.Left  = ctrLeft.ConditionItem;
            condition.Right = ctrRight.ConditionItem;

            DialogResult = DialogResult.OK;
            Close();
        }

        private void OnOperatorSelected(object sender, EventArgs e)
        {
            condition.Operator = cbxOperator.Text;
            // The look-back label and up-down are shown only for the two cross operators; the
            // stored period is kept even while hidden.
            lblLookBackPeriod.Visible    = (condition.Operator == "CrossAbove" || condition.Operator == "CrossBelow");
            nudLookBackPeriod.Visible    = (condition.Operator == "CrossAbove" || condition.Operator == "CrossBelow");
        }

        /// <summary>
        /// Keeps the middle controls centred and stretches both trees around them. For example,
        /// with Width 640 the operator box (88 wide) sits at X 276, and the left tree becomes 276 −
        /// 8 − 8 = 260 wide. The right tree starts at 276 + 88 + 8 = 372 and fills to 16 pixels
        /// short of the client width.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            cbxAndOr.Location       = new Point(Width / 2 - cbxAndOr.Width / 2, cbxAndOr.Location.Y);
            cbxOperator.Location    = new Point(Width / 2 - cbxOperator.Width / 2, cbxOperator.Location.Y);

            // Leaves 64 pixels under the trees for the OK and Cancel buttons.
            ctrLeft.Height          = ClientSize.Height - 64 - ctrLeft.Location.Y;
            ctrLeft.Width           = cbxOperator.Location.X - 8 - ctrLeft.Location.X;

            ctrRight.Location       = new Point(cbxOperator.Location.X + cbxOperator.Width + 8, ctrRight.Location.Y);
            ctrRight.Height			= ClientSize.Height - 64 - ctrRight.Location.Y;
            ctrRight.Width          = ClientSize.Width - 16 - ctrRight.Location.X;

            lblLookBackPeriod.Location  = new Point(Width / 2 - lblLookBackPeriod.Width / 2, lblLookBackPeriod.Location.Y);
            nudLookBackPeriod.Location  = new Point(Width / 2 - nudLookBackPeriod.Width / 2, nudLookBackPeriod.Location.Y);
        }

		internal bool PlotOnChartEnabled
		{
			get{ return ctrLeft.PlotOnChartEnabled; }
			// Setting applies to both trees, but the getter reports only the left one.
			set{ ctrLeft.PlotOnChartEnabled = ctrRight.PlotOnChartEnabled = value; }
		}

	}
}

/*
 * Offers the strategy methods tagged with a wizard action attribute in a tree grouped by category,
 * and lets the user set a chosen method's parameters in a property grid. The caller sets the two
 * Enabled flags and InputParameters before ShowDialog, because OnLoad reads them to build the
 * tree. Selecting a method leaf creates a new StrategyWizardAction, which is shown in the grid. OK
 * is refused until an action exists, and the caller then reads Action.
 */
#region Using declarations
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Picks an action of the strategy class (the methods marked with a WizardAction category) and
	/// sets its parameters; Action holds the result.
	/// </summary>
	internal class StrategyWizardActionForm : Form
	{
		private StrategyWizardAction	action;
		private Button					btnCancel;
		private Button					btnOk;
		/// <summary>
		/// By default, only the standard actions are offered.
		/// </summary>
		private bool					enabledStandardActions	= true;
		private bool					enabledStopTargets;
		private PropertyGrid			grdProperties;
		/// <summary>
		/// Passed to every action this form creates, so those actions can use the wizard's inputs.
		/// </summary>
		private Hashtable				inputParameters			= new Hashtable();
		private TreeView				trvActions;

		public StrategyWizardActionForm()
		{
			trvActions		= new TreeView();
			grdProperties	= new PropertyGrid();
			btnOk			= new Button();
			btnCancel		= new Button();

			trvActions.Dock			= DockStyle.Left;
			trvActions.Width		= 220;
			trvActions.HideSelection = false;
			trvActions.AfterSelect	+= new TreeViewEventHandler(OnAfterSelect);
			grdProperties.Dock		= DockStyle.Fill;
			grdProperties.ToolbarVisible = false;

			Panel buttons = new Panel();
			buttons.Dock			= DockStyle.Bottom;
			buttons.Size			= new Size(560, 36);
			btnOk.Text				= "OK";
			btnOk.Anchor			= AnchorStyles.Top | AnchorStyles.Right;
			btnOk.Location			= new Point(398, 6);
			btnOk.Click				+= new EventHandler(OnOk);
			btnCancel.Text			= "Cancel";
			btnCancel.Anchor		= AnchorStyles.Top | AnchorStyles.Right;
			btnCancel.Location		= new Point(478, 6);
			// Cancel closes the form through DialogResult alone; OK goes through OnOk so its check
			// runs first.
			btnCancel.DialogResult	= DialogResult.Cancel;
			buttons.Controls.Add(btnOk);
			buttons.Controls.Add(btnCancel);

			Controls.Add(grdProperties);
			Controls.Add(trvActions);
			Controls.Add(buttons);
			AcceptButton			= btnOk;
			CancelButton			= btnCancel;
			ClientSize				= new Size(560, 420);
			ShowInTaskbar			= false;
			StartPosition			= FormStartPosition.CenterParent;
			Text					= "Strategy Action";
		}

		public StrategyWizardAction Action
		{
			get { return action; }
			// Showing the action in the property grid is how its parameters get edited.
			set { action = value; grdProperties.SelectedObject = value; }
		}

		/// <summary>
		/// Offer the standard actions (orders, drawing, alerts...).
		/// </summary>
		public bool EnabledStandardActions
		{
			get { return enabledStandardActions; }
			set { enabledStandardActions = value; }
		}

		/// <summary>
		/// Offer the stop loss and profit target actions.
		/// </summary>
		public bool EnabledStopTargets
		{
			get { return enabledStopTargets; }
			set { enabledStopTargets = value; }
		}

		internal Hashtable InputParameters
		{
			get { return inputParameters; }
			set { inputParameters = value; }
		}

		private void OnAfterSelect(object sender, TreeViewEventArgs e)
		{
			// Category nodes have no tag; only method leaves create an action.
			if (!(e.Node.Tag is MethodInfo))
				return;
			// Each selection starts a new action, so values entered for a previously selected
			// method are discarded.
			StrategyWizardAction newAction = new StrategyWizardAction();
			newAction.InputParameters	= inputParameters;
			newAction.MemberInfo		= (MethodInfo) e.Node.Tag;
			Action = newAction;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Uses the Strategy type from the loaded script assemblies if one is found; otherwise
			// it uses StrategyBase.
			Type strategyType = Globals.Assemblies.GetType("VeltaLia.Strategy.Strategy");
			if (strategyType == null)
				strategyType = typeof(StrategyBase);

			// Sorted by category name, so the tree lists categories alphabetically.
			SortedList categories = new SortedList();
			foreach (MethodInfo method in strategyType.GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				object[] attributes = method.GetCustomAttributes(typeof(Gui.Design.WizardActionAttribute), true);
				if (attributes.Length == 0)
					continue;
				string category = ((Gui.Design.WizardActionAttribute) attributes[0]).Category;
				// Stop/Target methods are shown only when stop targets are enabled, all other
				// methods only when standard actions are enabled. For example, OnAddStopTarget's
				// false and true settings leave only Stop/Target.
				if (category == "Stop/Target" ? !enabledStopTargets : !enabledStandardActions)
					continue;
				TreeNode node = (TreeNode) categories[category];
				if (node == null)
					categories.Add(category, node = new TreeNode(category));
				// Overloads appear once, the one with the most parameters.
				TreeNode existing = null;
				foreach (TreeNode child in node.Nodes)
					if (child.Text == method.Name)
						existing = child;
				if (existing == null)
				{
					existing = new TreeNode(method.Name);
					node.Nodes.Add(existing);
				}
				// Among overloads, the one with the most parameters wins; on a tie, the first one
				// seen is kept.
				if (existing.Tag == null || ((MethodInfo) existing.Tag).GetParameters().Length < method.GetParameters().Length)
					existing.Tag = method;
			}
			foreach (TreeNode node in categories.Values)
				trvActions.Nodes.Add(node);
		}

		private void OnOk(object sender, EventArgs e)
		{
			// OK without a selected method leaves the dialog open.
			if (action == null)
			{
				MessageBox.Show("You need to select an action.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

/*
 * One dialog both saves and reopens Strategy Analyzer results, switched by OpenStrategy before it
 * is shown. Results are nt_strategy rows of category BackTest, looked up by name. OnLoad lists the
 * distinct names, and picking a name copies it into the text box. OK then either loads the first
 * stored strategy of that name, with its executions, into Strategy, or saves a clone of Strategy.
 * When saving over an existing name, the old results are deleted first if the user agrees.
 */
#region Using declarations
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Wilson.ORMapper;
using VeltaLia.Cbi;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Saves a Strategy Analyzer result (the strategy's settings and executions, category BackTest)
	/// under a name, or lists the saved results and opens one (OpenStrategy).
	/// </summary>
	internal class SaveStrategyForm : Form
	{
		private Button		btnCancel;
		private Button		btnOk;
		private ListBox		lstNames;
		private bool		openStrategy;
		/// <summary>
		/// Set by the caller before a save; after a load it holds the loaded strategy.
		/// </summary>
		private StrategyBase strategy;
		private TextBox		txtName;

		public SaveStrategyForm()
		{
			txtName		= new TextBox();
			lstNames	= new ListBox();
			btnOk		= new Button();
			btnCancel	= new Button();

			txtName.Dock			= DockStyle.Top;
			lstNames.Dock			= DockStyle.Fill;
			// A double-click acts as OK, and the click before it has already copied the name into
			// the text box.
			lstNames.DoubleClick	+= new EventHandler(OnOk);
			lstNames.SelectedIndexChanged += new EventHandler(OnSelectedName);

			Panel buttons = new Panel();
			buttons.Dock			= DockStyle.Bottom;
			buttons.Height			= 36;
			btnOk.Text				= "OK";
			btnOk.Location			= new Point(118, 6);
			btnOk.Click				+= new EventHandler(OnOk);
			btnCancel.Text			= "Cancel";
			btnCancel.Location		= new Point(198, 6);
			btnCancel.DialogResult	= DialogResult.Cancel;
			buttons.Controls.Add(btnOk);
			buttons.Controls.Add(btnCancel);

			Controls.Add(lstNames);
			Controls.Add(txtName);
			Controls.Add(buttons);
			AcceptButton			= btnOk;
			CancelButton			= btnCancel;
			ClientSize				= new Size(280, 300);
			FormBorderStyle			= FormBorderStyle.FixedToolWindow;
			ShowInTaskbar			= false;
			StartPosition			= FormStartPosition.CenterParent;
		}

		/// <summary>
		/// Deletes the saved results of that name. Unless confirmed, the user is asked first.
		/// </summary>
		internal static bool DeleteNow(string name, bool confirmed)
		{
			// A confirmed call, as OnOk makes after asking its own question, skips the prompt. The
			// method returns false only when the user declines.
			if (!confirmed && MessageBox.Show("Delete the results '" + name + "'?", "Strategy", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return false;

			// Collects the ids of every row with this name and category, then deletes them all and
			// commits them in a single transaction. A name with no rows deletes nothing and still
			// returns true.
			SelectProcedure sp = new SelectProcedure(typeof(StrategyData), "select id from nt_strategy where name = @name and category = @category");
			sp.AddParameter("@name", name);
			sp.AddParameter("@category", (int) Category.BackTest);
			DataSet ds = Db.Globals.Engine.GetDataSet(sp);
			using (Transaction transaction = Db.Globals.Engine.BeginTransaction())
			{
				foreach (DataRow row in ds.Tables[0].Rows)
					StrategyData.DeleteStrategy(transaction, (string) row[0]);
				transaction.Commit();
			}
			return true;
		}

		private static ArrayList GetNames()
		{
			ArrayList names = new ArrayList();
			SelectProcedure sp = new SelectProcedure(typeof(StrategyData), "select distinct name from nt_strategy where category = @category order by name");
			sp.AddParameter("@category", (int) Category.BackTest);
			foreach (DataRow row in Db.Globals.Engine.GetDataSet(sp).Tables[0].Rows)
				names.Add(row[0]);
			return names;
		}

		/// <summary>
		/// Loads the saved results of that name into Strategy; their trades are worked out again
		/// from the executions saved with them.
		/// </summary>
		internal void LoadResults(string name)
		{
			SelectProcedure sp = new SelectProcedure(typeof(StrategyData), "select * from nt_strategy where name = @name and category = @category");
			sp.AddParameter("@name", name);
			sp.AddParameter("@category", (int) Category.BackTest);
			// Uses the first stored row whose Strategy is not null. If there is none, the
			// not-found message is shown and Strategy keeps its previous value.
			foreach (StrategyData strategyData in Db.Globals.Engine.GetObjectSet(sp))
			{
				if (strategyData.Strategy == null)
					continue;
				strategy = strategyData.Strategy;
				ArrayList executions = new ArrayList();
				foreach (Execution execution in strategyData.Executions)
					executions.Add(execution);
				// The executions are sorted with Execution.CompareTimeCounterId before they are
				// replayed, so AddAllExecutions rebuilds the trades in time order whatever order
				// the database returned.
				executions.Sort(new Execution.CompareTimeCounterId());
				foreach (Execution execution in executions)
					strategy.AddAllExecutions(null, execution, null, false, false, false);
				return;
			}
			MessageBox.Show("Results '" + name + "' not found.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Text = openStrategy ? "Open results" : "Save results";
			// In open mode, a name can only be filled in by picking it from the list.
			txtName.ReadOnly = openStrategy;
			foreach (string name in GetNames())
				lstNames.Items.Add(name);
		}

		private void OnOk(object sender, EventArgs e)
		{
			string name = txtName.Text.Trim();
			if (name.Length == 0)
			{
				MessageBox.Show("Please enter a name.", "Strategy", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}

			if (openStrategy)
				LoadResults(name);
			else
			{
				// Replacing deletes all stored results of that name before saving. Declining
				// leaves the dialog open.
				if (lstNames.Items.Contains(name))
				{
					if (MessageBox.Show("Results '" + name + "' already exist. Replace them?", "Strategy", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
						return;
					DeleteNow(name, true);
				}
				Save(name);
			}
			DialogResult = DialogResult.OK;
			Close();
		}

		private void OnSelectedName(object sender, EventArgs e)
		{
			if (lstNames.SelectedItem != null)
				txtName.Text = (string) lstNames.SelectedItem;
		}

		/// <summary>
		/// The form lists saved results to open; otherwise it saves Strategy.
		/// </summary>
		internal bool OpenStrategy
		{
			get { return openStrategy; }
			set { openStrategy = value; }
		}

		/// <summary>
		/// Saves a copy of Strategy with its executions under the name.
		/// </summary>
		private void Save(string name)
		{
			// Saves a clone, renamed and set to BackTest, so the live Strategy keeps its own name
			// and category. The executions are collected by walking allExecutions through
			// _nextExecution and attached to the clone's StrategyData.
			StrategyBase results = (StrategyBase) strategy.Clone();
			results.Name		= name;
			results.Category	= Category.BackTest;
			for (Execution execution = strategy.allExecutions; execution != null; execution = execution._nextExecution)
				results.StrategyData.Executions.Add(execution);

			// Registers the StrategyData as inserted, then each execution that is not yet tracked,
			// so no execution is tracked twice. The StrategyData is then persisted at References
			// depth.
			Db.Globals.Engine.StartTracking(results.StrategyData, InitialState.Inserted);
			foreach (Execution execution in results.StrategyData.Executions)
				if (!Db.Globals.Engine.IsTracked(execution))
					Db.Globals.Engine.StartTracking(execution, InitialState.Inserted);
			Db.Globals.Engine.PersistChanges(results.StrategyData, PersistDepth.References);
		}

		internal StrategyBase Strategy
		{
			get { return strategy; }
			set { strategy = value; }
		}
	}
}

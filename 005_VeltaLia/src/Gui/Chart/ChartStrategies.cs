using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Gui.Design;
using VeltaLia.Strategy;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The chart's strategies in a list editor: add any strategy type that is loaded, set its
	/// properties, remove it; OK stops the strategies taken off the list and starts the new ones
	/// on the chart.
	/// </summary>
	public class ChartStrategies : Form
	{
		internal ListEditorControl		strategyListEditor;
		private Button					btnOk;
		private Button					btnCancel;
		private ChartControl			chartControl;

		public ChartStrategies()
		{
			strategyListEditor	= new ListEditorControl();
			btnOk				= new Button();
			btnCancel			= new Button();
			SuspendLayout();

			strategyListEditor.Location		= new Point(8, 8);
			strategyListEditor.Size			= new Size(600, 420);
			strategyListEditor.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			btnOk.Text						= "OK";
			btnOk.Location					= new Point(452, 436);
			btnOk.Anchor					= AnchorStyles.Bottom | AnchorStyles.Right;
			btnOk.Click						+= new EventHandler(OnOk);
			btnCancel.Text					= "Cancel";
			btnCancel.DialogResult			= DialogResult.Cancel;
			btnCancel.Location				= new Point(533, 436);
			btnCancel.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { strategyListEditor, btnOk, btnCancel });

			AcceptButton		= btnOk;
			CancelButton		= btnCancel;
			ClientSize			= new Size(616, 468);
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Strategies";
			ResumeLayout(false);
		}

		internal ChartControl ChartControl
		{
			get { return chartControl; }
			set { chartControl = value; }
		}

		protected override void OnLoad(EventArgs e)
		{
			strategyListEditor.SelectedTypes = ChartIndicators.GetTypes(typeof(StrategyBase));
			strategyListEditor.List = new ArrayList(chartControl.Strategies);
			base.OnLoad(e);
		}

		/// <summary>
		/// The strategies running on the chart leave the list before the editor disposes what it
		/// holds.
		/// </summary>
		protected override void OnClosed(EventArgs e)
		{
			foreach (StrategyBase strategy in chartControl.Strategies)
				strategyListEditor.List.Remove(strategy);
			base.OnClosed(e);
		}

		private void OnOk(object sender, EventArgs e)
		{
			IList list = strategyListEditor.List;
			ArrayList kept = new ArrayList();
			foreach (StrategyBase strategy in chartControl.Strategies)
				if (list.Contains(strategy))
					kept.Add(strategy);
				else
					strategy.Running = false;
			chartControl.Strategies = (StrategyBase[]) kept.ToArray(typeof(StrategyBase));

			foreach (object item in list)
				if (item is StrategyBase && !kept.Contains(item))
					chartControl.Add((StrategyBase) item);
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

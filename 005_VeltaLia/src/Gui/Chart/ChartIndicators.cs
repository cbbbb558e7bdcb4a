using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using VeltaLia.Gui.Design;
using VeltaLia.Indicator;

namespace VeltaLia.Gui.Chart
{
	/// <summary>
	/// The chart's indicators in a list editor: add any indicator type that is loaded, set its
	/// properties, remove it; OK puts the list on the chart.
	/// </summary>
	public class ChartIndicators : Form
	{
		/// <summary>The dialog that is open, which the chart asks while an indicator is edited.</summary>
		internal static ChartIndicators	currentChartIndicators;

		internal ListEditorControl		indicatorListEditor;
		private Button					btnOk;
		private Button					btnCancel;
		private ChartControl			chartControl;
		private IndicatorBase			selectedIndicator;

		public ChartIndicators()
		{
			indicatorListEditor	= new ListEditorControl();
			btnOk				= new Button();
			btnCancel			= new Button();
			SuspendLayout();

			indicatorListEditor.Location	= new Point(8, 8);
			indicatorListEditor.Size		= new Size(600, 420);
			indicatorListEditor.Anchor		= AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			btnOk.Text						= "OK";
			btnOk.Location					= new Point(452, 436);
			btnOk.Anchor					= AnchorStyles.Bottom | AnchorStyles.Right;
			btnOk.Click						+= new EventHandler(OnOk);
			btnCancel.Text					= "Cancel";
			btnCancel.DialogResult			= DialogResult.Cancel;
			btnCancel.Location				= new Point(533, 436);
			btnCancel.Anchor				= AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { indicatorListEditor, btnOk, btnCancel });

			AcceptButton		= btnOk;
			CancelButton		= btnCancel;
			ClientSize			= new Size(616, 468);
			MinimizeBox			= false;
			ShowInTaskbar		= false;
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Indicators";
			ResumeLayout(false);
		}

		internal ChartControl ChartControl
		{
			get { return chartControl; }
			set { chartControl = value; }
		}

		internal IndicatorBase SelectedIndicator
		{
			get { return selectedIndicator; }
			set { selectedIndicator = value; }
		}

		/// <summary>
		/// The non-abstract subclasses of a type in the current assemblies (Cbi.Globals.Assemblies),
		/// but the scripts' base classes (Indicator, Strategy).
		/// </summary>
		internal static Type[] GetTypes(Type baseType)
		{
			ArrayList types = new ArrayList();
			foreach (Type type in Cbi.Globals.Assemblies.GetTypes(baseType))
				if (type.IsSubclassOf(baseType) && type.GetConstructor(Type.EmptyTypes) != null && type.Name != "Indicator" && type.Name != "Strategy")
					types.Add(type);
			return (Type[]) types.ToArray(typeof(Type));
		}

		protected override void OnLoad(EventArgs e)
		{
			currentChartIndicators = this;
			indicatorListEditor.SelectedTypes = GetTypes(typeof(IndicatorBase));

			ArrayList list = new ArrayList();
			int selected = -1;
			foreach (IndicatorBase indicator in chartControl.Indicators)
				if (indicator.Strategy == null)
				{
					if (indicator == selectedIndicator)
						selected = list.Count;
					list.Add(indicator.Clone());
				}
			indicatorListEditor.List = list;
			if (selected >= 0)
				indicatorListEditor.lbxItems.SelectedIndex = selected;
			base.OnLoad(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			currentChartIndicators = null;
			base.OnClosed(e);
		}

		/// <summary>The chart's own indicators are replaced by those of the list.</summary>
		private void OnOk(object sender, EventArgs e)
		{
			foreach (IndicatorBase indicator in chartControl.Indicators)
				if (indicator.Strategy == null)
					chartControl.Remove(indicator);
			foreach (object item in indicatorListEditor.List)
				if (item is IndicatorBase)
					chartControl.Add((IndicatorBase) item);
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}

#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Strategy
{
	/// <summary>
	/// Edits a numeric wizard parameter: a dialog offers what gives a number (a value, an
	/// indicator, price data, a user input or variable).
	/// </summary>
	internal class NumericEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			StrategyWizardItem item = value as StrategyWizardItem;
			StrategyWizardControl control = new StrategyWizardControl();
			Configure(control);
			if (item != null)
			{
				control.InputParameters = item.InputParameters;
				control.ConditionItem = item;
			}

			Form form = new Form();
			Button ok = new Button();
			Button cancel = new Button();
			Panel buttons = new Panel();
			control.Dock		= DockStyle.Fill;
			buttons.Dock		= DockStyle.Bottom;
			buttons.Height		= 36;
			ok.Text				= "OK";
			ok.DialogResult		= DialogResult.OK;
			ok.Location			= new Point(98, 6);
			cancel.Text			= "Cancel";
			cancel.DialogResult	= DialogResult.Cancel;
			cancel.Location		= new Point(178, 6);
			buttons.Controls.Add(ok);
			buttons.Controls.Add(cancel);
			form.Controls.Add(control);
			form.Controls.Add(buttons);
			form.AcceptButton	= ok;
			form.CancelButton	= cancel;
			form.ClientSize		= new Size(260, 480);
			form.ShowInTaskbar	= false;
			form.StartPosition	= FormStartPosition.CenterParent;
			form.Text			= context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : "Value";

			if (form.ShowDialog() == DialogResult.OK && control.ConditionItem != null)
				return control.ConditionItem;
			return value;
		}

		/// <summary>
		/// What the dialog offers.
		/// </summary>
		internal virtual void Configure(StrategyWizardControl control)
		{
			control.PlotOnChartEnabled		= false;
			control.EnabledNumericsOnly		= true;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}

	/// <summary>
	/// Edits a stop/target amount: plain values only (a zero is valid there).
	/// </summary>
	internal class NumericEditorRestricted : NumericEditor
	{
		internal override void Configure(StrategyWizardControl control)
		{
			base.Configure(control);
			control.ValuesOnly = true;
		}
	}

	/// <summary>
	/// Edits the input series of an indicator parameter: data series only.
	/// </summary>
	internal class InputEditor : NumericEditor
	{
		internal override void Configure(StrategyWizardControl control)
		{
			control.PlotOnChartEnabled		= false;
			control.EnabledDataSeriesOnly	= true;
		}
	}
}

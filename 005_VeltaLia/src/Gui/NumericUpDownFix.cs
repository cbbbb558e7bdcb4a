using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	/// <summary>
	/// NumericUpDown that moves one Increment per mouse wheel notch (the framework's control
	/// moves by the system's scroll line count) and can be created in a designer container.
	/// </summary>
	public class NumericUpDownFix : NumericUpDown
	{
		public NumericUpDownFix()
		{
		}

		public NumericUpDownFix(IContainer container) : this()
		{
			if (container != null)
				container.Add(this);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			HandledMouseEventArgs handled = e as HandledMouseEventArgs;
			if (handled != null)
			{
				if (handled.Handled)
					return;
				handled.Handled = true;
			}

			if (e.Delta > 0)
				UpButton();
			else if (e.Delta < 0)
				DownButton();
		}
	}
}

using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace VeltaLia.Gui
{
	/// <summary>
	/// NumericUpDown that moves one Increment per mouse wheel notch (the framework's control
	/// moves by the system's scroll line count), takes what is typed into its value and can be
	/// created in a designer container.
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

		/// <summary>
		/// Mono keeps ChangingText set when the text shown stays the same, and then takes the next
		/// key typed for that change, not for the user's edit, so Value ignored it: cleared here,
		/// as Windows clears it once the text is set.
		/// </summary>
		protected override void UpdateEditText()
		{
			base.UpdateEditText();
			ChangingText = false;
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

/*
 * A small drop-down control that shows the current key code as text and records the next key
 * pressed, with its modifiers, as an int. It then closes the drop-down through the editor service
 * in wfes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VeltaLia.Data
{
	/// <summary>
	/// Drop-down of KeyEditor: takes the next key combination pressed; Delete or Back clears it,
	/// Escape keeps the old one.
	/// </summary>
	internal class HotKeySelectorForm : UserControl
	{
		private int							key;
		private Label						lblKey;
		internal IWindowsFormsEditorService	wfes;

		internal HotKeySelectorForm()
		{
			lblKey				= new Label();
			lblKey.Dock			= DockStyle.Fill;
			lblKey.TextAlign	= ContentAlignment.MiddleCenter;
			Controls.Add(lblKey);
			Size				= new Size(200, 40);
			ShowKey();
		}

		internal int Key
		{
			get { return key; }
			set
			{
				key = value;
				ShowKey();
			}
		}

		protected override bool IsInputKey(Keys keyData)
		{
			return true;
		}

		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Shift, Ctrl or Alt pressed alone is swallowed without closing, so the user can go on
			// to the main key; Ctrl+Shift+F, for example, stores Keys.F with the Control and Shift
			// bits.
			Keys keyCode = keyData & Keys.KeyCode;
			if (keyCode == Keys.ShiftKey || keyCode == Keys.ControlKey || keyCode == Keys.Menu)
				return true;

			if (keyCode == Keys.Delete || keyCode == Keys.Back)
				Key = 0;
			else if (keyCode != Keys.Escape)
				Key = (int) keyData;

			if (wfes != null)
				wfes.CloseDropDown();
			return true;
		}

		private void ShowKey()
		{
			lblKey.Text = key == 0 ? "Press a key..." : KeyConverter.ToString(key);
		}
	}
}

using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using VeltaLia.Data;

namespace VeltaLia.Data
{
	/// <summary>
	/// Provides the appropriate UI for modifying hot keys
	/// </summary>
	internal class KeyEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return System.Drawing.Design.UITypeEditorEditStyle.DropDown;
		}

		/// <summary>
		/// Combinations reserved by the application or by Windows are rejected both when a key is
		/// assigned and when a key press is filtered.
		/// </summary>
		internal static bool IsValidHotKey(Keys key)
		{
			// check for combinations that are not valid and return false
			if (key == Keys.F1 ||
				key == Keys.D0 ||
				key == Keys.LButton || key == Keys.RButton || key == Keys.XButton1 || key == Keys.XButton2 ||
				key == Keys.MButton ||
				key == (Keys.F4 | Keys.Alt) ||
				key == (Keys.Back | Keys.LButton | Keys.Alt) ||
				key == (Keys.LButton | Keys.RButton | Keys.Back | Keys.ShiftKey | Keys.Shift | Keys.Control)||
				key == (Keys.RButton | Keys.MButton | Keys.Back | Keys.Space | Keys.Control | Keys.Alt) ||
				key == (Keys.A | Keys.Control) ||
				key == (Keys.O | Keys.Control) ||
				key == (Keys.Z | Keys.Control))
				return false;
			return true;
		}

		/// <summary>
		/// Allows us to display a combo hot keys in the PropertyGrid that allows the Alt, Shift and Cntrl keys to be set
		/// </summary>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Without an editor service (outside a PropertyGrid) the value is returned unchanged.
			IWindowsFormsEditorService wfes = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			if (wfes != null)
			{
				HotKeySelectorForm hotKeySelectorForm = new HotKeySelectorForm();
				
				if (value is int)
					hotKeySelectorForm.Key = (int)value;
				hotKeySelectorForm.wfes = wfes;
				
				// the try/catch is necessary because if the dropdown alogrithm on the form is not fast enough, the form will still get closed
				try
				{
					wfes.DropDownControl(hotKeySelectorForm);
				}
				catch{}

				// return the correct value
				if (hotKeySelectorForm.Key == 0)
					value = 0;
				else if (ToolStripManager.IsValidShortcut((Keys)hotKeySelectorForm.Key) && IsValidHotKey((Keys)(hotKeySelectorForm.Key)))
				{
					if (!KeyConverter.IsKeyInUse(context, hotKeySelectorForm.Key))
						value = hotKeySelectorForm.Key;
				}
				else
					MessageBox.Show("'" + KeyConverter.ToString(hotKeySelectorForm.Key) + "' is not a valid shortcut",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
			return value;
		}
	}
}

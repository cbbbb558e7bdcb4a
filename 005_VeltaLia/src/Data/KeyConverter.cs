using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;
using System.Reflection;

using VeltaLia.Data;

namespace VeltaLia.Data
{
	/// <summary>
	/// Custom conversion between hot key integer values and strings that can be displayed in the PropertyGrid as well as saved in the Settings file.  Also handles duplication checking and display format of numbers 0-9.
	/// </summary>
	/// <remarks>
	/// There is no great object already in .NET that allows saving of keys, showing them in modifier+keyname format, checking for errors, and appending other modifiers to them so it is 
	/// easier to handle this through int values in our own method.
	/// </remarks>
	internal class KeyConverter : TypeConverter
	{
		#region Global Variables
		/// <summary>
		/// Re-entrancy guard. A nested ConvertFrom during a conversion returns 0 at once. Every
		/// exit path below must clear the flag, or all later conversions would return 0.
		/// </summary>
		private bool converting;
		#endregion

		#region Methods
		/// <summary>
		/// Determines if the object can be converted from another data type.
		/// </summary>
		/// <returns>
		/// Returns true if it is a string.
		/// </returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Determines if the object can convert to a given data type.
		/// </summary>
		/// <returns>
		/// Returns true if it is an Int32.
		/// </returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destType)
		{
			if (destType == typeof(int))
				return true;
			return base.CanConvertTo(context, destType);
		}

		/// <summary>
		/// Converts a value from the PropertyGrid representation into an integer value representing the key.
		/// </summary>
		/// <remarks>
		/// Example argument value: Shift+Alt+D4
		/// </remarks>
		/// <returns>
		/// The converted value.  Returns the previous value if the new value is invalid.
		/// </returns>
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (converting)
				return 0;
			converting = true;
			if (value is string)
			{
				// An empty or all-blank string clears the hot key (0).
				if (((string)value).Trim().Length == 0)
				{
					converting = false;
					return 0;
				}

				int hasShift = 0;
				int hasCtrl = 0;
				int key = -1;
				int hasAlt = 0;

				// Parses text such as "Shift+Alt+D4". Spaces are removed first, so "Shift + Alt +
				// 4" parses the same way.
				string s = ((string)value).Replace(" ", string.Empty);
				string[] keys = s.Split(new char[] { '+' });
				foreach (string k in keys)
				{
					int converted = -1;

					try
					{
						// A single digit is read as its D key, so "4" becomes Keys.D4 and matches
						// what ConvertTo displays. Matching ignores case.
						converted = (int)Enum.Parse(typeof(Keys), (k.Length == 1 && char.IsDigit(k[0]) ? "D" + k : k), true);
					}
					catch
					{
						// "Ctrl" is not a Keys name (the enum uses Control), so it is mapped by
						// hand. Any other unknown token aborts and returns the original value.
						if (k.ToLower() == "ctrl")
							converted = (int)Keys.Control; 
						else
						{
							MessageBox.Show("'" + k + "' is not a valid hot key combination.",
								"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
							converting = false;
							return value;
						}					
					}

					// once we have set them we can't set them again
					if (converted == (int)Keys.Shift)
						hasShift = (int)Keys.Shift;
					else if (converted == (int)Keys.Control)
						hasCtrl = (int)Keys.Control;
					else if (converted == (int)Keys.Alt)
						hasAlt = (int)Keys.Alt;
					else
						key = converted;

				}
				// A string made only of modifiers, such as "Ctrl+Shift", has no key and is
				// rejected. If several non-modifier tokens are given, the last one wins.
				if (key < 0)
				{
					MessageBox.Show("No valid key selected", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					converting = false;
					return value;
				}

				// Checked before ToolStripManager, so reserved combinations get the plain error
				// message rather than the Shift hint.
				if (!KeyEditor.IsValidHotKey((Keys)(hasAlt | hasShift | hasCtrl | key)))
				{
					MessageBox.Show("'" + ToString(hasAlt | hasShift | hasCtrl | key) + "' is not a valid shortcut.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					converting = false;
					return value;
				}

				if (!ToolStripManager.IsValidShortcut((Keys)(hasAlt | hasShift | hasCtrl | key)))
				{
					MessageBox.Show("'" + ToString(hasAlt | hasShift | hasCtrl | key) + "' is not a valid shortcut. Ensure that you do not use letters or numbers in combination solely with the 'Shift' modifier.",
						"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					converting = false;
					return value;
				}

				// if the key is already in use, prompt the user for reassignment
				if (IsKeyInUse(context, hasAlt | hasShift | hasCtrl | key))
				{
					converting = false;
					return value;
				}
				// otherwise return the new value
				converting = false;
				return hasAlt | hasShift | hasCtrl | key;
			}
			converting = false;
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Converts the specified value object from Int32 to another data type, such as string.
		/// </summary>
		/// <returns>
		/// Returns the converted string representing the key hot key assigned to this command.
		/// </returns>
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destType)
		{
			if (destType == typeof(string))
			{
				// The display form strips the D from digit keys, for example "Ctrl+D5" becomes
				// "Ctrl+5". ConvertFrom turns a lone digit back into its D key.
				string s = ToString((int)value);

				// 0-9 represents two Keys (0 and D0), but Key.ToString only gives you the D0.  So, in this case we want to strip off the extra D so that you see 0 in the property grid.
				if (s.Length >= 2 && s[s.Length - 2] == 'D' && char.IsDigit(s[s.Length - 1]))
					return s.Substring(0, s.Length - 2) + s[s.Length - 1];

				return s;
			}
			return base.ConvertTo(context, culture, value, destType);
		}

		/// <summary>
		/// Gets a collection of hot keys associations defined the provided hot keys class.
		/// </summary>
		/// <remarks>
		/// This method is used to get hot key information in the HotKeyManager.
		/// </remarks>
		/// <returns>
		/// Returns a collection of strings in key=value format where key is the hot key name as displayed in the PropertyGrid and value is the value of the hot key
		/// </returns>
		public static ArrayList GetHotKeys(object hotKeys)
		{
			ArrayList al = new ArrayList();

			// Any public readable and writable int property counts as a hot key. The name comes
			// from the Gui.Design DisplayNameAttribute when present, otherwise the property name.
			foreach (PropertyInfo pi in hotKeys.GetType().GetProperties())
				// all hot keys are properties that have a getter/setter and whose value is an int
				if (pi.CanRead && pi.CanWrite && pi.PropertyType == typeof(int))
				{
					Attribute nameAttribute = Attribute.GetCustomAttribute(pi, typeof(VeltaLia.Gui.Design.DisplayNameAttribute), false);
					string name = pi.Name;
					if (nameAttribute != null)
						name = ((VeltaLia.Gui.Design.DisplayNameAttribute)nameAttribute).Name.Trim();
					// A property whose getter throws is skipped rather than failing the whole
					// list.
					try	{ al.Add(name + "=" + ToString((int)(pi.GetValue(hotKeys, null)))); }
					catch { } 
				}
			return al;
		}

		/// <summary>
		/// Determines if there are any duplicate conflicting hot key definitions within the same category or global conflict.
		/// </summary>
		/// <returns>
		/// True if the key is already in use.
		/// </returns>
		internal static bool IsKeyInUse(ITypeDescriptorContext context, int key)
		{
			// check all hot key categories
			foreach (var component in new object[]
				{ HotKeyManager.currentHotKeyManager.chartHotKeysLocal,
				HotKeyManager.currentHotKeyManager.globalHotKeysLocal,
				HotKeyManager.currentHotKeyManager.gridHotKeysLocal,
				HotKeyManager.currentHotKeyManager.marketAnalyzerHotKeysLocal,
				HotKeyManager.currentHotKeyManager.ninjaScriptHotKeysLocal,
				HotKeyManager.currentHotKeyManager.ninjaScriptEditorHotKeysLocal,
				HotKeyManager.currentHotKeyManager.orderEntryHotKeysLocal,
				HotKeyManager.currentHotKeyManager.superDomHotKeysLocal
				})
			{
				// if the object being edited is a Form's HotKeys, we only need to check against itself and the categories that are not Form specific; otherwise we check against all
				if (context.Instance != HotKeyManager.currentHotKeyManager.chartHotKeysLocal && context.Instance != HotKeyManager.currentHotKeyManager.gridHotKeysLocal &&
					context.Instance != HotKeyManager.currentHotKeyManager.marketAnalyzerHotKeysLocal && context.Instance != HotKeyManager.currentHotKeyManager.ninjaScriptHotKeysLocal &&
					context.Instance != HotKeyManager.currentHotKeyManager.ninjaScriptEditorHotKeysLocal &&
					context.Instance != HotKeyManager.currentHotKeyManager.superDomHotKeysLocal ||
					(component != HotKeyManager.currentHotKeyManager.chartHotKeysLocal && component != HotKeyManager.currentHotKeyManager.gridHotKeysLocal &&
					component != HotKeyManager.currentHotKeyManager.marketAnalyzerHotKeysLocal && component != HotKeyManager.currentHotKeyManager.ninjaScriptHotKeysLocal &&
					component != HotKeyManager.currentHotKeyManager.ninjaScriptEditorHotKeysLocal &&
					component != HotKeyManager.currentHotKeyManager.superDomHotKeysLocal ||
					component == context.Instance))
				{
					foreach (PropertyInfo pi in component.GetType().GetProperties())
                    {
						// The property being edited is skipped so that a key never clashes with
						// itself. Note that this looks up
						// System.ComponentModel.DisplayNameAttribute, not the Gui.Design one used
						// by GetHotKeys.
						if (pi.PropertyType == typeof(int) && (context.Instance != component || pi.Name != context.PropertyDescriptor.Name))
						{
							int actualvalue = (int)pi.GetValue(component, null);
							if (actualvalue == key)
							{
								string name = pi.Name;
								Attribute nameAttribute = Attribute.GetCustomAttribute(pi, typeof(System.ComponentModel.DisplayNameAttribute), false);
								if (nameAttribute != null)
									name = ((System.ComponentModel.DisplayNameAttribute)nameAttribute).DisplayName;

								if (MessageBox.Show("'" + ToString(actualvalue) + "' is already being used for '" + name + "'. Would you like reassign this hot key?",
									"Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button2) == DialogResult.No)
									return true;

								pi.SetValue(component, 0, null);
								// Re-assigning the same SelectedObject makes the grid show the
								// cleared value.
								HotKeyManager.currentHotKeyManager.grdProperties.SelectedObject = HotKeyManager.currentHotKeyManager.grdProperties.SelectedObject;
							}
						}
                    }
                }
            }
			
			// we need to go through all custom order hot keys in the order entry hot keys class as well
			for (int i = 0; i < HotKeyManager.currentHotKeyManager.orderEntryHotKeysLocal.CustomOrders.Length; i++)
				if (!(context.PropertyDescriptor is CustomOrdersPropertyDescriptor) || i != ((CustomOrdersPropertyDescriptor)context.PropertyDescriptor).Index)
					foreach (PropertyInfo pi in HotKeyManager.currentHotKeyManager.orderEntryHotKeysLocal.CustomOrders[i].GetType().GetProperties())
						if (pi.Name == "HotKey")
						{
							int actualvalue = (int)pi.GetValue(HotKeyManager.currentHotKeyManager.orderEntryHotKeysLocal.CustomOrders[i], null);
							if (actualvalue == key)
							{
								if (MessageBox.Show("'" + ToString(actualvalue) + "' is already being used for '" + HotKeyManager.currentHotKeyManager.orderEntryHotKeysLocal.CustomOrders[i].DisplayName + "'. Would you like reassign this hot key?",
									"Error", MessageBoxButtons.YesNo, MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button2) == DialogResult.No)
									return true;

								pi.SetValue(HotKeyManager.currentHotKeyManager.orderEntryHotKeysLocal.CustomOrders[i], 0, null);
								HotKeyManager.currentHotKeyManager.grdProperties.SelectedObject = HotKeyManager.currentHotKeyManager.grdProperties.SelectedObject;
							}
						}
			return false;
		}

		/// <summary>
		/// A string representation of the key value and all modifiers.  This is the format that is saved and loaded from file as well.
		/// </summary>
		/// <remarks>
		/// Format: "MODIFIER+MODIFIER+KEYVALUE".  Available modifiers are Shift, Ctrl, Alt and any combination of the three may be used.  Example: "Shift+Alt+D4".
		/// </remarks>
		internal static string ToString(int keys)
		{
			// 0 means no hot key and shows as empty. ConvertFrom maps empty text back to 0.
			if (keys == 0)
				return string.Empty;

			// Modifiers are always written in the order Ctrl, Shift, Alt, whatever order was
			// typed. Example: "Alt+Shift+D4" is stored as "Shift+Alt+D4".
			string modifiers = string.Empty;

			if ((keys & (int)Keys.Control) != 0)
				modifiers += (modifiers.Length > 0 ? "+" : string.Empty) + "Ctrl";

			if ((keys & (int)Keys.Shift) != 0)
				modifiers += (modifiers.Length > 0 ? "+" : string.Empty) + "Shift";

			if ((keys & (int)Keys.Alt) != 0)
				modifiers += (modifiers.Length > 0 ? "+" : string.Empty) + "Alt";

			// Masks out the modifier bits so that only the key code is turned into its enum name.
			string keyValue = ((Keys)(unchecked(keys & ~((int)Keys.Shift | (int)Keys.Control | (int)Keys.Alt)))).ToString();

			// 0-9 represents two Keys (0 and D0), but Key.ToString only gives you the D0.  So, in this case we want to strip off the extra D so that you see 0 in the property grid.
			if (keyValue.Length >= 2 && keyValue[keyValue.Length - 2] == 'D' && char.IsDigit(keyValue[keyValue.Length - 1]))
				keyValue = keyValue.Substring(0, keyValue.Length - 2) + keyValue[keyValue.Length - 1];

			return modifiers + (modifiers.Length > 0 ? "+" : string.Empty) + keyValue;
		}
		#endregion
	}
}

#region Using declarations
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Windows.Forms;
#endregion

namespace VeltaLia.Gui.Design
{
	/// <summary>
	/// Picks a sound file for a property with the file dialog, starting in the sounds folder; a
	/// file from that folder is kept as its bare name, which Globals.PlaySound looks up there.
	/// </summary>
	public class SoundLocationEditor : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			string folder = Cbi.Core.InstallDir + "\\sounds";
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Filter			= "Sound files (*.wav)|*.wav|All files (*.*)|*.*";
				dialog.InitialDirectory	= folder;
				dialog.FileName			= value as string ?? string.Empty;
				if (dialog.ShowDialog() != DialogResult.OK)
					return value;

				string file = dialog.FileName;
				if (string.Compare(Path.GetDirectoryName(file), Path.GetFullPath(folder), StringComparison.OrdinalIgnoreCase) == 0)
					file = Path.GetFileName(file);
				return file;
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}

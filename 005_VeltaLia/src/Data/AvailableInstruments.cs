using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VeltaLia.Cbi;

namespace VeltaLia.Data
{
	/// <summary>
	/// Replay Control Center: lists the days of recorded market replay data (data folder) and the
	/// instruments recorded on each, level 1 (.ntm) and level 2 (.nt2).
	/// </summary>
	internal class AvailableInstruments : Form
	{
		internal AvailableInstruments()
		{
			ListView list		= new ListView();
			list.Dock			= DockStyle.Fill;
			list.View			= View.Details;
			list.FullRowSelect	= true;
			list.Columns.Add("Date", 100);
			list.Columns.Add("Instrument", 160);
			list.Columns.Add("Level 1", 60);
			list.Columns.Add("Level 2", 60);

			string dataDir = Core.DbDir + "data";
			if (Directory.Exists(dataDir))
				foreach (string dayDir in Directory.GetDirectories(dataDir))
					foreach (string file in Directory.GetFiles(dayDir, "*.ntm"))
					{
						string name = Path.GetFileNameWithoutExtension(file);
						ListViewItem item = new ListViewItem(new DirectoryInfo(dayDir).Name);
						item.SubItems.Add(name);
						item.SubItems.Add("x");
						item.SubItems.Add(File.Exists(Path.Combine(dayDir, name + ".nt2")) ? "x" : string.Empty);
						list.Items.Add(item);
					}

			ClientSize			= new Size(400, 300);
			Controls.Add(list);
			StartPosition		= FormStartPosition.CenterParent;
			Text				= "Available Data";
		}
	}
}

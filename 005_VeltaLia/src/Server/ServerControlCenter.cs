using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using VeltaLia.Cbi;
using Globals = VeltaLia.Cbi.Globals;
using License = VeltaLia.Cbi.License;

namespace VeltaLia.Server
{
	/// <summary>
	/// Window of the data server: its clients (slots) and the licences it serves. The licences
	/// come from the licence server (the same servers and certificate check as License.Verify);
	/// without them the data server does not start, so the licence check stays in force.
	/// </summary>
	public class ServerControlCenter : Form
	{
		private ListView			lvwSlots;
		private Timer				timer;
		internal object				syncLicenses		= new object();

		public ServerControlCenter()
		{
			lvwSlots				= new ListView();
			lvwSlots.Dock			= DockStyle.Fill;
			lvwSlots.View			= View.Details;
			lvwSlots.FullRowSelect	= true;
			foreach (string column in new string[] { "Client", "Licence", "Connected", "Bar requests", "Bar files", "Bytes sent" })
				lvwSlots.Columns.Add(column, 110);

			timer					= new Timer();
			timer.Interval			= 5000;
			timer.Tick				+= new EventHandler(OnTimer);
			timer.Start();

			ClientSize				= new Size(680, 300);
			Controls.Add(lvwSlots);
			Name					= "ServerControlCenter";
			Text					= "Data Server";
			FormClosed				+= delegate { timer.Stop(); };
		}

		private void OnTimer(object sender, EventArgs e)
		{
			DataServer server = Globals.DataServer;
			if (server == null)
				return;

			lvwSlots.BeginUpdate();
			lvwSlots.Items.Clear();
			lock (server.Slots)
				foreach (Slot slot in server.Slots)
				{
					ListViewItem item = new ListViewItem(slot.RemoteIP);
					item.SubItems.Add(slot.License);
					item.SubItems.Add(slot.Connected.ToString(Globals.CurrentCulture));
					item.SubItems.Add(slot.BarRequests.ToString(Globals.CurrentCulture));
					item.SubItems.Add(slot.BarFiles.ToString(Globals.CurrentCulture));
					item.SubItems.Add(slot.TotalBytesSent.ToString(Globals.CurrentCulture));
					lvwSlots.Items.Add(item);
				}
			lvwSlots.EndUpdate();
		}

		/// <summary>
		/// Replaces the data server's licences by the list the licence server gives for this
		/// server's licence ("licenses/&lt;id&gt;.xml": License elements); throws when no licence
		/// server answers.
		/// </summary>
		internal void UpdateLicenses(object state)
		{
			foreach (string host in new string[] { Globals.PrimaryLicenseServer, Globals.SecondaryLicenseServer })
				try
				{
					HttpWebRequest request = (HttpWebRequest) WebRequest.Create("https://" + host + "/licenses/" + Uri.EscapeDataString(License.Id) + ".xml");
					request.Timeout = 10000;
					XmlDocument document = new XmlDocument();
					using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
					{
						if (response.StatusCode != HttpStatusCode.OK || !License.VerifyCertificate(request.ServicePoint.Certificate))
							continue;
						using (Stream stream = response.GetResponseStream())
							document.Load(stream);
					}

					Hashtable licenses = new Hashtable();
					foreach (XmlNode node in document.GetElementsByTagName("License"))
						if (node.InnerText.Length > 0)
							licenses[node.InnerText] = node.InnerText;

					lock (syncLicenses)
						Globals.DataServer.licenses = licenses;
					return;
				}
				catch (Exception ex)
				{
					Trace.WriteLine("Server.ServerControlCenter.UpdateLicenses: licence server '" + host + "' refused: " + ex.Message);
				}

			throw new Exception("No licence server answered");
		}
	}
}

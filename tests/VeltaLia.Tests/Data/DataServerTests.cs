using System.IO;
using VeltaLia.Cbi;
using VeltaLia.Server;
using Xunit;

namespace VeltaLia.Tests.Data
{
	public class DataServerTests
	{
		/// <summary>
		/// Without a data server licence (the licence server refuses) the data server started as
		/// the program starts it takes no licences and does not listen: the remote client finds
		/// no server on this machine.
		/// </summary>
		[Fact]
		public void DataServerRefusesWithoutLicence()
		{
			TestEnvironment.Start();
			Assert.False(License.IsServer);
			// the user's tmp folder, as the program's start makes it
			Directory.CreateDirectory(TestEnvironment.UserDataDir + "tmp");
			string alert = null;
			LogEventHandler handler = (sender, e) => { if (e.Message == "Unable to download licenses") alert = e.Message; };
			LogEventArgs.Log += handler;
			TestEnvironment.OnUiThread(delegate { global::VeltaLia.Gui.Globals.ServerControlCenter = new ServerControlCenter(); });
			Globals.DataServer = new DataServer();
			Globals.DataServer.Connect();
			try
			{
				Assert.True(TestEnvironment.WaitFor(() => alert != null, 120000));
				Client client = new Client(Provider.Unknown);
				client.Connect();
				Assert.True(TestEnvironment.WaitFor(() => client.HadError, 30000));
				Assert.Equal(0, Globals.DataServer.TotalSlotsUsed);
			}
			finally
			{
				Globals.DataServer.Close();
				Globals.DataServer = null;
				LogEventArgs.Log -= handler;
			}
		}
	}
}

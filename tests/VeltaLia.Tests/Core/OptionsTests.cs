using System.IO;
using VeltaLia.Cbi;
using Xunit;

namespace VeltaLia.Tests.Core
{
	public class OptionsTests
	{
		/// <summary>
		/// The configured connections are saved to Config.xml, as the connection wizard saves them,
		/// and read back after a restart: the password comes back, and is not in the file as text.
		/// </summary>
		[Fact]
		public void ConnectOptionsSavedAndReadBackWithPassword()
		{
			TestEnvironment.Start();
			SimulatorOptions options = new SimulatorOptions();
			options.Name			= "My Sim";
			options.User			= "trader";
			options.Password		= "s3cret!";
			options.ConnectOnStartup = true;
			ConnectOptionsCollection collection = new ConnectOptionsCollection();
			collection.Add(options);
			new ConfigSerializer(new string[] { "Options", "ConnectOptions" }, collection).Serialize();

			global::VeltaLia.Cbi.Core.ConfigFile	= null;
			Globals.ConnectOptions					= null;
			Assert.DoesNotContain("s3cret!", File.ReadAllText(TestEnvironment.UserDataDir + "Config.xml"));
			Assert.Equal(1, Globals.ConnectOptions.Count);
			ConnectOptions read = Globals.ConnectOptions[0];
			Assert.IsType<SimulatorOptions>(read);
			Assert.Equal("My Sim", read.Name);
			Assert.Equal("trader", read.User);
			Assert.Equal("s3cret!", read.Password);
			Assert.True(read.ConnectOnStartup);
		}
	}
}

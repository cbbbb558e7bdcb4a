using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using MySql.Data.MySqlClient;
using VeltaLia.Cbi;
using Xunit;

namespace VeltaLia.Tests.Start
{
	/// <summary>
	/// The program's exit, which ends the process: VeltaLia.Core.exe run under mono as a process
	/// of its own (its own user folder, database and Xvfb display), its simulated feed connected
	/// at start (Connect on startup) and its SMTP order server on, then closed as a window manager
	/// closes the Control Center.
	/// </summary>
	public class ExitTests
	{
		/// <summary>
		/// Untitled1 with a SuperDOM, a Basic Entry, a chart of ES 09-27 and a Market Analyzer with
		/// two instruments and an indicator column, restored at start.
		/// </summary>
		private const string Workspace = @"<VeltaLia><Forms>
<SuperDom-1><AskPriceForeColor>DarkGreen</AskPriceForeColor><Advanced>False</Advanced><AtmStrategySelectionMode>SelectActiveAtmStrategyOnOrderSubmission</AtmStrategySelectionMode>
<AutoCenter>True</AutoCenter><BidPriceForeColor>Blue</BidPriceForeColor><BuyColumnBackColor>Gainsboro</BuyColumnBackColor><CaptionDisplay>Account</CaptionDisplay>
<DisplayLastWithPrice>True</DisplayLastWithPrice><Juice>False</Juice><EntryPriceBackColor>BurlyWood</EntryPriceBackColor><Font>DejaVu Sans, 8pt</Font><ForeColor>Black</ForeColor>
<HighLightColor>PaleGoldenrod</HighLightColor><LastPriceBackColor>Yellow</LastPriceBackColor><LimitOrderBackColor>Cyan</LimitOrderBackColor><ParameterType>Percent</ParameterType>
<PerformanceUnit>Points</PerformanceUnit><PriceColumnBackColor>White</PriceColumnBackColor><PriceLadderRows>23</PriceLadderRows><ProfitTargetBackColor>Lime</ProfitTargetBackColor>
<RelocateCenterButton>False</RelocateCenterButton><ScaleQuantity>0</ScaleQuantity><SellColumnBackColor>Gainsboro</SellColumnBackColor><ShowDepth>False</ShowDepth>
<ShowDepthTotal>False</ShowDepthTotal><ShowQuickButtons>False</ShowQuickButtons><SimulatedOrderVolumeTrigger>0</SimulatedOrderVolumeTrigger><SimulationBackColor>SlateGray</SimulationBackColor>
<SingleClick>False</SingleClick><StopLimitOrderBackColor>Violet</StopLimitOrderBackColor><StopLossBackColor>Red</StopLossBackColor><StopMarketDefault>False</StopMarketDefault>
<StopMarketOrderBackColor>Pink</StopMarketOrderBackColor><UseStopMarket>True</UseStopMarket><Instrument>ES 09-27</Instrument>
<Assembly>VeltaLia.Core</Assembly><Class>VeltaLia.Gui.SuperDom.SuperDom</Class></SuperDom-1>
<BasicEntry-1><Instrument>NQ 09-27</Instrument><AlwaysOnTop>False</AlwaysOnTop><LinkColor>Control</LinkColor><Assembly>VeltaLia.Core</Assembly><Class>VeltaLia.Gui.BasicEntry.BasicEntry</Class></BasicEntry-1>
<ChartForm-1><Bars><Bars0><Bars><Instrument>ES 09-27</Instrument><IsPrimarySeries>true</IsPrimarySeries></Bars></Bars0></Bars><Assembly>VeltaLia.Core</Assembly><Class>VeltaLia.Gui.Chart.ChartForm</Class></ChartForm-1>
<MarketAnalyzer-1><AlertsEnabled>True</AlertsEnabled><AlwaysOnTop>False</AlwaysOnTop><AutoSortEnabled>False</AutoSortEnabled><AutoSortSeconds>30</AutoSortSeconds>
<BackColor>White</BackColor><BarsBack>50</BarsBack><Font>DejaVu Sans, 8.25pt</Font><ForeColor>Black</ForeColor><GridLineColor>Silver</GridLineColor><RowFilterEnabled>False</RowFilterEnabled>
<TotalRowBackColor>WhiteSmoke</TotalRowBackColor><TotalRowEnabled>False</TotalRowEnabled><Labels /><Instruments><Row><Column>ES 09-27</Column></Row><Row><Column>NQ 09-27</Column></Row></Instruments>
<Columns><Column0><ClassName>VeltaLia.MarketAnalyzer.Instrument</ClassName><Width>100</Width><Column><Name>Instrument</Name></Column></Column0>
<Column1><ClassName>VeltaLia.MarketAnalyzer.IndicatorColumn</ClassName><Width>100</Width><Column><CalculateOnBarClose>false</CalculateOnBarClose></Column>
<IndicatorClassName>VeltaLia.Indicator.T57Mid</IndicatorClassName><IndicatorColumnName>T57Mid</IndicatorColumnName><Indicator /></Column1></Columns>
<Assembly>VeltaLia.Core</Assembly><Class>VeltaLia.MarketAnalyzer.MarketAnalyzer</Class></MarketAnalyzer-1>
</Forms></VeltaLia>";

		/// <summary>
		/// The Control Center closed with the windows of the workspace open, after the chart's Data
		/// Series dialog was cancelled past its "'' is not a valid instrument." message: the workspace is
		/// saved with them, the feed disconnected, and the process ends within seconds without an
		/// exception (windows left undisposed were finalized at shutdown: their Dispose waited 40 s on
		/// the ended message loop, or logged to the closed trace file; the SMTP server left running
		/// waited 10 s; the dialog and its message box, left undisposed, were finalized at shutdown,
		/// where one laid the dialog out again with its fonts freed).
		/// </summary>
		[Fact]
		public void ClosingTheControlCenterSavesTheWorkspaceAndDisconnects()
		{
			TestEnvironment.Start();
			string home = Environment.GetEnvironmentVariable("HOME") + "/exit";
			string userDataDir = home + "/VeltaLia 7/";
			if (Directory.Exists(home))
				Directory.Delete(home, true);
			Directory.CreateDirectory(userDataDir + "db");
			using (Stream resource = typeof(global::VeltaLia.Cbi.Core).Assembly.GetManifestResourceStream("VeltaLia.Db.Instruments.txt"))
			using (FileStream file = File.Create(userDataDir + "db/Instruments.txt"))
				resource.CopyTo(file);

			// Config.xml as the tests' own, with the simulated feed connecting at start
			string dbName = TestEnvironment.DbName + "_exit";
			using (MySqlConnection connection = new MySqlConnection("Server=127.0.0.1;Port=3306;Uid=veltalia;Pwd=veltalia"))
			{
				connection.Open();
				new MySqlCommand("DROP DATABASE IF EXISTS " + dbName + "; CREATE DATABASE " + dbName, connection).ExecuteNonQuery();
			}
			XmlDocument config = new XmlDocument();
			new Serializer(config, new string[] { "Db", "Provider" }, "MySql").Serialize();
			new Serializer(config, new string[] { "Db", "ConnectionString" }, TestEnvironment.DbConnectionString.Replace(TestEnvironment.DbName, dbName)).Serialize();
			new Serializer(config, new string[] { "Message", "Id" }, "47C765E4-5D02-4bf0-BC9B-7BDD5DC49228").Serialize();
			SimulatorOptions simulator = new SimulatorOptions();
			simulator.Name				= "Simulated Data Feed";
			simulator.ConnectOnStartup	= true;
			ConnectOptionsCollection connectOptions = new ConnectOptionsCollection();
			connectOptions.Add(simulator);
			new Serializer(config, new string[] { "Options", "ConnectOptions" }, connectOptions).Serialize();
			new Serializer(config, new string[] { "Options", "SmtpServerEnabled" }, true).Serialize();
			new Serializer(config, new string[] { "Servers", "SmtpPort" }, VeltaLia.Tests.Adapters.StandIn.FreePort().ToString()).Serialize();
			config.Save(userDataDir + "Config.xml");
			Directory.CreateDirectory(userDataDir + "workspaces");
			File.WriteAllText(userDataDir + "workspaces/Untitled1.xml", Workspace);
			// the scripts the program ships (the analyzer's columns among them), as a fresh folder
			// gets them, and an indicator for the analyzer's column
			string shipped = Path.GetDirectoryName(typeof(global::VeltaLia.Cbi.Core).Assembly.Location) + "/Custom/";
			foreach (string file in Directory.GetFiles(shipped, "*.cs", SearchOption.AllDirectories))
			{
				Directory.CreateDirectory(Path.GetDirectoryName(userDataDir + "bin/Custom/" + file.Substring(shipped.Length)));
				File.Copy(file, userDataDir + "bin/Custom/" + file.Substring(shipped.Length));
			}
			File.WriteAllText(userDataDir + "bin/Custom/Indicator/T57Mid.cs", "namespace VeltaLia.Indicator { public class T57Mid : Indicator {"
				+ " protected override void Initialize() { Add(new VeltaLia.Gui.Chart.Plot(System.Drawing.Color.Orange, \"Mid\")); }"
				+ " protected override void OnBarUpdate() { Values[0].Set((High[0] + Low[0]) / 2); } } }");

			RunAndClose(home, () => Trace(userDataDir).Contains("(Simulated Data Feed) Cbi.ConnectionStatusEventArgs.Process: Connected"), delegate(X11 x11, IntPtr controlCenter)
			{
				// the chart's toolbar button Data Series (once its bars are there), Add with no
				// instrument (the message), then Cancel
				IntPtr chart = x11.Find("Chart"), dialog = IntPtr.Zero, message = IntPtr.Zero;
				Assert.True(Until(() => { x11.Click(chart, 367, 11); return Until(() => (dialog = x11.Find("Data Series")) != IntPtr.Zero, 2000); }, 30000), "no Data Series dialog");
				Thread.Sleep(1000);
				x11.Click(dialog, 253, 18);
				Assert.True(Until(() => (message = x11.Find("Data Series")) != dialog && message != IntPtr.Zero, 20000), "no message");
				x11.PressEnter(message);
				Assert.True(Until(() => x11.Find("Data Series") == dialog, 20000), "the message stays");
				x11.Close(dialog);
				Assert.True(Until(() => x11.Find("Data Series") == IntPtr.Zero, 20000), "the dialog stays");
			});
			string trace = Trace(userDataDir);
			int connected = trace.IndexOf("(Simulated Data Feed) Cbi.ConnectionStatusEventArgs.Process: Connected");
			Assert.True(connected >= 0, trace);
			Assert.True(trace.IndexOf("(Simulated Data Feed) Cbi.Connection.Disconnect", connected) > connected, trace);
			Assert.True(trace.IndexOf("(Simulated Data Feed) Cbi.ConnectionStatusEventArgs.Process: Disconnected Disconnected", connected) > connected, trace);
			// the analyzer's columns are disposed with it on the UI thread, not by its finalizer at
			// shutdown, where they fail
			Assert.DoesNotContain("Failed to call 'Dispose'", trace);
			string saved = File.ReadAllText(userDataDir + "workspaces/Untitled1.xml");
			Assert.Contains("<SingletonForms>", saved);
			foreach (string window in new string[] { "<Instrument>ES 09-27", "<Instrument>NQ 09-27", "ChartForm", "<Column>ES 09-27", "T57Mid" })
				Assert.Contains(window, saved);
			XmlDocument workspaces = new XmlDocument();
			workspaces.Load(userDataDir + "workspaces/_Workspaces.xml");
			Assert.Equal("Untitled1.xml", workspaces[global::VeltaLia.Cbi.Core.ProductName]["ActiveWorkspace"].InnerText);
		}

		/// <summary>
		/// A fresh user folder gets the program's own Config.xml (its database is the one the
		/// start names), which holds the External Data Feed and Market Replay beside the simulated feed.
		/// </summary>
		[Fact]
		public void FreshConfigHoldsExternalDataFeedAndMarketReplay()
		{
			TestEnvironment.Start();
			string home = Environment.GetEnvironmentVariable("HOME") + "/fresh";
			if (Directory.Exists(home))
				Directory.Delete(home, true);
			RunAndClose(home, () => true, null);
			XmlDocument config = new XmlDocument();
			config.Load(home + "/VeltaLia 7/Config.xml");
			ConnectOptionsCollection options = (ConnectOptionsCollection) new Deserializer(config, new string[] { "Options", "ConnectOptions" }, typeof(ConnectOptionsCollection)).Deserialize();
			Assert.IsType<SimulatorOptions>(options.FindByName("Simulated Data Feed"));
			Assert.IsType<ExternalOptions>(options.FindByName("External Data Feed"));
			Assert.IsType<ReplayOptions>(options.FindByName("Market Replay"));
		}

		/// <summary>
		/// Runs VeltaLia.Core.exe with its HOME on an Xvfb display of its own; once the Control
		/// Center and Getting Started show and started holds, does what before does (if any), closes
		/// the Control Center as a window manager does, answers Save Workspace Yes, and checks that
		/// the process ends, and that no form was left to the finalizer owned: Mono's trace of
		/// Form.RemoveOwnedForm shows every form detached from its owner on the UI thread (where
		/// the Control Center closes), none by the finalizer, whose layout of the owner at shutdown
		/// meets freed fonts (a fatal GDI+ ArgumentException, or not, as the finalizers run).
		/// </summary>
		private static void RunAndClose(string home, Func<bool> started, Action<X11, IntPtr> before)
		{
			Process xvfb = null, program = null;
			string output = string.Empty;
			try
			{
				// Xvfb picks a free display and writes its number
				ProcessStartInfo xvfbInfo = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1280x1024x24");
				xvfbInfo.UseShellExecute			= false;
				xvfbInfo.RedirectStandardOutput	= true;
				xvfb = Process.Start(xvfbInfo);
				string display = ":" + xvfb.StandardOutput.ReadLine().Trim();

				ProcessStartInfo info = new ProcessStartInfo("mono", "--trace=M:System.Windows.Forms.Form:RemoveOwnedForm,M:VeltaLia.Gui.ControlCenterForm:OnFormClosing \""
					+ typeof(global::VeltaLia.Cbi.Core).Assembly.Location + "\"");
				info.UseShellExecute					= false;
				info.RedirectStandardOutput				= true;
				info.RedirectStandardError				= true;
				info.EnvironmentVariables["HOME"]		= home;
				info.EnvironmentVariables["DISPLAY"]	= display;
				info.EnvironmentVariables["MONO_IOMAP"]	= "all";
				program = Process.Start(info);
				DataReceivedEventHandler collect = delegate(object sender, DataReceivedEventArgs e) { lock (info) output += e.Data + "\n"; };
				program.OutputDataReceived	+= collect;
				program.ErrorDataReceived	+= collect;
				program.BeginOutputReadLine();
				program.BeginErrorReadLine();

				using (X11 x11 = new X11(display))
				{
					// Getting Started opens last, before the message loop starts
					IntPtr controlCenter = IntPtr.Zero;
					Assert.True(Until(() => (controlCenter = x11.Find("Control Center")) != IntPtr.Zero && x11.Find("Getting Started") != IntPtr.Zero
						&& started(), 60000), "started: " + Trace(home + "/VeltaLia 7/") + output);
					if (before != null)
						before(x11, controlCenter);
					x11.Close(controlCenter);

					// the question whether to save Untitled1, answered Yes (the default button)
					IntPtr question = IntPtr.Zero;
					Assert.True(Until(() => (question = x11.Find("Save Workspace")) != IntPtr.Zero, 20000), "no question: " + output);
					x11.PressEnter(question);
				}
				Assert.True(program.WaitForExit(8000), "the program did not end: " + output);
				program.WaitForExit();
				Assert.DoesNotContain("Unhandled Exception", output);
				Assert.Equal(0, program.ExitCode);
				// trace lines start with [thread: time depth]
				string uiThread = Regex.Match(output, @"\[(\w+):[^\]]*\] ENTER: VeltaLia.Gui.ControlCenterForm:OnFormClosing").Groups[1].Value;
				Assert.NotEqual(string.Empty, uiThread);
				foreach (Match removed in Regex.Matches(output, @"\[(\w+):[^\]]*\] ENTER: System.Windows.Forms.Form:RemoveOwnedForm .*"))
					Assert.True(removed.Groups[1].Value == uiThread, "a form left to the finalizer detached from its owner: " + removed.Value);
			}
			finally
			{
				if (program != null && !program.HasExited)
					program.Kill();
				if (xvfb != null && !xvfb.HasExited)
					xvfb.Kill();
			}
		}

		private static bool Until(Func<bool> condition, int milliseconds)
		{
			for (DateTime end = DateTime.Now.AddMilliseconds(milliseconds); !condition(); Thread.Sleep(200))
				if (DateTime.Now > end)
					return false;
			return true;
		}

		/// <summary>The program's trace files, read while it writes them.</summary>
		private static string Trace(string userDataDir)
		{
			string text = string.Empty;
			if (Directory.Exists(userDataDir + "trace"))
				foreach (string path in Directory.GetFiles(userDataDir + "trace"))
					using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
						text += reader.ReadToEnd();
			return text;
		}

		/// <summary>
		/// What a window manager does to the program's windows, through Xlib: finds a top-level
		/// window by its title, asks it to close (WM_DELETE_WINDOW), presses Enter in it.
		/// </summary>
		private class X11 : IDisposable
		{
			[DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(string name);
			[DllImport("libX11.so.6")] private static extern int XCloseDisplay(IntPtr display);
			[DllImport("libX11.so.6")] private static extern IntPtr XDefaultRootWindow(IntPtr display);
			[DllImport("libX11.so.6")] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
			[DllImport("libX11.so.6")] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
			[DllImport("libX11.so.6")] private static extern int XFree(IntPtr data);
			[DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
			[DllImport("libX11.so.6")] private static extern int XKeysymToKeycode(IntPtr display, IntPtr keysym);
			[DllImport("libX11.so.6")] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, IntPtr[] xevent);
			[DllImport("libX11.so.6")] private static extern int XFlush(IntPtr display);
			[DllImport("libX11.so.6")] private static extern int XWarpPointer(IntPtr display, IntPtr source, IntPtr destination, int sourceX, int sourceY, uint sourceWidth, uint sourceHeight, int x, int y);
			[DllImport("libX11.so.6")] private static extern bool XTranslateCoordinates(IntPtr display, IntPtr source, IntPtr destination, int x, int y, out int destinationX, out int destinationY, out IntPtr child);

			private IntPtr display;

			public X11(string name)
			{
				if ((display = XOpenDisplay(name)) == IntPtr.Zero)
					throw new InvalidOperationException("no display " + name);
			}

			public void Dispose()
			{
				XCloseDisplay(display);
			}

			public IntPtr Find(string titleStart)
			{
				IntPtr root, parent, children, name, found = IntPtr.Zero;
				int count;
				XQueryTree(display, XDefaultRootWindow(display), out root, out parent, out children, out count);
				for (int i = 0; i < count; i++)
				{
					IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
					if (XFetchName(display, window, out name) != 0 && name != IntPtr.Zero)
					{
						if (Marshal.PtrToStringAnsi(name).StartsWith(titleStart))
							found = window;
						XFree(name);
					}
				}
				if (children != IntPtr.Zero)
					XFree(children);
				return found;
			}

			// XEvent as 24 longs (LP64): XClientMessageEvent is type, serial, send_event, display,
			// window, message_type, format, data; XKeyEvent is type, serial, send_event, display,
			// window, root, subwindow, time, x|y, x_root|y_root, state|keycode, same_screen.
			public void Close(IntPtr window)
			{
				IntPtr[] xevent = new IntPtr[24];
				xevent[0] = (IntPtr) 33;
				xevent[3] = display;
				xevent[4] = window;
				xevent[5] = XInternAtom(display, "WM_PROTOCOLS", false);
				xevent[6] = (IntPtr) 32;
				xevent[7] = XInternAtom(display, "WM_DELETE_WINDOW", false);
				XSendEvent(display, window, false, IntPtr.Zero, xevent);
				XFlush(display);
			}

			/// <summary>
			/// Moves the pointer to x, y of window (a menu reads where it is) and presses and releases
			/// the left button there, on the deepest window shown (a menu's drop-down too); XButtonEvent
			/// is type, serial, send_event, display, window, root, subwindow, time, x|y, x_root|y_root,
			/// state|button, same_screen.
			/// </summary>
			public void Click(IntPtr window, int x, int y)
			{
				IntPtr root = XDefaultRootWindow(display), child, target = root;
				int rootX, rootY, targetX, targetY;
				XTranslateCoordinates(display, window, root, x, y, out rootX, out rootY, out child);
				XWarpPointer(display, IntPtr.Zero, root, 0, 0, 0, 0, rootX, rootY);
				while (XTranslateCoordinates(display, root, target, rootX, rootY, out targetX, out targetY, out child) && child != IntPtr.Zero)
					target = child;
				foreach (int type in new int[] { 4, 5 })
				{
					IntPtr[] xevent = new IntPtr[24];
					xevent[0] = (IntPtr) type;
					xevent[3] = display;
					xevent[4] = target;
					xevent[5] = root;
					xevent[8] = (IntPtr) ((long) targetY << 32 | (uint) targetX);
					xevent[9] = (IntPtr) ((long) rootY << 32 | (uint) rootX);
					xevent[10] = (IntPtr) (1L << 32);
					xevent[11] = (IntPtr) 1;
					XSendEvent(display, target, false, IntPtr.Zero, xevent);
				}
				XFlush(display);
			}

			public void PressEnter(IntPtr window)
			{
				foreach (int type in new int[] { 2, 3 })
				{
					IntPtr[] xevent = new IntPtr[24];
					xevent[0] = (IntPtr) type;
					xevent[3] = display;
					xevent[4] = window;
					xevent[5] = XDefaultRootWindow(display);
					xevent[10] = (IntPtr) ((long) XKeysymToKeycode(display, (IntPtr) 0xff0d) << 32);
					xevent[11] = (IntPtr) 1;
					XSendEvent(display, window, false, IntPtr.Zero, xevent);
				}
				XFlush(display);
			}
		}
	}
}

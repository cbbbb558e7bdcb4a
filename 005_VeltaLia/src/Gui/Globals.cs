#region Using declarations
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Xml;
#endregion

namespace VeltaLia.Gui
{
	/// <summary>
	/// Arguments of GlobalSimulationModeChanged: whether global simulation mode is now on.
	/// </summary>
	public class GlobalSimulationModeChangedEventArgs : EventArgs
	{
		private bool enabled;

		public GlobalSimulationModeChangedEventArgs(bool enabled)
		{
			this.enabled = enabled;
		}

		public bool Enabled
		{
			get { return enabled; }
		}
	}

	/// <summary>
	/// Process wide objects of the user interface: the main window and its progress controls,
	/// the single instance windows, UI.xml, formatting helpers and the global simulation mode.
	/// Derives from Cbi.Globals, so the core's globals are reached through this name as well.
	/// </summary>
	public partial class Globals : Cbi.Globals
	{
		#region Variables
		public static AlertWindow								AlertWindow				= null;
		public static bool										ApplicationExiting		= false;
		public static bool										ApplicationStarted		= false;
		internal static Chart.ChartDataBox						ChartDataBox			= null;
		internal static CrossHairChangedEventHandler			crossHairChangedEventHandler;
		private static CustomAssemblyCompiledEventHandler		customAssemblyCompiled;
		public static Form										DummyHelpForm			= new Form();
		private static GlobalSimulationModeChangedEventHandler	globalSimulationModeChanged;
		public static Data.HistoricalDataManager				HistoricalDataManager	= null;
		public static int										LoadingUICounter		= 0;
		public static Form										MainForm				= null;
		public static MethodInvoker								MainFormCreator			= null;
		public static MenuStrip									MainMenu				= null;
		public static Form										MbtNavigatorForm		= null;
		public static bool										OptimizedCpuPerformance	= false;
		public static Code.OutputWindow							OutputWindow			= null;
		public static IProgress									Progress				= new Progress();
		public static ToolStripItem								ProgressAbort			= null;
		public static ToolStripProgressBar						ProgressBar				= null;
		public static ToolStripItem								ProgressMessage			= null;
		public static Server.Recorder							Recorder				= null;
		internal static Data.ReplayControlCenter				ReplayControlCenter		= null;
		public static Server.ServerControlCenter				ServerControlCenter		= null;
		public static bool										ShowToolTips			= true;
		public static Data.SimulationControlCenter				SimulationControlCenter	= null;
		public static bool										UIDisabled				= false;
		private static XmlDocument								uiFile					= null;
		#endregion

		protected Globals()
		{}

		#region Events
		public static event CrossHairChangedEventHandler CrossHairChanged
		{
			add		{ lock (typeof(Globals)) crossHairChangedEventHandler += value; }
			remove	{ lock (typeof(Globals)) crossHairChangedEventHandler -= value; }
		}

		/// <summary>
		/// Occurs after the custom (script) assembly was compiled and loaded again.
		/// </summary>
		public static event CustomAssemblyCompiledEventHandler CustomAssemblyCompiled
		{
			add		{ lock (typeof(Globals)) customAssemblyCompiled += value; }
			remove	{ lock (typeof(Globals)) customAssemblyCompiled -= value; }
		}

		public static event GlobalSimulationModeChangedEventHandler GlobalSimulationModeChanged
		{
			add		{ lock (typeof(Globals)) globalSimulationModeChanged += value; }
			remove	{ lock (typeof(Globals)) globalSimulationModeChanged -= value; }
		}
		#endregion

		#region Properties
		/// <summary>
		/// While on, orders go to simulation accounts only; kept in SimOptions, which the core
		/// reads. Setting it tells the subscribers of GlobalSimulationModeChanged.
		/// </summary>
		public static bool GlobalSimulationMode
		{
			get { return Cbi.SimOptions.Options.GlobalSimulationMode; }
			set
			{
				if (Cbi.SimOptions.Options.GlobalSimulationMode == value)
					return;
				Cbi.SimOptions.Options.GlobalSimulationMode = value;
				GlobalSimulationModeChangedEventHandler handler = globalSimulationModeChanged;
				if (handler != null)
					handler(null, new GlobalSimulationModeChangedEventArgs(value));
			}
		}

		/// <summary>
		/// The help file the Help buttons open.
		/// </summary>
		public static string HelpNameSpace
		{
			get { return Cbi.Core.InstallDir + "\\help\\" + ProductName + ".chm"; }
		}

		public static Icon Icon
		{
			get { return SystemIcons.Application; }
		}

		/// <summary>
		/// UI.xml of the user data folder, read on first use (an empty document when missing).
		/// </summary>
		public static XmlDocument UIFile
		{
			get
			{
				lock (typeof(Globals))
				{
					if (uiFile == null)
					{
						uiFile = new XmlDocument();
						try
						{
							if (File.Exists(Cbi.Core.UserDataDir + "UI.xml"))
								uiFile.Load(Cbi.Core.UserDataDir + "UI.xml");
						}
						catch { uiFile = new XmlDocument(); }
						// A fresh user folder has no UI.xml; the screens read and add their settings under the product's element.
						if (uiFile[Cbi.Globals.ProductName] == null)
							uiFile.AppendChild(uiFile.CreateElement(Cbi.Globals.ProductName));
					}
					return uiFile;
				}
			}
			// Assigning null makes the next read load UI.xml again.
			set { uiFile = value; }
		}
		#endregion

		#region Methods
		public static Pen Clone(Pen pen)
		{
			return pen == null ? null : (Pen) pen.Clone();
		}

		public static string FormatCurrency(double value, Cbi.Currency currency)
		{
			string symbol;
			switch (currency)
			{
				case Cbi.Currency.UsDollar:		symbol = "$";	break;
				case Cbi.Currency.Euro:			symbol = "€";	break;
				case Cbi.Currency.BritishPound:	symbol = "£";	break;
				case Cbi.Currency.JapaneseYen:	symbol = "¥";	break;
				case Cbi.Currency.Unknown:		symbol = string.Empty; break;
				default:						symbol = currency + " "; break;
			}
			return (value < 0 ? "(" : string.Empty) + symbol + Math.Abs(value).ToString("N2", CurrentCulture) + (value < 0 ? ")" : string.Empty);
		}

		public static string FormatDouble(double value, string format)
		{
			return value.ToString(format, CurrentCulture);
		}

		/// <summary>
		/// A quantity as text; with shorten, large volumes as thousands (K) or millions (M).
		/// </summary>
		public static string FormatQuantity(long quantity, bool shorten)
		{
			if (shorten && Math.Abs(quantity) >= 1000000)
				return (quantity / 1000000.0).ToString("0.##", CurrentCulture) + "M";
			if (shorten && Math.Abs(quantity) >= 100000)
				return (quantity / 1000.0).ToString("0.#", CurrentCulture) + "K";
			return quantity.ToString(CurrentCulture);
		}

		public static int GetCalendarWeek(DateTime time)
		{
			return CurrentCulture.Calendar.GetWeekOfYear(time, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
		}

		/// <summary>
		/// The number format that shows a price with as many decimals as the tick size has.
		/// </summary>
		public static string GetTickFormatString(double tickSize)
		{
			string tick = ((decimal) tickSize).ToString(CultureInfo.InvariantCulture);
			int decimals = tick.IndexOf('.') < 0 ? 0 : tick.TrimEnd('0').Length - tick.IndexOf('.') - 1;
			return decimals <= 0 ? "0" : "0." + new string('0', decimals);
		}

		internal static void OnCustomAssemblyCompiled()
		{
			CustomAssemblyCompiledEventHandler handler = customAssemblyCompiled;
			if (handler != null)
				handler(null, EventArgs.Empty);
		}

		/// <summary>
		/// Plays a sound file; a bare file name is taken from the sounds folder. It plays on a pool
		/// thread, where a sound that can't be played is traced. Without a sound device Mono's
		/// player never ends a sound: it is stopped once the sound's time (the file's length at the
		/// byte rate of its header) is up.
		/// </summary>
		public static void PlaySound(string file)
		{
			System.Threading.ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					if (Path.GetFileName(file) == file)
						file = Cbi.Core.InstallDir + "\\sounds\\" + file;
					byte[] bytes = File.ReadAllBytes(file);
					System.Media.SoundPlayer player = new System.Media.SoundPlayer(new MemoryStream(bytes));
					using (new System.Threading.Timer(delegate { player.Stop(); }, null, 200 + bytes.LongLength * 1000 / Math.Max(1, BitConverter.ToInt32(bytes, 28)), System.Threading.Timeout.Infinite))
						player.PlaySync();
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.WriteLine("Gui.Globals.PlaySound: unable to play '" + file + "': " + ex.Message);
				}
			});
		}

		public static void SetAutoScale(ContainerControl control)
		{
			control.AutoScaleMode = AutoScaleMode.Font;
		}

		/// <summary>
		/// A text made usable as a file name: characters a file name can't hold become '_'.
		/// </summary>
		public static string ToFileName(string text)
		{
			foreach (char c in Path.GetInvalidFileNameChars())
				text = text.Replace(c, '_');
			return text.Replace('\\', '_').Replace('/', '_').Replace(':', '_');
		}

		/// <summary>
		/// Reads a quantity as FormatQuantity writes it (with K or M for thousands or millions);
		/// text it can't read gives 0, which the quantity boxes clamp up to their Minimum.
		/// </summary>
		public static int ToQuantity(string text)
		{
			text = text.Trim();
			double factor = 1;
			if (text.EndsWith("K", StringComparison.OrdinalIgnoreCase))		{ factor = 1000;	text = text.Substring(0, text.Length - 1); }
			else if (text.EndsWith("M", StringComparison.OrdinalIgnoreCase))	{ factor = 1000000;	text = text.Substring(0, text.Length - 1); }
			double quantity;
			return double.TryParse(text, NumberStyles.Any, CurrentCulture, out quantity) ? (int) Math.Round(quantity * factor) : 0;
		}
		#endregion
	}
}

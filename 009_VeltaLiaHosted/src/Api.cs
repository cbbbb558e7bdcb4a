/*
 * Declares the managed face of the unmanaged trading library: the callback signatures it calls
 * back through, two enums it reports with, the platform loader calls that load and free it, and
 * its exported entry points. Load and Free choose between Kernel32 and libdl by
 * OSVersion.Platform, so the same assembly can load the library on Windows and elsewhere. Adapter
 * treats a 0 result from the int entry points as success. The Register entry points hand delegates
 * to the library, so Adapter also keeps each one in a field; an unreferenced delegate could be
 * collected while the library still holds its function pointer.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using VeltaLia.Cbi;
using VeltaLia.Data;

namespace VeltaLia.Hosted
{
	#region Api

	/// <summary>
	/// All members are static or nested types; an instance carries no state.
	/// </summary>
	class Api
	{
		#region Delegates

		/// <summary>
		/// Called for each account the library reports; Adapter joins the three strings with
		/// accountSeparator into the program's account name, so account "A1", fcm "F" and ib "I"
		/// become "A1!F!I".
		/// </summary>
		internal delegate void AccountCallback(string account, string fcm, string ib);
		
		internal delegate void AccountItemCallback(string account, string fcm, string ib, AccountItem itemType, 
			double value);

		/// <summary>
		/// Reports an order's state; context is the number Adapter.Submit passed in, which lets the
		/// update be matched to its order before orderNum has become the order's id.
		/// </summary>
		internal delegate void LineUpdateCallback(string account, string fcm, string ib, string exchange, string ticker, 
			int orderNum, int context, OrderType orderType, OrderAction action, int quantity, double limitPrice, double stopPrice, 
			TimeInForce tif, OrderState orderState, int filled, double avgFillPrice, string text);

		/// <summary>
		/// time is read by Adapter.FromUnixTime as seconds since the Unix epoch in UTC; price and
		/// volume are checked again on the program's thread before use.
		/// </summary>
		internal delegate void MarketDataCallback(string ticker, MarketDataType dataType, double price, int volume,
			int time);

		/// <summary>
		/// Same shape as MarketDataCallback, but each call carries one book level; Adapter reads a
		/// volume of 0 or less as the level's removal.
		/// </summary>
		internal delegate void MarketDepthCallback(string ticker, MarketDataType dataType, double price, int volume,
			int time);

		/// <summary>
		/// executionId identifies a fill across repeated reports; Adapter turns a second report of
		/// the same id into an update instead of a new execution.
		/// </summary>
		internal delegate void OrderFillCallback(string account, string fcm, string ib, string exchange, string ticker, string executionId, 
			OrderAction action, int orderNum, int size, double price, FillType sod, int time);

		/// <summary>
		/// type tells whether a cancel, a change or the order itself was refused; context or
		/// orderNum locates the order.
		/// </summary>
		internal delegate void OrderRejectCallback(string account, string fcm, string ib, int orderNum, int context,
			string text, OrderRejectType type);

		/// <summary>
		/// size is signed, its sign giving the side of the position.
		/// </summary>
		internal delegate void PositionUpdateCallback(string account, string fcm, string ib, string exchange, string ticker,
			int size, double price);

		/// <summary>
		/// exists answers the GetPriceInfo request that Adapter.InstrumentLookup sends for the same
		/// exchange and ticker.
		/// </summary>
		internal delegate void PriceUpdateCallback(string exchange, string ticker, bool exists);

		/// <summary>
		/// Order routing and prices carry separate statuses; with a non-empty error, forcedLogout
		/// makes Adapter report LoginFailed instead of ServerConnectionIsBroken.
		/// </summary>
		internal delegate void StatusCallback(ConnectionStatus orderStatus, ConnectionStatus priceStatus, string error,
			bool forcedLogout);

		internal delegate void TraceCallback(string msg);

		/// <summary>
		/// Every value but Regular is passed on as a start-of-day fill in the execution event.
		/// </summary>
		internal enum FillType
		{
			Regular = 0,
			StartupSod,
			RealTimeSod,
		}

		/// <summary>
		/// In Adapter.OnOrderRejectNow only NotCancelled and NotModified leave the order's state
		/// unchanged; Failure and Rejected both end the order as Rejected.
		/// </summary>
		internal enum OrderRejectType
		{
			Failure = 0,
			NotCancelled,
			NotModified,
			Rejected,
		}

		#endregion Delegates

		#region Constructor

		[MethodImpl(MethodImplOptions.NoInlining)]
		public Api() {}

		#endregion Constructor

		#region DLL Imports

		/// <summary>
		/// The handle is passed as int, the way LoadLibrary returns it; Free narrows its IntPtr
		/// with ToInt32 to match.
		/// </summary>
		[DllImport("Kernel32", EntryPoint = "FreeLibrary")]
		[SuppressUnmanagedCodeSecurity]
		public static extern bool FreeLibrary(int handle);

		[DllImport("Kernel32", EntryPoint = "LoadLibrary")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int LoadLibrary(string dllName);

		/// <summary>
		/// Outside Windows (Mono on Linux) there is no Kernel32: libdl opens and closes the
		/// library instead.
		/// </summary>
		[DllImport("libdl.so.2", EntryPoint = "dlopen")]
		private static extern IntPtr dlopen(string fileName, int flags);

		[DllImport("libdl.so.2", EntryPoint = "dlclose")]
		private static extern int dlclose(IntPtr handle);

		/// <summary>
		/// Loads the unmanaged library through the machine's loader: LoadLibrary on Windows, else
		/// dlopen of the file that the dllmap in VeltaLia.Hosted.dll.config names, beside this
		/// assembly. IntPtr.Zero when it is missing.
		/// </summary>
		internal static IntPtr Load()
		{
			// Any other platform value takes the libdl path.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return new IntPtr(LoadLibrary(unmanagedDll));
			// The shared object is opened by full path next to this assembly's file, not through
			// the loader's search path, so it has to be deployed beside the assembly.
			return dlopen(Path.Combine(Path.GetDirectoryName(typeof(Api).Assembly.Location), unmanagedSo), 2);
		}

		/// <summary>
		/// Expects the handle Load returned; Adapter.Cleanup calls it once per load and then clears
		/// its copy, so the library is not released twice.
		/// </summary>
		internal static void Free(IntPtr handle)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				FreeLibrary(handle.ToInt32());
			else
				dlclose(handle);
		}

		/// <summary>
		/// A 0 result makes Adapter show the order as PendingCancel; the outcome arrives later as a
		/// line update or a NotCancelled reject.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Cancel")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Cancel(string account, string fcm, string ib, int orderId);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Change")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Change(string account, string fcm, string ib, string exchange, string ticker, int orderId, 
			OrderType orderType, double limitPrice, double stopPrice, int quantity);

		/// <summary>
		/// Adapter.Connect builds the server arguments as address:port strings; a nonzero result is
		/// reported as a failed login with the code in the message.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Connect")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Connect(string appID, string instDir, string admin, string domainName, string brokerServer,
			string domainServer, string licenseServer, string loggerServer, string user, string pwd, string admPoint,
			string mdPoint, string tsPoint, string logFilePath);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Disconnect")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Disconnect();

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "GetPriceInfo")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int GetPriceInfo(string exchange, string ticker);

		/// <summary>
		/// Adapter calls this first after loading, and registers callbacks and connects only when
		/// it returns 0.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Init")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Init();

		/// <summary>
		/// Each Register call gives the library a delegate it calls on its own threads; Adapter
		/// queues the work to the program's thread from there.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterAccount")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterAccount(AccountCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterAccountItem")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterAccountItem(AccountItemCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterInfo")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterInfo(TraceCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterLineUpdate")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterLineUpdate(LineUpdateCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterMarketData")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterMarketData(MarketDataCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterMarketDepth")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterMarketDepth(MarketDepthCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterOrderFill")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterOrderFill(OrderFillCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterOrderReject")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterOrderReject(OrderRejectCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterPositionUpdate")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterPositionUpdate(PositionUpdateCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterPriceUpdate")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterPriceUpdate(PriceUpdateCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterStatus")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterStatus(StatusCallback callback);

		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "RegisterTrace")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void RegisterTrace(TraceCallback callback);

		/// <summary>
		/// Adapter.Cleanup calls this while the library is still loaded, just before Free.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Reset")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Reset();

		/// <summary>
		/// context is echoed back in line updates and rejects so the reply can be tied to the
		/// submitted order.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Submit")]
		[SuppressUnmanagedCodeSecurity]
		public static extern int Submit(string account, string fcm, string ib, string exchange, string ticker, OrderType orderType, 
			OrderAction action, int quantity, double limitPrice, double stopPrice, TimeInForce tif, int context);


		/// <summary>
		/// Both flags go out on every call, so a caller changing one feed has to pass the current
		/// wish for the other; Adapter reads its other subscription map for that.
		/// </summary>
		[DllImport("VeltaLia.Hosted.Unmanaged.dll", EntryPoint = "Subscribe")]
		[SuppressUnmanagedCodeSecurity]
		public static extern void Subscribe(string exchange, string ticker, bool marketData, bool marketDepth);
		#endregion DLL Imports

		#region Constants

		/// <summary>
		/// Must not occur inside account, fcm or ib: ToProviderAccount splits the joined name on it
		/// and reads exactly three parts.
		/// </summary>
		internal const char accountSeparator = '!';
		/// <summary>
		/// Same name as in the DllImport attributes; also shown in Adapter's error messages.
		/// </summary>
		internal const string unmanagedDll = "VeltaLia.Hosted.Unmanaged.dll";
		/// <summary>
		/// The file the dllmap in VeltaLia.Hosted.dll.config maps unmanagedDll to outside Windows.
		/// </summary>
		internal const string unmanagedSo = "libVeltaLiaHostedUnmanaged.so";
		#endregion Constants
	}
	#endregion Api
}

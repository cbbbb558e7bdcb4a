/*
 * Declares the managed side of a native trading library's C interface: its entry points, the
 * callback delegates it calls back into, and byte-exact mirrors of its structs and enums. Load
 * picks the platform's loader, LoadLibrary through Kernel32 on Windows or dlopen from libdl
 * elsewhere, and Free takes that same handle back to the same loader. Requests take an int session
 * and ANSI strings. Data comes back through delegates registered with TDASetCallback, each
 * selected by an EventId and often carrying a count plus a raw pointer to an array of the packed
 * structs. Every struct uses Pack = 1 with one-byte ANSI chars, so field order and array sizes
 * alone set the byte layout the native side reads and writes.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace VeltaLia.Tda
{
	/// <summary>
	/// Every member is static, an extern, a constant or a nested type, so an instance of this class
	/// carries no state.
	/// </summary>
	internal class Api
	{
		/// <summary>
		/// Windows-only pair. The handle is declared as int, so Load widens LoadLibrary's result to
		/// an IntPtr and Free narrows it back with ToInt32 before calling here.
		/// </summary>
		[DllImport("Kernel32", CharSet = CharSet.None, ExactSpelling = false, SetLastError = false, PreserveSig = true, CallingConvention = CallingConvention.Winapi), SuppressUnmanagedCodeSecurity]
		internal static extern bool FreeLibrary(int handle);

		/// <summary>
		/// With CharSet.None, which marshals as ANSI, and ExactSpelling = false, the runtime binds
		/// this to the ANSI export LoadLibraryA.
		/// </summary>
		[DllImport("Kernel32", CharSet = CharSet.None, ExactSpelling = false, SetLastError = false, PreserveSig = true, CallingConvention = CallingConvention.Winapi), SuppressUnmanagedCodeSecurity]
		internal static extern int LoadLibrary(string dllName);

		/// <summary>
		/// Outside Windows (Mono on Linux) there is no Kernel32: libdl opens and closes the
		/// library instead.
		/// </summary>
		[DllImport("libdl.so.2", EntryPoint = "dlopen")]
		private static extern IntPtr dlopen(string fileName, int flags);

		/// <summary>
		/// dlclose returns zero on success; Free discards the result, so a failed unload goes
		/// unnoticed.
		/// </summary>
		[DllImport("libdl.so.2", EntryPoint = "dlclose")]
		private static extern int dlclose(IntPtr handle);

		/// <summary>
		/// Loads the native library through the machine's loader: LoadLibrary on Windows, else
		/// dlopen of the file that the dllmap in VeltaLia.Tda.dll.config names, beside this
		/// assembly. IntPtr.Zero when it is missing.
		/// </summary>
		internal static IntPtr Load()
		{
			// Only Win32NT takes the Kernel32 path. Every other platform value falls through to
			// dlopen.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				return new IntPtr(LoadLibrary(dllName));
			// The path is built from the assembly's own directory, not the search path: an
			// assembly at /opt/app/VeltaLia.Tda.dll opens /opt/app/libTdaDll.so. The flag 2 is
			// RTLD_NOW on glibc, so all symbols resolve at open time rather than at first call.
			return dlopen(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(Api).Assembly.Location), soName), 2);
		}

		/// <summary>
		/// Repeats Load's platform test so the handle goes back to the loader that made it. Pass
		/// only a handle that Load returned, once; a zero handle from a failed Load has nothing to
		/// release.
		/// </summary>
		internal static void Free(IntPtr handle)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				FreeLibrary(handle.ToInt32());
			else
				dlclose(handle);
		}

		/// <summary>
		/// Only Load's Windows branch reads this constant. Every DllImport below spells
		/// "TDADLL.dll" as a literal, so renaming the library means changing both.
		/// </summary>
		internal const string dllName	= "TDADLL.dll";
		/// <summary>
		/// The file the dllmap in VeltaLia.Tda.dll.config maps dllName to outside Windows.
		/// </summary>
		internal const string soName	= "libTdaDll.so";

		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAGetAccountIDs@12", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int GetAccountIds(int session, [Out] byte[] buf, int bufLength);

		/// <summary>
		/// ref passes the struct both ways: the marshaler copies accountInfo into a 244-byte native
		/// block and copies the block back after the call.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAGetAccountInfo@12", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int GetAccountInfo(int session, string account, ref AccountInfo accountInfo);
		
		/// <summary>
		/// Takes no session argument, unlike nearly every call below.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAGetDLLVer@0", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int GetDllVer();
		
		/// <summary>
		/// The log level is the only argument. SetLogFile and GetDllVer also take no session int,
		/// while the rest of the calls do.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAInitSession@4", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int InitSession(int logLevel);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAKeepAlive@4", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int KeepAlive(int session);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAOrderCommand@20", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int OrderCommand(int session, int subscriptionId, int equityType, SubmitType submitType, string orderString);
		
		/// <summary>
		/// passback1 and passback2 have the same names as the first two parameters of every
		/// callback delegate declared in this class.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARegisterSubscriber@12", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RegisterSubscriber(int session, int passback1, int passback2);

		/// <summary>
		/// Differs from RequestHistBackfill only in its last argument: an int candle size here, a
		/// frequency-type string there. Both dates cross as ANSI strings, so their format is
		/// whatever the native side parses.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARequestBackfillForDates@24", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RequestBackfillForDates(int session, int subscriptionId, string symbol, string fromDate, string toDate, int candleSize);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARequestBalancesAndPositions@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RequestBalancesAndPositions(int session, string account);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARequestHistBackfill@24", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RequestHistBackfill(int session, int subscriptionId, string symbol, string fromDate, string toDate, string freqType);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARequestLastOrderStatus@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RequestLastOrderStatus(int session, string account);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARequestPandL@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RequestPandL(int session, string account);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDARequestTransactions@12", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int RequestTransactions(int session, string account, string extra);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetHTTPTimeout@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetHTTPTimeout(int session, int timeout);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetL1SubFields@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetL1SubFields(int session, string fieldNumbers);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetLogFile@4", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetLogFile(string logFile);
		
		/// <summary>
		/// Both strings are marshaled as temporary ANSI copies for the call. Characters outside the
		/// system ANSI code page do not survive the conversion unchanged.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetLoginInfo@12", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetLoginInfo(int session, string loginName, string password);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetLoginSite@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetLoginSite(int session, string site);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetProxy@32", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetProxy(int session, string httpUrl, int httpPort, string httpsUrl, int httpsPort, string user, string pwd, int useSocks);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetSourceApp@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetSourceApp(int session, string sourceAppId);

		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAStart@4", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int Start(int session);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAStop@4", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int Stop(int session);
		
		/// <summary>
		/// symbols is one ANSI string, and the SubscriptionType crosses as its int value.
		/// Unsubscribe takes the same shape of arguments.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASubscribe@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int Subscribe(int session, int subscriptionId, string symbols, SubscriptionType type);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDATerminateSession@4", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int TerminateSession(int session);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAUnregisterSubscriber@8", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int UnregisterSubscriber(int session, int subscriptionId);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDAUnsubscribe@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int Unsubscribe(int session, int subscriptionId, string symbols, SubscriptionType type);

		/// <summary>
		/// All the Set...Callback declarations bind the one native export TDASetCallback@16 and
		/// differ only in the delegate type. The eventId argument chooses the callback slot, so it
		/// must match the delegate's signature, or the native side will call it with the wrong
		/// arguments. The marshaler turns the delegate into a native function pointer that stays
		/// valid only while the delegate is reachable, so the caller must hold a reference for as
		/// long as the native side may call it.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotBackfillCallback(int session, int subscriptionId, EventId eventId, GotBackfillCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotBalancesCallback(int session, int subscriptionId, EventId eventId, GotBalancesCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotHistBackfillCallback(int session, int subscriptionId, EventId eventId, GotHistBackfillCallback callback);
		
		/// <summary>
		/// This setter and its delegate drop the Callback suffix its siblings use; the delegate
		/// type shares its name with an EventId member.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotLastOrderStatus(int session, int subscriptionId, EventId eventId, GotLastOrderStatus callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotMessageCallback(int session, int subscriptionId, EventId eventId, GotMessageCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotNewsCallback(int session, int subscriptionId, EventId eventId, GotNewsCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotPandLCallback(int session, int subscriptionId, EventId eventId, GotPandLCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetGotTransactionCallback(int session, int subscriptionId, EventId eventId, GotTransactionCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetL1DataCallback(int session, int subscriptionId, EventId eventId, L1DataCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetL2DataCallback(int session, int subscriptionId, EventId eventId, L2DataCallback callback);
		
		/// <summary>
		/// Registers the delegate that receives the NOII pointer along with the bid and ask arrays.
		/// </summary>
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetTVLIIDataCallback(int session, int subscriptionId, EventId eventId, TVLIIDataCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetOrderAckCallback(int session, int subscriptionId, EventId eventId, OrderAckCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetPingCallback(int session, int subscriptionId, EventId eventId, PingCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetPositionsCallback(int session, int subscriptionId, EventId eventId, PositionsCallback callback);
		
		[DllImport("TDADLL.dll", CharSet = CharSet.None, ExactSpelling = false, EntryPoint = "TDASetCallback@16", CallingConvention = CallingConvention.StdCall), SuppressUnmanagedCodeSecurity]
		internal static extern int SetStatusChangeCallback(int session, int subscriptionId, EventId eventId, StatusChangeCallback callback);

		/// <summary>
		/// Marshaled size is 244 bytes: 96 in the two ID and description arrays, 17 ints (68), 4
		/// professional chars and 76 reserved.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct AccountInfo
		{
			/// <summary>
			/// Under CharSet.Ansi, each char in a ByValArray takes one native byte, and the managed
			/// array always has exactly SizeConst elements.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] AccountID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] Description;
			public int Associated;
			public int Unified;
			public int Express;
			public int OptDirect;
			public int StkDirect;
			public int APEX;
			public int Level2;
			public int StockTrading;
			public int MarginTrading;
			public int OptionTrading;
			public int StreamingNews;
			public int Level1;
			public int Timeout;
			public int NYSEDelayed;
			public int NASDAQDelayed;
			public int OPRADelayed;
			public int AMEXDelayed;
			/// <summary>
			/// The flags before this are all 4-byte ints. Professional is a 4-char array, not an
			/// int.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] Professional;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 76)]
			public char[] Reserved;
		}

		/// <summary>
		/// Marshaled size is 452 bytes: a 32-char account, five ints (20) and fifty doubles (400).
		/// It reaches managed code by ref through GotBalancesCallback.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct Balances
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Account;
			public int DayTrader;
			public int RoundTrips;
			public int ClosingTransactionsOnly;
			public int InCall;
			public int InPotentialCall;
			/// <summary>
			/// From CashBalance through CashDebitCallValueChange, the doubles come in value and
			/// Change pairs. The eight fields from CashForWithdrawal on have no Change partner.
			/// </summary>
			public double CashBalance;
			public double CashBalanceChange;
			public double MoneyMarketBalance;
			public double MoneyMarketBalanceChange;
			public double LongStockValue;
			public double LongStockValueChange;
			public double LongOptionValue;
			public double LongOptionValueChange;
			public double ShortOptionValue;
			public double ShortOptionValueChange;
			public double MutualFundValue;
			public double MutualFundValueChange;
			public double BondValue;
			public double BondValueChange;
			public double AccountValue;
			public double AccountValueChange;
			public double PendingDeposits;
			public double PendingDepositsChange;
			public double ShortBalance;
			public double ShortBalanceChange;
			public double MarginBalance;
			public double MarginBalanceChange;
			public double ShortStockValue;
			public double ShortStockValueChange;
			public double LongMarginableValue;
			public double LongMarginableValueChange;
			public double ShortMarginableValue;
			public double ShortMarginableValueChange;
			public double MarginEquity;
			public double MarginEquityChange;
			public double EquityPercentage;
			public double EquityPercentageChange;
			public double MaintenanceRequirement;
			public double MaintenanceRequirementChange;
			public double MaintenanceCallValue;
			public double MaintenanceCallValueChange;
			public double RegulationTCallValue;
			public double RegulationTCallValueChange;
			public double DayTradingCallValue;
			public double DayTradingCallValueChange;
			public double CashDebitCallValue;
			public double CashDebitCallValueChange;
			public double CashForWithdrawal;
			public double UnsettledCash;
			public double NonMarginableFunds;
			public double DayEquityCallValue;
			public double OptionBuyingPower;
			public double StockBuyingPower;
			public double DayTradingBuyingPower;
			public double AvailableFundsForTrading;
		}

		/// <summary>
		/// Each item is 48 bytes: 4 for Sequence, 32 for four doubles and 12 for three ints. With
		/// Pack = 1 there is no padding, so item i of an array at a pointer starts at i * 48.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct BfItem
		{
			public int Sequence;
			public double Open;
			public double High;
			public double Low;
			public double Close;
			/// <summary>
			/// Volume is a 4-byte int here but an 8-byte long in HistItem, so the two item types
			/// are not interchangeable.
			/// </summary>
			public int Volume;
			public int Time;
			public int Date;
		}
		
		/// <summary>
		/// The values are the native event numbers: non-contiguous and not in order. No member here
		/// is named 2, 7, 12, 16, 17 or 20.
		/// </summary>
		internal enum EventId
		{
			GotBackfill = 1,
			GotBalances = 14,
			GotMessage = 3,
			GotNews = 4,
			GotPositions = 5,
			GotTransactions = 6,
			L1Data = 13,
			L2Data = 8,
			OrderAck = 9,
			StatusChange = 10,
			Ping = 11,
			GotLastOrderStatus = 15,
			GotPandL = 18,
			TVL2Data = 19,
			GotHistBackfill = 21
		}

		/// <summary>
		/// Marshaled size is 172 bytes: four 32-char fields (128), a 4-char action, three doubles
		/// (24) and a 16-char timestamp.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct Fill
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Account;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] OrderNumber;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] ID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Symbol;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] Action;
			public double Quantity;
			public double Price;
			public double Commission;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] TimeStamp;
		}
		
		/// <summary>
		/// tot gives the number of items at bfItemsPtr. The delegate receives only the raw pointer,
		/// so a handler reads each item itself, e.g. the third BfItem at bfItemsPtr + 2 * 48. err
		/// arrives as a separate ANSI string.
		/// </summary>
		internal delegate void GotBackfillCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string symbol, int tot, IntPtr bfItemsPtr, [MarshalAs(UnmanagedType.LPStr)] string err);

		/// <summary>
		/// The native Balances block is marshaled into a managed struct for the call. The delegate
		/// works on that copy, not on native memory.
		/// </summary>
		internal delegate void GotBalancesCallback(int passback1, int passback2, ref Balances balances);

		/// <summary>
		/// Same shape as GotBackfillCallback, but HistItem is 44 bytes, so the stride changes with
		/// it.
		/// </summary>
		internal delegate void GotHistBackfillCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string symbol, int tot, IntPtr histItemsPtr, [MarshalAs(UnmanagedType.LPStr)] string err);

		internal delegate void GotLastOrderStatus(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string account, [MarshalAs(UnmanagedType.LPStr)] string lastOrderStatus);

		internal delegate void GotMessageCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string msg);

		/// <summary>
		/// A count plus a pointer again. A NewsItem is 828 bytes, almost all of it the fixed text
		/// arrays.
		/// </summary>
		internal delegate void GotNewsCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string symbol, int tot, IntPtr newsItemPtr, [MarshalAs(UnmanagedType.LPStr)] string err);

		/// <summary>
		/// Profit and loss arrive as plain doubles: a total, then realized, then unrealized.
		/// </summary>
		internal delegate void GotPandLCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string account, double PnL, double realizedPnL, double unrealizedPnL);

		/// <summary>
		/// Two count and pointer pairs arrive in one call. Transaction is 768 bytes and Fill is
		/// 172, so each array needs its own stride.
		/// </summary>
		internal delegate void GotTransactionCallback(int passback1, int passback2, int totTransactions, IntPtr transactionPtr, int tot, IntPtr fillPtr);

		/// <summary>
		/// Marshaled size is 44 bytes: four doubles (32), an 8-byte long Volume and a 4-byte Date.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct HistItem
		{
			public double Open;
			public double High;
			public double Low;
			public double Close;
			public long Volume;
			public int Date;
		}

		/// <summary>
		/// The 540-byte Quote is marshaled into a managed copy. ChangeFieldMask says which of its
		/// fields the update carries.
		/// </summary>
		internal delegate void L1DataCallback(int passback1, int passback2, ref Quote quote);

		/// <summary>
		/// Each side gets two counts and one pointer: rows and entries for bids, then for asks.
		/// </summary>
		internal delegate void L2DataCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string symbol, int numBidRows, int numBids, int numAskRows, int numAsks, IntPtr bidsPtr, IntPtr asksPtr);

		/// <summary>
		/// 16 bytes per record: a 4-char MMID, an 8-byte price and a 4-byte size.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct L2Record
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] MMID;
			public double Price;
			public int Size;
		}

		/// <summary>
		/// Same fields as L2Record plus a TimeStamp, so 20 bytes per record. Reading one layout
		/// with the other's stride misaligns every record after the first.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct LIIRecordNew
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] MMID;
			public double Price;
			public int Size;
			public int TimeStamp;
		}

		/// <summary>
		/// Marshaled size is 44 bytes: four ints (16), three doubles (24) and the PriceVariance
		/// int.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct NOIIData
		{
			public int Typ;
			public int PairedShares;
			public int ImbalanceShares;
			public int ImbalanceSide;
			public double CurrentRefPrice;
			public double FarIndicative;
			public double NearIndicative;
			public int PriceVariance;
		}

		/// <summary>
		/// Marshaled size is 828 bytes: 24 + 256 + 4 + 32 + 512.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct NewsItem
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 24)]
			public char[] HeadlineID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
			public char[] Headline;
			public int Timestamp;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Source;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
			public char[] URL;
		}

		/// <summary>
		/// Both the message type and the message body arrive as ANSI strings.
		/// </summary>
		internal delegate void OrderAckCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string msgType, [MarshalAs(UnmanagedType.LPStr)] string msg);

		internal delegate void PingCallback(int passback1, int passback2, char value);

		/// <summary>
		/// Marshaled size is exactly 256 bytes, including the 40 reserved at the end.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct Position 
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Account;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Symbol;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] SymWithPrefix;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] Name;
			public int AssetType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
			public char[] CUSIP;
			public int AccountType;
			public double ClosePrice;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
			public char[] PositionType;
			public double AveragePrice;
			public double Quantity;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
			public char[] Reserved;
		}

		/// <summary>
		/// tot Position records of 256 bytes each start at positionPtr, so record i is at
		/// positionPtr + i * 256.
		/// </summary>
		internal delegate void PositionsCallback(int passback1, int passback2, int tot, IntPtr positionPtr);
		
		/// <summary>
		/// Marshaled size is 540 bytes. Because Pack = 1 puts every double and long right after the
		/// field before it, inserting or resizing any field shifts every later one.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct Quote
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Symbol;
			/// <summary>
			/// Each mask is a 64-bit long. QuoteMask is an int enum, so a test casts it, e.g.
			/// (quote.ChangeFieldMask &amp; (long)QuoteMask.Bid) != 0. A mask of 5 means Bid and
			/// Last changed.
			/// </summary>
			public long ChangeFieldMask;
			public long ChangeFieldMask2;
			public double Bid;
			public double Ask;
			public double Last;
			public double High;
			public double Low;
			public double PrevClose;
			public double Open;
			public double Change;
			public double High52;
			public double Low52;
			public int Tick;
			public long Volume;
			public int BidSize;
			public int AskSize;
			public int Lastsize;
			public int BidExchange;
			public int AskExchange;
			public int Exchange;
			public int TradeTime;
			public int QuoteTime;
			public int TradeDate;
			public int QuoteDate;
			public double IslandBid;
			public double IslandAsk;
			public long IslandVolume;
			public int IslandBidSize;
			public int IslandAskSize;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Name;
			public int Marginable;
			public int Shortable;
			public double Volatility;
			public int TradeID;
			public int Digits;
			public double PE;
			public double Dividend;
			public double Yield;
			public double NAV;
			public double Fund;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
			public char[] ExchangeName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
			public char[] DividendDate;
			public int OpenInterest;
			public double TimeValue;
			public double Delta;
			public double Gamma;
			public double Theta;
			public double Vega;
			public double Rho;
			public double fMH_Last;
			public int nMH_LastSize;
			public int tMH_TradeDate;
			public int tMH_TradeTime;
			public double fMH_Change;
			public int bMH_IsQuote;
			public int bMH_IsTrade;
			public double fInOutOfMoney;
			public double fStrikePrice;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] ContractType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] UnderlyingSymbol;
			public int nExpMonth;
			public int nDaysToExp;
			/// <summary>
			/// Reserved pads the tail so the total comes to 540 bytes. Its contents carry no field.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 68)]
			public char[] Reserved;
		}

		/// <summary>
		/// Each value is a single bit. Bits 128 through 1024 have no name here, and Name is bit 27
		/// (134217728). The names match Quote fields one for one, but the enum holds only these
		/// twelve.
		/// </summary>
		[Flags]
		internal enum QuoteMask
		{
			Bid = 1,
			Ask = 2,
			Last = 4,
			High = 8,
			Low = 16,
			PrevClose = 32,
			Open = 64,
			Volume = 2048,
			BidSize = 4096,
			AskSize = 8192,
			Lastsize = 16384,
			Name = 134217728
		}
		
		/// <summary>
		/// Idle is 1, and each later member is one higher, so Running is 6 and KeepAliveInvalid is
		/// 13.
		/// </summary>
		internal enum Status
		{
			Idle = 1,
			LoggingIn,
			LoginFailed,
			LoggedIn,
			StartedMainRequest,
			Running,
			ConnectionDied,
			ChunkTimeOut,
			SystemTemporarilyUnavailable,
			LogoutFailed,
			LoggedOut,
			KeepAliveValid,
			KeepAliveInvalid
		}

		/// <summary>
		/// Both statuses cross as ints, so a native value outside 1 to 13 still arrives as an
		/// unnamed Status.
		/// </summary>
		internal delegate void StatusChangeCallback(int passback1, int passback2, Status oldStatus, Status newStatus);
		
		/// <summary>
		/// Only 1, 3 and 5 are named; a cast int with another value would still compile and be
		/// sent.
		/// </summary>
		internal enum SubmitType
		{
			New = 1,
			Cancel = 3,
			Modify = 5	
		}
		
		/// <summary>
		/// Level1 through News run 1 to 5, and LevelIINew is set to 7, so 6 has no name.
		/// </summary>
		internal enum SubscriptionType
		{
			Level1 = 1,
			Level2,
			ISDL,
			ARCA,
			News,
			LevelIINew = 7
		}

		/// <summary>
		/// One count per side plus a separate pointer for the NOII block, unlike L2DataCallback's
		/// two counts per side.
		/// </summary>
		internal delegate void TVLIIDataCallback(int passback1, int passback2, [MarshalAs(UnmanagedType.LPStr)] string symbol, int numBids, int numAsks, IntPtr bidsPtr, IntPtr asksPtr, IntPtr noiiPtr);

		/// <summary>
		/// Marshaled size is 768 bytes, of which the last 84 are reserved padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		internal struct Transaction
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Account;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] OrderNumber;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] RootOrderNumber;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] ParentOrderNumber;
			public int Cancelable;
			public int Editable;
			public int ComplexOption;
			public int Enhanced;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] EnhancedOrderType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Relationship;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] OptionStrategy;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] OrderType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] Symbol;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public char[] SymbolWithPrefix;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
			public char[] SecurityType;
			public int AssetType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] Action;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] TradeType;
			public double InitialQuantity;
			public double RemainingQuantity;
			public double LimitPrice;
			public double StopPrice;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
			public char[] SpecialConditions;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
			public char[] TIFSession;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
			public char[] TIFExpiration;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] DisplayStatus;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] RoutingStatus;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] ReceivedDateTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] ReportedDateTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] CancelDateTime;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] DestRoutingMode;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] DestOptionExchange;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] DestResponseDescription;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] ActDestRoutingMode;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] ActDestOptionExchange;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] ActDestResponseDescription;
			public int RoutingDisplaySize;
			/// <summary>
			/// NumFills is a count inside the record. The fill array itself comes through
			/// GotTransactionCallback's own count and pointer.
			/// </summary>
			public int NumFills;
			public double AverageFillPrice;
			public double TotalFillCommission;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
			public char[] LastExecutionDateTime;
			public int PutCall;
			public int OpenClose;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public char[] TrailingStopMethod;
			public double FilledQuantity;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 84)]
			public char[] Reserved;
		}
	}
}

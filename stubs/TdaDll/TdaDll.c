/*
 * Stand-in for TDADLL.dll, the broker's native API that 012's Api.cs declares and that can't be had.
 * Built as libTdaDll.so beside VeltaLia.Tda.dll; the dllmap in VeltaLia.Tda.dll.config points Api.cs's
 * name and its decorated entry points (TDAStart@4...) at it.
 * A plain in-process broker for stocks. TDAStart logs in the user set by TDASetLoginInfo against
 * VELTALIA_TDA_USERS ("user:password,..."; "demo:demo" when unset) and reports LoginFailed for any
 * other. The user has one account "<user>-1" with 100000 cash. Level 1 of each subscribed symbol walks
 * one cent every 500 ms from a start taken from its name, with five levels of book a side for level 2.
 * Backfill gives bars computed the same way (minute bars of 09:30-16:00 UTC on weekdays; daily bars).
 * Orders are strings of key=value pairs joined by '~': clientorderid, accountid, action (buy, sell,
 * sellshort, buytocover), quantity, symbol, ordtype (market, limit, stop_market, stop_limit), price,
 * actprice (the stop), expire (day, gtc), orderid (cancel, modify). They are acknowledged through the
 * OrderAck callback ("OrderAck"/"OrderReject", "CancelAck"/"CancelReject", "ModifyAck"/"ModifyReject",
 * with "clientorderid=..~orderid=..[~error=..]"; a modify replaces the order by a new order number) and
 * their states and fills come through GotTransaction; market orders fill at once at the ask/bid,
 * limit and stop orders when the price reaches them. Times are Unix seconds; dates yyyymmdd.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#pragma pack(push, 1)
typedef struct { char AccountID[32], Description[64]; int Associated, Unified, Express, OptDirect, StkDirect, APEX, Level2, StockTrading,
	MarginTrading, OptionTrading, StreamingNews, Level1, Timeout, NYSEDelayed, NASDAQDelayed, OPRADelayed, AMEXDelayed;
	char Professional[4], Reserved[76]; } AccountInfo;
typedef struct { char Account[32]; int DayTrader, RoundTrips, ClosingTransactionsOnly, InCall, InPotentialCall; double v[50]; } Balances;
typedef struct { int Sequence; double Open, High, Low, Close; int Volume, Time, Date; } BfItem;
typedef struct { double Open, High, Low, Close; long long Volume; int Date; } HistItem;
typedef struct { char Account[32], OrderNumber[32], ID[32], Symbol[32], Action[4]; double Quantity, Price, Commission; char TimeStamp[16]; } Fill;
typedef struct { char MMID[4]; double Price; int Size; } L2Record;
typedef struct { char MMID[4]; double Price; int Size, TimeStamp; } LIIRecordNew;
typedef struct { int Typ, PairedShares, ImbalanceShares, ImbalanceSide; double CurrentRefPrice, FarIndicative, NearIndicative; int PriceVariance; } NOIIData;
typedef struct { char Account[32], Symbol[32], SymWithPrefix[32], Name[64]; int AssetType; char CUSIP[12]; int AccountType; double ClosePrice;
	char PositionType[12]; double AveragePrice, Quantity; char Reserved[40]; } Position;
typedef struct { char Symbol[32]; long long ChangeFieldMask, ChangeFieldMask2; double Bid, Ask, Last, High, Low, PrevClose, Open, Change, High52, Low52;
	int Tick; long long Volume; int BidSize, AskSize, Lastsize, BidExchange, AskExchange, Exchange, TradeTime, QuoteTime, TradeDate, QuoteDate;
	double IslandBid, IslandAsk; long long IslandVolume; int IslandBidSize, IslandAskSize; char Name[32]; int Marginable, Shortable;
	double Volatility; int TradeID, Digits; double PE, Dividend, Yield, NAV, Fund; char ExchangeName[20], DividendDate[12]; int OpenInterest;
	double TimeValue, Delta, Gamma, Theta, Vega, Rho, fMH_Last; int nMH_LastSize, tMH_TradeDate, tMH_TradeTime; double fMH_Change;
	int bMH_IsQuote, bMH_IsTrade; double fInOutOfMoney, fStrikePrice; char ContractType[4], UnderlyingSymbol[16]; int nExpMonth, nDaysToExp;
	char Reserved[68]; } Quote;
typedef struct { char Account[32], OrderNumber[32], RootOrderNumber[32], ParentOrderNumber[32]; int Cancelable, Editable, ComplexOption, Enhanced;
	char EnhancedOrderType[32], Relationship[32], OptionStrategy[32], OrderType[4], Symbol[32], SymbolWithPrefix[32], SecurityType[64];
	int AssetType; char Action[4], TradeType[4]; double InitialQuantity, RemainingQuantity, LimitPrice, StopPrice; char SpecialConditions[4],
	TIFSession[12], TIFExpiration[12], DisplayStatus[16], RoutingStatus[16], ReceivedDateTime[16], ReportedDateTime[16], CancelDateTime[16],
	DestRoutingMode[16], DestOptionExchange[16], DestResponseDescription[16], ActDestRoutingMode[16], ActDestOptionExchange[16],
	ActDestResponseDescription[16]; int RoutingDisplaySize, NumFills; double AverageFillPrice, TotalFillCommission; char LastExecutionDateTime[16];
	int PutCall, OpenClose; char TrailingStopMethod[8]; double FilledQuantity; char Reserved[84]; } Transaction;
#pragma pack(pop)

enum { GotBackfill = 1, GotMessage = 3, GotNews = 4, GotPositions = 5, GotTransactions = 6, L2Data = 8, OrderAck = 9, StatusChange = 10,
	Ping = 11, L1Data = 13, GotBalances = 14, GotLastOrderStatus = 15, GotPandL = 18, TVL2Data = 19, GotHistBackfill = 21, EVENTS = 22 };
enum { Idle = 1, LoggingIn, LoginFailed, LoggedIn, StartedMainRequest, Running, ConnectionDied, ChunkTimeOut, SystemTemporarilyUnavailable,
	LogoutFailed, LoggedOut, KeepAliveValid, KeepAliveInvalid };
enum { Level1 = 1, Level2, ISDL, ARCA, News, LevelIINew = 7 };

typedef void (*BackfillCb)(int, int, const char *, int, void *, const char *);
typedef void (*BalancesCb)(int, int, Balances *);
typedef void (*LastOrderStatusCb)(int, int, const char *, const char *);
typedef void (*MessageCb)(int, int, const char *);
typedef void (*PandLCb)(int, int, const char *, double, double, double);
typedef void (*TransactionCb)(int, int, int, Transaction *, int, Fill *);
typedef void (*L1Cb)(int, int, Quote *);
typedef void (*L2Cb)(int, int, const char *, int, int, int, int, L2Record *, L2Record *);
typedef void (*AckCb)(int, int, const char *, const char *);
typedef void (*PositionsCb)(int, int, int, Position *);
typedef void (*StatusCb)(int, int, int, int);
typedef void (*TVL2Cb)(int, int, const char *, int, int, LIIRecordNew *, LIIRecordNew *, NOIIData *);

#define TICK 0.01
#define LEVELS 5
#define MAXS 8
#define MAXY 64
#define MAXO 1024
#define MAXF 2048

typedef struct { int used, passback1, passback2; void *cb[EVENTS]; } Subscriber;
typedef struct { char symbol[32]; double price, open, high, low; long long volume; int l1, l2, l2new, sub; unsigned seed; } Symbol;
typedef struct { int num, client, sub, qty, filled, buy, type, state; double limit, stop, avg; char symbol[32], action[4], client_id[32]; } Order;
typedef struct { char symbol[32]; double qty, avg; } Holding;
enum { Open, Filled, Canceled, Replaced };
static const char *status_names[] = { "Open", "Filled", "Canceled", "Replaced" };
enum { Market, Limit, Stop, StopLimit };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t publisher;
static int session, status = Idle, running;
static char user[64], password[64], account[64];
static Subscriber subscribers[MAXS];
static Symbol symbols[MAXY]; static int nsymbols;
static Order orders[MAXO]; static int norders;
static Fill fills[MAXF]; static int nfills;
static Holding holdings[MAXY]; static int nholdings;
static double cash, realized;

static void init_lock(void)
{
	static int done;
	pthread_mutexattr_t attr;
	if (done) return;
	done = 1;
	pthread_mutexattr_init(&attr);
	pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
	pthread_mutex_init(&lock, &attr);
}

#define EACH_CB(event, type, sub) for (int s_ = 0; s_ < MAXS; s_++) if (subscribers[s_].used && (sub < 0 || s_ + 1 == sub) && subscribers[s_].cb[event]) \
	((type) subscribers[s_].cb[event])(subscribers[s_].passback1, subscribers[s_].passback2,

static void set_status(int newStatus)
{
	int old = status;
	status = newStatus;
	EACH_CB(StatusChange, StatusCb, -1) old, newStatus);
}

static void copy(char *to, size_t size, const char *from)
{
	memset(to, 0, size);
	strncpy(to, from, size - 1);
}

static Symbol *find_symbol(const char *name, int create)
{
	unsigned h = 5381;
	for (int i = 0; i < nsymbols; i++)
		if (!strcmp(symbols[i].symbol, name)) return &symbols[i];
	if (!create || nsymbols == MAXY) return NULL;
	Symbol *y = &symbols[nsymbols++];
	memset(y, 0, sizeof *y);
	copy(y->symbol, sizeof y->symbol, name);
	for (const char *c = name; *c; c++) h = h * 33 + (unsigned char) *c;
	y->seed = h;
	y->price = y->open = y->high = y->low = 10 + (h % 20000) * TICK;
	return y;
}

static Holding *find_holding(const char *name)
{
	for (int i = 0; i < nholdings; i++)
		if (!strcmp(holdings[i].symbol, name)) return &holdings[i];
	if (nholdings == MAXY) return NULL;
	Holding *h = &holdings[nholdings++];
	memset(h, 0, sizeof *h);
	copy(h->symbol, sizeof h->symbol, name);
	return h;
}

static void stamp(char *to, size_t size, time_t t)
{
	struct tm tm;
	gmtime_r(&t, &tm);
	strftime(to, size, "%Y%m%d%H%M%S", &tm);
}

/* the order's state and its fills through GotTransaction */
static void report(Order *o)
{
	Transaction t;
	Fill f[MAXF];
	int n = 0;
	memset(&t, 0, sizeof t);
	copy(t.Account, sizeof t.Account, account);
	snprintf(t.OrderNumber, sizeof t.OrderNumber, "%d", o->num);
	copy(t.Symbol, sizeof t.Symbol, o->symbol);
	copy(t.Action, sizeof t.Action, o->action);
	copy(t.OrderType, sizeof t.OrderType, o->type == Market ? "M" : o->type == Limit ? "L" : o->type == Stop ? "S" : "SL");
	t.InitialQuantity = o->qty;
	t.RemainingQuantity = o->qty - o->filled;
	t.FilledQuantity = o->filled;
	t.LimitPrice = o->limit;
	t.StopPrice = o->stop;
	t.AverageFillPrice = o->avg;
	t.Cancelable = t.Editable = o->state == Open;
	copy(t.DisplayStatus, sizeof t.DisplayStatus, status_names[o->state]);
	for (int i = 0; i < nfills && n < MAXF; i++)
		if (atoi(fills[i].OrderNumber) == o->num) f[n++] = fills[i];
	t.NumFills = n;
	EACH_CB(GotTransactions, TransactionCb, o->sub) 1, &t, n, f);
}

static void fill(Order *o, double price)
{
	int size = o->qty - o->filled, sign = o->buy ? 1 : -1;
	Holding *h = find_holding(o->symbol);
	Fill *f = nfills < MAXF ? &fills[nfills++] : &fills[MAXF - 1];
	memset(f, 0, sizeof *f);
	copy(f->Account, sizeof f->Account, account);
	snprintf(f->OrderNumber, sizeof f->OrderNumber, "%d", o->num);
	snprintf(f->ID, sizeof f->ID, "%d", nfills);
	copy(f->Symbol, sizeof f->Symbol, o->symbol);
	copy(f->Action, sizeof f->Action, o->action);
	f->Quantity = size;
	f->Price = price;
	stamp(f->TimeStamp, sizeof f->TimeStamp, time(NULL));
	o->avg = (o->avg * o->filled + price * size) / o->qty;
	o->filled = o->qty;
	o->state = Filled;
	if (h)
	{
		double newQty = h->qty + sign * size;
		if (h->qty == 0 || (h->qty > 0) == (sign > 0))
			h->avg = (h->avg * (h->qty < 0 ? -h->qty : h->qty) + price * size) / (newQty < 0 ? -newQty : newQty);
		else
		{
			double closed = (h->qty < 0 ? -h->qty : h->qty) < size ? (h->qty < 0 ? -h->qty : h->qty) : size;
			realized += closed * (price - h->avg) * (h->qty > 0 ? 1 : -1);
			if (newQty != 0 && (newQty > 0) != (h->qty > 0)) h->avg = price;
		}
		h->qty = newQty;
		if (h->qty == 0) h->avg = 0;
	}
	cash -= sign * size * price;
	report(o);
}

static void match(Symbol *y)
{
	double bid = y->price - TICK, ask = y->price + TICK;
	for (int i = 0; i < norders; i++)
	{
		Order *o = &orders[i];
		if (o->state != Open || strcmp(o->symbol, y->symbol)) continue;
		if ((o->type == Stop || o->type == StopLimit) && (o->buy ? y->price >= o->stop : y->price <= o->stop))
			o->type = o->type == Stop ? Market : Limit;
		if (o->type == Market) fill(o, o->buy ? ask : bid);
		else if (o->type == Limit && (o->buy ? ask <= o->limit : bid >= o->limit)) fill(o, o->limit);
	}
}

static void publish(Symbol *y)
{
	time_t now = time(NULL);
	struct tm tm;
	gmtime_r(&now, &tm);
	if (y->l1)
	{
		Quote q;
		memset(&q, 0, sizeof q);
		copy(q.Symbol, sizeof q.Symbol, y->symbol);
		q.ChangeFieldMask = 1 | 2 | 4 | 8 | 16 | 64 | 2048 | 4096 | 8192 | 16384;
		q.Bid = y->price - TICK; q.Ask = y->price + TICK; q.Last = y->price;
		q.High = y->high; q.Low = y->low; q.Open = y->open; q.PrevClose = y->open;
		q.Volume = y->volume; q.BidSize = 100 * (1 + rand_r(&y->seed) % 9); q.AskSize = 100 * (1 + rand_r(&y->seed) % 9);
		q.Lastsize = 100 * (1 + rand_r(&y->seed) % 5);
		q.TradeTime = q.QuoteTime = (int) now;
		q.TradeDate = q.QuoteDate = (tm.tm_year + 1900) * 10000 + (tm.tm_mon + 1) * 100 + tm.tm_mday;
		EACH_CB(L1Data, L1Cb, y->sub) &q);
	}
	if (y->l2 || y->l2new)
	{
		L2Record bids[LEVELS], asks[LEVELS];
		LIIRecordNew nbids[LEVELS], nasks[LEVELS];
		NOIIData noii;
		memset(&noii, 0, sizeof noii);
		for (int i = 0; i < LEVELS; i++)
		{
			memcpy(bids[i].MMID, "STUB", 4); memcpy(asks[i].MMID, "STUB", 4);
			bids[i].Price = y->price - TICK * (i + 1); asks[i].Price = y->price + TICK * (i + 1);
			bids[i].Size = 100 * (i + 1 + rand_r(&y->seed) % 5); asks[i].Size = 100 * (i + 1 + rand_r(&y->seed) % 5);
			memcpy(nbids[i].MMID, "STUB", 4); memcpy(nasks[i].MMID, "STUB", 4);
			nbids[i].Price = bids[i].Price; nasks[i].Price = asks[i].Price;
			nbids[i].Size = bids[i].Size; nasks[i].Size = asks[i].Size;
			nbids[i].TimeStamp = nasks[i].TimeStamp = (int) now;
		}
		if (y->l2) EACH_CB(L2Data, L2Cb, y->sub) y->symbol, LEVELS, LEVELS, LEVELS, LEVELS, bids, asks);
		if (y->l2new) EACH_CB(TVL2Data, TVL2Cb, y->sub) y->symbol, LEVELS, LEVELS, nbids, nasks, &noii);
	}
}

static void *publish_loop(void *arg)
{
	(void) arg;
	while (running)
	{
		usleep(500000);
		pthread_mutex_lock(&lock);
		for (int i = 0; running && i < nsymbols; i++)
		{
			Symbol *y = &symbols[i];
			y->price += (rand_r(&y->seed) % 3 - 1) * TICK;
			if (y->price < TICK) y->price = TICK;
			if (y->price > y->high) y->high = y->price;
			if (y->price < y->low) y->low = y->price;
			y->volume += 100 * (1 + rand_r(&y->seed) % 5);
			publish(y);
			match(y);
		}
		pthread_mutex_unlock(&lock);
	}
	return NULL;
}

static int valid_login(void)
{
	const char *users = getenv("VELTALIA_TDA_USERS");
	char buf[1024], *entry, *save = NULL;
	snprintf(buf, sizeof buf, "%s", users && *users ? users : "demo:demo");
	for (entry = strtok_r(buf, ",", &save); entry; entry = strtok_r(NULL, ",", &save))
	{
		char *colon = strchr(entry, ':');
		if (colon && strlen(user) == (size_t) (colon - entry) && !strncmp(entry, user, colon - entry) && !strcmp(colon + 1, password))
			return 1;
	}
	return 0;
}

/* value of key in a key=value~key=value string */
static int field(const char *s, const char *key, char *value, size_t size)
{
	size_t n = strlen(key);
	for (const char *p = s; p && *p; p = strchr(p, '~') ? strchr(p, '~') + 1 : NULL)
		if (!strncmp(p, key, n) && p[n] == '=')
		{
			const char *end = strchr(p + n + 1, '~');
			size_t len = end ? (size_t) (end - p - n - 1) : strlen(p + n + 1);
			if (len >= size) len = size - 1;
			memcpy(value, p + n + 1, len);
			value[len] = 0;
			return 1;
		}
	value[0] = 0;
	return 0;
}

static int date_of(const char *s)
{
	return atoi(s);
}

static time_t utc(int date, int minutes)
{
	struct tm tm;
	memset(&tm, 0, sizeof tm);
	tm.tm_year = date / 10000 - 1900; tm.tm_mon = date / 100 % 100 - 1; tm.tm_mday = date % 100;
	tm.tm_min = minutes;
	return timegm(&tm);
}

int TDAGetDLLVer(void) { return 1; }
int TDAInitSession(int logLevel) { init_lock(); return session = 1; }
int TDASetLogFile(const char *logFile) { return 0; }
int TDASetHTTPTimeout(int s, int timeout) { return 0; }
int TDASetL1SubFields(int s, const char *fields) { return 0; }
int TDASetLoginSite(int s, const char *site) { return 0; }
int TDASetProxy(int s, const char *a, int b, const char *c, int d, const char *e, const char *f, int g) { return 0; }
int TDASetSourceApp(int s, const char *app) { return 0; }

int TDASetLoginInfo(int s, const char *loginName, const char *pwd)
{
	copy(user, sizeof user, loginName ? loginName : "");
	copy(password, sizeof password, pwd ? pwd : "");
	return 0;
}

int TDARegisterSubscriber(int s, int passback1, int passback2)
{
	for (int i = 0; i < MAXS; i++)
		if (!subscribers[i].used)
		{
			memset(&subscribers[i], 0, sizeof subscribers[i]);
			subscribers[i].used = 1; subscribers[i].passback1 = passback1; subscribers[i].passback2 = passback2;
			return i + 1;
		}
	return -1;
}

int TDAUnregisterSubscriber(int s, int sub)
{
	if (sub < 1 || sub > MAXS) return -1;
	pthread_mutex_lock(&lock);
	subscribers[sub - 1].used = 0;
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDASetCallback(int s, int sub, int eventId, void *callback)
{
	if (sub < 1 || sub > MAXS || eventId < 0 || eventId >= EVENTS) return -1;
	subscribers[sub - 1].cb[eventId] = callback;
	return 0;
}

int TDAStart(int s)
{
	if (s != session || running) return -1;
	pthread_mutex_lock(&lock);
	set_status(LoggingIn);
	if (!valid_login())
	{
		set_status(LoginFailed);
		EACH_CB(GotMessage, MessageCb, -1) "Login failed: invalid user name or password");
		pthread_mutex_unlock(&lock);
		return 0;
	}
	snprintf(account, sizeof account, "%s-1", user);
	cash = 100000; realized = 0; nsymbols = norders = nfills = nholdings = 0;
	set_status(LoggedIn);
	running = 1;
	set_status(Running);
	pthread_create(&publisher, NULL, publish_loop, NULL);
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDAStop(int s)
{
	if (!running) return -1;
	running = 0;
	pthread_join(publisher, NULL);
	pthread_mutex_lock(&lock);
	set_status(LoggedOut);
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDATerminateSession(int s)
{
	if (running) TDAStop(s);
	memset(subscribers, 0, sizeof subscribers);
	status = Idle;
	session = 0;
	return 0;
}

int TDAKeepAlive(int s)
{
	pthread_mutex_lock(&lock);
	if (running) set_status(KeepAliveValid), set_status(Running);
	pthread_mutex_unlock(&lock);
	return running ? 0 : -1;
}

int TDAGetAccountIDs(int s, char *buf, int length)
{
	if (!running || length <= 0) return 0;
	copy(buf, length, account);
	return 1;
}

int TDAGetAccountInfo(int s, const char *acct, AccountInfo *info)
{
	if (!running || strcmp(acct, account)) return -1;
	memset(info, 0, sizeof *info);
	copy(info->AccountID, sizeof info->AccountID, account);
	copy(info->Description, sizeof info->Description, "Stand-in account");
	info->StockTrading = info->MarginTrading = info->Level1 = info->Level2 = info->StreamingNews = 1;
	return 0;
}

int TDASubscribe(int s, int sub, const char *list, int type)
{
	char buf[1024], *name, *save = NULL;
	if (!running) return -1;
	snprintf(buf, sizeof buf, "%s", list);
	pthread_mutex_lock(&lock);
	for (name = strtok_r(buf, ",", &save); name; name = strtok_r(NULL, ",", &save))
	{
		Symbol *y = find_symbol(name, 1);
		if (!y) continue;
		y->sub = sub;
		if (type == Level1) y->l1 = 1;
		else if (type == Level2) y->l2 = 1;
		else if (type == LevelIINew) y->l2new = 1;
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDAUnsubscribe(int s, int sub, const char *list, int type)
{
	char buf[1024], *name, *save = NULL;
	snprintf(buf, sizeof buf, "%s", list);
	pthread_mutex_lock(&lock);
	for (name = strtok_r(buf, ",", &save); name; name = strtok_r(NULL, ",", &save))
	{
		Symbol *y = find_symbol(name, 0);
		if (!y) continue;
		if (type == Level1) y->l1 = 0;
		else if (type == Level2) y->l2 = 0;
		else if (type == LevelIINew) y->l2new = 0;
	}
	pthread_mutex_unlock(&lock);
	return 0;
}

/* minute bars of candleSize minutes, 09:30-16:00 UTC on weekdays from fromDate to toDate (yyyymmdd) */
int TDARequestBackfillForDates(int s, int sub, const char *symbol, const char *fromDate, const char *toDate, int candleSize)
{
	int n = 0, max = 0;
	BfItem *items;
	unsigned seed = 0;
	double price;
	if (!running || candleSize <= 0) return -1;
	for (time_t day = utc(date_of(fromDate), 0); day <= utc(date_of(toDate), 0); day += 86400) max += 390 / candleSize + 1;
	items = calloc(max + 1, sizeof *items);
	for (const char *c = symbol; *c; c++) seed = seed * 33 + (unsigned char) *c;
	price = 10 + (seed % 20000) * TICK;
	for (time_t day = utc(date_of(fromDate), 0); day <= utc(date_of(toDate), 0); day += 86400)
	{
		struct tm tm;
		gmtime_r(&day, &tm);
		if (tm.tm_wday == 0 || tm.tm_wday == 6) continue;
		for (int minute = 570 + candleSize; minute <= 960 && n < max; minute += candleSize)
		{
			time_t end = day + minute * 60;
			struct tm e;
			BfItem *b = &items[n];
			gmtime_r(&end, &e);
			b->Sequence = n++;
			b->Open = price;
			b->High = b->Low = price;
			for (int k = 0; k < 4; k++)
			{
				price += (rand_r(&seed) % 3 - 1) * TICK;
				if (price < TICK) price = TICK;
				if (price > b->High) b->High = price;
				if (price < b->Low) b->Low = price;
			}
			b->Close = price;
			b->Volume = 100 * (1 + rand_r(&seed) % 50);
			b->Time = e.tm_hour * 10000 + e.tm_min * 100 + e.tm_sec;
			b->Date = (e.tm_year + 1900) * 10000 + (e.tm_mon + 1) * 100 + e.tm_mday;
		}
	}
	EACH_CB(GotBackfill, BackfillCb, sub) symbol, n, items, "");
	free(items);
	return 0;
}

/* daily bars (freqType DAILY) of the weekdays from fromDate to toDate (yyyymmdd) */
int TDARequestHistBackfill(int s, int sub, const char *symbol, const char *fromDate, const char *toDate, const char *freqType)
{
	int n = 0, max;
	HistItem *items;
	unsigned seed = 0;
	double price;
	if (!running) return -1;
	if (strcasecmp(freqType, "DAILY"))
	{
		EACH_CB(GotHistBackfill, BackfillCb, sub) symbol, 0, NULL, "Unsupported frequency");
		return 0;
	}
	max = (int) ((utc(date_of(toDate), 0) - utc(date_of(fromDate), 0)) / 86400) + 1;
	if (max < 1) max = 1;
	items = calloc(max, sizeof *items);
	for (const char *c = symbol; *c; c++) seed = seed * 33 + (unsigned char) *c;
	price = 10 + (seed % 20000) * TICK;
	for (time_t day = utc(date_of(fromDate), 0); day <= utc(date_of(toDate), 0) && n < max; day += 86400)
	{
		struct tm tm;
		gmtime_r(&day, &tm);
		if (tm.tm_wday == 0 || tm.tm_wday == 6) continue;
		HistItem *h = &items[n++];
		h->Open = h->High = h->Low = price;
		for (int k = 0; k < 20; k++)
		{
			price += (rand_r(&seed) % 3 - 1) * TICK * 5;
			if (price < TICK) price = TICK;
			if (price > h->High) h->High = price;
			if (price < h->Low) h->Low = price;
		}
		h->Close = price;
		h->Volume = 10000 * (1 + rand_r(&seed) % 100);
		h->Date = (tm.tm_year + 1900) * 10000 + (tm.tm_mon + 1) * 100 + tm.tm_mday;
	}
	EACH_CB(GotHistBackfill, BackfillCb, sub) symbol, n, items, "");
	free(items);
	return 0;
}

int TDARequestBalancesAndPositions(int s, const char *acct)
{
	Balances b;
	Position p[MAXY];
	int n = 0;
	double stocks = 0;
	if (!running || strcmp(acct, account)) return -1;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nholdings; i++)
	{
		Symbol *y = find_symbol(holdings[i].symbol, 0);
		stocks += holdings[i].qty * (y ? y->price : holdings[i].avg);
		if (holdings[i].qty == 0) continue;
		memset(&p[n], 0, sizeof p[n]);
		copy(p[n].Account, sizeof p[n].Account, account);
		copy(p[n].Symbol, sizeof p[n].Symbol, holdings[i].symbol);
		copy(p[n].PositionType, sizeof p[n].PositionType, holdings[i].qty > 0 ? "LONG" : "SHORT");
		p[n].Quantity = holdings[i].qty < 0 ? -holdings[i].qty : holdings[i].qty;
		p[n].AveragePrice = holdings[i].avg;
		p[n].ClosePrice = y ? y->open : holdings[i].avg;
		n++;
	}
	memset(&b, 0, sizeof b);
	copy(b.Account, sizeof b.Account, account);
	b.v[0] = cash;					/* CashBalance */
	b.v[4] = stocks;				/* LongStockValue */
	b.v[14] = cash + stocks;		/* AccountValue */
	b.v[47] = 2 * (cash + stocks);	/* StockBuyingPower */
	b.v[49] = cash;					/* AvailableFundsForTrading */
	EACH_CB(GotBalances, BalancesCb, -1) &b);
	EACH_CB(GotPositions, PositionsCb, -1) n, p);
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDARequestPandL(int s, const char *acct)
{
	double unrealized = 0;
	if (!running || strcmp(acct, account)) return -1;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < nholdings; i++)
	{
		Symbol *y = find_symbol(holdings[i].symbol, 0);
		if (y) unrealized += holdings[i].qty * (y->price - holdings[i].avg);
	}
	EACH_CB(GotPandL, PandLCb, -1) account, realized + unrealized, realized, unrealized);
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDARequestLastOrderStatus(int s, const char *acct)
{
	char text[64];
	if (!running || strcmp(acct, account)) return -1;
	pthread_mutex_lock(&lock);
	snprintf(text, sizeof text, norders ? "%d %s" : "none", norders ? orders[norders - 1].num : 0, norders ? status_names[orders[norders - 1].state] : "");
	EACH_CB(GotLastOrderStatus, LastOrderStatusCb, -1) account, text);
	pthread_mutex_unlock(&lock);
	return 0;
}

int TDARequestTransactions(int s, const char *acct, const char *extra)
{
	if (!running || strcmp(acct, account)) return -1;
	pthread_mutex_lock(&lock);
	for (int i = 0; i < norders; i++) report(&orders[i]);
	pthread_mutex_unlock(&lock);
	return 0;
}

static void ack(int sub, const char *type, const char *client, int num, const char *error)
{
	char msg[256];
	snprintf(msg, sizeof msg, "clientorderid=%s~orderid=%d%s%s", client, num, error ? "~error=" : "", error ? error : "");
	EACH_CB(OrderAck, AckCb, sub) type, msg);
}

int TDAOrderCommand(int s, int sub, int equityType, int submitType, const char *order)
{
	char client[32], acct[64], action[16], qty[16], symbol[32], type[16], price[32], stop[32], id[16];
	const char *error = NULL;
	Order *o = NULL;
	if (!running) return -1;
	field(order, "clientorderid", client, sizeof client); field(order, "accountid", acct, sizeof acct);
	field(order, "action", action, sizeof action); field(order, "quantity", qty, sizeof qty);
	field(order, "symbol", symbol, sizeof symbol); field(order, "ordtype", type, sizeof type);
	field(order, "price", price, sizeof price); field(order, "actprice", stop, sizeof stop); field(order, "orderid", id, sizeof id);
	pthread_mutex_lock(&lock);
	if (submitType != 1)
		for (int i = 0; i < norders; i++)
			if (orders[i].num == atoi(id)) o = &orders[i];
	if (submitType == 3)
	{
		if (!o || o->state != Open) ack(sub, "CancelReject", client, atoi(id), o ? "Order can't be cancelled" : "Unknown order");
		else { o->state = Canceled; ack(sub, "CancelAck", client, o->num, NULL); report(o); }
		pthread_mutex_unlock(&lock);
		return 0;
	}
	int t = !strcmp(type, "market") ? Market : !strcmp(type, "limit") ? Limit : !strcmp(type, "stop_market") ? Stop : !strcmp(type, "stop_limit") ? StopLimit : -1;
	if (strcmp(acct, account)) error = "Unknown account";
	else if (atoi(qty) <= 0) error = "Quantity must be greater than 0";
	else if (t < 0) error = "Unknown order type";
	else if ((t == Limit || t == StopLimit) && atof(price) <= 0) error = "Invalid limit price";
	else if ((t == Stop || t == StopLimit) && atof(stop) <= 0) error = "Invalid stop price";
	else if (strcmp(action, "buy") && strcmp(action, "sell") && strcmp(action, "sellshort") && strcmp(action, "buytocover")) error = "Unknown action";
	else if (norders == MAXO) error = "Too many orders";
	else if (submitType == 5 && (!o || o->state != Open)) error = o ? "Order can't be changed" : "Unknown order";
	if (error)
	{
		ack(sub, submitType == 5 ? "ModifyReject" : "OrderReject", client, atoi(id), error);
		pthread_mutex_unlock(&lock);
		return 0;
	}
	if (o)
	{
		o->state = Replaced;	/* a modify replaces the order by a new one */
		report(o);
	}
	Order *n = &orders[norders];
	memset(n, 0, sizeof *n);
	n->num = 5000 + norders++;
	n->sub = sub; n->qty = atoi(qty); n->type = t; n->limit = atof(price); n->stop = atof(stop); n->state = Open;
	n->buy = !strcmp(action, "buy") || !strcmp(action, "buytocover");
	copy(n->symbol, sizeof n->symbol, symbol);
	copy(n->action, sizeof n->action, n->buy ? "B" : "S");
	ack(sub, submitType == 5 ? "ModifyAck" : "OrderAck", client, n->num, NULL);
	report(n);
	Symbol *y = find_symbol(symbol, 1);
	if (y) match(y);
	pthread_mutex_unlock(&lock);
	return 0;
}

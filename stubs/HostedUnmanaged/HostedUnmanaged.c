/*
 * Stand-in for VeltaLia.Hosted.Unmanaged.dll, the native broker and price API that 009's Api.cs
 * declares and that can't be had. Built as libVeltaLiaHostedUnmanaged.so beside VeltaLia.Hosted.dll;
 * the dllmap in VeltaLia.Hosted.dll.config points Api.cs's name at it.
 * A plain in-process broker: Connect checks the user and password against VELTALIA_HOSTED_USERS
 * ("user:password,..."; "demo:demo" when unset) and refuses any other; the user has one account
 * "<user>!Demo!Demo" (account!fcm!ib) with 100000 cash. Each subscribed ticker's price walks one
 * 0.25 step every 500 ms from a start taken from its name; last, bid, ask and five depth levels a
 * side are called back. Orders are accepted, changed and cancelled; market orders fill at once at
 * the ask/bid, limit and stop orders when the price reaches them, each fill calling back the fill,
 * the order line, the position and the account's cash and realized profit.
 * Enum values are the core's: OrderType Market 0 Limit 1 Stop 2 StopLimit 3; OrderAction Buy 0
 * BuyToCover 1 Sell 2 SellShort 3; OrderState Accepted 0 Cancelled 1 Filled 2 Rejected 8 Working 9;
 * MarketDataType Ask 0 Bid 1 Last 2 DailyHigh 3 DailyLow 4 DailyVolume 5; ConnectionStatus
 * Disconnected 0 Connected 3; AccountItem CashValue 1 RealizedProfitLoss 9. Times are Unix seconds.
 */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef void (*AccountCb)(const char *, const char *, const char *);
typedef void (*AccountItemCb)(const char *, const char *, const char *, int, double);
typedef void (*LineUpdateCb)(const char *, const char *, const char *, const char *, const char *, int, int, int, int, int,
	double, double, int, int, int, double, const char *);
typedef void (*MarketCb)(const char *, int, double, int, int);
typedef void (*OrderFillCb)(const char *, const char *, const char *, const char *, const char *, const char *, int, int, int,
	double, int, int);
typedef void (*OrderRejectCb)(const char *, const char *, const char *, int, int, const char *, int);
typedef void (*PositionCb)(const char *, const char *, const char *, const char *, const char *, int, double);
typedef void (*PriceUpdateCb)(const char *, const char *, int);
typedef void (*StatusCb)(int, int, const char *, int);
typedef void (*TraceCb)(const char *);

enum { Market, Limit, Stop, StopLimit };
enum { Accepted = 0, Cancelled = 1, Filled = 2, Rejected = 8, Working = 9 };
enum { Ask, Bid, Last, DailyHigh, DailyLow, DailyVolume };
enum { Failure, NotCancelled, NotModified, RejectedOrder };
#define TICK 0.25
#define LEVELS 5
#define MAXT 64
#define MAXO 1024

typedef struct { char exchange[32], ticker[64]; double price, high, low; int volume, md, depth, levels; double bids[LEVELS], asks[LEVELS]; unsigned seed; } Ticker;
typedef struct { int num, context, type, action, qty, tif, state, filled; double limit, stop, avg; char exchange[32], ticker[64]; } Order;
typedef struct { char exchange[32], ticker[64]; int size; double avg; } Position;

static AccountCb accountCb; static AccountItemCb accountItemCb; static TraceCb infoCb, traceCb; static LineUpdateCb lineCb;
static MarketCb dataCb, depthCb; static OrderFillCb fillCb; static OrderRejectCb rejectCb; static PositionCb positionCb;
static PriceUpdateCb priceCb; static StatusCb statusCb;

static pthread_mutex_t lock;
static pthread_t publisher;
static volatile int connected;
static char account[64], fcm[] = "Demo", ib[] = "Demo";
static double cash, realized;
static Ticker tickers[MAXT]; static int ntickers;
static Order orders[MAXO]; static int norders;
static Position positions[MAXT]; static int npositions;
static int executions;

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

static Ticker *find_ticker(const char *exchange, const char *ticker, int create)
{
	unsigned h = 5381;
	const char *c;
	for (int i = 0; i < ntickers; i++)
		if (!strcmp(tickers[i].ticker, ticker) && !strcmp(tickers[i].exchange, exchange)) return &tickers[i];
	if (!create || ntickers == MAXT) return NULL;
	Ticker *t = &tickers[ntickers++];
	memset(t, 0, sizeof *t);
	snprintf(t->exchange, sizeof t->exchange, "%s", exchange);
	snprintf(t->ticker, sizeof t->ticker, "%s", ticker);
	for (c = ticker; *c; c++) h = h * 33 + (unsigned char) *c;
	t->seed = h;
	t->price = t->high = t->low = 50 + (h % 4000) * TICK;
	return t;
}

static Position *find_position(const char *exchange, const char *ticker)
{
	for (int i = 0; i < npositions; i++)
		if (!strcmp(positions[i].ticker, ticker) && !strcmp(positions[i].exchange, exchange)) return &positions[i];
	if (npositions == MAXT) return NULL;
	Position *p = &positions[npositions++];
	memset(p, 0, sizeof *p);
	snprintf(p->exchange, sizeof p->exchange, "%s", exchange);
	snprintf(p->ticker, sizeof p->ticker, "%s", ticker);
	return p;
}

static Order *find_order(int num)
{
	for (int i = 0; i < norders; i++)
		if (orders[i].num == num) return &orders[i];
	return NULL;
}

static void line(Order *o, const char *text)
{
	if (lineCb) lineCb(account, fcm, ib, o->exchange, o->ticker, o->num, o->context, o->type, o->action, o->qty, o->limit, o->stop,
		o->tif, o->state, o->filled, o->avg, text);
}

static void account_items(void)
{
	if (!accountItemCb) return;
	accountItemCb(account, fcm, ib, 1, cash);		/* CashValue */
	accountItemCb(account, fcm, ib, 9, realized);	/* RealizedProfitLoss */
}

/* fills the rest of an order at price: fill, order line, position, account values */
static void fill(Order *o, double price)
{
	int size = o->qty - o->filled, sign = (o->action == 0 || o->action == 1) ? 1 : -1;
	char execId[32];
	Position *p = find_position(o->exchange, o->ticker);
	snprintf(execId, sizeof execId, "%d", ++executions);
	o->avg = (o->avg * o->filled + price * size) / o->qty;
	o->filled = o->qty;
	o->state = Filled;
	if (p)
	{
		int newSize = p->size + sign * size;
		if (p->size == 0 || (p->size > 0) == (sign > 0))
			p->avg = (p->avg * abs(p->size) + price * size) / abs(newSize);
		else
		{
			int closed = abs(p->size) < size ? abs(p->size) : size;
			realized += closed * (price - p->avg) * (p->size > 0 ? 1 : -1);
			if ((newSize > 0) != (p->size > 0) && newSize != 0) p->avg = price;
		}
		p->size = newSize;
		if (p->size == 0) p->avg = 0;
	}
	cash -= sign * size * price;
	if (fillCb) fillCb(account, fcm, ib, o->exchange, o->ticker, execId, o->action, o->num, size, price, 0, (int) time(NULL));
	line(o, "");
	if (p && positionCb) positionCb(account, fcm, ib, o->exchange, o->ticker, p->size, p->avg);
	account_items();
}

/* works the orders of one ticker against its current bid/ask */
static void match(Ticker *t)
{
	double bid = t->price - TICK, ask = t->price + TICK;
	for (int i = 0; i < norders; i++)
	{
		Order *o = &orders[i];
		int buy = o->action == 0 || o->action == 1;
		if (o->state != Working || strcmp(o->ticker, t->ticker) || strcmp(o->exchange, t->exchange)) continue;
		if ((o->type == Stop || o->type == StopLimit) && (buy ? t->price >= o->stop : t->price <= o->stop))
			o->type = o->type == Stop ? Market : Limit;	/* triggered */
		if (o->type == Market) fill(o, buy ? ask : bid);
		else if (o->type == Limit && (buy ? ask <= o->limit : bid >= o->limit)) fill(o, o->limit);
	}
}

static void publish(Ticker *t)
{
	int now = (int) time(NULL);
	double bids[LEVELS], asks[LEVELS];
	if (t->md && dataCb)
	{
		dataCb(t->ticker, Last, t->price, 1 + rand_r(&t->seed) % 10, now);
		dataCb(t->ticker, Bid, t->price - TICK, 10 + rand_r(&t->seed) % 50, now);
		dataCb(t->ticker, Ask, t->price + TICK, 10 + rand_r(&t->seed) % 50, now);
		dataCb(t->ticker, DailyHigh, t->high, 0, now);
		dataCb(t->ticker, DailyLow, t->low, 0, now);
		dataCb(t->ticker, DailyVolume, 0, t->volume, now);
	}
	for (int i = 0; i < LEVELS; i++)
	{
		bids[i] = t->price - TICK * (i + 1);
		asks[i] = t->price + TICK * (i + 1);
	}
	if (t->depth && depthCb)
	{
		/* levels that left the book go with volume 0, then the book's levels */
		for (int i = 0; i < t->levels; i++)
		{
			int keepBid = 0, keepAsk = 0;
			for (int j = 0; j < LEVELS; j++) { keepBid |= t->bids[i] == bids[j]; keepAsk |= t->asks[i] == asks[j]; }
			if (!keepBid) depthCb(t->ticker, Bid, t->bids[i], 0, now);
			if (!keepAsk) depthCb(t->ticker, Ask, t->asks[i], 0, now);
		}
		for (int i = 0; i < LEVELS; i++)
		{
			depthCb(t->ticker, Bid, bids[i], 10 * (i + 1) + rand_r(&t->seed) % 10, now);
			depthCb(t->ticker, Ask, asks[i], 10 * (i + 1) + rand_r(&t->seed) % 10, now);
		}
		memcpy(t->bids, bids, sizeof bids);
		memcpy(t->asks, asks, sizeof asks);
		t->levels = LEVELS;
	}
	else
		t->levels = 0;
}

static void *publish_loop(void *arg)
{
	(void) arg;
	while (connected)
	{
		usleep(500000);
		pthread_mutex_lock(&lock);
		for (int i = 0; connected && i < ntickers; i++)
		{
			Ticker *t = &tickers[i];
			t->price += (rand_r(&t->seed) % 3 - 1) * TICK;
			if (t->price < TICK) t->price = TICK;
			if (t->price > t->high) t->high = t->price;
			if (t->price < t->low) t->low = t->price;
			t->volume += 1 + rand_r(&t->seed) % 10;
			publish(t);
			match(t);
		}
		pthread_mutex_unlock(&lock);
	}
	return NULL;
}

static int valid_login(const char *user, const char *pwd)
{
	const char *users = getenv("VELTALIA_HOSTED_USERS");
	char buf[1024], *entry, *save = NULL;
	snprintf(buf, sizeof buf, "%s", users && *users ? users : "demo:demo");
	for (entry = strtok_r(buf, ",", &save); entry; entry = strtok_r(NULL, ",", &save))
	{
		char *colon = strchr(entry, ':');
		if (colon && !strncmp(entry, user, colon - entry) && strlen(user) == (size_t) (colon - entry) && !strcmp(colon + 1, pwd))
			return 1;
	}
	return 0;
}

int Init(void)
{
	init_lock();
	return 0;
}

int Reset(void)
{
	accountCb = NULL; accountItemCb = NULL; infoCb = traceCb = NULL; lineCb = NULL; dataCb = depthCb = NULL;
	fillCb = NULL; rejectCb = NULL; positionCb = NULL; priceCb = NULL; statusCb = NULL;
	return 0;
}

int Connect(const char *appID, const char *instDir, const char *admin, const char *domainName, const char *brokerServer,
	const char *domainServer, const char *licenseServer, const char *loggerServer, const char *user, const char *pwd,
	const char *admPoint, const char *mdPoint, const char *tsPoint, const char *logFilePath)
{
	init_lock();
	if (connected) return 2;
	if (!user || !pwd || !valid_login(user, pwd)) return 1;

	pthread_mutex_lock(&lock);
	snprintf(account, sizeof account, "%s", user);
	cash = 100000; realized = 0; ntickers = norders = npositions = executions = 0;
	connected = 1;
	if (infoCb) infoCb("stand-in broker: logged in");
	if (accountCb) accountCb(account, fcm, ib);
	account_items();
	if (statusCb) statusCb(3, 3, "", 0);
	pthread_create(&publisher, NULL, publish_loop, NULL);
	pthread_mutex_unlock(&lock);
	return 0;
}

int Disconnect(void)
{
	if (!connected) return 1;
	connected = 0;
	pthread_join(publisher, NULL);
	return 0;
}

int GetPriceInfo(const char *exchange, const char *ticker)
{
	if (!connected) return 1;
	if (priceCb) priceCb(exchange, ticker, ticker && *ticker);
	return 0;
}

void Subscribe(const char *exchange, const char *ticker, int marketData, int marketDepth)
{
	pthread_mutex_lock(&lock);
	Ticker *t = find_ticker(exchange, ticker, 1);
	if (t)
	{
		t->md = marketData;
		if (!marketDepth && t->depth && depthCb)
			for (int i = 0; i < t->levels; i++)
			{
				depthCb(t->ticker, Bid, t->bids[i], 0, (int) time(NULL));
				depthCb(t->ticker, Ask, t->asks[i], 0, (int) time(NULL));
			}
		t->depth = marketDepth;
		t->levels = 0;
	}
	pthread_mutex_unlock(&lock);
}

int Submit(const char *acct, const char *f, const char *i, const char *exchange, const char *ticker, int orderType, int action,
	int quantity, double limitPrice, double stopPrice, int tif, int context)
{
	const char *error = NULL;
	if (!connected) error = "Not connected";
	else if (strcmp(acct, account)) error = "Unknown account";
	else if (quantity <= 0) error = "Quantity must be greater than 0";
	else if ((orderType == Limit || orderType == StopLimit) && limitPrice <= 0) error = "Invalid limit price";
	else if ((orderType == Stop || orderType == StopLimit) && stopPrice <= 0) error = "Invalid stop price";
	else if (norders == MAXO) error = "Too many orders";
	pthread_mutex_lock(&lock);
	if (error)
	{
		if (rejectCb) rejectCb(acct, f, i, 0, context, error, RejectedOrder);
		pthread_mutex_unlock(&lock);
		return 1;
	}
	Order *o = &orders[norders];
	memset(o, 0, sizeof *o);
	o->num = 1000 + norders++;
	o->context = context; o->type = orderType; o->action = action; o->qty = quantity; o->tif = tif;
	o->limit = limitPrice; o->stop = stopPrice;
	snprintf(o->exchange, sizeof o->exchange, "%s", exchange);
	snprintf(o->ticker, sizeof o->ticker, "%s", ticker);
	o->state = Accepted;
	line(o, "");
	o->state = Working;
	line(o, "");
	Ticker *t = find_ticker(exchange, ticker, 1);
	if (t) match(t);
	pthread_mutex_unlock(&lock);
	return 0;
}

int Change(const char *acct, const char *f, const char *i, const char *exchange, const char *ticker, int orderId, int orderType,
	double limitPrice, double stopPrice, int quantity)
{
	pthread_mutex_lock(&lock);
	Order *o = find_order(orderId);
	if (!connected || !o || o->state != Working || quantity < o->filled || quantity <= 0)
	{
		if (rejectCb) rejectCb(acct, f, i, orderId, o ? o->context : 0, o ? "Order can't be changed" : "Unknown order", NotModified);
		pthread_mutex_unlock(&lock);
		return 1;
	}
	o->type = orderType; o->limit = limitPrice; o->stop = stopPrice; o->qty = quantity;
	line(o, "");
	Ticker *t = find_ticker(exchange, ticker, 0);
	if (t) match(t);
	pthread_mutex_unlock(&lock);
	return 0;
}

int Cancel(const char *acct, const char *f, const char *i, int orderId)
{
	pthread_mutex_lock(&lock);
	Order *o = find_order(orderId);
	if (!connected || !o || o->state != Working)
	{
		if (rejectCb) rejectCb(acct, f, i, orderId, o ? o->context : 0, o ? "Order can't be cancelled" : "Unknown order", NotCancelled);
		pthread_mutex_unlock(&lock);
		return 1;
	}
	o->state = Cancelled;
	line(o, "");
	pthread_mutex_unlock(&lock);
	return 0;
}

void RegisterAccount(AccountCb cb) { accountCb = cb; }
void RegisterAccountItem(AccountItemCb cb) { accountItemCb = cb; }
void RegisterInfo(TraceCb cb) { infoCb = cb; }
void RegisterLineUpdate(LineUpdateCb cb) { lineCb = cb; }
void RegisterMarketData(MarketCb cb) { dataCb = cb; }
void RegisterMarketDepth(MarketCb cb) { depthCb = cb; }
void RegisterOrderFill(OrderFillCb cb) { fillCb = cb; }
void RegisterOrderReject(OrderRejectCb cb) { rejectCb = cb; }
void RegisterPositionUpdate(PositionCb cb) { positionCb = cb; }
void RegisterPriceUpdate(PriceUpdateCb cb) { priceCb = cb; }
void RegisterStatus(StatusCb cb) { statusCb = cb; }
void RegisterTrace(TraceCb cb) { traceCb = cb; }

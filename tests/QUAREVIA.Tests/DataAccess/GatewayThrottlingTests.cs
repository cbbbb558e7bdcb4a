/*
 * Tests two gateway behaviours: that queued commands are sent at a limited rate, and that margin
 * inquiries retry correctly. The first test registers hand-written doubles in the shared component
 * container, logs a real gateway session on through a recording channel and measures when each
 * queued command reaches that channel. The second drives the margin-info queue with a gateway
 * proxy from DomainTestDoubles and a step timer, so a timeout and a late report can be played in a
 * fixed order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using QUAREVIA.Trader.Core.ComponentFramework;
using QUAREVIA.Trader.Core.Logger;
using QUAREVIA.Trader.DataAccess.AuthServiceWebReference;
using QUAREVIA.Trader.DataAccess.Gateway;
using QUAREVIA.Trader.DataAccess.Gateway.GatewayAuthentificationManager;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol;
using QUAREVIA.Trader.DataAccess.Gateway.Protocol.UEName;
using QUAREVIA.Trader.DataAccess.Network;
using QUAREVIA.Trader.DataAccess.Network.Unicaster;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.Configuration;
using QUAREVIA.Trader.DataAccess.Network.Unicaster.FailoverStrategy;
using QUAREVIA.Trader.DataAccess.SCWebService;
using QUAREVIA.Trader.DataAccess.SessionManager;
using QUAREVIA.Trader.DataAccess.SessionManager.ConnectionState;
using QUAREVIA.Trader.Domain.OrderRouting.Margins;
using QUAREVIA.Tests.Gateway;
using Xunit;

namespace QUAREVIA.Tests.DataAccess
{
    /// <summary>
    /// Shares the DataAccess components collection with the other tests that register in the one
    /// container, so they do not run at the same time.
    /// </summary>
    [Collection(DataAccessComponents.Collection)]
    public class GatewayThrottlingTests
    {
        [Fact]
        public void QueuedCommandsLeaveAtMostOneEveryTenMilliseconds()
        {
            DataAccessComponents.RegisterLogger();
            var logger = ComponentHome<ILogger>.GetComponent();
            var channel = new RecordingChannel();
            DataAccessComponents.Register<IUENameProvider>(new ApiUENameProvider("T"));
            DataAccessComponents.Register<IFrameworkLifecycle>(new FrameworkLifecycleImpl(logger));
            DataAccessComponents.Register<IUnicasterFramework>(new OneChannelUnicaster(channel));
            DataAccessComponents.Register<IConnectionStatusMonitor>(new ConnectionStatusMonitorImpl());
            var sessionManager = new FakeSessionManager();
            DataAccessComponents.Register<ISessionManager>(sessionManager);

            var session = new GatewaySessionImpl(sessionManager, new GatewayAuthentificationManagerImpl(), logger, new XmlTransformerImpl());
            // The channel is up, so Connect starts the logon, which is sent at once.
            session.Connect();
            Assert.Single(channel.Sent);

            // A first command readies the command's serialization, whose first use takes longer than the interval.
            session.ExecuteCommand(new CollateralsCommand(42, report => { }));
            Assert.True(channel.WaitForCount(2, TimeSpan.FromSeconds(5)), "the first command was not sent");

            const int commands = 5;
            // Read from the same stopwatch that stamps each send, so the gaps below are measured
            // on one clock.
            double queued = channel.Now;
            for (int i = 0; i < commands; i++)
                session.ExecuteCommand(new CollateralsCommand(42, report => { }));
            Assert.True(channel.WaitForCount(2 + commands, TimeSpan.FromSeconds(5)), "queued commands were not sent");
            // Commands are queued, not sent on the caller's thread.
            Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, channel.Threads.Skip(1));
            // The k-th is taken from the queue no earlier than k intervals after the first was queued
            // (each is serialized after it is taken, so two sends may still come close together).
            var times = channel.Times.Skip(2).ToList();
            for (int i = 0; i < times.Count; i++)
                Assert.True(times[i] - queued >= (i + 1) * 10 - 2, "command " + i + " left " + (times[i] - queued) + " ms after the first was queued");
            // Every send after the logon, the first command and the five queued ones, must be a
            // COLLINQ message.
            Assert.All(channel.Sent.Skip(1), xml => Assert.Contains("<COLLINQ", xml));
            // Logging off drops the logon timeout still pending.
            session.Disconnect();
        }

        [Fact]
        public void AMarginReportLateForATimedOutInquiryLeavesItsRetryInPlace()
        {
            DataAccessComponents.RegisterLogger();
            // Clears the synchronization context before the queue is built.
            Synchronizer.Context = null;
            var sent = new List<CollateralsCommand>();
            var gateway = QUAREVIA.Tests.Domain.DomainTestDoubles.create<IGatewaySession>((name, args) =>
            {
                if (name == "ExecuteCommand") sent.Add((CollateralsCommand)args[0]);
                // The proxy reports the gateway as connected and returns null for every other
                // call.
                return name == "get_IsConnected" ? (object)true : null;
            });
            var timer = new StepTimer();
            var queue = new MarginInfoQueue(gateway, ComponentHome<ILogger>.GetComponent(), new NoMargins(), 0, 1000, 60000, timer, 10);
            GatewayRig.OnContext(() =>
            {
                queue.StartDataUpdate(42);
                // Each Fire(42) runs the single callback that is then pending under id 42: first
                // the throttle delay, then the request timeout.
                timer.Fire(42); // the throttle delay ends and the inquiry is sent
                // Its report is on its way to the context when the request times out.
                sent[0].DispatchResponse(new GatewayCollateralReport { InquiryId = sent[0].InquiryId, AccountId = "42" });
                timer.Fire(42);
                return 0;
            });
            // The late report has been dropped by now; the retry still asks again.
            Assert.Equal(2, GatewayRig.OnContext(() => { timer.Fire(42); return sent.Count; }));
        }

        /// <summary>A timer whose callbacks run when the test fires them.</summary>
        private sealed class StepTimer : QUAREVIA.Trader.Core.Utility.ISharedTimer<int>
        {
            private readonly Dictionary<int, Action> _callbacks = new Dictionary<int, Action>();
            /// <summary>
            /// Dictionary.Add throws ArgumentException if the same id is already pending.
            /// </summary>
            public void AddCallback(int callbackId, SendOrPostCallback callback, object callbackState, TimeSpan timeout) { _callbacks.Add(callbackId, () => callback(callbackState)); }
            public void Remove(int callbackId) { _callbacks.Remove(callbackId); }
            public void Clear() { _callbacks.Clear(); }

            public void Fire(int callbackId)
            {
                Action callback;
                if (!_callbacks.TryGetValue(callbackId, out callback))
                    return;
                // The entry is removed before the callback runs, so the callback can register the
                // same id again, as a retry does.
                _callbacks.Remove(callbackId);
                callback();
            }
        }

        private sealed class NoMargins : IMarginDataListener
        {
            public void ProcessMarginDataResponse(int accountId, decimal? totalMargin, decimal? purchasingPower, decimal? profitLoss, string currency) { }
        }

        private sealed class RecordingChannel : IOutboundChannel
        {
            private readonly Stopwatch _clock = Stopwatch.StartNew();
            private readonly object _syncRoot = new object();
            public readonly List<string> Sent = new List<string>();
            public readonly List<double> Times = new List<double>();
            public readonly List<int> Threads = new List<int>();
            public double Now { get { return _clock.Elapsed.TotalMilliseconds; } }

            /// <summary>
            /// Polls every 5 ms, checking the count under the lock, and returns false if the count
            /// is not reached before the deadline.
            /// </summary>
            public bool WaitForCount(int count, TimeSpan timeout)
            {
                var deadline = DateTime.UtcNow + timeout;
                while (DateTime.UtcNow < deadline)
                {
                    lock (_syncRoot)
                        if (Sent.Count >= count) return true;
                    Thread.Sleep(5);
                }
                return false;
            }

            /// <summary>
            /// Stamps the time, thread and ASCII text of each payload together under one lock so
            /// the three lists stay index-aligned; it always reports success.
            /// </summary>
            public bool Send(PayloadDataType payloadType, byte[] payloadData)
            {
                lock (_syncRoot)
                {
                    Times.Add(_clock.Elapsed.TotalMilliseconds);
                    Threads.Add(Thread.CurrentThread.ManagedThreadId);
                    Sent.Add(System.Text.Encoding.ASCII.GetString(payloadData));
                }
                return true;
            }

            public void Subscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber) { }
            public void Unsubscribe(PayloadDataType payloadDataType, Action<PayloadBase> subscriber) { }
            public bool HasValidSession { get { return true; } }
            public bool IsConnectedAndHasValidSession { get { return true; } }
            public event Action<ConnectionQualityEstimatedEventArgs> ConnectionQualityEstimated { add { } remove { } }
            public event Action<ChannelFailoverEventArgs> ChannelFailover { add { } remove { } }
            public void SetFailoverStrategy(IFailoverStrategyFactory failoverStrategyFactory) { }
            public void Dispose() { }
        }

        private sealed class OneChannelUnicaster : IUnicasterFramework
        {
            private readonly IOutboundChannel _channel;
            public OneChannelUnicaster(IOutboundChannel channel) { _channel = channel; }
            /// <summary>
            /// Every channel request returns the one recording channel, so all session traffic is
            /// captured there.
            /// </summary>
            public IOutboundChannel GetChannel(UnicasterChannels channel) { return _channel; }
            public IOutboundChannel GetChannel(UnicasterChannels channel, bool autoCreate) { return _channel; }
            public void ConfigureChannel(UnicasterChannels channel, IList<TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken) { }
            public void ConfigureChannel(UnicasterChannels channel, IList<TargetConfiguration> targetConfigurations, uint securityId, byte[] securityToken, int subsystemId) { }
            public IServerChannel CreateServerChannel() { throw new NotSupportedException(); }
            public void StopReconnectingChannels() { }
            public void Start() { }
            public void Stop() { }
            public void Dispose() { }
        }

        /// <summary>
        /// Reports a user who is already authenticated in demo mode; logon, logoff and the
        /// web-service setters do nothing.
        /// </summary>
        private sealed class FakeSessionManager : ISessionManager
        {
            public event Action<CancelEventArgs> OnReauthenticationError { add { } remove { } }
            public string UserName { get { return "trader"; } }
            public string Password { get; set; } = "secret";
            public bool OneTimePasswordNeeded { get; set; }
            public int GatewayTraderId { get { return 1; } }
            public IEnumerable<string> NewsServers { get { return new string[0]; } }
            public string ClientId { get; set; } = "test";
            public bool DemoMode { get { return true; } }
            public AuthenticationResult AuthResult { get { return null; } }
            public bool IsAuthenticated { get { return true; } }
            public void Logon(string userName, string password, bool demo, EventHandler<SessionManagerResponseArgs> processLogOnFinished) { }
            public void Logoff(EventHandler<SessionManagerResponseArgs> processLogOffFinished) { }
            public void LogoffAndCloseChannels() { }
            public void LogoffFromAuthService() { }
            public void SetSCWebService(ICollection<string> urls, ICollection<string> demoUrls) { }
            public void SetTraderAcceptance(Action<SmartClientWebServiceError, Exception> processSetTraderAcceptance) { }
        }
    }
}

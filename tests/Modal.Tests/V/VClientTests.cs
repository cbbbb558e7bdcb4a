/*
 * Exercises the V.DB HTTP client against a hub running in the same process. The tests cover
 * connecting through a redirecting front hub, writing, peeking, dequeuing and deleting state and
 * requests, and live subscriptions over both read paths. They also check that disposal waits for
 * running handlers, that a stopped hub is reported quickly, and that the command helper disposes
 * the client it opens. Every test builds its own hub through VHub and disposes it with await
 * using, so tests share no hub state.
 */
using System;
using System.Threading.Tasks;
using Modal.API.Commands;
using V.DB;
using V.DB.Messages;
using V.Http.Client;
using VDbHub;
using Xunit;

namespace Modal.Tests.V
{
    public class VClientTests
    {
        [Fact]
        public async Task ConnectsThroughRedirectWithSessionCookie()
        {
            await using var node = new VHub();
            // The front hub only redirects to node; the assert below shows the client kept node's
            // address as its base, so later calls go straight to node.
            await using var front = new VHub(new HubOptions { RedirectTo = node.Uri.ToString() });
            using var client = await front.Connect("Test");
            Assert.Equal(node.Uri, client.BaseAddress);
            // A write and read through the redirected client must reach the node, which is the
            // only hub holding data.
            client.State(new[] { 1, 2 }, "a", "b");
            Assert.Equal(new[] { 1, 2 }, await client.PeekState<int[]>("a", "b"));
        }

        [Fact]
        public async Task WritesPeeksAndDeletes()
        {
            await using var hub = new VHub();
            using var client = await hub.Connect("Test");
            client.State("up", "s", "1");
            // Two requests on the same queue path are peeked back in the order written, 7 then 8.
            client.Request(7, "q", "1");
            client.Request(8, "q", "1");
            Assert.Equal("up", await client.PeekState<string>("s", "1"));
            Assert.Equal(new[] { 7, 8 }, await client.PeekRequest<int>("q", "1"));
            // Dequeuing a count of 1 removes the oldest entry, leaving only 8.
            client.Dequeue(1, "q", "1");
            Assert.Equal(new[] { 8 }, await client.PeekRequest<int>("q", "1"));
            // The test expects the call to return "1", the key deleted under "s", and a later peek
            // of s/1 to find nothing.
            Assert.Equal("1", await client.DeleteStateAsync("s"));
            Assert.Null(await client.PeekState<string>("s", "1"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task SubscribesWithSnapshotLiveAndUnsubscribes(bool webSockets)
        {
            // A 100 ms ping interval means the 400 ms pause below spans several pings, so the live
            // part checks that a subscription survives them.
            await using var hub = new VHub(new HubOptions { PingInterval = TimeSpan.FromMilliseconds(100) });
            using var client = await hub.Connect("Test", webSockets);
            client.State(1, "p", "A");
            var states = new Inbox<Token<int>>();
            var pulses = new Inbox<Token<string>>();
            // The "*" segment matches every key under "p", so the existing p/A arrives in the
            // snapshot and later p/B arrives live.
            var sub = await client.Subscribe.ToAsyncValue<int>(VTypes.State, states.Add, "p", "*");
            await client.Subscribe.ToAsyncValue<string>(VTypes.Pulse, pulses.Add, "beat");
            await sub.SnapshotComplete();
            Assert.Equal(1, (await states.Next()).Value);
            await Task.Delay(400); // past several hub pings
            client.State(2, "p", "B");
            client.Pulse("hi", "beat");
            var live = await states.Next();
            Assert.Equal(new[] { "p", "B" }, live.Path);
            Assert.Equal(2, live.Value);
            Assert.Equal("hi", (await pulses.Next()).Value);
            // A deletion comes to the same state handler as a token for p/A carrying the default
            // value 0.
            client.DeleteState("p", "A");
            var deleted = await states.Next();
            Assert.Equal(new[] { "p", "A" }, deleted.Path);
            Assert.Equal(0, deleted.Value);
            // After Unsubscribe, the write of p/C must not reach the inbox within Quiet's 300 ms
            // wait.
            await sub.Unsubscribe();
            Assert.False(sub.IsActive);
            client.State(3, "p", "C");
            Assert.True(await states.Quiet());
        }

        [Fact]
        public async Task DisposeWaitsForTheReceiveLoop()
        {
            await using var hub = new VHub();
            var client = await hub.Connect("Test");
            // RunContinuationsAsynchronously keeps SetResult from running the test's continuation
            // inline on the thread that calls the handler.
            var entered = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var finished = false;
            await client.Subscribe.ToAsyncValue<int>(VTypes.Pulse, async t =>
            {
                entered.SetResult();
                await Task.Delay(500);
                finished = true;
            }, "x");
            client.Pulse(1, "x");
            await entered.Task;
            // Dispose is synchronous and the handler is still inside its 500 ms delay, so finished
            // is only true if Dispose blocked until the handler returned.
            client.Dispose();
            Assert.True(finished);
        }

        [Fact]
        public async Task ReportsALostHubAtOnce()
        {
            var hub = new VHub();
            var lost = new TaskCompletionSource();
            // The client is built directly so the error callback can be inspected; the test
            // expects the loss to come as an error whose first Info entry is "ReadFromWS".
            var client = await VHttpClient.Create(hub.Uri, new UserCredentials { User = "tester", TargetHubName = "Test" }, e => { if (e.Info[0] == "ReadFromWS") lost.TrySetResult(); });
            // The subscription gives the client an open read for the hub's shutdown to break.
            await client.Subscribe.ToAsyncValue<int>(VTypes.State, t => Task.CompletedTask, "x");
            await hub.DisposeAsync();
            // WhenAny bounds the wait at 5 s; the test passes only if the lost signal finishes
            // first.
            Assert.Same(lost.Task, await Task.WhenAny(lost.Task, Task.Delay(5000)));
        }

        [Fact]
        public async Task CommandHelperPeeksThroughAFreshClient()
        {
            await using var hub = new VHub();
            using var writer = await hub.Connect("Test");
            writer.State(42.5, "Price", "1", "PETR4");
            VHttpClient opened = null;
            // The helper is given a factory, and the test keeps the client it creates so it can
            // check that client afterwards.
            var price = await VCommandHelper.Peek<double>(async () => opened = await hub.Connect("Test"), "Price", "1", "PETR4");
            Assert.Equal(42.5, price);
            // An ObjectDisposedException here shows that Peek disposed the client it opened once
            // it had read the price.
            await Assert.ThrowsAsync<ObjectDisposedException>(() => opened.PeekState<double>("Price", "1", "PETR4"));
        }
    }
}

/*
 * Runs one request–response exchange over the store. It subscribes to pulses on the path, queues a
 * request tagged with a fresh id, and gathers the matching parts by index until Count of them have
 * arrived or the timeout passes. The subscription is taken before the request is queued, so early
 * parts are caught, and it is ended whichever way the wait ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace V.DB.DataRequests
{
    public static class DataRequestMonitor
    {
        /// <summary>
        /// Queues the request at the path and collects the parts of its answer pulsed back on the
        /// same path, in order. Throws TimeoutException when the whole answer has not come within
        /// timeout milliseconds.
        /// </summary>
        public static async Task<TResponse[]> Execute<TRequest, TResponse>(IVClient client, TRequest request, int timeout, params string[] path)
        {
            var id = Guid.NewGuid().ToString("N");
            // Keyed by Index, so Values come out in index order whatever the arrival order; a
            // repeated index overwrites.
            var parts = new SortedDictionary<int, TResponse>();
            var done = new TaskCompletionSource<TResponse[]>(TaskCreationOptions.RunContinuationsAsynchronously);

            var subscription = await client.Subscribe.ToAsyncValue<DataResponsePart<TResponse>>(VTypes.Pulse, token =>
            {
                var part = token.Value;
                // Pulses for other requests on the same path, and null values, are skipped.
                if (part?.Id == id)
                {
                    lock (parts)
                    {
                        parts[part.Index] = part.Data;
                        // Example: Count 3, parts 2, 0, 1 arrive; the third makes three keys and
                        // the result is ordered 0, 1, 2.
                        if (parts.Count >= part.Count)
                        {
                            done.TrySetResult(parts.Values.ToArray());
                        }
                    }
                }
                return Task.CompletedTask;
            }, path);

            try
            {
                client.Request(new DataRequest<TRequest> { Id = id, Data = request }, path);
                if (await Task.WhenAny(done.Task, Task.Delay(timeout)) != done.Task)
                {
                    throw new TimeoutException($"No answer to {string.Join("/", path)} within {timeout} ms");
                }
                // The task has completed here, so Result does not block.
                return done.Task.Result;
            }
            finally
            {
                await subscription.Unsubscribe();
            }
        }
    }
}

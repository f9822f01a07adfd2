/*
 * Talks to a local application over the named pipe "slobs" by writing one JSON line per request
 * and reading reply lines. The constructor starts TryConnect on a thread-pool task. TryConnect
 * opens a long-lived subscription pipe, sends event subscriptions and starts PollSubscription.
 * PollSubscription reschedules itself and calls FetchSceneCollections for each line it reads; that
 * refresh replaces sceneCollections and runs the registered callbacks. Single requests each open a
 * fresh pipe and run only while connected is true. A failure clears connected and schedules a
 * reconnect, and Dispose stops further reconnect attempts.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.IO;
using System.Threading.Tasks;
using PritaNoService.ButtonConfigurations.Streamlabs;
using Newtonsoft.Json;

namespace PritaNoService.Util.Streamlabs
{
    class SlobsClient : IDisposable
    {
        private readonly string pipeName = "slobs";
        private NamedPipeClientStream subscriptionPipe;
        private StreamReader subscriptionReader;
        private StreamWriter subscriptionWriter;
        /// <summary>
        /// Shared by the request methods, TryConnect and PollSubscription across thread-pool tasks;
        /// when false, requests return "" without touching the pipe.
        /// </summary>
        private bool connected;
        private bool disposed;
        private int connectTimeoutMS = 200;
        /// <summary>
        /// Unix milliseconds of the last accepted scene-collection refresh, used to throttle
        /// FetchSceneCollections.
        /// </summary>
        private long lastCollectionCallTime = 0;
        public List<SceneCollection> sceneCollections = new List<SceneCollection>();
        private List<Action> collectionsCallback = new List<Action>();
        public SlobsClient()
        {
            Task.Run(TryConnect);
        }

        public void Dispose()
        {
            // Set before disposing the pipe: a blocked ReadLine in PollSubscription then fails,
            // its catch schedules TryConnect, and TryConnect returns at once because disposed is
            // true.
            disposed = true;
            subscriptionPipe?.Dispose();
        }

        public void AddCollectionsCallback(Action callback)
        {
            collectionsCallback.Add(callback);
        }

        /// <summary>
        /// Opens a separate pipe per call, sends the request as one line, and returns the first
        /// reply line synchronously; returns "" when not connected or on any failure.
        /// </summary>
        public string SendInstantRequest(ISlobsRequest request)
        {
            if (connected)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(pipeName))
                    using (var reader = new StreamReader(pipe))
                    using (var writer = new StreamWriter(pipe) { NewLine = "\n" })
                    {
                        pipe.Connect(connectTimeoutMS);
                        writer.WriteLine(request.ToJson());
                        writer.Flush();
                        // WaitForPipeDrain blocks until the server has read everything written, so
                        // the reply read starts only after the request was consumed.
                        pipe?.WaitForPipeDrain();
                        return reader.ReadLine();
                    }
                }
                catch
                {
                    // A reconnect is scheduled only if the flag was still set, so failures after
                    // the link is already marked down don't start extra reconnect loops.
                    if (connected)
                    {
                        Task.Run(TryConnect);
                    }
                    connected = false;
                }
            }
            return "";
        }

        /// <summary>
        /// Same pipe handling as SendInstantRequest, but the reply lines are read asynchronously.
        /// </summary>
        public async Task<string> SendAsyncRequest(ISlobsRequest request)
        {
            if (connected)
            {
                try
                {
                    using (var pipe = new NamedPipeClientStream(pipeName))
                    using (var reader = new StreamReader(pipe))
                    using (var writer = new StreamWriter(pipe) { NewLine = "\n" })
                    {
                        pipe.Connect(connectTimeoutMS);
                        writer.WriteLine(request.ToJson());
                        writer.Flush();
                        pipe?.WaitForPipeDrain();
                        // The first reply line is read and discarded; only the second line is
                        // returned.
                        await reader.ReadLineAsync();
                        return await reader.ReadLineAsync();
                    }
                }
                catch
                {
                    if (connected)
                    {
                        Task.Run(TryConnect);
                    }
                    connected = false;
                }
            }
            return "";
        }

        /// <summary>
        /// async void, so callers such as PollSubscription do not wait for it; its own catch
        /// handles failures after the await.
        /// </summary>
        private async void FetchSceneCollections()
        {
            if (connected)
            {
                try
                {
                    long currentTime = ((DateTimeOffset)DateTime.Now).ToUnixTimeMilliseconds();
                    // Skips refreshes within 100 ms of the last accepted one. Events at 0, 40 and
                    // 90 ms give one fetch, and an event at 150 ms gives another. The timestamp is
                    // stored before the request is sent.
                    if (currentTime - lastCollectionCallTime > 100)
                    {
                        lastCollectionCallTime = currentTime;
                        ISlobsRequest r = (new SlobsRequestBuilder())
                            .SetMethod("fetchSceneCollectionsSchema")
                            .SetResource("SceneCollectionsService")
                            .BuildRequest();
                        SceneCollectionResponse response = JsonConvert.DeserializeObject<SceneCollectionResponse>(await SendAsyncRequest(r));
                        // The list is replaced as a whole, then every callback runs on whatever
                        // thread continues after the await.
                        sceneCollections = response.Result.Collections;
                        foreach (Action m in collectionsCallback)
                        {
                            m.Invoke();
                        }
                    }
                }
                catch
                {
                    if (connected)
                    {
                        Task.Run(TryConnect);
                    }
                    connected = false;
                }
            }
            return;
        }

        /// <summary>
        /// Retries until disposed: each failed 200 ms connect frees its pipe and schedules another
        /// attempt on the thread pool.
        /// </summary>
        private void TryConnect()
        {
            if (disposed)
            {
                return;
            }
            try {
                // Each attempt creates a new pipe, reader and writer, replacing the fields that
                // SetupSubscription and PollSubscription use.
                subscriptionPipe = new NamedPipeClientStream(pipeName);
                subscriptionReader = new StreamReader(subscriptionPipe);
                subscriptionWriter = new StreamWriter(subscriptionPipe) { NewLine = "\n" };
                // Waits at most 200 ms; on timeout the catch retries right away, so attempts
                // repeat about every 200 ms until a server answers or the client is disposed.
                subscriptionPipe.Connect(connectTimeoutMS);
                // Set before SetupSubscription; if subscribing throws, the catch clears it again
                // and retries.
                connected = true;
                SetupSubscription();
            }
            catch
            {
                connected = false;
                subscriptionPipe?.Dispose();
                Task.Run(TryConnect);
            }
        }

        /// <summary>
        /// Writes eight JSON-RPC subscription lines, sends them in one flush, waits until the
        /// server has read them, then starts the read loop on another task.
        /// </summary>
        private void SetupSubscription()
        {
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 1,\"method\": \"collectionAdded\",\"params\": {\"resource\": \"SceneCollectionsService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 2,\"method\": \"collectionRemoved\",\"params\": {\"resource\": \"SceneCollectionsService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 2,\"method\": \"collectionUpdated\",\"params\": {\"resource\": \"SceneCollectionsService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 3,\"method\": \"sceneAdded\",\"params\": {\"resource\": \"ScenesService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 4,\"method\": \"sceneRemoved\",\"params\": {\"resource\": \"ScenesService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 5,\"method\": \"sourceAdded\",\"params\": {\"resource\": \"SourcesService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 6,\"method\": \"sourceRemoved\",\"params\": {\"resource\": \"SourcesService\" }}");
            subscriptionWriter.WriteLine("{\"jsonrpc\": \"2.0\",\"id\": 6,\"method\": \"sourceUpdated\",\"params\": {\"resource\": \"SourcesService\" }}");
            subscriptionWriter.Flush();
            subscriptionPipe?.WaitForPipeDrain();
            Task.Run(PollSubscription);
        }

        /// <summary>
        /// Reads one subscription line per run and schedules the next run only while connected, so
        /// clearing connected ends the loop.
        /// </summary>
        private void PollSubscription()
        {
            try
            {
                // Blocks until the next event line arrives; the line's content is not inspected,
                // and any event triggers a collection refresh.
                subscriptionReader.ReadLine();
                FetchSceneCollections();
                if (connected)
                {
                    Task.Run(PollSubscription);
                }
            }
            catch {
                // A read failure, including the pipe being disposed, marks the link down and
                // restarts connection from scratch.
                connected = false;
                Task.Run(TryConnect);
            }
        }
    }
}

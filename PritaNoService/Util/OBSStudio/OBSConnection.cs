/*
 * Keeps a websocket session with a server speaking a JSON request/reply protocol keyed by
 * request-type and message-id, caching source volumes and mute states, scene names, and recording
 * and streaming flags. Send registers a TaskCompletionSource under a fresh message-id and
 * HandleMessage completes it when the matching reply arrives; messages without a message-id are
 * events that HandleEvent applies to the caches. Each connection runs AuthIfRequired and then
 * repopulates sources and scenes, while a disconnection cancels pending requests and empties both
 * lists. SourcesChanged and ScenesChanged tell listeners a cached list changed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Websocket.Client;

namespace PritaNoService.Util.OBSStudio
{
    class OBSConnection : IDisposable
    {
        public event EventHandler SourcesChanged;
        public event EventHandler ScenesChanged;
        /// <summary>
        /// The client's IsRunning is true only while connected, so this is false between a drop and
        /// the next successful reconnect; Reconnect relies on it to decide whether to reconnect at
        /// once.
        /// </summary>
        public bool IsConnected { 
            get
            {
                return Socket != null && Socket.IsRunning;
            } 
        }
        private WebsocketClient Socket;
        private string url;
        /// <summary>
        /// Kept so AuthIfRequired can hash it again with the server's salt and challenge on every
        /// reconnection.
        /// </summary>
        private string password;
        /// <summary>
        /// Pending requests keyed by message-id, locked on itself. An entry is removed when its
        /// reply arrives, and every entry is cancelled when the connection drops.
        /// </summary>
        private Dictionary<string, TaskCompletionSource<JObject>> requests = new Dictionary<string, TaskCompletionSource<JObject>>();
        /// <summary>
        /// Replaced whole by PopulateSources but edited in place by events and the setters, so a
        /// reference taken before a repopulate stops receiving updates afterwards.
        /// </summary>
        public List<PritaNoService.Util.OBSStudio.OBSSource> sources { get; private set; }
        public List<string> scenes { get; private set; }

        public bool isStreaming { get; private set; }

        public bool isRecording { get; private set; }

        public OBSConnection(string url, string password, TimeSpan reconnectInterval)
        {
            this.url = url;
            this.password = password;
            this.sources = new List<PritaNoService.Util.OBSStudio.OBSSource>();
            this.scenes = new List<string>();

            // The factory builds a new ClientWebSocket for each connection attempt, each one
            // asking for the JSON subprotocol.
            Socket = new WebsocketClient(new Uri(url), GetSocketFactory());

            // ErrorReconnectTimeout is the wait before retrying after a failed attempt;
            // ReconnectTimeout forces a reconnect when no message arrives within the interval, so
            // traffic must keep flowing, which calling KeepAlive more often than the interval
            // provides, since each request draws a reply.
            Socket.ErrorReconnectTimeout = reconnectInterval;
            Socket.ReconnectTimeout = reconnectInterval;

            // On disconnect the cached lists are emptied and both events raised, so listeners show
            // empty lists rather than stale names, and the callers still awaiting a reply are
            // cancelled.
            Socket.DisconnectionHappened.Subscribe(info =>
            {
                lock (requests)
                {
                    foreach (var pending in requests.Values)
                    {
                        pending.TrySetCanceled();
                    }
                    requests.Clear();
                }

                sources.Clear();
                SourcesChanged?.Invoke(this, EventArgs.Empty);

                scenes.Clear();
                ScenesChanged?.Invoke(this, EventArgs.Empty);
            });

            // Replies and events both come through here; HandleMessage tells them apart by
            // message-id.
            Socket.MessageReceived.Subscribe(HandleMessage);

            Socket.ReconnectionHappened.Subscribe(info =>
            {
                // ContinueWith runs however authentication ended, faulted or cancelled included,
                // so both lists are requested after every connection, the client reporting the
                // first connection here as well.
                AuthIfRequired().ContinueWith(t =>
                {
                    PopulateSources();
                    PopulateScenes();
                });
            });

            // Connecting begins here, so the ReconnectionHappened handler above must already be
            // subscribed or the first connection's authentication and list population would be
            // missed.
            Socket.Start();
        }

        public void Dispose()
        {
            Socket?.Stop(System.Net.WebSockets.WebSocketCloseStatus.NormalClosure, "Stopping integration");
            Socket?.Dispose();
        }

        /// <summary>
        /// Points the connection at another address and password. A live connection reconnects
        /// with them at once; otherwise the client's next retry takes them.
        /// </summary>
        public void Reconnect(string url, string password)
        {
            this.url = url;
            this.password = password;
            Socket.Url = new Uri(url);
            if (IsConnected)
            {
                Socket.Reconnect();
            }
        }

        public void KeepAlive()
        {
            // The reply is discarded; the request only serves to draw a response that resets the
            // client's no-message timer.
            Send("GetVersion");
        }

        public async Task SetSourceMute(string sourceName, bool muted)
        {
            var fields = new JObject {
                { "source", sourceName },
                { "mute", muted }
            };
            // The cache changes only after the server replies; if the connection drops first, the
            // await throws TaskCanceledException and the cached state stays as it was.
            await Send("SetMute", fields);
            var index = sources.FindIndex(s => s.Name.Equals(sourceName));
            if (index >= 0)
            {
                sources[index].IsMuted = muted;
            }
        }
        public async Task SetSourceVolume(string sourceName, float volume)
        {
            var fields = new JObject {
                { "source", sourceName },
                { "volume", volume },
                { "useDecibel", false }
            };
            // useDecibel false sends volume as a multiplier rather than in decibels, the same
            // scale GetSource reads back.
            await Send("SetVolume", fields);
            var index = sources.FindIndex(s => s.Name.Equals(sourceName));
            if (index >= 0)
            {
                sources[index].Volume = volume;
            }
        }
        public async Task SwitchScene(string sceneName)
        {
            var fields = new JObject()
            {
                { "scene-name", sceneName }
            };
            await Send("SetCurrentScene", fields);

        }

        public async Task ToggleRecording()
        {
            await Send("StartStopRecording");
        }

        public async Task ToggleStreaming()
        {
            await Send("StartStopStreaming");

        }

        private void HandleMessage(ResponseMessage message)
        {
            // Binary frames carry no Text and are ignored.
            if (message.Text == null)
            {
                return;
            }
            var json = JObject.Parse(message.Text);
            if (json["message-id"] != null)
            {
                var requestId = (string)json["message-id"];
                TaskCompletionSource<JObject> completion;
                // The entry is removed under the lock but completed outside it, so code resuming
                // after Send's await does not run while requests is locked. A reply whose id is no
                // longer pending, such as one for a request cancelled by a disconnect, finds
                // nothing and is dropped.
                lock (requests)
                {
                    if (requests.TryGetValue(requestId, out completion))
                    {
                        requests.Remove(requestId);
                    }
                }
                completion?.SetResult(json);
            } else
            {
                HandleEvent(json);
            }
        }
        private async Task<JObject> Send(string requestType, JObject additionalFields = null)
        {
            // A fresh GUID per request keeps ids distinct, so the dictionary Add below does not
            // collide with a pending entry.
            var messageId = Guid.NewGuid().ToString();
            var json = new JObject { { "request-type", requestType } };
            if (additionalFields != null)
            {
                json.Merge(additionalFields);
            }
            json.Add("message-id", messageId);
            var completion = new TaskCompletionSource<JObject>();
            // The entry is registered before the message goes out, so even an immediate reply
            // finds its waiter.
            lock (requests)
            {
                requests.Add(messageId, completion);
            }
            Socket?.Send(json.ToString());
            return await completion.Task;
        }

        private async Task PopulateSources()
        {
            // One GetSourcesList request, then one GetVolume per source awaited in order: ten
            // sources cost eleven round trips before SourcesChanged fires.
            var response = await Send("GetSourcesList");
            var sourceNames = response["sources"].Select(r => (string)r["name"]);
            var newSources = new List<PritaNoService.Util.OBSStudio.OBSSource>();
            foreach(var sourceName in sourceNames)
            {
                var source = await GetSource(sourceName);
                newSources.Add(source);
            }
            // The list is swapped whole, so readers never see a half-built one.
            sources = newSources;
            SourcesChanged?.Invoke(this, EventArgs.Empty);
        }
        private async Task PopulateScenes()
        {
            var response = await Send("GetSceneList");
            var sceneNames = response["scenes"].Select(s => (string)s["name"]);
            scenes = sceneNames.ToList();
            ScenesChanged?.Invoke(this, EventArgs.Empty);
        }

        private async Task<OBSSource> GetSource(string sourceName)
        {
            var fields = new JObject
            {
                { "source", sourceName },
                { "useDecibel", false }
            };
            var response = await Send("GetVolume", fields);
            return new OBSSource(sourceName, (float)response["volume"], (bool)response["muted"]);
        }

        private void HandleEvent(JObject message)
        {
            // Update types not listed below fall through the switch with no effect.
            var updateType = (string)message["update-type"];
            switch (updateType)
            {
                case "SourceVolumeChanged":
                    {
                        var sourceName = (string)message["sourceName"];
                        var volume = (float)message["volume"];
                        // Events naming a source that is not in the cache are ignored.
                        var source = sources.Find(s => s.Name.Equals(sourceName));
                        if (source != null)
                        {
                            source.Volume = volume;
                        }
                        break;
                    }
                case "SourceMuteStateChanged":
                    {
                        var sourceName = (string)message["sourceName"];
                        var muted = (bool)message["muted"];
                        var source = sources.Find(s => s.Name.Equals(sourceName));
                        if (source != null)
                        {
                            source.IsMuted = muted;
                        }
                        break;
                    }
                case "SourceDestroyed":
                    {
                        var sourceName = (string)message["sourceName"];
                        var sourceType = (string)message["sourceType"];
                        // sourceType "scene" routes the change to scenes; any other type is
                        // handled as an entry in sources.
                        if (sourceType.Equals("scene"))
                        {
                            scenes.RemoveAll(s => s.Equals(sourceName));
                            ScenesChanged?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            sources.RemoveAll(s => s.Name.Equals(sourceName));
                            SourcesChanged?.Invoke(this, EventArgs.Empty);
                        }
                        break;
                    }
                case "SourceCreated":
                    {
                        var sourceName = (string)message["sourceName"];
                        var sourceType = (string)message["sourceType"];
                        if (sourceType.Equals("scene"))
                        {
                            scenes.Add(sourceName);
                            ScenesChanged?.Invoke(this, EventArgs.Empty);
                        }
                        else
                        {
                            // The fetch is async, so SourcesChanged fires once the new source is
                            // added, on the thread that received its reply.
                            GetSource(sourceName).ContinueWith(s =>
                            {
                                sources.Add(s.Result);
                                SourcesChanged?.Invoke(this, EventArgs.Empty);
                            }, TaskContinuationOptions.ExecuteSynchronously);
                        }
                        break;
                    }
                case "SourceRenamed":
                    {
                        var previousName = (string)message["previousName"];
                        var newName = (string)message["newName"];
                        var sourceType = (string)message["sourceType"];
                        if (sourceType.Equals("scene"))
                        {
                            // Every entry equal to previousName is renamed, so duplicates all
                            // follow the rename.
                            for (int i = 0; i < scenes.Count; i++)
                            {
                                if (scenes[i].Equals(previousName))
                                {
                                    scenes[i] = newName;
                                }
                            }
                            ScenesChanged?.Invoke(this, EventArgs.Empty);
                        } else
                        {
                            for (int i = 0; i < sources.Count; i++)
                            {
                                if (sources[i].Name.Equals(previousName))
                                {
                                    // The OBSSource object itself is renamed, so anyone holding a
                                    // reference to it sees the new name.
                                    sources[i].Name = newName;
                                }
                            }
                            SourcesChanged?.Invoke(this, EventArgs.Empty);
                        }

                        break;
                    }
                case "RecordingStarted":
                    {
                        // These flags start false and change only through these four events;
                        // connecting does not query the server for them.
                        isRecording = true;
                        break;
                    }
                case "RecordingStopped":
                    {
                        isRecording = false;
                        break;
                    }
                case "StreamingStarted":
                    {
                        isStreaming = true;
                        break;
                    }
                case "StreamingStopped":
                    {
                        isStreaming = false;
                        break;
                    }
            }
        }
        private async Task AuthIfRequired()
        {
            var authRequiredResponse = await Send("GetAuthRequired");
            bool authRequired = (bool)authRequiredResponse["authRequired"];
            if (authRequired)
            {
                string challenge = (string)authRequiredResponse["challenge"];
                string salt = (string)authRequiredResponse["salt"];
                // Two-step hash: secret = Base64(SHA-256(password + salt)), then the sent value =
                // Base64(SHA-256(secret + challenge)), both built by HashEncode.
                var secret = HashEncode(password + salt);
                var authResponse = HashEncode(secret + challenge);
                var auth = new JObject { { "auth", authResponse } };
                await Send("Authenticate", auth);
            }
        }

        /// <summary>
        /// Encodes with ASCII, which replaces any character above 127 with '?' before hashing, and
        /// returns the 44-character Base64 form of the 32-byte digest.
        /// </summary>
        protected String HashEncode(String input)
        {
            using (var sha256 = new SHA256Managed())
            {
                var passbytes = Encoding.ASCII.GetBytes(input);
                var hash = sha256.ComputeHash(passbytes);
                return Convert.ToBase64String(hash);
            }
        }

        private Func<ClientWebSocket> GetSocketFactory()
        {
            return () =>
            {
                // The 5-second KeepAliveInterval makes the socket send its own keep-alive frames,
                // separate from KeepAlive's requests.
                var ws = new ClientWebSocket()
                {
                    Options =
                    {
                            KeepAliveInterval = TimeSpan.FromSeconds(5)
                    }
                };
                // The subprotocol header is set by hand to request the JSON protocol from the
                // server.
                ws.Options.SetRequestHeader("Sec-WebSocket-Protocol", "obswebsocket.json");
                return ws;
            };
        }

    }
}

// Stand-in for the obs-websocket-dotnet package (not served by the registry): the members the
// service calls, speaking obs-websocket protocol 5 over Websocket.Client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using OBSWebsocketDotNet.Communication;
using OBSWebsocketDotNet.Types;
using Websocket.Client;

namespace OBSWebsocketDotNet.Communication
{
    public class ObsDisconnectionInfo
    {
        public string DisconnectReason { get; set; }
    }
}

namespace OBSWebsocketDotNet.Types
{
    public class RecordingStatus
    {
        public bool IsRecording { get; set; }
    }

    public class OutputStatus
    {
        public bool IsActive { get; set; }
    }

    public class SceneBasicInfo
    {
        public string Name { get; set; }
    }

    public class InputBasicInfo
    {
        public string InputName { get; set; }
    }
}

namespace OBSWebsocketDotNet
{
    public class ErrorResponseException : Exception
    {
        public int ErrorCode { get; }
        public ErrorResponseException(string message, int errorCode) : base(message) { ErrorCode = errorCode; }
    }

    public class OBSWebsocket
    {
        private static readonly TimeSpan requestTimeout = TimeSpan.FromSeconds(5);
        private WebsocketClient socket;
        private string password;
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JObject>> pending = new ConcurrentDictionary<string, TaskCompletionSource<JObject>>();

        public event EventHandler Connected;
        public event EventHandler<ObsDisconnectionInfo> Disconnected;

        /// <summary>
        /// True once the server has answered Identify.
        /// </summary>
        public bool IsConnected { get; private set; }

        public void ConnectAsync(string url, string password)
        {
            socket?.Dispose();
            this.password = password;
            socket = new WebsocketClient(new Uri(url), () =>
            {
                var ws = new ClientWebSocket();
                ws.Options.AddSubProtocol("obswebsocket.json");
                return ws;
            });
            socket.IsReconnectionEnabled = false;
            socket.MessageReceived.Subscribe(message => HandleMessage(message.Text));
            socket.DisconnectionHappened.Subscribe(info =>
            {
                IsConnected = false;
                Disconnected?.Invoke(this, new ObsDisconnectionInfo { DisconnectReason = info.Type.ToString() });
            });
            socket.Start();
        }

        public void Disconnect()
        {
            IsConnected = false;
            socket?.Stop(WebSocketCloseStatus.NormalClosure, "Disconnect");
        }

        public RecordingStatus GetRecordStatus() => new RecordingStatus { IsRecording = (bool)Request("GetRecordStatus")["outputActive"] };
        public OutputStatus GetStreamStatus() => new OutputStatus { IsActive = (bool)Request("GetStreamStatus")["outputActive"] };
        public bool GetInputMute(string inputName) => (bool)Request("GetInputMute", new JObject { { "inputName", inputName } })["inputMuted"];
        public void SetInputMute(string inputName, bool inputMuted) => Request("SetInputMute", new JObject { { "inputName", inputName }, { "inputMuted", inputMuted } });
        public void SetCurrentProgramScene(string sceneName) => Request("SetCurrentProgramScene", new JObject { { "sceneName", sceneName } });
        public void StartRecord() => Request("StartRecord");
        public void StopRecord() => Request("StopRecord");
        public void StartStream() => Request("StartStream");
        public void StopStream() => Request("StopStream");

        /// <summary>
        /// The volume is a multiplier, or decibels when volumeDb is true.
        /// </summary>
        public void SetInputVolume(string inputName, float volume, bool volumeDb = false)
        {
            Request("SetInputVolume", new JObject { { "inputName", inputName }, { volumeDb ? "inputVolumeDb" : "inputVolumeMul", volume } });
        }

        public List<SceneBasicInfo> ListScenes()
        {
            return Request("GetSceneList")["scenes"].Select(scene => new SceneBasicInfo { Name = (string)scene["sceneName"] }).ToList();
        }

        public List<InputBasicInfo> GetInputList()
        {
            return Request("GetInputList")["inputs"].Select(input => new InputBasicInfo { InputName = (string)input["inputName"] }).ToList();
        }

        /// <summary>
        /// Sends one request (op 6) and blocks until its response (op 7) arrives.
        /// </summary>
        private JObject Request(string requestType, JObject requestData = null)
        {
            string requestId = Guid.NewGuid().ToString();
            var completion = new TaskCompletionSource<JObject>();
            pending[requestId] = completion;
            var d = new JObject { { "requestType", requestType }, { "requestId", requestId } };
            if (requestData != null)
            {
                d.Add("requestData", requestData);
            }
            socket.Send(new JObject { { "op", 6 }, { "d", d } }.ToString());
            bool answered = completion.Task.Wait(requestTimeout);
            pending.TryRemove(requestId, out _);
            if (!answered)
            {
                throw new TimeoutException(requestType + " was not answered");
            }
            JObject response = completion.Task.Result;
            JToken status = response["requestStatus"];
            if (!(bool)status["result"])
            {
                throw new ErrorResponseException((string)status["comment"] ?? requestType + " failed", (int)status["code"]);
            }
            return response["responseData"] as JObject ?? new JObject();
        }

        private void HandleMessage(string text)
        {
            if (text == null)
            {
                return;
            }
            JObject message = JObject.Parse(text);
            JObject d = (JObject)message["d"];
            // Only Hello, Identified and RequestResponse are handled; events (op 5) and other
            // messages are dropped, unlike the package, which raises its events for them.
            switch ((int)message["op"])
            {
                case 0:
                    var identify = new JObject { { "rpcVersion", 1 } };
                    JToken auth = d["authentication"];
                    if (auth != null)
                    {
                        string secret = HashEncode(password + (string)auth["salt"]);
                        identify.Add("authentication", HashEncode(secret + (string)auth["challenge"]));
                    }
                    socket.Send(new JObject { { "op", 1 }, { "d", identify } }.ToString());
                    break;
                case 2:
                    IsConnected = true;
                    // Connected handlers send requests, whose answers arrive on this thread.
                    Task.Run(() => Connected?.Invoke(this, EventArgs.Empty));
                    break;
                case 7:
                    if (pending.TryGetValue((string)d["requestId"], out var completion))
                    {
                        completion.TrySetResult(d);
                    }
                    break;
            }
        }

        private static string HashEncode(string input)
        {
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }
    }
}

using OBSWebsocketDotNet;
using OBSWebsocketDotNet.Communication;
using OBSWebsocketDotNet.Types;
using System;
using System.Collections.Generic;
using System.Timers;

namespace PritaNoService.Util.OBSStudio
{
    class OBSStudio28Integration : IOBSStudioIntegration
    {
        public bool isRecording
        {
            get
            {
                // When disconnected the && short-circuits to false without sending a request.
                return obsWebsocket.IsConnected && obsWebsocket.GetRecordStatus().IsRecording;
            }
        }

        public bool isStreaming
        {
            get
            {
                return obsWebsocket.IsConnected && obsWebsocket.GetStreamStatus().IsActive;
            }
        }

        private OBSWebsocket obsWebsocket;

        private UICommunicator communicator;
        private string port;
        private string password;

        /// <summary>
        /// A System.Timers.Timer repeats by default, raising Elapsed on a thread-pool thread every
        /// 2 seconds until Dispose stops it.
        /// </summary>
        private Timer reconnectTimer;
        private const int reconnectReattemptIntervalMS = 2000;


        public OBSStudio28Integration(UICommunicator communicator, string port, string password)
        {
            this.communicator = communicator;
            this.port = port;
            this.password = password;

            obsWebsocket = new OBSWebsocket();

            obsWebsocket.Connected += OnConnect;
            obsWebsocket.Disconnected += OnDisconnect;

            reconnectTimer = new Timer(reconnectReattemptIntervalMS);
            reconnectTimer.Elapsed += ReconnectTimer_Elapsed;
            reconnectTimer.Start();

            // One attempt now, so startup does not wait for the first timer tick.
            TryConnect();

            // While disconnected, SendScenes and SendSources return without writing anything, so a
            // UI request made then gets no reply.
            this.communicator.RegisterListener("get-obs28-scenes", body =>
            {
                SendScenes();
            });

            this.communicator.RegisterListener("get-obs28-sources", body =>
            {
                SendSources();
            });
        }

        private void OnDisconnect(object sender, ObsDisconnectionInfo e)
        {
        }

        private void ReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Retries only while down, so the timer never restarts a live session.
            if (!obsWebsocket.IsConnected)
            {
                TryConnect();
            }
        }

        public void Dispose()
        {
            reconnectTimer.Stop();
            reconnectTimer.Dispose();

            if (obsWebsocket.IsConnected)
            {
                obsWebsocket.Disconnect();
            }
        }

        public bool IsSourceMuted(string source)
        {
            if (!obsWebsocket.IsConnected)
            {
                // Both disconnected and a failed lookup report muted, so callers cannot tell muted
                // from unknown.
                return true;
            }

            try
            {
                return obsWebsocket.GetInputMute(source);
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception checking obs 28+ source mute");
                PritaNo.Logger.Write(ex.ToString());
                return true;
            }
        }

        public void SetPassword(string password)
        {
            this.password = password;
            // Connects at once with the new value instead of waiting for the timer; later timer
            // retries use it as well.
            TryConnect();
        }

        public void SetPort(string port)
        {
            this.port = port;
            TryConnect();
        }

        public void SetSourceGain(string source, float volume)
        {
            try
            {
                if (obsWebsocket.IsConnected)
                {
                    // false gives volume as a multiplier rather than in decibels.
                    obsWebsocket.SetInputVolume(source, volume, false);
                }
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception settings obs 28+ source gain");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        public void SwitchScene(string scene)
        {
            try
            {
                if (obsWebsocket.IsConnected)
                {
                    obsWebsocket.SetCurrentProgramScene(scene);
                }
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception switching obs 28+ scene");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        public void ToggleRecording()
        {
            if (!obsWebsocket.IsConnected)
            {
                return;
            }

            try
            {
                // Reads the status and then sends the opposite command: two round trips, so a
                // change made elsewhere between them is not seen.
                if (obsWebsocket.GetRecordStatus().IsRecording)
                {
                    obsWebsocket.StopRecord();
                }
                else
                {
                    obsWebsocket.StartRecord();
                }
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception toggling obs 28+ recording status");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        public void ToggleStreaming()
        {
            if (!obsWebsocket.IsConnected)
            {
                return;
            }

            try
            {
                if (obsWebsocket.GetStreamStatus().IsActive)
                {
                    obsWebsocket.StopStream();
                }
                else
                {
                    obsWebsocket.StartStream();
                }
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception toggling obs 28+ streaming status");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        public void ToggleSourceMute(string source)
        {
            if (!obsWebsocket.IsConnected)
            {
                return;
            }

            try
            {
                // Mute is toggled by a read followed by a write, two separate requests rather than
                // one atomic step.
                bool currentState = obsWebsocket.GetInputMute(source);
                obsWebsocket.SetInputMute(source, !currentState);
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception toggling obs 28+ source mute");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        private void TryConnect()
        {
            try
            {
                // ConnectAsync starts the attempt and returns; success arrives through the
                // Connected event and OnConnect. The host is always the local machine and only the
                // port varies.
                obsWebsocket.ConnectAsync("ws://127.0.0.1:" + port, this.password);
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception connecting to OBS 28+");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        private void OnConnect(object sender, EventArgs e)
        {
            // Every connection pushes both lists unprompted, so the UI is refreshed after each
            // reconnect too.
            this.SendScenes();
            this.SendSources();
        }

        private void SendScenes()
        {
            if (!obsWebsocket.IsConnected)
            {
                return;
            }

            try
            {
                // Only the names are sent; no other scene or input data reaches the UI.
                List<string> scenes = obsWebsocket.ListScenes().ConvertAll(scene => scene.Name);
                communicator.WriteMessage(new MessageBase("get-obs28-scenes", new OBSScenes(scenes)));
            } catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception sending obs 28+ scenes");
                PritaNo.Logger.Write(ex.ToString());
            }
        }

        private void SendSources()
        {
            if (!obsWebsocket.IsConnected)
            {
                return;
            }

            try
            {
                List<string> sources = obsWebsocket.GetInputList().ConvertAll(input => input.InputName);
                communicator.WriteMessage(new MessageBase("get-obs28-sources", new OBSSources(sources)));
            }
            catch (Exception ex)
            {
                PritaNo.Logger.Write("Exception sending obs 28+ sources");
                PritaNo.Logger.Write(ex.ToString());
            }
        }
    }
}

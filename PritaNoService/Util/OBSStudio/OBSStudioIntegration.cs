using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PritaNoService.Util.OBSStudio
{
    /// <summary>
    /// Integration for the old protocol on top of OBSConnection. Its state comes from that
    /// connection's cached lists.
    /// </summary>
    public class OBSStudioIntegration : IOBSStudioIntegration
    {
        /// <summary>
        /// The connection's flag changes only through events and is not reset on disconnect, so the
        /// IsConnected check hides a stale true.
        /// </summary>
        public bool isRecording
        {
            get
            {
                return obsConnection.IsConnected && obsConnection.isRecording;
            }
        }
        public bool isStreaming
        {
            get
            {
                return obsConnection.IsConnected && obsConnection.isStreaming;
            }
        }

        /// <summary>
        /// The loop reads this once per pass, so it stops within one 4 s delay after Dispose.
        /// </summary>
        private bool isDisposed;

        private UICommunicator communicator;
        private string port;
        private string password;

        private OBSConnection obsConnection;
        public OBSStudioIntegration(UICommunicator communicator, string port, string password)
        {
            this.communicator = communicator;
            this.port = port;
            this.password = password;
            // SetPort and SetPassword below reconnect with the new values.
            obsConnection = new OBSConnection("ws://127.0.0.1:" + port, password, TimeSpan.FromSeconds(5));
            // These handlers run on whatever thread the connection raises its events on. On a
            // disconnect the lists are emptied first, so the UI receives empty lists.
            obsConnection.ScenesChanged += (s, e) =>
            {
                SendScenes();
            };
            obsConnection.SourcesChanged += (s, e) =>
            {
                SendSources();
            };
            // The request body is ignored. The reply is the current cache, which stays empty until
            // population after authentication finishes.
            this.communicator.RegisterListener("get-obs-scenes", body =>
            {
                SendScenes();
            });

            this.communicator.RegisterListener("get-obs-sources", body =>
            {
                SendSources();
            });

            // The loop runs on the thread pool and is never awaited.
            Task.Run(KeepConnectionAlive);
        }

        public void Dispose()
        {
            obsConnection.Dispose();
            isDisposed = true;
        }

        /// <summary>
        /// Sends a keep-alive every 4 s until disposed. The 4 s sits below the 5 s reconnect
        /// timeout given above.
        /// </summary>
        private async void KeepConnectionAlive()
        {
            while (!isDisposed)
            {
                if (obsConnection.IsConnected)
                {
                    obsConnection.KeepAlive();
                }
                await Task.Delay(4000);
            }
        }

        public void SetPort(string port)
        {
            // An unchanged value does nothing, so sending the same setting again does not force a
            // reconnect.
            if (!this.port.Equals(port))
            {
                this.port = port;
                obsConnection.Reconnect("ws://127.0.0.1:" + port, password);
            }
        }

        public void SetPassword(string password)
        {
            // The stored port is reused, so the reconnect changes only the password.
            if (!this.password.Equals(password))
            {
                this.password = password;
                obsConnection.Reconnect("ws://127.0.0.1:" + port, password);
            }
        }

        /// <summary>
        /// The volume task is not awaited, and the cached volume changes only when OBS replies.
        /// </summary>
        public void SetSourceGain(string source, float volume)
        {
            if (obsConnection.IsConnected)
            {
                // Names that are not in the cache are ignored, so a gain sent before the lists
                // load is dropped.
                if (obsConnection.sources.FindIndex(s => s.Name.Equals(source)) != -1)
                {
                    // Squaring the knob value maps it to the linear multiplier, e.g. 0.5 becomes
                    // 0.25 and 1 stays 1.
                    obsConnection.SetSourceVolume(source, volume * volume);
                }
            }
        }

        public bool IsSourceMuted(string source)
        {
            if (obsConnection.IsConnected)
            {
                OBSSource obsSource = obsConnection.sources.Find(s => s.Name.Equals(source));
                if (obsSource != null)
                {
                    return obsSource.IsMuted;
                }
            }

            // An unknown source or no connection reads as muted.
            return true;
        }

        public void ToggleSourceMute(string source)
        {
            if (obsConnection.IsConnected)
            {
                if (obsConnection.sources.FindIndex(s => s.Name.Equals(source)) != -1)
                {
                    // The toggle uses the cached state, which events keep current.
                    bool currentState = obsConnection.sources.Find(s => s.Name.Equals(source)).IsMuted;
                    // The cache is updated only after a reply, so two quick toggles both read the
                    // same state and send the same value.
                    obsConnection.SetSourceMute(source, !currentState);
                }
            }
        }
        public void SwitchScene(string scene)
        {
            if (obsConnection.IsConnected)
            {
                obsConnection.SwitchScene(scene);
            }
        }
        public void ToggleStreaming()
        {
            if (obsConnection.IsConnected)
            {
                obsConnection.ToggleStreaming();
            }
        }
        public void ToggleRecording()
        {
            if (obsConnection.IsConnected)
            {
                obsConnection.ToggleRecording();
            }
        }

        private void SendScenes()
        {
            communicator.WriteMessage(new MessageBase("get-obs-scenes", new OBSScenes(obsConnection.scenes)));
        }
        private void SendSources()
        {
            List<string> sourceNames = new List<string>();

            // Only names go to the UI. Volume and mute stay in the cache and are read through
            // IsSourceMuted.
            for (int i = 0; i < obsConnection.sources.Count; i++)
            {
                sourceNames.Add(obsConnection.sources[i].Name);
            }

            communicator.WriteMessage(new MessageBase("get-obs-sources", new OBSSources(sourceNames)));
        }
    }
}

/*
 * Wraps a client for the streaming app's JSON-RPC API. Each action builds a request with the
 * builder, sends it with SendInstantRequest and, where needed, decodes the JSON reply. Streaming
 * status and per-source mute state are read through CachedItem wrappers, each built from a fetch
 * method of this class. The constructor also creates the UI endpoint object, which reads scene
 * collections back through this class, and registers a client callback that resends those
 * collections to the UI.
 */
using PritaNoService.ButtonConfigurations.Streamlabs;
using System.Collections.Generic;

namespace PritaNoService.Util.Streamlabs
{
    public class StreamlabsIntegration : IStreamlabsIntegration
    {
        private SlobsClient client;
        private StreamlabsUIEndpoints endpoints;
        private CachedItem<StreamingStatusResult> streamingStatus;
        /// <summary>
        /// One cache per source id, created the first time that source is queried and kept for the
        /// object's lifetime.
        /// </summary>
        private Dictionary<string, CachedItem<bool>> sourceMuteCache = new Dictionary<string, CachedItem<bool>>();

        public StreamlabsIntegration(UICommunicator communicator)
        {
            client = new SlobsClient();
            endpoints = new StreamlabsUIEndpoints(communicator, this);
            streamingStatus = new CachedItem<StreamingStatusResult>(FetchStreamingStatus, 200);

            client.AddCollectionsCallback(() =>
            {
                endpoints.SendSceneCollections();
            });
        }

        public List<SceneCollection> GetSceneCollections()
        {
            return client.sceneCollections;
        }

        public StreamingStatusResult GetStreamingStatus()
        {
            return streamingStatus.GetValue();
        }

        public bool IsSourceMuted(string sourceId)
        {
            if (!sourceMuteCache.ContainsKey(sourceId))
            {
                // The lambda captures sourceId, so each cache fetches only its own source.
                sourceMuteCache.Add(sourceId, new CachedItem<bool>(() => { return FetchSourceMute(sourceId); }, 200));
            }
            return sourceMuteCache[sourceId].GetValue();
        }

        /// <summary>
        /// Two round trips: getSource on the audio service returns the source's resource id and
        /// current mute flag, then setMuted on that resource sends the inverse. If the reply or its
        /// result is null, nothing is sent.
        /// </summary>
        public void ToggleSourceMute(string sourceId)
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("getSource")
                .SetResource("AudioService")
                .AddArgs(sourceId)
                .BuildRequest();

            var read = client.SendInstantRequest(request);
            var audioRead = Newtonsoft.Json.JsonConvert.DeserializeObject<AudioSourceResponse>(read);
            if (audioRead != null)
            {
                if (audioRead.Result != null)
                {
                    client.SendInstantRequest(SlobsRequestBuilder.NewRequest().SetMethod("setMuted").SetResource(audioRead.Result.ResourceId).AddArgs(!audioRead.Result.Muted).BuildRequest());
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as ToggleSourceMute, then calls setDeflection on the source's
        /// resource with the gain passed unchanged.
        /// </summary>
        public void SetSourceGain(string sourceId, float gain)
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("getSource")
                .SetResource("AudioService")
                .AddArgs(sourceId)
                .BuildRequest();

            var read = client.SendInstantRequest(request);
            var audioRead = Newtonsoft.Json.JsonConvert.DeserializeObject<AudioSourceResponse>(read);
            if (audioRead != null)
            {
                if (audioRead.Result != null)
                {
                    client.SendInstantRequest(SlobsRequestBuilder.NewRequest().SetMethod("setDeflection").SetResource(audioRead.Result.ResourceId).AddArgs(gain).BuildRequest());
                }
            }
        }

        /// <summary>
        /// Sends makeSceneActive to the scenes service with the scene id and ignores the reply.
        /// </summary>
        public async void SwitchToScene(string sceneId)
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("makeSceneActive")
                .SetResource("ScenesService")
                .AddArgs(sceneId)
                .BuildRequest();
            client.SendInstantRequest(request);
        }

        /// <summary>
        /// Each toggle sends one request to the streaming service and discards the response; the
        /// resulting state is read separately through GetStreamingStatus.
        /// </summary>
        public async void ToggleStreaming()
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("toggleStreaming")
                .SetResource("StreamingService")
                .BuildRequest();
            client.SendInstantRequest(request);
        }

        public async void ToggleRecording()
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("toggleRecording")
                .SetResource("StreamingService")
                .BuildRequest();
            client.SendInstantRequest(request);
        }

        /// <summary>
        /// Endpoints are disposed first, so the UI listener that reads collections from the client
        /// is removed before the client is disposed.
        /// </summary>
        public void Dispose()
        {
            endpoints.Dispose();
            client.Dispose();
        }

        private StreamingStatusResult FetchStreamingStatus()
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("getModel")
                .SetResource("StreamingService")
                .BuildRequest();

            var read = client.SendInstantRequest(request);
            var streamingRead = Newtonsoft.Json.JsonConvert.DeserializeObject<StreamingStatusResponse>(read);

            // A missing reply or result falls back to a status with both fields set to offline, so
            // callers never receive null.
            var status = streamingRead?.Result;
            if (status == null)
            {
                status = new StreamingStatusResult();
                status.RecordingStatus = "offline";
                status.StreamingStatus = "offline";
            }
            return status;
        }

        private bool FetchSourceMute(string sourceId)
        {
            var request = SlobsRequestBuilder.NewRequest()
                .SetMethod("getSource")
                .SetResource("AudioService")
                .AddArgs(sourceId)
                .BuildRequest();

            var read = client.SendInstantRequest(request);
            var audioRead = Newtonsoft.Json.JsonConvert.DeserializeObject<AudioSourceResponse>(read);
            if (audioRead != null)
            {
                if (audioRead.Result != null)
                {
                    return audioRead.Result.Muted;
                }
            }
            // A reply that is missing or has no result reports the source as muted.
            return true;
        }
    }
}

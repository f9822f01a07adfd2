using System.Collections.Generic;
using Newtonsoft.Json;

namespace PritaNoService.ButtonConfigurations.Streamlabs
{
    /// <summary>
    /// One scene collection as fetchSceneCollectionsSchema describes it: its scenes, each with the
    /// nodes that place its sources, and the sources themselves.
    /// </summary>
    public class SceneCollection
    {
        public string id;
        public string name;
        public List<SlobsScene> scenes;
        public List<SlobsSource> sources;
    }

    public class SlobsScene
    {
        public string id;
        public string name;
        public List<SlobsSceneNode> nodes;
    }

    public class SlobsSceneNode
    {
        public string id;
        public string sourceId;
    }

    public class SlobsSource
    {
        public string id;
        public string name;
    }

    public class SceneCollectionResponse
    {
        [JsonProperty("result")]
        public SceneCollectionResult Result { get; set; }
    }

    /// <summary>
    /// On the wire the result is the array of collections itself.
    /// </summary>
    public class SceneCollectionResult : List<SceneCollection>
    {
        public List<SceneCollection> Collections => this;
    }

    public class AudioSourceResponse
    {
        [JsonProperty("result")]
        public AudioSourceResult Result { get; set; }
    }

    public class AudioSourceResult
    {
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }

        [JsonProperty("muted")]
        public bool Muted { get; set; }
    }

    public class StreamingStatusResponse
    {
        [JsonProperty("result")]
        public StreamingStatusResult Result { get; set; }
    }

    /// <summary>
    /// StreamingStatus is "live" or "offline", RecordingStatus "recording" or "offline".
    /// </summary>
    public class StreamingStatusResult
    {
        [JsonProperty("streamingStatus")]
        public string StreamingStatus { get; set; }

        [JsonProperty("recordingStatus")]
        public string RecordingStatus { get; set; }
    }
}

using System.Collections.Generic;
using Newtonsoft.Json;

namespace PritaNoService.ButtonConfigurations.Streamlabs
{
    /// <summary>
    /// One scene collection as fetchSceneCollectionsSchema describes it: its scenes, each with the
    /// items that place its sources, and the sources themselves.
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
        public List<SlobsSceneItem> sceneItems;
    }

    public class SlobsSceneItem
    {
        public string sceneItemId;
        public string sourceId;
    }

    public class SlobsSource
    {
        public string sourceId;
        public string name;
        public string type;
        public int? channel;
    }

    public class SceneCollectionResponse
    {
        [JsonProperty("result")]
        public SceneCollectionResult Result { get; set; }
    }

    /// <summary>
    /// fetchSceneCollectionsSchema returns a promise, so the result is the promise's event, whose
    /// data is the array of collections.
    /// </summary>
    public class SceneCollectionResult
    {
        [JsonProperty("data")]
        public List<SceneCollection> Collections { get; set; }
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

/*
 * Contract for driving Streamlabs: listing scene collections, reading streaming status, source
 * mute and gain, scene switching, and toggling streaming or recording.
 */
using System;
using System.Collections.Generic;
using PritaNoService.Util;
using PritaNoService.ButtonConfigurations.Streamlabs;

namespace PritaNoService.Util.Streamlabs
{
  public interface IStreamlabsIntegration : IDisposable
  {
    List<SceneCollection> GetSceneCollections();
    StreamingStatusResult GetStreamingStatus();
    /// <summary>
    /// Sources and scenes are addressed by id here, not by name.
    /// </summary>
    bool IsSourceMuted(string sourceId);
    void ToggleSourceMute(string sourceId);
    void SetSourceGain(string sourceId, float gain);
    void SwitchToScene(string sceneId);
    void ToggleStreaming();
    void ToggleRecording();
  }
}

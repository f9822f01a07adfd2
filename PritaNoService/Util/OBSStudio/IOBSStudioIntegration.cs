/*
 * Contract for driving OBS Studio: connection port and password, source gain and mute, scene
 * switching, and streaming and recording toggles, with read-only state flags and disposal.
 */
using System;

namespace PritaNoService.Util.OBSStudio
{
  public interface IOBSStudioIntegration : IDisposable
  {
    bool isRecording
    {
      get;
    }

    bool isStreaming
    {
      get;
    }

    /// <summary>
    /// The port is passed as a string, not a number.
    /// </summary>
    void SetPort(string port);

    void SetPassword(string password);

    void SetSourceGain(string source, float volume);

    bool IsSourceMuted(string source);

    void ToggleSourceMute(string source);

    void SwitchScene(string scene);

    void ToggleStreaming();

    void ToggleRecording();
  }
}

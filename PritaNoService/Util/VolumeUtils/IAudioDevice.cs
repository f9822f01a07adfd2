/*
 * An audio endpoint with name, id, flow direction, volume and mute, listing its sessions and
 * raising events for new sessions and disconnect.
 */
using CSCore.CoreAudioAPI;
using System;
using System.Collections.Generic;

namespace PritaNoService.Util.VolumeUtils
{
  public interface IAudioDevice : IDisposable
  {
    string Name { get; }
    string Id { get; }
    /// <summary>
    /// CSCore DataFlow separates render from capture devices.
    /// </summary>
    DataFlow DataFlow { get; }
    float Volume { get; set; }
    bool IsMuted { get; set; }

    IEnumerable<IAudioSession> GetAudioSessions();
    event EventHandler<IAudioSession> SessionAdded;

    event EventHandler<IAudioDevice> DeviceDisconnect;
    void UpdateInformation();
  }
}

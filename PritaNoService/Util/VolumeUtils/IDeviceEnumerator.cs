/*
 * Wraps CSCore device enumeration: lists devices by flow, resolves ids to MMDevice, reads default
 * ids per flow and role, and raises add, remove, property-change and default-change events.
 */
using CSCore.CoreAudioAPI;
using System;
using System.Collections.Generic;

namespace PritaNoService.Util.VolumeUtils
{
  public interface IDeviceEnumerator : IDisposable
  {
    IEnumerable<IAudioDevice> GetAllDevices(DataFlow dataFlow);
    IEndpointVolume GetEndpointVolume(MMDevice device);
    string GetDefaultDeviceId(DataFlow dataFlow, Role role);
    MMDevice GetMMDeviceById(string deviceId);

    event EventHandler<IAudioDevice> DeviceAdded;
    event EventHandler<IAudioDevice> DeviceRemoved;
    /// <summary>
    /// Property changes carry a string rather than an IAudioDevice.
    /// </summary>
    event EventHandler<string> DevicePropertyChanged;
    event EventHandler<DefaultDeviceChangedArgs> DefaultDeviceChanged;
  }
}

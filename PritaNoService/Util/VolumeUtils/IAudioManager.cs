/*
 * Central audio contract: lists input and output devices and sessions, tracks default devices,
 * raises connect, disconnect, update, default-change and session events, and matches stored device
 * summaries to live devices.
 */
using System;
using System.Collections.Generic;

namespace PritaNoService.Util.VolumeUtils
{
  public interface IAudioManager
  {
    IEnumerable<IAudioDevice> InputDevices
    {
      get;
    }

    IEnumerable<IAudioDevice> OutputDevices
    {
      get;
    }

    List<IAudioSession> AudioSessions
    {
      get;
    }

    /// <summary>
    /// Default devices are kept separately for input and for output.
    /// </summary>
    DefaultDevices DefaultInputDevices
    {
      get;
    }

    DefaultDevices DefaultOutputDevices
    {
      get;
    }

    event EventHandler<IAudioDevice> DeviceConnected;
    event EventHandler<IAudioDevice> DeviceDisconnected;
    event EventHandler<IAudioDevice> DeviceUpdated;
    event EventHandler<DefaultDeviceChangedArgs> DefaultDeviceChanged;

    event EventHandler<IAudioSession> SessionAdded;
    event EventHandler<IAudioSession> SessionRemoved;

    void SetDefaultAudioDevice(string deviceId, AudioDeviceType deviceType);

    /// <summary>
    /// Lookups take the device list to search, so the caller picks input or output.
    /// </summary>
    IAudioDevice GetById(IEnumerable<IAudioDevice> devices, string id);
    IAudioDevice GetByDeviceSummary(IEnumerable<IAudioDevice> devices, AudioDeviceSummary deviceSummary);
    /// <summary>
    /// Receives the UI communicator as a parameter, alongside the summary and its matched device.
    /// </summary>
    void MaybeUpdateAndSaveDeviceSummary(AudioDeviceSummary deviceSummary, IAudioDevice matchedDevice, UICommunicator communicator);
  }
}

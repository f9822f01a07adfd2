/*
 * VoiceMeeter version list and control contract: connection state, version query, and mute and
 * gain on numbered strips and buses.
 */
using System;

namespace PritaNoService.Util.VoiceMeeter
{
  public enum VoiceMeeterVersion
  {
    Unknown,
    Voicemeeter,
    Banana,
    Potato,
    Uninstalled
  }

  public interface IVoiceMeeterIntegration : IDisposable
  {
    bool IsConnected
    {
      get;
    }

    VoiceMeeterVersion GetVersion();

    void ToggleStripMute(int stripNum);
    bool IsStripMuted(int stripNum);

    void ToggleBusMute(int busNum);
    bool IsBusMuted(int busNum);

    /// <summary>
    /// Gain takes a percent plus minimum and maximum gain bounds, per strip or bus.
    /// </summary>
    void SetStripGain(int stripNum, float percent, int minGain, int maxGain);
    void SetBusGain(int busNum, float percent, int minGain, int maxGain);
  }
}

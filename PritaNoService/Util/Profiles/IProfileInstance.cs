/*
 * Runtime side of a HardwareProfile: takes button down and up with a device id, knob moves, and
 * computes light colors for an arc from a knob value.
 */
using System;

namespace PritaNoService.Util.Profiles
{
  public interface IProfileInstance : IDisposable
  {
    event EventHandler ProfileChanged;
    HardwareProfile GetProfile();
    void HandleButtonDown(int buttonIndex, string deviceId);
    void HandleButtonUp(int buttonIndex, string deviceId);
    void HandleKnobAdjustment(int knobIndex, float knobValue);
    PritaNo.Color[] ComputeLightColors(int arcIndex, float knobValue);
  }
}

/*
 * Device-level volume and mute, with IsDisposed to check the object before use.
 */
using System;

namespace PritaNoService.Util.VolumeUtils
{
  public interface IEndpointVolume : IDisposable
  {
    float Volume { get; set; }
    bool IsMuted { get; set; }
    bool IsDisposed { get; }
  }
}

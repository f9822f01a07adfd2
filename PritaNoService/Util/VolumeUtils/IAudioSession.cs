/*
 * Per-application audio session: process id, file path, grouping id, system-sound flag, adjustable
 * volume and mute.
 */
using CSCore.CoreAudioAPI;
using System;

namespace PritaNoService.Util.VolumeUtils
{
  public interface IAudioSession : IDisposable
  {
    string Name { get; }
    string FilePath { get; }
    int ProcessId { get; }
    Guid GroupingParam { get; }
    bool IsSystemSound { get; }
    float Volume { get; set; }
    bool IsMuted { get; set; }

    /// <summary>
    /// The handler argument is the session that ended.
    /// </summary>
    event EventHandler<IAudioSession> SessionEnded;
  }
}

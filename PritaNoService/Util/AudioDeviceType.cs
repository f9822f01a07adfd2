/*
 * Chooses which role or roles SetDefaultAudioDevice changes: media, communications, or both.
 */
namespace PritaNoService.Util
{
  public enum AudioDeviceType
  {
    MediaAndCommunications,
    Media,
    Communications
  }
}

/*
 * Holds one audio device for each default role: communications, multimedia and console.
 */
namespace PritaNoService.Util.VolumeUtils
{
	public class DefaultDevices
	{
		public IAudioDevice communications { get; set; }
		public IAudioDevice multimedia { get; set; }
		public IAudioDevice console { get; set; }
	}
}

/*
 * Adapts CSCore's AudioEndpointVolume to IEndpointVolume: Volume reads and writes the master level
 * as a scalar, IsMuted reads and writes the mute flag, and Dispose releases the wrapped object.
 */
using CSCore.CoreAudioAPI;

namespace PritaNoService.Util.VolumeUtils
{
	public class EndpointVolume : IEndpointVolume
	{
		public float Volume
		{
			// The scalar runs from 0.0 to 1.0, so 0.5 is the middle of the range rather than a
			// decibel value.
			get => endpointVolume.MasterVolumeLevelScalar;
			set => endpointVolume.MasterVolumeLevelScalar = value;
		}
		public bool IsMuted
		{
			get => endpointVolume.IsMuted;
			set => endpointVolume.IsMuted = value;
		}

		public bool IsDisposed => endpointVolume.IsDisposed;

		private AudioEndpointVolume endpointVolume;

		public EndpointVolume(AudioEndpointVolume endpointVolume)
		{
			this.endpointVolume = endpointVolume;
		}

		public void Dispose()
		{
			endpointVolume.Dispose();
		}
	}
}

/*
 * Carries the role, data-flow direction and new device of a default-device change;
 * DeviceEnumerator passes a null device when the system reports no device ID.
 */
using System;

using CSCore.CoreAudioAPI;

namespace PritaNoService.Util.VolumeUtils
{
	public class DefaultDeviceChangedArgs : EventArgs
	{
		public readonly Role role;
		public readonly IAudioDevice device;
		public readonly DataFlow dataFlow;
		public DefaultDeviceChangedArgs(Role role, DataFlow dataFlow, IAudioDevice device)
		{
			this.role = role;
			this.dataFlow = dataFlow;
			this.device = device;
		}
	}
}

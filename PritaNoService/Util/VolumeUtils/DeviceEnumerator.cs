/*
 * Wraps CSCore's MMDeviceEnumerator to list active audio endpoints, look up default and specific
 * devices, and raise system device notifications again as its own events carrying AudioDevice
 * wrappers. The constructor subscribes to five enumerator notifications. A state change to Active
 * is reported as an addition, and any other state as a removal. Dispose disposes the enumerator
 * only if it is not already disposed.
 */
using System;
using System.Collections.Generic;

using CSCore;
using CSCore.CoreAudioAPI;

namespace PritaNoService.Util.VolumeUtils
{
	public class DeviceEnumerator : IDeviceEnumerator
	{
		private readonly MMDeviceEnumerator enumerator;

		/**
		 * NOTE: This class needs to be disposed
		 */
		public DeviceEnumerator()
		{
			enumerator = new MMDeviceEnumerator();
			enumerator.DeviceAdded += MMDeviceAdded;
			enumerator.DeviceStateChanged += MMDeviceStateChanged;
			enumerator.DeviceRemoved += MMDeviceRemoved;
			enumerator.DefaultDeviceChanged += MMDefaultDeviceChanged;
			enumerator.DevicePropertyChanged += MMDevicePropertyChanged;
		}

		private void MMDevicePropertyChanged(object sender, DevicePropertyChangedEventArgs e)
		{
			DevicePropertyChanged?.Invoke(this, e.DeviceId);
		}

		/**
		 * IDisposable boilerplate
		 */
		public void Dispose()
		{
			if (!enumerator.IsDisposed)
			{
				enumerator.Dispose();
			}
		}

		public IEnumerable<IAudioDevice> GetAllDevices(DataFlow dataFlow)
		{
			// Only endpoints in the Active state for the given direction are listed.
			var collection = enumerator.EnumAudioEndpoints(dataFlow, DeviceState.Active);
			var devices = new List<IAudioDevice>();
			foreach (var device in collection)
			{
				try 
				{
					// If wrapping a device throws, that device is logged and disposed, and the
					// loop goes on with the rest.
					devices.Add(new AudioDevice(device, this));
				}
				catch (Exception)
				{
					PritaNo.Logger.Write("Error initializing audio device");
					PritaNo.Logger.Write("Name: " + device.FriendlyName);
					PritaNo.Logger.Write("ID: " + device.DeviceID);
					device.Dispose();
				}

			}
			// Only the collection is disposed here; wrapped devices are left to their AudioDevice
			// instances.
			collection.Dispose();
			return devices;
		}

		public string GetDefaultDeviceId(DataFlow dataFlow, Role role)
		{
			MMDevice mmDevice = null;
			try
			{
				mmDevice = enumerator.GetDefaultAudioEndpoint(dataFlow, role);
				// The ID string is read before the finally block disposes the device; on any
				// exception, including when no default endpoint exists, the method logs and
				// returns null.
				return mmDevice.DeviceID;
			}
			catch (Exception e)
			{
				PritaNo.Logger.Write($"Exception when getting default device for direction {dataFlow} and role {role}");
				PritaNo.Logger.Write(e.ToString());
			}
			finally
			{
				mmDevice?.Dispose();
			}
			return null;
		}

		public MMDevice GetMMDeviceById(string deviceId)
		{
			// This class keeps no reference to the returned device, so disposing it is left to the
			// caller.
			return enumerator.GetDevice(deviceId);
		}

		public IEndpointVolume GetEndpointVolume(MMDevice device)
		{
			// Each call wraps a new AudioEndpointVolume; disposing the returned EndpointVolume
			// releases it.
			return new EndpointVolume(AudioEndpointVolume.FromDevice(device));
		}

		public event EventHandler<IAudioDevice> DeviceAdded;
		public event EventHandler<IAudioDevice> DeviceRemoved;
		public event EventHandler<string> DevicePropertyChanged;
		public event EventHandler<DefaultDeviceChangedArgs> DefaultDeviceChanged;

		/**
		 * Handle whether or not a device is plugged in
		 */
		private void MMDeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
		{
			// If the device cannot be resolved, the notification is dropped without raising an
			// event.
			e.TryGetDevice(out var device);
			if (device == null)
			{
				return;
			}

			// Any state other than Active, such as unplugged or disabled, is reported through
			// DeviceRemoved.
			if (e.DeviceState == DeviceState.Active)
			{
				// A new AudioDevice is built for each event, so subscribers get a different object
				// from the ones GetAllDevices returned.
				DeviceAdded?.Invoke(this, new AudioDevice(device, this));
			}
			else
			{
				DeviceRemoved?.Invoke(this, new AudioDevice(device, this));
			}
		}

		private void MMDeviceAdded(object sender, DeviceNotificationEventArgs e)
		{
			e.TryGetDevice(out var device);
			if (device != null)
			{
				DeviceAdded?.Invoke(this, new AudioDevice(device, this));
			}
		}

		private void MMDeviceRemoved(object sender, DeviceNotificationEventArgs e)
		{
			e.TryGetDevice(out var device);
			if (device == null)
			{
				return;
			}

			DeviceRemoved?.Invoke(this, new AudioDevice(device, this));
		}


		/**
		 * Called when the default audio device changes
		 */
		private void MMDefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
		{
			// A new device might not exist (System > DeviceId = null)
			if (e.DeviceId == null)
			{
				// Listeners still learn that no default exists; a non-null ID whose device cannot
				// be resolved is instead dropped below.
				DefaultDeviceChanged?.Invoke(this, new DefaultDeviceChangedArgs(e.Role, e.DataFlow, null));
				return;
			}
			e.TryGetDevice(out var device);
			if (device == null)
			{
				return;
			}

			DefaultDeviceChanged?.Invoke(this, new DefaultDeviceChangedArgs(e.Role, e.DataFlow, new AudioDevice(device, this)));
		}
	}
}

/*
 * Ties each connected device to a running profile instance: HardwareConfigs maps a device id to a
 * profile name, profiles holds the stored HardwareProfile data, and profileInstances holds the
 * live instance for each connected device. Connection events create or dispose instances and route
 * button and knob input to them. UI messages switch or replace profiles, and a timer pushes the
 * light colors of every connected device. Whenever the mapping or a profile changes, the full
 * device and profile state is sent to the UI and ProfileChanged is raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using PritaNo;

namespace PritaNoService.Util.Profiles
{
	public class ProfileManager : IProfileManager
	{
		// Locked where instances are added, removed or run: the light timer, the boxes' threads and
		// the UI's thread all reach them.
		private Dictionary<string, IProfileInstance> profileInstances = new Dictionary<string, IProfileInstance>();
		private UICommunicator communicator;

		public IList<HardwareConfiguration> HardwareConfigs { get; set; }
		private IList<HardwareProfile> profiles;

		private IConnectionManager connectionManager;
		private IProfileInstanceFactory profileInstanceFactory;

		public event EventHandler ProfileChanged;

		private System.Timers.Timer updateTimer;
		/// <summary>
		/// At 50 ms the lights are refreshed twenty times a second.
		/// </summary>
		private const int updateIntervalMillis = 50;

		public ProfileManager(UICommunicator communicator, IConnectionManager connectionManager, IProfileInstanceFactory profileInstanceFactory, HardwareConfiguration[] hardwareConfigs, HardwareProfile[] profiles)
		{
			this.communicator = communicator;
			this.connectionManager = connectionManager;

			// Both arrays are copied into lists so that AddNewDevice can append new entries.
			this.HardwareConfigs = hardwareConfigs.ToList();
			this.profiles = profiles.ToList();

			this.profileInstanceFactory = profileInstanceFactory;

			connectionManager.DeviceConnected += DeviceConnected;
			connectionManager.DeviceDisconnected += DeviceDisconnected;
			connectionManager.ButtonDown += ButtonDown;
			connectionManager.ButtonUp += ButtonUp;
			connectionManager.KnobTurned += KnobTurned;

			communicator.RegisterListener("set-devices-profiles", DevicesProfilesUpdate);
			communicator.RegisterListener("get-devices-profiles", (MessageBody body) => { SendDevicesProfiles(); });
			communicator.RegisterListener("switch-profile", SwitchProfile);

			InitTimer();
		}

		private void InitTimer()
		{
			updateTimer = new System.Timers.Timer();
			updateTimer.Elapsed += new System.Timers.ElapsedEventHandler(LightTimerUpdate);
			updateTimer.Interval = updateIntervalMillis;
			updateTimer.Start();
		}

		public IList<HardwareProfile> GetProfiles()
		{
			// Writes each instance's current state back into profiles by name; if two devices use
			// the same profile, the instance enumerated later wins. Profiles with no running
			// instance keep their stored data.
			foreach (IProfileInstance instance in this.profileInstances.Values)
			{
				HardwareProfile profile = instance.GetProfile();

				for (int i = 0; i < this.profiles.Count; i++)
				{
					if (this.profiles[i].profileName.Equals(profile.profileName))
					{
						this.profiles[i] = profile;
					}
				}
			}

			return this.profiles;
		}

		public void InitializeConnectedDevices()
		{
			// Runs the same path as a connect event for every id that is currently connected.
			foreach (string deviceId in connectionManager.GetAllConnectedIds())
			{
				DeviceConnected(this, deviceId);
			}
		}

		private void SwitchProfile(MessageBody message)
		{
			SwitchProfileMessage switchMessage = (SwitchProfileMessage)message;
			foreach (HardwareConfiguration config in this.HardwareConfigs)
			{
				// Every configuration with this device id gets the new profile name; instances are
				// then rebuilt from the updated mapping.
				if (config.deviceId.Equals(switchMessage.deviceId))
				{
					config.profileName = switchMessage.profile;
				}
			}

			ReinitializeProfileInstances();
			SendDevicesProfiles();

			this.ProfileChanged?.Invoke(this, EventArgs.Empty);
		}

		private void DevicesProfilesUpdate(MessageBody message)
		{
			DevicesProfiles updateMessage = (DevicesProfiles)message;
			// Both lists are replaced as a whole by the UI's copies before the instances are
			// rebuilt from them.
			this.HardwareConfigs = updateMessage.devices.ToList();
			this.profiles = updateMessage.profiles.ToList();

			ReinitializeProfileInstances();
			this.ProfileChanged?.Invoke(this, EventArgs.Empty);
		}

		private void ReinitializeProfileInstances()
		{
			lock (profileInstances)
			{
				// Keys are copied to an array because assigning profileInstances[deviceId] while
				// enumerating Keys would invalidate the enumerator.
				var deviceIds = profileInstances.Keys.ToArray<string>();

				for (int i = 0; i < deviceIds.Length; i++)
				{
					string deviceId = deviceIds[i];
					string newProfileName = this.HardwareConfigs.FirstOrDefault(c => c.deviceId.Equals(deviceId))?.profileName;
					HardwareProfile newProfile = this.profiles.FirstOrDefault(p => p.profileName.Equals(newProfileName));

					// A device with no configuration, or whose profile name matches no profile,
					// keeps its current instance.
					if (newProfile is null)
					{
						continue;
					}

					// The old instance is disposed first, so its preview listener is removed
					// before the new instance registers its own.
					profileInstances[deviceId].Dispose();
					IProfileInstance instance = profileInstanceFactory.GetProfileInstance(newProfile);
					instance.ProfileChanged += OnProfileUpdate;
					profileInstances[deviceId] = instance;

					// Feeds the device's current knob positions into the new instance and
					// refreshes its lights; the nested lock in SetLightColors does not block,
					// because Monitor locks are reentrant on the same thread.
					UpdateKnobsAndLights(deviceId);
				}
			}
		}

		private void DeviceConnected(object sender, string deviceId)
		{
			// An unknown device gets a fresh default profile and configuration, so the First call
			// below always finds a match.
			if (!HardwareConfigs.Any(c => c.deviceId.Equals(deviceId)))
			{
				AddNewDevice(deviceId);
			}

			HardwareConfiguration hardwareConfig = HardwareConfigs.First(c => c.deviceId.Equals(deviceId));
			HardwareProfile hardwareProfile = this.profiles.FirstOrDefault(p => p.profileName.Equals(hardwareConfig.profileName));

			lock (profileInstances)
			{
				// No instance is made when the profile name matches no profile, and an id already
				// present is left alone, which avoids a duplicate-key Add; the UI is updated
				// either way.
				if (hardwareProfile is not null && !profileInstances.ContainsKey(deviceId))
				{
					IProfileInstance instance = profileInstanceFactory.GetProfileInstance(hardwareProfile);
					instance.ProfileChanged += OnProfileUpdate;
					profileInstances.Add(deviceId, instance);
					UpdateKnobsAndLights(deviceId);
				}
			}

			SendDevicesProfiles();
		}

		private void OnProfileUpdate(object sender, EventArgs args)
		{
			SendDevicesProfiles();
			this.ProfileChanged?.Invoke(this, new EventArgs());
		}

		private void UpdateKnobsAndLights(string deviceId)
		{
			for (int i = 0; i < 5; i++)
			{
				float knobValue = this.connectionManager.GetKnobValue(deviceId, i);
				this.profileInstances[deviceId].HandleKnobAdjustment(i, knobValue);
			}

			SetLightColors(deviceId);
		}

		private void DeviceDisconnected(object sender, string deviceId)
		{
			lock (profileInstances)
			{
				if (profileInstances.ContainsKey(deviceId))
				{
					// Disposing before removal unregisters the instance's listener and cleans up
					// its knobs.
					profileInstances[deviceId].Dispose();
					profileInstances.Remove(deviceId);
				}
			}
		}

		private void ButtonDown(object sender, ButtonPressedArgs args)
		{
			lock (profileInstances)
			{
				if (this.profileInstances.ContainsKey(args.DeviceId))
				{
					this.profileInstances[args.DeviceId].HandleButtonDown(args.ButtonIndex, args.DeviceId);
				}
			}
		}

		private void ButtonUp(object sender, ButtonPressedArgs args)
		{
			lock (profileInstances)
			{
				if (this.profileInstances.ContainsKey(args.DeviceId))
				{
					this.profileInstances[args.DeviceId].HandleButtonUp(args.ButtonIndex, args.DeviceId);
				}
			}
		}

		private void KnobTurned(object sender, KnobTurnedArgs args)
		{
			lock (profileInstances)
			{
				if (this.profileInstances.ContainsKey(args.DeviceId))
				{
					this.profileInstances[args.DeviceId].HandleKnobAdjustment(args.KnobIndex, args.KnobValue);
				}
			}
		}

		private void LightTimerUpdate(object sender, EventArgs e)
		{
			foreach (string deviceId in this.connectionManager.GetAllConnectedIds())
			{
				SetLightColors(deviceId);
			}
		}

		private void SetLightColors(string deviceId)
		{
			lock (profileInstances)
			{
				if (!this.profileInstances.ContainsKey(deviceId))
				{
					return;
				}

				// Five strips of three lights each; strip i uses knob i's current value, so
				// turning knob 2 changes the colors computed for strip 2.
				Color[,] lightValues = new Color[5, 3];
				for (int strip = 0; strip < 5; strip++)
				{
					Color[] stripLightValues = this.profileInstances[deviceId].ComputeLightColors(strip, this.connectionManager.GetKnobValue(deviceId, strip));
					lightValues[strip, 0] = stripLightValues[0];
					lightValues[strip, 1] = stripLightValues[1];
					lightValues[strip, 2] = stripLightValues[2];
				}

				// Colors are computed even when the device has gone, but they are sent only if it
				// is still connected.
				if (this.connectionManager.IsDeviceConnected(deviceId))
				{
					this.connectionManager.SetLightColors(deviceId, lightValues);
				}
			}
		}

		private bool ProfileNameUsed(string name)
		{
			return this.profiles.Any(p => p.profileName.Equals(name));
		}

		private void AddNewDevice(string deviceId)
		{
			HardwareProfile newProfile = GetNewProfile();
			this.profiles.Add(newProfile);

			HardwareConfiguration config = GetNewHardwareConfig(deviceId, newProfile.profileName);
			this.HardwareConfigs.Add(config);

			this.ProfileChanged?.Invoke(this, EventArgs.Empty);
		}

		private HardwareProfile GetNewProfile()
		{
			HardwareProfile newProfile = new HardwareProfile();
			// Picks the lowest unused number: with Profile 1 and Profile 3 taken, the loop stops
			// at 2 and the new name is Profile 2.
			int i = 1;

			while (ProfileNameUsed("Profile " + i.ToString()))
			{
				i++;
			}

			newProfile.profileName = "Profile " + i.ToString();
			newProfile.buttons = new Newtonsoft.Json.Linq.JObject[5];
			newProfile.knobs = new Newtonsoft.Json.Linq.JObject[5];
			newProfile.lights = new Newtonsoft.Json.Linq.JObject[5];

			for (int j = 0; j < 5; j++)
			{
				newProfile.buttons[j] = Newtonsoft.Json.Linq.JObject.FromObject(new ButtonConfigurations.EmptyButtonConfiguration());
				newProfile.knobs[j] = Newtonsoft.Json.Linq.JObject.FromObject(new KnobConfigurations.EmptyKnobConfiguration());
				// Each new profile gets empty button and knob configurations and a single-color
				// light built from (0, 255, 0).
				newProfile.lights[j] = Newtonsoft.Json.Linq.JObject.FromObject(new LightConfigurations.SingleColor() { colors = new Color[] { new Color(0, 255, 0) } });
			}

			return newProfile;
		}

		private HardwareConfiguration GetNewHardwareConfig(string deviceId, string profileName)
		{
			// The friendly name starts out as the device id.
			return new HardwareConfiguration()
			{
				deviceId = deviceId,
				friendlyName = deviceId,
				profileName = profileName
			};
		}

		private void SendDevicesProfiles()
		{
			// GetProfiles is called here so the UI receives the running instances' current state
			// rather than the stored copies.
			this.communicator.WriteMessage(new MessageBase("get-devices-profiles",
				new DevicesProfiles(this.HardwareConfigs.ToArray<HardwareConfiguration>(), this.GetProfiles().ToArray<HardwareProfile>())));
		}
	}
}

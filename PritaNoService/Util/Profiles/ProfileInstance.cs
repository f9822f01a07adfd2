/*
 * Holds the live configuration of one device's profile: five knob, five button and five light
 * configurations deserialized from a HardwareProfile and indexed by control position. Input from
 * the profile manager goes to the matching configuration. Knob values pass through the settings'
 * knob curve first, and every light color is scaled by the settings before it is returned. A
 * color-preview message from the UI sets a preview color that, while non-null, replaces all
 * computed light colors. Any EffectUpdated on a configuration is raised again as ProfileChanged.
 */
using System;
using System.Timers;
using PritaNo;

namespace PritaNoService.Util.Profiles
{
	public class ProfileInstance : IProfileInstance, IDisposable
	{
		private IIntegrations integrations;
		private Settings.ISettings settings;

		private PritaNo.Color? previewColor = null;

		public event EventHandler ProfileChanged;

		public string ProfileName { get; private set; }

		private KnobConfigurations.KnobConfiguration[] knobs = new KnobConfigurations.KnobConfiguration[5];
		private ButtonConfigurations.ButtonConfiguration[] buttons = new ButtonConfigurations.ButtonConfiguration[5];
		private LightConfigurations.LightControl[] lights = new LightConfigurations.LightControl[5];

		public ProfileInstance(HardwareProfile initialProfile, IIntegrations integrations, Settings.ISettings settings)
		{
			this.integrations = integrations;
			this.settings = settings;
			this.ProfileName = initialProfile.profileName;

			CreateNewActionInstances(initialProfile);

			integrations.Communicator.RegisterListener("color-preview", UpdatePreviewColor);
		}

		public void Dispose()
		{
			// The listener is removed with the same method group that was registered, so preview
			// messages stop reaching a disposed instance; only the knob configurations get
			// Cleanup.
			integrations.Communicator.RemoveListener("color-preview", UpdatePreviewColor);
			for (int i = 0; i < 5; i++)
			{
				knobs[i].Cleanup();
			}
		}

		public HardwareProfile GetProfile()
		{
			HardwareProfile profile = new HardwareProfile();
			profile.profileName = ProfileName;
			profile.knobs = new Newtonsoft.Json.Linq.JObject[5];
			profile.buttons = new Newtonsoft.Json.Linq.JObject[5];
			profile.lights = new Newtonsoft.Json.Linq.JObject[5];

			for (int i = 0; i < 5; i++)
			{
				// Reserializing the live objects captures any changes the configurations have made
				// to themselves since they were loaded.
				profile.knobs[i] = Newtonsoft.Json.Linq.JObject.FromObject(knobs[i]);
				profile.buttons[i] = Newtonsoft.Json.Linq.JObject.FromObject(buttons[i]);
				profile.lights[i] = Newtonsoft.Json.Linq.JObject.FromObject(lights[i]);
			}

			return profile;
		}

		public void HandleButtonDown(int buttonIndex, string deviceId)
		{
			buttons[buttonIndex].HandleButtonDown(deviceId);
		}

		public void HandleButtonUp(int buttonIndex, string deviceId)
		{
			buttons[buttonIndex].HandleButtonUp(deviceId);
		}

		public void HandleKnobAdjustment(int knobIndex, float knobValue)
		{
			knobs[knobIndex].HandleKnobAdjustment(settings.ComputeKnobCurve(knobValue));
		}

		public Color[] ComputeLightColors(int arcIndex, float knobValue)
		{
			if (previewColor != null)
			{
				// The preview path always returns three entries, each the same scaled preview
				// color, matching the three indices callers read.
				return new Color[] { settings.ScaleColor(previewColor), settings.ScaleColor(previewColor), settings.ScaleColor(previewColor) };
			}
			else
			{
				// The light configuration receives both the knob value and its own arc index; each
				// color it returns is scaled in place.
				Color[] colors = lights[arcIndex].ComputeLightColor(knobValue, arcIndex);
				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = settings.ScaleColor(colors[i]);
				}
				return colors;
			}
		}

		private void CreateNewActionInstances(HardwareProfile profile)
		{
			for (int i = 0; i < 5; i++)
			{
				// The profile's three arrays must each hold at least five entries, or this
				// indexing throws.
				knobs[i] = profile.knobs[i].ToObject<KnobConfigurations.KnobConfiguration>();
				buttons[i] = profile.buttons[i].ToObject<ButtonConfigurations.ButtonConfiguration>();
				lights[i] = profile.lights[i].ToObject<LightConfigurations.LightControl>();

				knobs[i].EffectUpdated += (object sender, EventArgs args) => { ProfileChanged?.Invoke(this, new EventArgs()); };
				buttons[i].EffectUpdated += (object sender, EventArgs args) => { ProfileChanged?.Invoke(this, new EventArgs()); };
				lights[i].EffectUpdated += (object sender, EventArgs args) => { ProfileChanged?.Invoke(this, new EventArgs()); };

				knobs[i].SetIntegrations(integrations);
				buttons[i].SetIntegrations(integrations);
				lights[i].SetIntegrations(integrations);
			}
		}

		private void UpdatePreviewColor(MessageBody message)
		{
			ColorPreview preview = (ColorPreview)message;
			this.previewColor = preview.color;
		}
	}
}

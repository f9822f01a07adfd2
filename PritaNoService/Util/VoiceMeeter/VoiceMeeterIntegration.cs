/*
 * Controls an installed Voicemeeter mixer through its remote DLL. Setup finds the install folder
 * through the 32-bit registry view, loads the DLL that matches the process bitness, logs in and
 * starts a 100 ms timer. Each tick checks whether parameters changed, reads the mixer version
 * while it is still unknown, and refreshes the cached mute flags for eight strips and five buses.
 * The toggle methods decide the new mute value from those cached flags, and the gain setters map a
 * percentage onto a range the caller gives. If any setup step throws, IsConnected stays false and
 * no timer runs.
 */
using System;
using System.IO;
using Microsoft.Win32;
using PritaNoService.Util.VolumeUtils;
using CSCore.CoreAudioAPI;

namespace PritaNoService.Util.VoiceMeeter
{
	public class VoiceMeeterIntegration : IVoiceMeeterIntegration
	{
		public bool IsConnected { get; private set; }
		System.Timers.Timer tmrCheckDirty;
		private readonly VoiceMeeterUIEndpoints uiEndpoints;

		/// <summary>
		/// Refreshed on each timer tick, so the flags reflect the mixer as of the last tick. Strip
		/// indices 0–7 and bus indices 0–4 are valid; other indices throw IndexOutOfRangeException.
		/// </summary>
		private readonly bool[] stripMutes = new bool[8];
		private readonly bool[] busMutes = new bool[5];

		private VoiceMeeterVersion version;
		public VoiceMeeterIntegration(UICommunicator communicator)
		{
			this.uiEndpoints = new VoiceMeeterUIEndpoints(communicator, this);
			TryConnect();
		}
		public void Dispose()
		{
			// The timer exists only after a successful Login, which is ended here.
			if (tmrCheckDirty != null)
			{
				tmrCheckDirty.Stop();
				tmrCheckDirty.Dispose();
				VoiceMeeterRemote.Logout();
			}
			uiEndpoints.Dispose();
		}

		public VoiceMeeterVersion GetVersion()
		{
			return version;
		}

		/// <summary>
		/// Does nothing while disconnected. Otherwise it writes 0 when the cached flag says muted
		/// and 1 when it says unmuted.
		/// </summary>
		public void ToggleStripMute(int stripNum)
		{
			if (IsConnected)
			{
				if (IsStripMuted(stripNum))
				{
					VoiceMeeterRemote.SetParameter($"Strip[{stripNum}].Mute", 0);
				}
				else
				{
					VoiceMeeterRemote.SetParameter($"Strip[{stripNum}].Mute", 1);
				}
			}
		}

		public bool IsStripMuted(int stripNum)
		{
			return stripMutes[stripNum];
		}

		public void ToggleBusMute(int busNum)
		{
			if (IsConnected)
			{
				if (IsBusMuted(busNum))
				{
					VoiceMeeterRemote.SetParameter($"Bus[{busNum}].Mute", 0);
				}
				else
				{
					VoiceMeeterRemote.SetParameter($"Bus[{busNum}].Mute", 1);
				}
			}
		}
		public bool IsBusMuted(int busNum)
		{
			return busMutes[busNum];
		}

		public void SetStripGain(int stripNum, float percent, int minGain, int maxGain)
		{
			if (IsConnected)
			{
				float gain = CalculateGain(percent, minGain, maxGain);
				VoiceMeeterRemote.SetParameter($"Strip[{stripNum}].Gain", gain);
			}
		}

		public void SetBusGain(int busNum, float percent, int minGain, int maxGain)
		{
			if (IsConnected)
			{
				float gain = CalculateGain(percent, minGain, maxGain);
				VoiceMeeterRemote.SetParameter($"Bus[{busNum}].Gain", gain);
			}
		}

		/// <summary>
		/// Linear map with no clamping. With minGain -60 and maxGain 12, 50 percent gives -60 + 72
		/// * 50 / 100 = -24, and 120 percent gives 26.4, outside the range.
		/// </summary>
		private float CalculateGain(float percent, int minGain, int maxGain)
		{
			return minGain + (maxGain - minGain) * percent / 100.0f;
		}

		private void TryConnect()
		{
			try
			{
				string VmDir = GetVoicemeeterDir();
				version = VoiceMeeterVersion.Unknown;
				// The DLL name follows the same Environment.Is64BitProcess test that
				// VoiceMeeterRemote uses to pick the 32- or 64-bit binding.
				VoiceMeeterRemote.LoadDll(Path.Combine(VmDir, Environment.Is64BitProcess ? "VoicemeeterRemote64.dll" : "VoicemeeterRemote.dll"));
				VoiceMeeterRemote.Login();
				IsConnected = true;
				// The timer is created only after LoadDll and Login succeed; Dispose uses its
				// presence to decide whether to log out.
				tmrCheckDirty = new System.Timers.Timer();
				tmrCheckDirty.Elapsed += TmrCheckDirty_Elapsed;
				tmrCheckDirty.Interval = 100;
				tmrCheckDirty.Start();
			}
			catch
			{
				IsConnected = false;
			}
		}

		private void UpdateMuteCache()
		{
			for (int i = 0; i < stripMutes.Length; i++)
			{
				if (GetParam($"Strip[{i}].Mute") > 0.0f)
				{
					stripMutes[i] = true;
				}
				else
				{
					stripMutes[i] = false;
				}
			}

            for (int i = 0; i < busMutes.Length; i++)
            {
                if (GetParam($"Bus[{i}].Mute") > 0.0f)
                {
                    busMutes[i] = true;
                }
                else
                {
                    busMutes[i] = false;
                }
            }
        }

		private void UpdateVersion()
		{
			long PVersion = 0;
			// Only a zero return is treated as a usable version; otherwise version stays Unknown
			// and the next tick tries again.
			if (VoiceMeeterRemote.GetVoicemeeterVersion(ref PVersion) == 0)
			{
				// Keeps only the top byte: for example, 0x02010000 masked and shifted by 24 gives
				// 2, which is cast to VoiceMeeterVersion.
				this.version = (VoiceMeeterVersion)((PVersion & 0xFF000000) >> 24);
				uiEndpoints.SendVersion(version);
				UpdateMuteCache();
			}
		}

		private string GetVoicemeeterDir()
		{
			string regLocation = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\VB:Voicemeeter {17359A74-1236-5467}";
			// If the key is missing, OpenSubKey returns null and GetValue throws, which TryConnect
			// catches just like the explicit exception below.
			object regValue = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(regLocation).GetValue("UninstallString");
			if (regValue == null)
			{
				this.version = VoiceMeeterVersion.Unknown;
				throw new Exception("Voicemeeter not found");
			}

			// The folder of the uninstaller path is the folder that LoadDll searches for the
			// remote DLL.
			return Path.GetDirectoryName(regValue.ToString());
		}

		private float GetParam(string n)
		{
			// Preset to -1 so that a value the DLL leaves unwritten reads as unmuted in
			// UpdateMuteCache.
			float value = -1.0f;
			VoiceMeeterRemote.GetParameter(n, ref value);
			return value;
		}

		void TmrCheckDirty_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// The timer keeps running after a failure, so IsConnected can become true again once a
			// poll succeeds.
			IsConnected = Poll() >= 0;
		}

		private int Poll()
		{
			int ret = VoiceMeeterRemote.IsParametersDirty();
			if (version == VoiceMeeterVersion.Unknown && ret >= 0)
			{
				UpdateVersion();
			}

			if (ret >= 0)
			{
				UpdateMuteCache();
			}
			// The connection test adds the two dirty checks: 1 + 0 = 1 keeps the link up, and -1 +
			// 0 = -1 marks it down.
			return ret + VoiceMeeterRemote.IsMacrosDirty();
		}
	}
}

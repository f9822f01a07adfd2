/*
 * Sends each Voicemeeter remote call to VoiceMeeterRemote64 or VoiceMeeterRemote32, chosen by
 * whether the process is 64-bit, so callers use one API whatever the bitness. Arguments and return
 * values pass through unchanged. VoiceMeeterIntegration calls LoadDll with the DLL that matches
 * the same test, then Login, before any other call.
 */
using System;
using PritaNoService.Util.VolumeUtils;

namespace PritaNoService.Util.VoiceMeeter
{
    public static class VoiceMeeterRemote
    {
        /// <summary>
        /// Read once when the type initializes; a process's bitness cannot change, so every wrapper
        /// takes the same branch for the whole run.
        /// </summary>
        private static readonly bool is64Bit = Environment.Is64BitProcess;
        /// <summary>
        /// VoiceMeeterIntegration.TryConnect does not check this result; only an exception stops
        /// its setup.
        /// </summary>
        public static VbLoginResponse Login()
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.Login();
            }
            else
            {
                return VoiceMeeterRemote32.Login();
            }
        }
        public static VbLoginResponse Logout()
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.Logout();
            }
            else
            {
                return VoiceMeeterRemote32.Logout();
            }
        }
        /// <summary>
        /// VoiceMeeterIntegration uses this for mute values 0 and 1 and for gains from
        /// CalculateGain.
        /// </summary>
        public static int SetParameter(string szParamName, float value)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.SetParameter(szParamName, value);
            }
            else
            {
                return VoiceMeeterRemote32.SetParameter(szParamName, value);
            }
        }
        public static int SetParameter(string szParamName, string value)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.SetParameter(szParamName, value);
            }
            else
            {
                return VoiceMeeterRemote32.SetParameter(szParamName, value);
            }
        }
        /// <summary>
        /// The native side may overwrite the caller's value through ref;
        /// VoiceMeeterIntegration.GetParam presets -1 so it can tell when nothing was written.
        /// </summary>
        public static int GetParameter(string szParamName, ref float value)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.GetParameter(szParamName, ref value);
            }
            else
            {
                return VoiceMeeterRemote32.GetParameter(szParamName, ref value);
            }
        }
        public static int GetParameter(string szParamName, ref string value)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.GetParameter(szParamName, ref value);
            }
            else
            {
                return VoiceMeeterRemote32.GetParameter(szParamName, ref value);
            }
        }
        /// <summary>
        /// VoiceMeeterIntegration.Poll runs this every 100 ms, treats a negative result as a lost
        /// link, and adds IsMacrosDirty's result to it.
        /// </summary>
        public static int IsParametersDirty()
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.IsParametersDirty();
            }
            else
            {
                return VoiceMeeterRemote32.IsParametersDirty();
            }
        }
        public static int IsMacrosDirty()
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.IsMacrosDirty();
            }
            else
            {
                return VoiceMeeterRemote32.IsMacrosDirty();
            }
        }
        /// <summary>
        /// Fills value with a packed version; VoiceMeeterIntegration keeps only its top byte.
        /// </summary>
        public static int GetVoicemeeterVersion(ref long value)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.GetVoicemeeterVersion(ref value);
            }
            else
            {
                return VoiceMeeterRemote32.GetVoicemeeterVersion(ref value);
            }
        }
        public static int SetParameters(string szParameters)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.SetParameters(szParameters);
            }
            else
            {
                return VoiceMeeterRemote32.SetParameters(szParameters);
            }
        }
        public static int GetMacroStatus(int buttonId, ref float value, int bitmode)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.GetMacroStatus(buttonId, ref value, bitmode);
            }
            else
            {
                return VoiceMeeterRemote32.GetMacroStatus(buttonId, ref value, bitmode);
            }
        }
        public static int SetMacroStatus(int buttonId, float value, int bitmode)
        {
            if (is64Bit)
            {
                return VoiceMeeterRemote64.SetMacroStatus(buttonId, value, bitmode);
            }
            else
            {
                return VoiceMeeterRemote32.SetMacroStatus(buttonId, value, bitmode);
            }
        }
        /// <summary>
        /// The path must name a DLL built for the current process bitness, since the call goes only
        /// to the matching binding.
        /// </summary>
        public static void LoadDll(string dllPath)
        {
            if (is64Bit)
            {
                VoiceMeeterRemote64.LoadDll(dllPath);
            }
            else
            {
                VoiceMeeterRemote32.LoadDll(dllPath);
            }
        }
        public static void UnloadDll()
        {
            if (is64Bit)
            {
                VoiceMeeterRemote64.UnloadDll();
            }
            else
            {
                VoiceMeeterRemote32.UnloadDll();
            }
        }

        /// <summary>
        /// Return type of Login and Logout; the names describe the login outcomes the remote API
        /// reports.
        /// </summary>
        public enum VbLoginResponse
        {
            OK = 0,
            OkVoicemeeterNotRunning = 1,
            NoClient = -1,
            AlreadyLoggedIn = -2
        }
    }
}

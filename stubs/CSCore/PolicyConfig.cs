// Stand-in for Windows' IPolicyConfig COM class (see the Windows build's PolicyConfig.cs): it
// changes the default device of the in-memory audio system of stubs/CSCore.
using CSCore.CoreAudioAPI;

namespace PritaNoService.ButtonConfigurations.DeviceSwitching
{
    internal interface IPolicyConfig
    {
        int SetDefaultEndpoint(string deviceId, ERole role);
    }

    internal class CPolicyConfigClient : IPolicyConfig
    {
        public int SetDefaultEndpoint(string deviceId, ERole role)
        {
            AudioSystem.SetDefaultEndpoint(deviceId, (Role)role);
            return 0;
        }
    }
}

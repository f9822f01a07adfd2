using CSCore.CoreAudioAPI;

namespace PritaNoService.Util.VolumeUtils
{
    public partial class AudioManager
    {
        /// <summary>
        /// The role's default becomes the listed device with the new id, or null when there is
        /// none, so the defaults always point at devices that the lists hold.
        /// </summary>
        private void OnDefaultDeviceChanged(object sender, DefaultDeviceChangedArgs args)
        {
            bool render = args.dataFlow == DataFlow.Render;
            DefaultDevices defaults = render ? _defaultOutputDevices : _defaultInputDevices;
            IAudioDevice device = args.device == null ? null : GetById(render ? OutputDevices : InputDevices, args.device.Id);
            switch (args.role)
            {
                case Role.Console:
                    defaults.console = device;
                    break;
                case Role.Multimedia:
                    defaults.multimedia = device;
                    break;
                case Role.Communications:
                    defaults.communications = device;
                    break;
            }
            DefaultDeviceChanged?.Invoke(this, args);
        }
    }
}

/*
 * Sends the Voicemeeter version to the UI as a "get-voicemeeter-version" message. It sends once at
 * construction, whenever VoiceMeeterIntegration calls SendVersion, and in reply to any incoming
 * message on that channel. Dispose removes the listener added in the constructor.
 */
using System;
namespace PritaNoService.Util.VoiceMeeter
{
    class VoiceMeeterUIEndpoints : IDisposable
    {
        private readonly UICommunicator communicator;
        private readonly VoiceMeeterIntegration vmIntegration;
        public VoiceMeeterUIEndpoints(UICommunicator communicator, VoiceMeeterIntegration vmIntegration)
        {
            this.communicator = communicator;
            this.vmIntegration = vmIntegration;
            communicator.RegisterListener("get-voicemeeter-version", VersionListener);
            // Runs inside the VoiceMeeterIntegration constructor before TryConnect, so this first
            // message carries the version field's default value.
            SendVersion(vmIntegration.GetVersion());
        }

        public void Dispose()
        {
            communicator.RemoveListener("get-voicemeeter-version", VersionListener);
        }

        public void SendVersion(VoiceMeeterVersion version)
        {
            communicator.WriteMessage(new MessageBase("get-voicemeeter-version", new VoiceMeeterVersionMessage(version.ToString())));
        }

        /// <summary>
        /// The message body is ignored; each request is answered with the current version.
        /// </summary>
        private void VersionListener(MessageBody body)
        {
            SendVersion(vmIntegration.GetVersion());
        }

    }
}

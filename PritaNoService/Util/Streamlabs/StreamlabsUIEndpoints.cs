/*
 * Answers the UI's request for scene collections by sending the integration's current list, and
 * the integration calls the same send to push updates. Dispose removes the listener by passing the
 * same method group that was registered.
 */
using PritaNoService.Util.Streamlabs;
using System;

namespace PritaNoService.Util.Streamlabs
{
    class StreamlabsUIEndpoints : IDisposable
    {
        private UICommunicator communicator;
        private StreamlabsIntegration integration;

        public StreamlabsUIEndpoints(UICommunicator communicator, StreamlabsIntegration integration)
        {
            this.communicator = communicator;
            this.integration = integration;

            // The same message name serves both as the request the UI sends and as the name of the
            // reply written back.
            this.communicator.RegisterListener("get-streamlabs-scene-collections", SceneCollectionsListener);
        }

        private void SceneCollectionsListener(MessageBody body)
        {
            SendSceneCollections();
        }

        public void SendSceneCollections()
        {
            communicator.WriteMessage(new MessageBase("get-streamlabs-scene-collections", new StreamlabsSceneCollections(integration.GetSceneCollections())));
        }

        public void Dispose()
        {
            communicator.RemoveListener("get-streamlabs-scene-collections", SceneCollectionsListener);
        }
    }
}

/*
 * Mutable cache entry for one source's name, volume and mute state, updated in place by
 * OBSConnection as replies and events arrive.
 */
namespace PritaNoService.Util.OBSStudio
{
    class OBSSource
    {
        public bool IsMuted { get; set; }
        public float Volume { get; set; }
        public string Name { get; set; }

        public OBSSource(string Name, float Volume, bool IsMuted)
        {
            this.Name = Name;
            this.Volume = Volume;
            this.IsMuted = IsMuted;
        }
    }
}

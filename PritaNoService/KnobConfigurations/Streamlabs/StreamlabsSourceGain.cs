using PritaNoService.Util;

namespace PritaNoService.KnobConfigurations.Streamlabs
{
    /// <summary>
    /// Sets the volume of a Streamlabs source, chosen from a scene collection; a knob at 50 sends
    /// 0.5.
    /// </summary>
    public class StreamlabsSourceGain : KnobConfiguration
    {
        public override string effectType { get; set; } = "Slobs:SourceGain";
        public override string displayName { get; set; } = "Source Gain";
        public Descriptor source;
        public Descriptor slobsSource { get => source; set => source = value; }
        public Descriptor sceneCollection;
        public Descriptor slobsSceneCollection { get => sceneCollection; set => sceneCollection = value; }

        public override void HandleKnobAdjustment(float value)
        {
            if (slobsSource?.id != null)
            {
                integrations.Streamlabs?.SetSourceGain(slobsSource.id, ClampKnobValue(value) / 100f);
            }
        }
    }
}

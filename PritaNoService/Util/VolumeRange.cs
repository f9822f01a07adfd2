namespace PritaNoService.Util
{
    /// <summary>
    /// The part of 0 to 100 percent a knob's full turn covers; a null bound is 0 or 100.
    /// </summary>
    public class VolumeRange
    {
        public float? minVolume;
        public float? maxVolume;
    }
}

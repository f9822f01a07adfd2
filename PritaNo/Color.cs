namespace PritaNo
{
    /// <summary>
    /// One RGB light colour, each channel 0 to 255 on the wire. A class, so a missing colour is null
    /// and one instance can be shared by several lights.
    /// </summary>
    public class Color
    {
        public int r { get; set; }
        public int g { get; set; }
        public int b { get; set; }

        public Color(int r, int g, int b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }
}

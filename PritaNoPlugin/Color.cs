/*
 * Holds an RGB colour as three integer channels, set together through the constructor or one by
 * one.
 */
namespace PritaNoPlugin
{
    public struct Color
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

// Stand-in for the ColorMine package (not served by the registry): only the HSV to RGB conversion
// that the light effects call.
using System;

namespace ColorMine.ColorSpaces
{
    public class Rgb
    {
        public double R { get; set; }
        public double G { get; set; }
        public double B { get; set; }
    }

    /// <summary>
    /// H in degrees (0 to 360), S and V from 0 to 1; RGB channels come out from 0 to 255.
    /// </summary>
    public class Hsv
    {
        public double H { get; set; }
        public double S { get; set; }
        public double V { get; set; }

        public T To<T>() where T : Rgb, new()
        {
            double chroma = V * S;
            double sector = ((H % 360 + 360) % 360) / 60;
            double x = chroma * (1 - Math.Abs(sector % 2 - 1));
            double r = 0, g = 0, b = 0;
            switch ((int)sector)
            {
                case 0: r = chroma; g = x; break;
                case 1: r = x; g = chroma; break;
                case 2: g = chroma; b = x; break;
                case 3: g = x; b = chroma; break;
                case 4: r = x; b = chroma; break;
                default: r = chroma; b = x; break;
            }
            double m = V - chroma;
            return new T { R = (r + m) * 255, G = (g + m) * 255, B = (b + m) * 255 };
        }
    }
}

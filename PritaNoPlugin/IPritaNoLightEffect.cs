/*
 * Contract for a light effect that produces colours from an index and a knob position.
 */
using System;

namespace PritaNoPlugin
{
    public interface IPritaNoLightEffect
    {
        Color[] ComputeLightColor(int index, float knobPosition);

        void SetPlugin(IPritaNoPlugin plugin);

        event EventHandler UpdateUI;
    }
}

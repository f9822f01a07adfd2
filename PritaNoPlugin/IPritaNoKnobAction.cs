/*
 * Contract for a knob action that receives float adjustments and raises UI refreshes.
 */
using System;

namespace PritaNoPlugin
{
    public interface IPritaNoKnobAction
    {
        void HandleKnobAdjustment(float value);

        void SetPlugin(IPritaNoPlugin plugin);

        event EventHandler UpdateUI;
    }
}

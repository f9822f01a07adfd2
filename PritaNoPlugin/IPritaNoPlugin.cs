/*
 * Names a plugin and lists its light effects, knob actions and button actions as name and Type
 * pairs.
 */
using System;

namespace PritaNoPlugin
{
    public interface IPritaNoPlugin
    {
        string Name { get; }
        (string, Type)[] LightEffects { get; }
        (string, Type)[] KnobActions { get; }
        (string, Type)[] ButtonActions { get; }
    }
}

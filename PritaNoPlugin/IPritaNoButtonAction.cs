/*
 * Contract for a button action that is bound to a plugin and raises an event when the UI should
 * refresh.
 */
using System;

namespace PritaNoPlugin
{
    public interface IPritaNoButtonAction
    {
        void HandleButtonDown();

        void HandleButtonUp();

        void SetPlugin(IPritaNoPlugin plugin);

        event EventHandler UpdateUI;
    }
}

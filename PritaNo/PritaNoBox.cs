using System;

namespace PritaNo
{
    /// <summary>
    /// Represents a physical connection to a pritano box.
    /// </summary>
    public interface PritaNoBox
    {
        /// <summary>
        /// Returns true if this instance has established an active connection
        /// to a physical pritano box, false otherwise.
        /// </summary>
        bool IsConnected();
        
        /// <summary>
        /// Attempts to establish an active connection to a specific COM port,
        /// identified by <paramref name="port"/>.  Returns
        /// true on success, false otherwise.
        /// </summary>
        bool TryToConnect(string port);
        
        /// <summary>
        /// Terminates an active connection to a pritano box, if one exists,
        /// and returns this pritano box's state to the "not connected" state.
        /// </summary>
        void Disconnect();
        
        /// <summary>
        /// Returns a float representing the position of a particular knob.
        /// Precisely, if the knob has a remaining range of movement d between
        /// the minimum and maximum value, this function returns a float in the
        /// range [0, d/c], where c is the angle of rotation in degrees of this
        /// knob.  For most knobs, d=240 and c=360, so floats in [0, 2/3] are
        /// returned.
        /// </summary>
        float GetKnobValue(int knobNumber);

        /// <summary>
        /// Sets the ring light LED colors of this pritano box to match
        /// RGB255 colors of the given array.
        /// </summary>
        void SetLightColors(Color[,] knobColors);

        /// <summary>
        /// Adds a callback that will be invoked when a knob of this pritano
        /// box is adjusted.  The argument passed to this callback is the
        /// knob number, and it will be called on the serial event thread.
        /// </summary>
        void AddKnobAdjustmentCallback(Action<int, float> callback);

        /// <summary>
        /// Removes a callback previously added with AddKnobAdjustmentCallback,
        /// or else does nothing.
        /// </summary>
        void RemoveKnobAdjustmentCallback(Action<int, float> callback);

        /// <summary>
        /// Adds a callback that will be invoked when any one-button of this
        /// pritano box is adjusted.  The argument passed to this callback is
        /// the button number.
        /// </summary>
        void AddButtonPressCallback(Action<int> callback);

        /// <summary>
        /// Removes a callback previously added with <c>AddButtonPressCallback</c>.
        /// </summary>
        void RemoveButtonPressCallback(Action<int> callback);

        /// <summary>
        /// Adds a callback that will be invoked when any one-button of this
        /// pritano box is adjusted.  The argument passed to this callback is
        /// the button number.
        /// </summary>
        void AddButtonUpCallback(Action<int> callback);

        /// <summary>
        /// Removes a callback previously added with <c>AddButtonUpCallback</c>.
        /// </summary>
        void RemoveButtonUpCallback(Action<int> callback);
        
        /// <summary>
        /// Returns this PritaNo's Arduino-provided unique identifier, or else
        /// returns null if this PritaNo is unidentified.
        /// </summary>
        string GetDeviceId();
        
        /// <summary>
        /// Returns this PritaNo's port identifier.
        /// </summary>
        string GetPort();
    }
}

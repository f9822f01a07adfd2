/*
 * Declares a disposable service that tracks several devices by string id. It raises connect,
 * disconnect, knob and button events, and reads knob values or sets light colors for one device at
 * a time.
 */
using System;
using System.Collections.Generic;

namespace PritaNo {
    public interface IConnectionManager : IDisposable {
        event EventHandler<string> DeviceConnected;
        event EventHandler<string> DeviceDisconnected;
        event EventHandler<KnobTurnedArgs> KnobTurned;
        event EventHandler<ButtonPressedArgs> ButtonDown;
        event EventHandler<ButtonPressedArgs> ButtonUp;
        
        IList<string> GetAllConnectedIds();
        bool IsDeviceConnected(string deviceId);
        void SetLightColors(string deviceId, Color[,] knobColors);
        float GetKnobValue(string deviceId, int knobIndex);
    }
}

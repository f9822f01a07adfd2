/*
 * Declares the COM interface and class that PolicyClient uses to change the default audio device
 * for a role. Calls go through the vtable by position, so the members must keep this order and
 * count. PolicyClient calls only SetDefaultEndpoint.
 */
using System;
using System.Runtime.InteropServices;

namespace PritaNoService.ButtonConfigurations.DeviceSwitching
{
    /// <summary>
    /// Windows' undocumented IPolicyConfig; the methods before SetDefaultEndpoint only hold their
    /// places in the vtable.
    /// </summary>
    [ComImport, Guid("f8679f50-850a-41cf-9c72-430f290290c8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPolicyConfig
    {
        [PreserveSig] int GetMixFormat(string deviceId, IntPtr format);
        [PreserveSig] int GetDeviceFormat(string deviceId, bool useDefault, IntPtr format);
        [PreserveSig] int ResetDeviceFormat(string deviceId);
        [PreserveSig] int SetDeviceFormat(string deviceId, IntPtr endpointFormat, IntPtr mixFormat);
        [PreserveSig] int GetProcessingPeriod(string deviceId, bool useDefault, IntPtr defaultPeriod, IntPtr minimumPeriod);
        [PreserveSig] int SetProcessingPeriod(string deviceId, IntPtr period);
        [PreserveSig] int GetShareMode(string deviceId, IntPtr mode);
        [PreserveSig] int SetShareMode(string deviceId, IntPtr mode);
        [PreserveSig] int GetPropertyValue(string deviceId, IntPtr key, IntPtr value);
        [PreserveSig] int SetPropertyValue(string deviceId, IntPtr key, IntPtr value);
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so a failure here raises
        /// no exception. The device id is marshalled as a wide string.
        /// </summary>
        [PreserveSig] int SetDefaultEndpoint([MarshalAs(UnmanagedType.LPWStr)] string deviceId, ERole role);
        [PreserveSig] int SetEndpointVisibility(string deviceId, bool visible);
    }

    /// <summary>
    /// Creating this ComImport class with new creates the COM object for its Guid. The cast in
    /// PolicyClient then queries that object for IPolicyConfig.
    /// </summary>
    [ComImport, Guid("870af99c-171d-4f9e-af0d-e63df40c2bc9")]
    internal class CPolicyConfigClient
    {
    }
}

namespace PritaNoService.ButtonConfigurations.DeviceSwitching
{
    /// <summary>
    /// Core Audio's device roles; ERole_enum_count is the number of roles, used as "all roles".
    /// </summary>
    public enum ERole
    {
        eConsole,
        eMultimedia,
        eCommunications,
        ERole_enum_count
    }

    /// <summary>
    /// Makes a device the default for one role through Windows' IPolicyConfig.
    /// </summary>
    public class PolicyClient
    {
        public void SetDefaultEndpoint(string deviceId, ERole role)
        {
            IPolicyConfig policyConfig = (IPolicyConfig)new CPolicyConfigClient();
            policyConfig.SetDefaultEndpoint(deviceId, role);
        }
    }
}

using System;
using System.Collections.Generic;

namespace PritaNoService.Util.Profiles
{
  /// <summary>
  /// Holds hardware configurations and raises ProfileChanged when the active profile changes.
  /// </summary>
  public interface IProfileManager
  {
    IList<HardwareConfiguration> HardwareConfigs { get; set; }
    event EventHandler ProfileChanged;

    IList<HardwareProfile> GetProfiles();

    /*
     * Go through all already connected devices and assign them
     * a profile instance.
     */
    void InitializeConnectedDevices();
  }

}

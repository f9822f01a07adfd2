using System;

namespace PritaNoService.Util.Settings
{
  public interface ISettings
  {
    SettingsConfig SettingsConfig
    {
      get;
    }

    ResponseCurve ResponseCurve
    {
      get;
    }

    float Brightness
    {
      get;
    }

    /// <summary>
    /// Raised after ResponseCurve or Brightness change, so cached curve output or scaled colors can
    /// be recomputed.
    /// </summary>
    event EventHandler SettingsChanged;

    /*
     * Applies the current ResponseCurve to the given value
     */
    float ComputeKnobCurve(float value);

    /*
    * Applies the current brightness setting to the given color.
    * For set-and-forget light colors
    */
    PritaNo.Color ScaleColor(PritaNo.Color color);

  }
}

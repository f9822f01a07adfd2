/*
 * Curve choices that ISettings.ComputeKnobCurve applies to knob values.
 */
namespace PritaNoService.Util
{
  public enum ResponseCurve
  {
    Logarithmic1,
    Linear,
    Exponential1,
    Exponential2
  }
}

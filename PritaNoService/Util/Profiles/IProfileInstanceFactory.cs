/*
 * Turns a stored HardwareProfile into a runtime IProfileInstance for handling input.
 */
namespace PritaNoService.Util.Profiles
{
  public interface IProfileInstanceFactory
  {
    IProfileInstance GetProfileInstance(HardwareProfile profile);
  }
}

/*
 * Creates a ProfileInstance for a given HardwareProfile, passing along the integrations and
 * settings this factory was constructed with, so callers need to supply only the profile.
 */
namespace PritaNoService.Util.Profiles
{
    public class ProfileInstanceFactory : IProfileInstanceFactory
    {
        private IIntegrations integrations;
        private Settings.ISettings settings;

        public ProfileInstanceFactory(IIntegrations integrations, Settings.ISettings settings)
        {
            this.integrations = integrations;
            this.settings = settings;
        }

        public IProfileInstance GetProfileInstance(HardwareProfile profile)
        {
            return new ProfileInstance(profile, this.integrations, this.settings);
        }
    }
}

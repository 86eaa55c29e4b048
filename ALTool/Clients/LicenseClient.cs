/*
 * Wraps a license-manager service client so callers can read the license info or submit a license,
 * each call going through the inherited ServiceAction with false as its flag.
 */
using ALTool.ALService;

namespace ALTool.Clients
{
    class LicenseClient : DefaultServiceClient<LicenseManagerClient, ILicenseManager>
    {
        public LicenseClient()
            : base(null)
        {
        }

        /// <summary>
        /// Overrides the base hook with a new parameterless LicenseManagerClient.
        /// </summary>
        protected override LicenseManagerClient CreateClient()
        {
            return new LicenseManagerClient();
        }

        public LicenseInfo GetLicense()
        {
            return ServiceAction(x => x.GetLicenseInfo(), false);
        }
        /// <summary>
        /// Passes all three strings unconverted, including count, and returns the service's bool.
        /// </summary>
        public bool EnterLicense(string name, string count, string code)
        {
            return ServiceAction(x => x.EnterLicense(name, count, code), false);
        }
    }
}

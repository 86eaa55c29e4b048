// Stand-in for the maker's licence helper and registry helper of NetWrixLib, which cannot be had:
// the same stand-ins as EllaVanLib's, under this namespace.
namespace NetWrixLib
{
    public class LicenseHelper : EllaVanLib.LicenseHelper
    {
        public LicenseHelper(string regName, string productName, string[] productCodes, bool unused1, bool unused2, int major, int minor)
            : base(regName, productName, productCodes, unused1, unused2, major, minor)
        {
        }
    }

    public class DB_Utils : EllaVanLib.DB_Utils
    {
    }
}

// Stand-in for the maker's licence server, which can't be had: it always answers that the copy is
// not licensed, so the trial screen stays in force.
using AbCommons.Models;

namespace AbDefault.Licensing
{
    public static class LicenseService
    {
        public static bool IsLicensed(AppInformation appInformation)
        {
            return false;
        }
    }
}

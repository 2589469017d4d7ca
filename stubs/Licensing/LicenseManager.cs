// Stand-in for the maker's licence check, which can't be had here. It refuses every product,
// always: there is no key, setting or date that passes it.
namespace GalvoRix
{
    public class LicenseManager
    {
        public static readonly LicenseManager Instance = new LicenseManager();

        public bool ValidateKey(string product)
        {
            return false;
        }
    }
}

// Stand-in for the maker's licence check, which is not in this source. It refuses every key, so
// the licence stays in force: the command line prints the not-licensed message and the main
// window keeps Open disabled.
namespace HDFAT
{
    /// <summary>
    /// Answers whether this copy of HDFAT is licensed, and takes the key that the user enters.
    /// </summary>
    public class LicenseManager
    {
        /// <summary>
        /// No key is ever accepted here.
        /// </summary>
        public bool IsLicensed()
        {
            return false;
        }

        /// <summary>
        /// Stores the key under "SecurityKey", where GenerateHeader reads it, and returns whether
        /// this copy is now licensed.
        /// </summary>
        public bool LicenseKeySet(string key)
        {
            using (DataSaver regKey = new DataSaver())
            {
                regKey.SetString("SecurityKey", key);
            }
            return this.IsLicensed();
        }
    }
}

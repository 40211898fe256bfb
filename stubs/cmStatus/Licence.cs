// Stand-in for the licence library: it always refuses. No licence file is read as valid, no
// product or feature is ever enabled, and every activation is refused with an error text.
namespace cmStatus
{
    public class Licence
    {
        public bool LoadLicenceFile(string path)
        {
            return false;
        }

        public bool isHotelProduct()
        {
            return false;
        }

        public bool isHotelEnabled()
        {
            return false;
        }

        public bool isHotelPMS()
        {
            return false;
        }

        /// <summary>
        /// Always refused; Error() then tells so
        /// </summary>
        public bool Activate(string key, string company, string contact, string email, string phone, string countryId, string licFile, string reseller)
        {
            return false;
        }

        public string Error()
        {
            return "The activation was refused: no licence is granted here";
        }

        /// <summary>
        /// No licence is loaded, so every parameter is empty
        /// </summary>
        public string GetParam(string name)
        {
            return string.Empty;
        }

        /// <summary>
        /// There is no licence to save, so nothing is written
        /// </summary>
        public void saveLicenceFile(string path)
        {
        }
    }
}

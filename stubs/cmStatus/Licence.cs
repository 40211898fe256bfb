// Stand-in for the licence library: it always refuses. No licence file is read as valid, no
// product or feature is ever enabled, and every activation is refused with an error text.
namespace cmStatus
{
    public class Licence
    {
        public void LoadLicenceFile(string path)
        {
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
    }
}

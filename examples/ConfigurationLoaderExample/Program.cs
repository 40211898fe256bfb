using System;

namespace ConfigurationLoaderExample
{
    /// <summary>
    /// Prints the two hotel settings that ConfigurationLoader reads from the phone system
    /// </summary>
    class Program
    {
        static void Main()
        {
            var loader = new ConfigurationLoader.ConfigurationLoader();
            Console.WriteLine("HOTELWEBSERVPATH: '{0}'", loader.GetHotelWebServerPort());
            Console.WriteLine("HOTELACCESSCODE: '{0}'", loader.GetHotelDialCode());
        }
    }
}

using System;
using TCX.Configuration;

namespace ConfigurationLoader
{
    public class ConfigurationLoader
    {
        /// <summary>
        /// Static, so every instance shares this lock together with isInitialized and phoneSystem;
        /// it guards the one-time connection and each parameter read.
        /// </summary>
        private static Object lockObj = new Object();
        private static bool isInitialized = false;

        /// <summary>
        /// Only the first successful construction connects; later ones see isInitialized and return
        /// at once, while a failed attempt leaves the flag false so the next construction retries.
        /// </summary>
        public ConfigurationLoader()
        {
            lock (lockObj)
            {
                if (!isInitialized)
                {
                    // Connecting to the 3CX Phone System
                    phoneSystem = PhoneSystem.Root;
                    // Checks Connected up to five times, sleeping one second after each failed
                    // check, and stops early once it turns true.
                    for (uint i = 0; !phoneSystem.Connected && i < 5; i++)
                    {
                        // try to connect for 5 seconds
                        System.Threading.Thread.Sleep(1000);
                    }

                    // The flag is set only on success, so after a throw here the getters keep
                    // throwing until some construction connects.
                    if (phoneSystem.Connected)
                        isInitialized = true;
                    else
                        throw new ApplicationException("Could not connect to 3CX Phone System configuration server on port 5485");
                }
            }
        }

        private static PhoneSystem phoneSystem;

        public string GetHotelWebServerPort()
        {
            string hotelWebServerPortNumber;

            lock (lockObj)
            {
                if (!isInitialized)
                    throw new ApplicationException("ConfigurationLoader has not been initialized");

                Parameter hotelWebServerPortParam = phoneSystem.GetParameterByName("HOTELWEBSERVPATH");
                // A missing parameter yields an empty string rather than null.
                hotelWebServerPortNumber = (hotelWebServerPortParam != null) ? hotelWebServerPortParam.Value : string.Empty;
            }

            return hotelWebServerPortNumber;
        }

        public string GetHotelDialCode()
        {
            string hotelDialCodeVal;

            lock (lockObj)
            {
                if (!isInitialized)
                    throw new ApplicationException("ConfigurationLoader has not been initialized");

                Parameter hotelDialCodeParam = phoneSystem.GetParameterByName("HOTELACCESSCODE");
                hotelDialCodeVal = (hotelDialCodeParam != null) ? hotelDialCodeParam.Value : string.Empty;
            }

            return hotelDialCodeVal;
        }
    }
}

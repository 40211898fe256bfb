/*
 * Checks that ConfigurationLoader reads the web server port and dial code from the phone system's
 * parameters and returns an empty string when HOTELACCESSCODE is missing; ResetPhoneSystem
 * restores the removed parameter even if the assert fails.
 */
using TCX.Configuration;
using Xunit;

namespace Tests
{
    public class ConfigurationLoaderTests
    {
        [Fact]
        public void ReadsTheTwoHotelValuesAndEmptyForAMissingOne()
        {
            ServiceSetup.Init();
            var loader = new ConfigurationLoader.ConfigurationLoader();

            Assert.Equal("8090", loader.GetHotelWebServerPort());
            Assert.Equal("*55", loader.GetHotelDialCode());

            PhoneSystem.Root.Parameters.RemoveAll(p => p.Name == "HOTELACCESSCODE");
            try
            {
                Assert.Equal(string.Empty, loader.GetHotelDialCode());
            }
            finally
            {
                ServiceSetup.ResetPhoneSystem();
            }
        }
    }
}

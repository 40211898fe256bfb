using System.IO;
using syleZa;
using TCX.Configuration;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The IVR dial-code web server and the maid, minibar and wake-up codes it takes, behind the
    /// licence check
    /// </summary>
    public class DialCodeTests
    {
        [Fact]
        public void FidelioMaidCodeAnswersSuccessStoresRoomStatusAndPostsRE()
        {
            using (var h = new PostingHarness(SuppProtocols.Fidelio))
            {
                string answer = h.Get("101", "*553");

                Assert.StartsWith("HTTP/1.1 200 OK", answer);
                Assert.Contains("<audio src=\"success.wav\"/>", answer);
                Assert.Equal("RE|RN101|RS3|", h.NextFrame());
                PhoneSystem.DataFile = PhoneSystem.DataFile; // loads the data file anew
                Assert.Equal("3", PhoneSystem.Root.GetExtensions()[0].GetPropertyByName("ROOMSTAT").Value);
            }
        }
    }
}

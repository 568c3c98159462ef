/*
 * Checks model and helper behaviour that needs no server: PIN encryption, text lookup with the key
 * as fallback, and the cup result text derived from MadeItTo.
 */
using InstantClientLogic.Helpers;
using InstantClientLogic.Model;
using Xunit;

namespace InstantApp.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void PinEncryptionRoundTrips()
        {
            var e = new iLEvent();
            e.__ReportingPIN = "4711";
            // Setting __ReportingPIN stores an encrypted form in PinResults, which Decrypt turns
            // back into the plain PIN.
            Assert.NotEqual("4711", e.PinResults);
            Assert.Equal("4711", iLEvent.Decrypt(e.PinResults));
        }

        [Fact]
        public void ReXReadsEnglishTextsAndFallsBackToTheKey()
        {
            Assert.Equal("Match", ReX.Get("Match"));
            Assert.Equal("NoSuchKey", ReX.Get("NoSuchKey"));
        }

        [Fact]
        public void CupResultTextsFollowMadeItTo()
        {
            // No MadeItTo gives an empty text, "A" gives "4", and a round number such as "2" gives
            // "Round2".
            Assert.Equal("", new iLTeam().__Cup_Result);
            Assert.Equal("4", new iLTeam { MadeItTo = "A" }.__Cup_Result);
            Assert.Equal("Round2", new iLTeam { MadeItTo = "2" }.__Cup_Result);
        }
    }
}

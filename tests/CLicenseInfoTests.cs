/*
 * Splits a 25-character key into five fields and cuts a longer field to five characters.
 * KeyCanBeValidated is false for the unchanged key.
 */
using Xunit;

namespace RecorderGUI.Tests
{
    public class CLicenseInfoTests
    {
        [Fact]
        public void SplitsCutsAndComparesKeys()
        {
            CLicenseInfo tInfo = new CLicenseInfo();
            tInfo.ExistingKey = "AAAAABBBBBCCCCCDDDDDEEEEE";
            Assert.Equal("AAAAA", tInfo.LicenseKey1);
            Assert.Equal("EEEEE", tInfo.LicenseKey5);
            Assert.False(tInfo.KeyCanBeValidated);

            tInfo.LicenseKey3 = "XXXXXYY";
            Assert.Equal("XXXXX", tInfo.LicenseKey3);
            Assert.True(tInfo.KeyCanBeValidated);

            // A four-character field also makes the key impossible to validate.
            tInfo.LicenseKey3 = "XXXX";
            Assert.False(tInfo.KeyCanBeValidated);
        }
    }
}

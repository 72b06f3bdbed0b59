/*
 * Checks RecorderInfo's setters and its progress text. Switching Input moves the centre frequency
 * into range and loads the gain; frequencies and recording length are clamped; PropertyChanged
 * fires. The progress strings and speeds are formatted from sizes in MiB, seconds and MiB/s.
 */
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace RecorderGUI.Tests
{
    public class RecorderInfoTests
    {
        const ulong MEGA_BYTE = 1024 * 1024;

        public RecorderInfoTests()
        {
            // The expected strings use a decimal point, so the culture is fixed before every test.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ClampsTheSettingsAndLoadsTheInputGain()
        {
            RecorderInfo tInfo = new RecorderInfo();
            Assert.Equal(1.0, tInfo.Gain);
            Assert.Equal(2.7648, tInfo.CenterFrequency, 6);

            tInfo.Input = "FMIF";
            Assert.Equal(0.5, tInfo.Gain);
            Assert.Equal(55.7648, tInfo.CenterFrequency, 6);
            tInfo.CenterFrequency = 100;
            // With FMIF selected, 100 is capped at 84.2352, just as switching input raised the
            // default 2.7648 to 55.7648.
            Assert.Equal(84.2352, tInfo.CenterFrequency, 6);

            tInfo.Input = "AFIF#1";
            Assert.Equal(1.0, tInfo.Gain);
            tInfo.SamplingFrequency = 22;
            tInfo.CenterFrequency = 5;
            Assert.Equal(13.824, tInfo.CenterFrequency, 6);
            tInfo.AcousticFrequency = 100;
            // The acoustic frequency is clamped on both sides: 100 becomes 25.296 and 0 becomes
            // 2.352 at a 22 sampling frequency.
            Assert.Equal(25.296, tInfo.AcousticFrequency, 6);
            tInfo.AcousticFrequency = 0;
            Assert.Equal(2.352, tInfo.AcousticFrequency, 6);

            tInfo.PreSetRecLen = 2.7;
            // The recording length keeps whole minutes with a floor of one: 2.7 becomes 2 and 0.3
            // becomes 1.
            Assert.Equal(2, tInfo.PreSetRecLen);
            tInfo.PreSetRecLen = 0.3;
            Assert.Equal(1, tInfo.PreSetRecLen);

            List<string> aChanged = new List<string>();
            tInfo.PropertyChanged += (sender, e) => aChanged.Add(e.PropertyName);
            tInfo.Filename = "rec.dat";
            Assert.Contains("Filename", aChanged);
        }

        [Fact]
        public void FormatsTheProgress()
        {
            RecorderInfo tInfo = new RecorderInfo();
            tInfo.SetTimeFileAndMaxSize(512 * MEGA_BYTE, 10240 * MEGA_BYTE, 3725);
            // 3725 seconds is 1 h 2 min 5 s. Sizes under 1024 MiB keep the MB unit, while 1536 MiB
            // below shows as 1536 / 1024 = 1.50 GB.
            Assert.Equal("1:02:05 / 512.00 MB", tInfo.TimeandFileSize);
            Assert.Equal("(Disk space left: 10.00 GB / 0:09:15)", tInfo.TimeandFileSizeLeft);
            tInfo.SetTimeFileAndMaxSize(1536 * MEGA_BYTE, 100 * MEGA_BYTE, 0);
            Assert.Equal("0:00:00 / 1.50 GB", tInfo.TimeandFileSize);
            Assert.Equal("(Disk space left: 100.00 MB / 0:00:05)", tInfo.TimeandFileSizeLeft);
            // MinLeft returns whole minutes for the given free space.
            Assert.Equal(8, tInfo.MinLeft(10240 * MEGA_BYTE));

            tInfo.SetPCIeSpeed(500);
            tInfo.SetHDDSpeed(1000 / 3.0);
            Assert.Equal("500.000 MB/s", tInfo.PCIeSpeed);
            Assert.Equal("333.333 MB/s", tInfo.HDDSpeed);
        }
    }
}

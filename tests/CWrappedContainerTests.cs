/*
 * Drives CWrappedContainer over NativeMethods in two cases. With one card reported, it records,
 * times and sizes a recording, then pauses and refuses a key. With none reported, every call gives
 * false, zero, an empty string or code 2.
 */
using System.Threading;
using Xunit;

namespace RecorderGUI.Tests
{
    /// <summary>
    /// Both tests are in one class so that they never run side by side: the no-card test changes
    /// the stand-in's device count.
    /// </summary>
    public class CWrappedContainerTests
    {
        [Fact]
        public void RecordsOverTheCardAndRefusesAKey()
        {
            CWrappedContainer tDevice = new CWrappedContainer(0, 0, 48000, 0, 1.0);
            Assert.Equal(1, tDevice.GetNoOfDevice());
            // Opening the input must succeed before ResumeTask, since the file size grows from
            // what OpenInput sets.
            Assert.True(tDevice.OpenInput(0, 1, 1.0, 10.0, 4, 0));

            tDevice.ResumeTask();
            Assert.Equal(1, tDevice.GetRecordingStatus());
            double dFirstTime = tDevice.GetElapsedTime();
            ulong ulFirstSize = tDevice.GetFileSize();
            // The pause lets the clock advance, so both elapsed time and file size must have grown
            // since the first reading.
            Thread.Sleep(50);
            Assert.True(tDevice.GetElapsedTime() > dFirstTime);
            Assert.True(tDevice.GetFileSize() > ulFirstSize);
            Assert.True(tDevice.GetAvgTransferTime() > 0);

            tDevice.PauseTask();
            Assert.Equal(0, tDevice.GetRecordingStatus());
            Assert.Equal(5, tDevice.GetLicenseInfoString().Split(',').Length);
            // Any nonzero return counts as a refusal here. The no-card case below pins the exact
            // code.
            Assert.NotEqual(0, tDevice.AuthorizeKey("AAAAABBBBBCCCCCDDDDDEEEEE"));

            tDevice.Dispose();
            // After Dispose the wrapper still answers, with status 0 and an empty licence string.
            Assert.Equal(0, tDevice.GetRecordingStatus());
            Assert.Equal("", tDevice.GetLicenseInfoString());
        }

        [Fact]
        public void WithoutACardGivesFalseAndZero()
        {
            // The count that ScanAllDevices returns is set to zero so that the wrapper builds no
            // device.
            NativeMethods.s_sNoOfDevices = 0;
            try
            {
                using (CWrappedContainer tDevice = new CWrappedContainer(0, 0, 48000, 0, 1.0))
                {
                    Assert.Equal(0, tDevice.GetNoOfDevice());
                    Assert.False(tDevice.OpenInput(0, 1, 1.0, 10.0, 4, 0));
                    tDevice.ResumeTask();
                    tDevice.SetShiftFrequency(1.0);
                    Assert.Equal(0, tDevice.GetRecordingStatus());
                    Assert.Equal(0uL, tDevice.GetFileSize());
                    Assert.Equal("", tDevice.GetLicenseInfoString());
                    Assert.Equal(2, tDevice.AuthorizeKey("AAAAABBBBBCCCCCDDDDDEEEEE"));
                }
            }
            finally
            {
                // Restored in finally so that later tests see one card even when an assertion
                // above fails.
                NativeMethods.s_sNoOfDevices = 1;
            }
        }
    }
}

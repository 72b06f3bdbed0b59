// Stand-in for the recorder card's native layer. The PCIe card and its driver are a device that
// cannot be had here, so this file only lets CWrappedContainer run: it reports one card, keeps
// what it is sent, counts a recording's time and size from the clock, and holds no licence key.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RecorderGUI
{
    /// <summary>
    /// The recording thread's flags, as the wrapper clears them before construction.
    /// </summary>
    public struct CThreadInfo
    {
        public int DoLoopRecord;
        public int DoLoopPlay;
        public int StopDispatch;
        public int RecordShift;
    }

    public struct CThreadContainer
    {
        public CThreadInfo m_t;
    }

    /// <summary>
    /// The 64-byte block that the wrapper allocates with OperatorNew.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    public struct CDeviceContainer
    {
        public CThreadContainer m_tThreadContainer;
        public byte m_bWPCIe;
        public byte m_bDisableWakeEvent;
        public byte m_bOutputToSpeaker;
        public uint m_unDevNo;
        public double m_dGain;
        public double m_dBandwidth;
        public double m_dShiftFrequency;
        public long m_lStartTicks;
        public long m_lStopTicks;
    }

    public static unsafe class NativeMethods
    {
        /// <summary>
        /// Cards that ScanAllDevices reports; a test may set it to 0 for the no-card branch.
        /// </summary>
        public static short s_sNoOfDevices = 1;

        private const double MEGA_BYTE = 1024 * 1024;
        private const double AVG_TRANSFER_MS_PER_MB = 2.0;
        private const double AVG_FILE_ACCESS_MS_PER_MB = 4.0;
        private const int AUTHORIZATION_INVALID_KEY = 3;

        public static short DeviceContainer_ScanAllDevices()
        {
            return s_sNoOfDevices;
        }

        public static void* OperatorNew(uint unSize)
        {
            return (void*)Marshal.AllocHGlobal((int)unSize);
        }

        public static void OperatorDelete(void* pBlock)
        {
            Marshal.FreeHGlobal((IntPtr)pBlock);
        }

        public static CDeviceContainer* ConstructCDeviceContainer(CDeviceContainer* pContainer, int nDeviceGlobalId, uint unDevNo, double OutputSampleRate, double SampleRateFineTuning, double Gain)
        {
            *pContainer = new CDeviceContainer();
            pContainer->m_bWPCIe = 1;
            pContainer->m_unDevNo = unDevNo;
            pContainer->m_dGain = Gain;
            return pContainer;
        }

        public static void DeviceContainer_SetShiftFrequency(CDeviceContainer* pContainer, double dShiftFrequency)
        {
            pContainer->m_dShiftFrequency = dShiftFrequency;
        }

        public static bool DeviceContainer_OpenInput(CDeviceContainer* pContainer, short Input, short TotalInputActive, double Gain, double Translation, double Bandwidth, double Als)
        {
            pContainer->m_dGain = Gain;
            pContainer->m_dBandwidth = Bandwidth;
            return true;
        }

        public static void DeviceContainer_SetGain(CDeviceContainer* pContainer, double Gain)
        {
            pContainer->m_dGain = Gain;
        }

        public static void DeviceContainer_ResetPowerSaveTimer(CDeviceContainer* pContainer)
        {
        }

        public static void DeviceContainer_ResumeTask(CDeviceContainer* pContainer)
        {
            pContainer->m_tThreadContainer.m_t.DoLoopRecord = 1;
            pContainer->m_lStartTicks = Stopwatch.GetTimestamp();
        }

        public static void DeviceContainer_PauseTask(CDeviceContainer* pContainer)
        {
            DeviceContainer_StopDMA(pContainer);
        }

        public static void DeviceContainer_SetInputAls(CDeviceContainer* pContainer, int Als)
        {
        }

        public static void DeviceContainer_StopDMA(CDeviceContainer* pContainer)
        {
            if (pContainer->m_tThreadContainer.m_t.DoLoopRecord == 1)
            {
                pContainer->m_tThreadContainer.m_t.DoLoopRecord = 0;
                pContainer->m_lStopTicks = Stopwatch.GetTimestamp();
            }
        }

        public static void DeviceContainer_OutputToSpeaker(CDeviceContainer* pContainer, bool bIsOutputToSpeaker)
        {
            pContainer->m_bOutputToSpeaker = (byte)(bIsOutputToSpeaker ? 1 : 0);
        }

        public static double DeviceContainer_GetAvgTransferTime(CDeviceContainer* pContainer)
        {
            return pContainer->m_tThreadContainer.m_t.DoLoopRecord == 1 ? AVG_TRANSFER_MS_PER_MB : 0.0;
        }

        public static double DeviceContainer_GetAvgFileAccesTime(CDeviceContainer* pContainer)
        {
            return pContainer->m_tThreadContainer.m_t.DoLoopRecord == 1 ? AVG_FILE_ACCESS_MS_PER_MB : 0.0;
        }

        /// <summary>
        /// Seconds since ResumeTask, held still once the recording stops.
        /// </summary>
        public static double DeviceContainer_GetElapsedTime(CDeviceContainer* pContainer)
        {
            if (pContainer->m_lStartTicks == 0)
                return 0.0;
            long lEnd = pContainer->m_tThreadContainer.m_t.DoLoopRecord == 1 ? Stopwatch.GetTimestamp() : pContainer->m_lStopTicks;
            return (double)(lEnd - pContainer->m_lStartTicks) / Stopwatch.Frequency;
        }

        public static int DeviceContainer_GetNumOverflowEvents(CDeviceContainer* pContainer)
        {
            return 0;
        }

        /// <summary>
        /// The stream writes bandwidth x 4 MiB each second.
        /// </summary>
        public static ulong DeviceContainer_GetFileSize(CDeviceContainer* pContainer)
        {
            return (ulong)(DeviceContainer_GetElapsedTime(pContainer) * pContainer->m_dBandwidth * 4 * MEGA_BYTE);
        }

        public static bool DeviceContainer_IsDeviceWPCIe(CDeviceContainer* pContainer)
        {
            return pContainer->m_bWPCIe != 0;
        }

        public static int DeviceContainer_GetRecordingStatus(CDeviceContainer* pContainer)
        {
            return pContainer->m_tThreadContainer.m_t.DoLoopRecord;
        }

        public static bool DeviceContainer_Is22MHzSupported(CDeviceContainer* pContainer)
        {
            return true;
        }

        /// <summary>
        /// Key, expiry, version, validation status and serial. The card holds no key.
        /// </summary>
        public static string DeviceContainer_GetLicenseInfoString(CDeviceContainer* pContainer)
        {
            return string.Format(",,,NO KEY,{0:D8}", pContainer->m_unDevNo);
        }

        /// <summary>
        /// The licence server cannot be had, so every key is refused.
        /// </summary>
        public static int DeviceContainer_AuthorizeKey(CDeviceContainer* pContainer, string strKey)
        {
            return AUTHORIZATION_INVALID_KEY;
        }
    }
}

/*
 * Wraps a native device container held in unmanaged memory and forwards recording, playback and
 * status calls to native functions. The constructor first scans for devices. Only when at least
 * one is found does it allocate a 64-byte block, clear some flags in it and construct the native
 * object in place. Each forwarding method reads m_pContainer and returns a neutral default when it
 * is null, so calls on an instance without a device do nothing. Dispose and the finalizer both end
 * in ReleaseUnmanagedResources, which frees the block and nulls the pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace RecorderGUI
{
	public partial class CWrappedContainer : IDisposable
	{
		/// <summary>
		/// Null when no device was found, when the allocation returned null, or after release;
		/// every forwarding method tests it before calling native code.
		/// </summary>
		private unsafe CDeviceContainer* m_pContainer;

		private object m_tLocker;

		/// <summary>
		/// Set once from the scan in the constructor and only read afterwards.
		/// </summary>
		private short m_sNoOfDevice;

		public unsafe CWrappedContainer(int nDeviceGlobalId, uint unDevNo, double OutputSampleRate, double SampleRateFineTuning, double Gain)
		{
			m_tLocker = new object();
			// A count of zero or below skips allocation entirely, leaving m_pContainer null for
			// the object's lifetime.
			m_sNoOfDevice = ScanAllDevices();
			if (m_sNoOfDevice > 0)
			{
				// Raw storage from native operator new; the construct call below builds the object
				// inside this block.
				CDeviceContainer* pBlock = (CDeviceContainer*)NativeMethods.OperatorNew(64u);
				bool bConstructed = false;
				try
				{
					if (pBlock != null)
					{
						// Four thread flags and two device flags are zeroed before the native
						// constructor runs, so it starts with those fields cleared.
						CThreadInfo* pThreadInfo = &pBlock->m_tThreadContainer.m_t;
						pThreadInfo->DoLoopRecord = 0;
						pThreadInfo->DoLoopPlay = 0;
						pThreadInfo->StopDispatch = 0;
						pThreadInfo->RecordShift = 0;
						pBlock->m_bWPCIe = 0;
						pBlock->m_bDisableWakeEvent = 0;
						// The pointer returned by the construct call is stored, not pBlock itself.
						m_pContainer = NativeMethods.ConstructCDeviceContainer(pBlock, nDeviceGlobalId, unDevNo, OutputSampleRate, SampleRateFineTuning, Gain);
					}
					else
					{
						m_pContainer = null;
					}
					// Reached only when construction returns normally; if
					// ConstructCDeviceContainer throws, the finally block frees the raw block
					// instead. A null pBlock also reaches this line, so nothing is deleted in that
					// case.
					bConstructed = true;
				}
				finally
				{
					if (!bConstructed)
					{
						NativeMethods.OperatorDelete(pBlock);
					}
				}
			}
			else
			{
				m_pContainer = null;
			}
		}

		/// <summary>
		/// Static, so the count can be read without building an instance; the constructor calls it
		/// first.
		/// </summary>
		public static short ScanAllDevices()
		{
			return NativeMethods.DeviceContainer_ScanAllDevices();
		}

		public unsafe void SetShiftFrequency(double dShiftFrequency)
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_SetShiftFrequency(pContainer, dShiftFrequency);
			}
		}

		public short GetNoOfDevice()
		{
			return m_sNoOfDevice;
		}

		/// <summary>
		/// U1 marshals the result as a one-byte boolean.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool OpenInput(short Input, short TotalInputActive, double Gain, double Translation, double Bandwidth, double Als)
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_OpenInput(pContainer, Input, TotalInputActive, Gain, Translation, Bandwidth, Als);
			}
			return false;
		}

		public unsafe void SetGain(double Gain)
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_SetGain(pContainer, Gain);
			}
		}

		public unsafe void ResetPowerSaveTimer()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_ResetPowerSaveTimer(pContainer);
			}
		}

		public unsafe void ResumeTask()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_ResumeTask(pContainer);
			}
		}

		public unsafe void PauseTask()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_PauseTask(pContainer);
			}
		}

		public unsafe void SetInputAls(int Als)
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_SetInputAls(pContainer, Als);
			}
		}

		public unsafe void StopDMA()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_StopDMA(pContainer);
			}
		}

		public unsafe void OutputToSpeaker([MarshalAs(UnmanagedType.U1)] bool bIsOutputToSpeaker)
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				NativeMethods.DeviceContainer_OutputToSpeaker(pContainer, bIsOutputToSpeaker);
			}
		}

		/// <summary>
		/// With no container this and the getters below return zero, which looks the same as a real
		/// zero reading.
		/// </summary>
		public unsafe double GetAvgTransferTime()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetAvgTransferTime(pContainer);
			}
			return 0.0;
		}

		public unsafe double GetAvgFileAccesTime()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetAvgFileAccesTime(pContainer);
			}
			return 0.0;
		}

		public unsafe double GetElapsedTime()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetElapsedTime(pContainer);
			}
			return 0.0;
		}

		public unsafe int GetNumOverFlowEvents()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetNumOverflowEvents(pContainer);
			}
			return 0;
		}

		public unsafe ulong GetFileSize()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetFileSize(pContainer);
			}
			return 0uL;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool IsDeviceWPCIe()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_IsDeviceWPCIe(pContainer);
			}
			return false;
		}

		/// <summary>
		/// Returns 0 without a container.
		/// </summary>
		public unsafe int GetRecordingStatus()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetRecordingStatus(pContainer);
			}
			return 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Is22MHzSupported()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_Is22MHzSupported(pContainer);
			}
			return false;
		}

		/// <summary>
		/// Key, expiry, version, validation status and serial, comma-separated; empty without a card.
		/// </summary>
		public unsafe string GetLicenseInfoString()
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_GetLicenseInfoString(pContainer);
			}
			return "";
		}

		public unsafe int AuthorizeKey(string strKey)
		{
			CDeviceContainer* pContainer = m_pContainer;
			if (pContainer != null)
			{
				return NativeMethods.DeviceContainer_AuthorizeKey(pContainer, strKey);
			}
			// 2 is AUTHORIZATION_WRONG_CARD: without a card no key is accepted.
			return 2;
		}

		/// <summary>
		/// Runs only when Dispose was not called, since Dispose suppresses finalization.
		/// </summary>
		~CWrappedContainer()
		{
			Dispose(disposing: false);
		}

		/// <summary>
		/// Delegates straight to the unmanaged release, so Dispose(true) and Dispose(false) free
		/// the same block.
		/// </summary>
		private void ReleaseManagedResources()
		{
			ReleaseUnmanagedResources();
		}

		/// <summary>
		/// Frees the native block once; later calls find m_pContainer null.
		/// </summary>
		private unsafe void ReleaseUnmanagedResources()
		{
			// Repeated Dispose calls find the pointer null and skip the delete.
			if (m_pContainer != null)
			{
				NativeMethods.OperatorDelete(m_pContainer);
				m_pContainer = null;
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseManagedResources();
			}
			else
			{
				ReleaseUnmanagedResources();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			// Suppressing finalization after the release keeps the finalizer from making a second
			// release pass.
			GC.SuppressFinalize(this);
		}
	}
}

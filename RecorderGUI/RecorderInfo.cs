/*
 * View model for a recorder front end that keeps a center frequency and an acoustic frequency
 * within limits set by the selected input and the nominal sampling bandwidth, and formats
 * recording statistics for display. Setting Input or SamplingFrequency re-runs the CenterFrequency
 * setter on its own value to re-clamp it, then moves AcousticFrequency to the center.
 * CenterFrequency in turn pulls AcousticFrequency back when it leaves the band. Every limit goes
 * through GetActualBandwidth, which maps nominal MHz values to measured bandwidths, and each
 * change is announced through PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;

namespace RecorderGUI
{
    public class RecorderInfo : INotifyPropertyChanged, IDataErrorInfo
    {
        private String m_strFilename;
        private int m_nSamplingFrequency;
        private double m_dAcousticFrequency;
        private double m_dCenterFrequency;
        private string m_strTimeandFileSizeLeft;
        private string m_strTimeandFileSize;
        private string m_strPCIeSpeed;
        private string m_strHDDSpeed;
        private bool m_bLicenseOK;
        private bool m_bIsRecording;
        private int m_nPreSetRecLen;
        private bool m_bIsOutputToSpeaker;
        /// <summary>
        /// Input names AFIF#1 and AFIF#2 select the baseband frequency range, and any other name
        /// selects the FM-IF range. The name is also the appSettings key for its gain.
        /// </summary>
        private string m_strInput = "AFIF#1";


        /// <summary>
        /// Measured bandwidths in MHz, used in place of the nominal sampling frequencies in every
        /// range and time calculation.
        /// </summary>
        private const double ACTUAL_4MHZ = 4.608;   // Empirically measured
        private const double ACTUAL_8MHZ = 9.216;   // Empirically measured
        private const double ACTUAL_11MHZ = 11.520; // Empirically measured
        private const double ACTUAL_15MHZ = 15.360; // Empirically measured
        private const double ACTUAL_22MHZ = 23.04;  // Empirically measured

        /// <summary>
        /// Keeps the acoustic frequency this many MHz inside each band edge.
        /// </summary>
        private const double MARGIN = 0.048;
        /// <summary>
        /// Widens the half bandwidth by 20% when limiting the center frequency, so the center stays
        /// farther from the range ends than the acoustic margin alone would keep it.
        /// </summary>
        private const double SELECTIVE_COEFFICIENT = 1.2;
        private const double MAX_BASEBAND_FREQUENCY = 23.0;
        private const double MIN_FMIF_FREQUENCY = 53.0;
        private const double MAX_FMIF_FREQUENCY = 87.0;
        private const double SIMPLE_COEFFICIENT = 0.9;

        /// <summary>
        /// Binary units: 1048576 and 1073741824 bytes.
        /// </summary>
        const double MEGA_BYTE = 1024 * 1024;
        const double GIGA_BYTE = 1024 * 1024 * 1024;

        private double m_dGain = Convert.ToDouble(ConfigurationManager.AppSettings["AFIF#1"]);

        public RecorderInfo()
        {
            // This goes through the setter, which clamps the zero center: at 4 MHz the half
            // bandwidth is 4.608 / 2 × 1.2 = 2.7648, so both the center and the acoustic frequency
            // start at 2.7648.
            SamplingFrequency = 4;
            m_strFilename = "";
            m_bIsRecording = false;
            IsOutputToSpeaker = false;
            m_nPreSetRecLen = 1;
        }

        public String Filename
        {
            get { return m_strFilename; }
            set { m_strFilename = value; OnPropertyChanged("Filename"); }
        }

        public string Input
        {
            get { return m_strInput; }
            set
            {
                m_strInput = value;
                // The self-assignment re-clamps the current center into the new input's range; for
                // example, a baseband center of 10 becomes 55.7648 on an FM-IF input at 4 MHz.
                CenterFrequency = CenterFrequency;

                AcousticFrequency = CenterFrequency;
                
                // Opens the running executable's configuration and reads the gain stored under the
                // input's name. That name must exist as a key there: otherwise Settings returns
                // null and reading Value throws.
                string exeFileName = Environment.GetCommandLineArgs()[0];
                string exePath = Path.Combine(Environment.CurrentDirectory, exeFileName);
                var configFile = ConfigurationManager.OpenExeConfiguration(exePath);
                Gain = Convert.ToDouble(configFile.AppSettings.Settings[m_strInput].Value);
                OnPropertyChanged("Input");

            }
        }
        
        public int SamplingFrequency
        {
            get { return m_nSamplingFrequency; }
            set 
            { 
                m_nSamplingFrequency = value; 
                // The change is announced before the center and acoustic frequencies are
                // re-clamped for the new bandwidth, and each of those raises its own notification.
                OnPropertyChanged("SamplingFrequency");
                CenterFrequency = CenterFrequency;
                AcousticFrequency = CenterFrequency;
            }
        }
        
        public double AcousticFrequency
        {
            get { return m_dAcousticFrequency; }
            set 
            {
                // Clamps into the center ± half the actual bandwidth, narrowed by MARGIN. At 8 MHz
                // with center 10 the window is 5.44 to 14.56, so a request of 20 stores 14.56.
                if (value >= (m_dCenterFrequency - (GetActualBandwidth(m_nSamplingFrequency) / 2.0) + MARGIN))
                    if (value <= (m_dCenterFrequency + (GetActualBandwidth(m_nSamplingFrequency) / 2.0) - MARGIN))
                        m_dAcousticFrequency = value;
                    else
                        m_dAcousticFrequency = (m_dCenterFrequency + (GetActualBandwidth(m_nSamplingFrequency) / 2.0) - MARGIN);
                    
                else
                    m_dAcousticFrequency = (m_dCenterFrequency - (GetActualBandwidth(m_nSamplingFrequency) / 2.0) + MARGIN);

                OnPropertyChanged("AcousticFrequency"); 
            }
        }

        public double CenterFrequency
        {
            get 
            {
                return m_dCenterFrequency; 
            }
            set
            {
                // Uses the widened half bandwidth. At 8 MHz this is 9.216 / 2 × 1.2 = 5.5296, so a
                // baseband center is limited to 5.5296 through 17.4704.
                double dHalfBandwidth = GetActualBandwidth(m_nSamplingFrequency) / 2 * SELECTIVE_COEFFICIENT;
                if ((m_strInput == "AFIF#1") || (m_strInput == "AFIF#2"))
                {
                    // At 22 MHz the half bandwidth is 13.824, which is above 23 − 13.824 = 9.176.
                    // No baseband range exists, so the center is pinned to 13.824 whatever value
                    // is given.
                    if (m_nSamplingFrequency == 22)
                    {
                        m_dCenterFrequency = dHalfBandwidth;
                    }
                    else
                    if (value >= dHalfBandwidth)
                        if (value <= (MAX_BASEBAND_FREQUENCY - dHalfBandwidth))
                            m_dCenterFrequency = value;
                        else
                            m_dCenterFrequency = (MAX_BASEBAND_FREQUENCY - dHalfBandwidth);
                    else
                        m_dCenterFrequency = dHalfBandwidth;
                }
                else
                {
                    // In the FM-IF range at 4 MHz, the center is kept between 55.7648 and 84.2352.
                    if (value >= (MIN_FMIF_FREQUENCY + dHalfBandwidth))
                        if (value <= (MAX_FMIF_FREQUENCY - dHalfBandwidth))
                            m_dCenterFrequency = value;
                        else
                            m_dCenterFrequency = (MAX_FMIF_FREQUENCY - dHalfBandwidth);
                    else
                        m_dCenterFrequency = MIN_FMIF_FREQUENCY + dHalfBandwidth;
                    
                }

                OnPropertyChanged("CenterFrequency");

                // After the center moves, an acoustic frequency that now falls outside the
                // margin-narrowed band is reset to the center rather than clamped to the nearer
                // edge.
                if ((this.m_dAcousticFrequency < (m_dCenterFrequency - (GetActualBandwidth(m_nSamplingFrequency) / 2.0) + MARGIN))
                    || (this.m_dAcousticFrequency > (m_dCenterFrequency + (GetActualBandwidth(m_nSamplingFrequency) / 2.0) - MARGIN)))
                {
                    m_dAcousticFrequency = m_dCenterFrequency;
                    OnPropertyChanged("AcousticFrequency"); 
                }
            }
        }
        
        public Double Gain
        {
            get { return m_dGain; }
            set { m_dGain = value; OnPropertyChanged("Gain"); }
        }

        public string TimeandFileSizeLeft
        {
            get
            {
                return m_strTimeandFileSizeLeft;
            }
            set
            {
                m_strTimeandFileSizeLeft = value; OnPropertyChanged("TimeandFileSizeLeft");
            }
        }

        public string TimeandFileSize
        {
            get
            {
                return m_strTimeandFileSize;
            }
            set
            {
                m_strTimeandFileSize = value; OnPropertyChanged("TimeandFileSize");
            }
        }

        /// <summary>
        /// Sizes below 1 GiB are shown in MB and larger ones in GB, both with two decimals. Elapsed
        /// seconds become h:mm:ss, so 3725 gives 1:02:05.
        /// </summary>
        public void SetTimeFileAndMaxSize(UInt64 FileSizeInBytes, UInt64 MaxSizeInBytes, int nElapsedSeconds)
        {
            string strFileSize;
            if (FileSizeInBytes < GIGA_BYTE)
            {
                strFileSize = String.Format("{0:0.00} {1}", FileSizeInBytes / MEGA_BYTE, "MB");
            }
            else
            {
                strFileSize = String.Format("{0:0.00} {1}", FileSizeInBytes / GIGA_BYTE, "GB");
            }

            string strMaxSize;
            if (MaxSizeInBytes < GIGA_BYTE)
            {
                strMaxSize = String.Format("{0:0.00} {1}", MaxSizeInBytes / MEGA_BYTE, "MB");
            }
            else
            {
                strMaxSize = String.Format("{0:0.00} {1}", MaxSizeInBytes / GIGA_BYTE, "GB");
            }

            string strElapsed = string.Format("{0}:{1:D2}:{2:D2}", nElapsedSeconds / 3600, (nElapsedSeconds/60)%60, nElapsedSeconds%60);
            TimeandFileSize = String.Format("{0} / {1}", strElapsed, strFileSize);

            // Remaining time divides the space by the actual bandwidth × 4 MiB per second. At 4
            // MHz that is 18.432 MiB/s, so 10 GiB lasts 555 s, shown as 0:09:15.
            int SecondsLeft = (int)(MaxSizeInBytes / ((GetActualBandwidth(m_nSamplingFrequency) * 2 * 2) * MEGA_BYTE));
            string strTimeLeft = string.Format("{0}:{1:D2}:{2:D2}", SecondsLeft / 3600, (SecondsLeft / 60) % 60, SecondsLeft % 60);

            TimeandFileSizeLeft = String.Format("(Disk space left: {0} / {1})", strMaxSize, strTimeLeft);  
        }       

        public String PCIeSpeed
        {
            get { return m_strPCIeSpeed; }
            set
            {
                m_strPCIeSpeed = value;
                OnPropertyChanged("PCIeSpeed");
            }
        }

        /// <summary>
        /// Formats the rate with three decimals, so 812.5 becomes 812.500 MB/s; SetHDDSpeed does
        /// the same for the disk.
        /// </summary>
        public void SetPCIeSpeed(double dPCIeSpeedInMBperSec)
        {
            PCIeSpeed = String.Format("{0:F3} MB/s", dPCIeSpeedInMBperSec);
        }

        public String HDDSpeed
        {
            get { return m_strHDDSpeed; }
            set
            {
                m_strHDDSpeed = value;
                OnPropertyChanged("HDDSpeed");
            }
        }

        public void SetHDDSpeed(double dHDDSpeedInMBperSec)
        {
            HDDSpeed = String.Format("{0:F3} MB/s", dHDDSpeedInMBperSec);
        }

        public Boolean LicenseOK
        {
            get
            {
                return m_bLicenseOK;
            }
            set
            {
                m_bLicenseOK = value;
                OnPropertyChanged("LicenseOK");
            }
        }

        public Boolean IsRecording
        {
            get
            {
                return m_bIsRecording;
            }
            set
            {
                m_bIsRecording = value;
                OnPropertyChanged("IsRecording");
                // Every start or stop moves the acoustic frequency back to the center.
                AcousticFrequency = CenterFrequency;
            }
        }

        public double PreSetRecLen
        {
            get
            {
                return m_nPreSetRecLen;
            }
            // Stored as a whole number of at least 1: values below 1 become 1 and fractions are
            // floored, so 2.7 stores 2. The notification fires only when the stored number
            // changes.
            set
            {
                int newVal;
                if (value < 1)
                {
                    newVal = 1;
                }
                else
                {
                    if (Math.Floor(value) - value < 0)
                    {
                        newVal = (int)Math.Floor(value);
                    }
                    else
                    {
                        newVal = (int)value;
                    }

                }
                if (m_nPreSetRecLen != newVal)
                {
                    m_nPreSetRecLen = newVal;
                    OnPropertyChanged("PreSetRecLen");
                }
            }
        }
        
        public int MinLeft(UInt64 MaxSizeInBytes)
        {
            // Whole minutes of recording left, using only 90% of the given space. For 10 GiB at 4
            // MHz this is 0.9 × 555.56 s / 60 = 8.33, truncated to 8.
            return (int)(SIMPLE_COEFFICIENT *MaxSizeInBytes / ((GetActualBandwidth(m_nSamplingFrequency) * 2 * 2) * MEGA_BYTE * 60));
        }

        public Boolean IsOutputToSpeaker
        {
            get
            {
                return m_bIsOutputToSpeaker;
            }
            set
            {
                m_bIsOutputToSpeaker = value;
                OnPropertyChanged("IsOutputToSpeaker");
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String aName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(aName));
        }

        /// <summary>
        /// Validation hook for IDataErrorInfo. The indexer returns an empty string for every
        /// column, so no binding error is ever reported.
        /// </summary>
        public string Error
        {
            get { return this["CenterFrequency"]; }
        }

        public string this[string columnName]
        {
            get
            {
                string result = string.Empty;

                switch (columnName)
                {
                    case "CenterFrequency":
                        {
                            break;
                        }
                }
                return result;
            }
        }
        
        /// <summary>
        /// Maps nominal 4, 8, 11, 15 and 22 MHz to measured bandwidths; any other value gives 0.
        /// </summary>
        private double GetActualBandwidth(int nBandwidthInMhz)
        {
            switch (nBandwidthInMhz)
            {
                case 4: return ACTUAL_4MHZ;

                case 8: return ACTUAL_8MHZ;

                case 11: return ACTUAL_11MHZ;

                case 15: return ACTUAL_15MHZ;

                case 22: return ACTUAL_22MHZ;

                default:return 0;
            
            }
        }

    }
}

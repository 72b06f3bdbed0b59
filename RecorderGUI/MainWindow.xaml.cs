/*
 * Binds the window's controls to a RecorderInfo model and forwards some of its changes to a
 * CWrappedContainer card. The Record button starts and stops recording, and a one-second timer
 * shows progress and stops recording at the preset length. The model and the device are created
 * once here, shared by every handler, and the device is stopped and disposed when the window
 * closes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace RecorderGUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        RecorderInfo      m_tRecorderInfo;
        CWrappedContainer m_tDevice;
        DispatcherTimer   m_tTimer;

        public MainWindow()
        {
            InitializeComponent();
            m_tRecorderInfo = new RecorderInfo();
            this.DataContext = m_tRecorderInfo;
            // Created before the PropertyChanged subscription below, because RecorderInfoChanged
            // calls into it; it starts with the model's default gain.
            m_tDevice = new CWrappedContainer(0, 0, 48000, 0, m_tRecorderInfo.Gain);
            m_tRecorderInfo.PropertyChanged += RecorderInfoChanged;
            RefreshLicense();

            m_tTimer = new DispatcherTimer();
            m_tTimer.Interval = TimeSpan.FromSeconds(1);
            m_tTimer.Tick += TimerTick;
            m_tTimer.Start();
        }

        /// <summary>
        /// Recording is allowed only when the card's licence string reports "OK" in its fourth field.
        /// </summary>
        private void RefreshLicense()
        {
            string[] strToken = m_tDevice.GetLicenseInfoString().Split(',');
            // Any other field count fails this check, including the single field an empty string
            // yields. A five-field string whose fourth field is "NO KEY" also gives false.
            m_tRecorderInfo.LicenseOK = strToken.Length == 5 && strToken[3] == "OK";
        }

        private void StopRecording()
        {
            m_tDevice.PauseTask();
            m_tRecorderInfo.IsRecording = false;
            m_tRecordButton.Content = "Record";
        }

        #region Event Handlers

        private void RecorderInfoChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these three settings reach the card during a run. Centre and sampling frequency
            // are read only when ClickRecord opens the input.
            switch (e.PropertyName)
            {
                case "Gain":
                    m_tDevice.SetGain(m_tRecorderInfo.Gain);
                    break;
                case "IsOutputToSpeaker":
                    m_tDevice.OutputToSpeaker(m_tRecorderInfo.IsOutputToSpeaker);
                    break;
                case "AcousticFrequency":
                    // Sent as an offset from the centre frequency: an acoustic frequency of 25.296
                    // with a centre of 13.824 sends 11.472.
                    m_tDevice.SetShiftFrequency(m_tRecorderInfo.AcousticFrequency - m_tRecorderInfo.CenterFrequency);
                    break;
            }
        }

        private void ClickRecord(object sender, RoutedEventArgs e)
        {
            if (m_tRecorderInfo.IsRecording)
            {
                StopRecording();
            }
            else if (m_tDevice.OpenInput((short)m_tInputBox.SelectedIndex, 1, m_tRecorderInfo.Gain, m_tRecorderInfo.CenterFrequency, m_tRecorderInfo.SamplingFrequency, 0))
            {
                // If OpenInput returns false, for example with no card, neither the recording
                // state nor the button label changes.
                m_tDevice.ResumeTask();
                m_tRecorderInfo.IsRecording = true;
                m_tRecordButton.Content = "Stop";
            }
        }

        /// <summary>
        /// Each second while recording: time and size, disk space left, speeds, and the stop after
        /// the preset length. The card reports milliseconds per MiB.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            if (!m_tRecorderInfo.IsRecording)
                return;

            // An empty name falls back to the working directory and a relative name resolves
            // against it, so free space is read from the drive that will hold the file.
            string strPath = string.IsNullOrEmpty(m_tRecorderInfo.Filename) ? Environment.CurrentDirectory : Path.GetFullPath(m_tRecorderInfo.Filename);
            DriveInfo tDrive = new DriveInfo(Path.GetPathRoot(strPath));
            int nElapsedSeconds = (int)m_tDevice.GetElapsedTime();
            m_tRecorderInfo.SetTimeFileAndMaxSize(m_tDevice.GetFileSize(), (ulong)tDrive.AvailableFreeSpace, nElapsedSeconds);

            double dTransferTime = m_tDevice.GetAvgTransferTime();
            // Zero means there is no average yet, and the guard avoids dividing by it. At 2 ms per
            // MiB the speed is 1000 / 2 = 500 MiB/s.
            if (dTransferTime > 0)
                m_tRecorderInfo.SetPCIeSpeed(1000 / dTransferTime);
            double dFileAccessTime = m_tDevice.GetAvgFileAccesTime();
            if (dFileAccessTime > 0)
                m_tRecorderInfo.SetHDDSpeed(1000 / dFileAccessTime);

            // PreSetRecLen is in minutes, so a length of 2 stops once 120 seconds have elapsed.
            if (nElapsedSeconds >= m_tRecorderInfo.PreSetRecLen * 60)
                StopRecording();
        }

        private void ClickLicense(object sender, RoutedEventArgs e)
        {
            CLicenseWindow tLicenseWindow = new CLicenseWindow();
            tLicenseWindow.Owner = this;
            tLicenseWindow.SetDevice(m_tDevice);
            tLicenseWindow.ShowDialog();
            // ShowDialog blocks until the dialog closes, so the licence string is re-read after
            // any key was entered.
            RefreshLicense();
        }

        private void ClickAbout(object sender, RoutedEventArgs e)
        {
            CAboutWindow tAboutWindow = new CAboutWindow();
            tAboutWindow.Owner = this;
            tAboutWindow.ShowDialog();
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // The timer stops first so that no tick calls the card after it is disposed.
            m_tTimer.Stop();
            m_tDevice.StopDMA();
            m_tDevice.Dispose();
        }

        #endregion
    }
}

/*
 * Shows a device's license details and lets the user enter a new license key split across five
 * text boxes. RefreshFromDevice parses the device's comma-separated license string (key, expiry,
 * version, validation status, serial) into labels. ValidateKey passes the joined key to the
 * device's AuthorizeKey, and on a registry-access failure offers to relaunch the program with
 * elevation. SetDevice must be called first: until then refresh does nothing and validation
 * reports success.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using System.ServiceProcess;

namespace RecorderGUI
{
    /// <summary>
    /// Interaction logic for LicenseWindow.xaml
    /// </summary>
    public partial class CLicenseWindow : Window
    {
        /// <summary>
        /// Result codes of AuthorizeKey; only OK and NO_REGISTRY_ACCESS get special handling here.
        /// </summary>
        public const int AUTHORIZATION_OK             = 0;
        public const int AUTHORIZATION_EXPIRED        = 1;
        public const int AUTHORIZATION_WRONG_CARD     = 2;
        public const int AUTHORIZATION_INVALID_KEY    = 3;
        public const int AUTHORIZATION_FORMAT_ERROR   = 4;
        public const int AUTHORIZATION_WRONG_PRODUCT  = 5;
        public const int AUTHORIZATION_NO_REGISTRY_ACCESS  = 6;

        /// <summary>
        /// Null until SetDevice; every method that uses it checks for null first.
        /// </summary>
        CWrappedContainer m_tDevice;
        CLicenseInfo      m_tLicenseInfo;

        public CLicenseWindow()
        {
            InitializeComponent();
            m_tLicenseInfo = new CLicenseInfo();
            // RefreshFromDevice writes the existing key into this bound object, while the other
            // fields go straight to labels.
            this.DataContext = m_tLicenseInfo;

            // PreviewKeyDown sees Escape before the focused key box does.
            PreviewKeyDown += new KeyEventHandler(HandleKeys); //close window with escape key.
        }

        private void HandleKeys(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }

        public void SetDevice(CWrappedContainer tContainer)
        {
            m_tDevice = tContainer;
            RefreshFromDevice();
        }

        public void RefreshFromDevice()
        {
            if (m_tDevice == null)
                return;

            string strLicenseInfo = m_tDevice.GetLicenseInfoString();

            char[] separator = {','};
            string[] strToken = strLicenseInfo.Split(separator);

            // Exactly four commas are required; any other field count leaves the display
            // unchanged.
            if (strToken.Length != 5)
                return;

            // A first field that is not exactly 25 characters is not treated as a key, and only
            // the serial is updated.
            if (strToken[0].Length == 25) // License key
            {
                m_tLicenseInfo.ExistingKey = strToken[0];
                m_tExpiryLabel.Content = strToken[1];
                // The version shows as its first two characters joined by a dot, so "12" becomes
                // "1.2" and "123" also becomes "1.2".
                if (strToken[2].Length > 1)
                    m_tVersionLabel.Content = strToken[2][0] + "." + strToken[2][1]; 
                else
                    m_tVersionLabel.Content = strToken[2]; 
                m_tValidationLabel.Content = strToken[3];

                // Once the status reads "OK" the validate button is disabled and nothing here
                // enables it again.
                if (strToken[3] == "OK")
                {
                    m_tValidateButton.IsEnabled = false;
                    m_tValidationLabel.Foreground = System.Windows.Media.Brushes.Black;
                }
                else
                    m_tValidationLabel.Foreground = System.Windows.Media.Brushes.Red;
            }
            m_tSerialLabel.Content = strToken[4];
        }

        #region Event Handlers

        private void ValidateKey(object sender, RoutedEventArgs e)
        {

            // The five boxes are joined with no separators, so five full boxes give the 25
            // characters that ClickOK checks for.
            string keyToCheck = m_tLicKey1.Text + m_tLicKey2.Text + m_tLicKey3.Text + m_tLicKey4.Text + m_tLicKey5.Text;

            ValidateKey(keyToCheck);
            // Re-reads the device so the labels show the status after the authorization attempt;
            // the returned code itself is not used.
            RefreshFromDevice();
        }
        private int ValidateKey(string strKey)
        {
            // With no device there is nothing to authorize, so success is returned.
            if (m_tDevice == null)
                return AUTHORIZATION_OK;

            int iRetVal = m_tDevice.AuthorizeKey(strKey);



            if (iRetVal != AUTHORIZATION_OK)
            {
                    string strErr = "";
                    if (iRetVal == AUTHORIZATION_NO_REGISTRY_ACCESS)
                    {
                        strErr = "Key valid, but could not access registry to save key. Reload application with administrative rights?";
                        System.Windows.Forms.DialogResult dlgRes = System.Windows.Forms.MessageBox.Show(strErr, "Error", System.Windows.Forms.MessageBoxButtons.YesNo);
 
                        if (dlgRes == System.Windows.Forms.DialogResult.Yes)
                        {
                            // Restarts the same executable with the "runas" verb, which requests
                            // elevation, then shuts down this instance so the elevated copy can
                            // save the key.
                            string strApp = Process.GetCurrentProcess().MainModule.FileName;
                            Process tStart = new Process();
                            tStart.StartInfo = new ProcessStartInfo(strApp);
                            tStart.StartInfo.Verb = "runas";
                            tStart.Start();
                            Application.Current.Shutdown();
                        }

                    }

            }

           return iRetVal;
        }

        #endregion

        private void ClickCancel(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ClickOK(object sender, RoutedEventArgs e)
        {
            if (m_tDevice != null)
            {
                string strLicenseInfo = m_tDevice.GetLicenseInfoString();

                char[] separator = { ',' };
                string[] strToken = strLicenseInfo.Split(separator);

                if (strToken.Length != 5)
                    return;

                string strOldKey = strToken[0];

                string keyToCheck = m_tLicKey1.Text + m_tLicKey2.Text + m_tLicKey3.Text + m_tLicKey4.Text + m_tLicKey5.Text;


                // Authorizes only a complete key that differs from the stored one; the window
                // closes whatever the result.
                if (strOldKey != keyToCheck && keyToCheck.Length == 25)
                {
                    ValidateKey(keyToCheck);
                }
            }

            Close();
        }


        private void m_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Text is selected only when focus arrived by Tab, so a mouse click keeps its caret
            // position.
            if (e.KeyboardDevice.IsKeyDown(Key.Tab))
            {
                TextBox myText = e.NewFocus as TextBox;
                myText.SelectAll();
            }
        }
        private void m_tLicKey1_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Focus moves on only if the next box is empty, so editing an already filled key does
            // not jump ahead.
            if(m_tLicKey1.Text.Length == 5 && m_tLicKey2.Text.Length == 0)
            {
                m_tLicKey2.Focus();
            }
        }

        private void m_tLicKey2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(m_tLicKey2.Text.Length == 5 && m_tLicKey3.Text.Length == 0)
            {
                m_tLicKey3.Focus();
            }
        }

        private void m_tLicKey3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(m_tLicKey3.Text.Length == 5 && m_tLicKey4.Text.Length == 0)
            {
                m_tLicKey4.Focus();
            }
        }

        private void m_tLicKey4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(m_tLicKey4.Text.Length == 5 && m_tLicKey5.Text.Length == 0)
            {
                m_tLicKey5.Focus();
            }
        }
    }
}

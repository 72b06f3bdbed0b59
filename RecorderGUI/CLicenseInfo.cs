/*
 * Holds a 25-character license key as five 5-character groups for separate input fields, and
 * decides when the entered key may be submitted. Every group change goes through SetKey, which
 * trims the group, notifies its binding and recomputes KeyCanBeValidated against the stored key.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace RecorderGUI
{
    public class CLicenseInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Each group starts as an empty string, so the concatenation and the length sum work
        /// before anything is typed.
        /// </summary>
        private string[] aLicenseKeys = new string[5];
        private string strExistingKey;
        private bool bKeyCanBeValidated;

        public CLicenseInfo()
        {
            aLicenseKeys[0] = "";
            aLicenseKeys[1] = "";
            aLicenseKeys[2] = "";
            aLicenseKeys[3] = "";
            aLicenseKeys[4] = "";
            // To prevent binding to a null string, the existing key will be initialized with an empty string
            bKeyCanBeValidated = false;
            strExistingKey = "";
        }

        /// <summary>
        /// The value must hold at least 25 characters or Substring throws. The stored key is
        /// assigned before the groups, so once all five are filled they equal it and
        /// KeyCanBeValidated ends false.
        /// </summary>
        public string ExistingKey
        {
            set
            {
                strExistingKey = value;
                LicenseKey1 = strExistingKey.Substring(0, 5);
                LicenseKey2 = strExistingKey.Substring(5, 5);
                LicenseKey3 = strExistingKey.Substring(10, 5);
                LicenseKey4 = strExistingKey.Substring(15, 5);
                LicenseKey5 = strExistingKey.Substring(20, 5);
            }
        }
        public string LicenseKey1
        {
            get { return aLicenseKeys[0]; }
            set { SetKey(value, 0); }
        }
        public string LicenseKey2
        {
            get { return aLicenseKeys[1]; }
            set { SetKey(value, 1); }
        }
        public string LicenseKey3
        {
            get { return aLicenseKeys[2]; }
            set { SetKey(value, 2); }
        }
        public string LicenseKey4
        {
            get { return aLicenseKeys[3]; }
            set { SetKey(value, 3); }
        }
        public string LicenseKey5
        {
            get { return aLicenseKeys[4]; }
            set { SetKey(value, 4); }
        }
        public bool KeyCanBeValidated
        {
            get { return bKeyCanBeValidated; }
            set { bKeyCanBeValidated = value; OnPropertyChanged("KeyCanBeValidated"); }
        }
        
        private bool DoKeysMatch()
        {
            String NewKey = aLicenseKeys[0] + aLicenseKeys[1] + aLicenseKeys[2] + aLicenseKeys[3] + aLicenseKeys[4];
            if (strExistingKey.Equals(NewKey))
                return true;
            else
                return false;
        }
        private bool TotalKeyLengthValid()
        {
            // True only when the five groups together hold exactly 25 characters; since each is
            // capped at 5, every group must be full.
            return aLicenseKeys.Sum(item => item.Length) == 25;
        }
        /// <summary>
        /// Stores one group cut to 5 characters, so a pasted ABCDEFG becomes ABCDE, then notifies
        /// LicenseKeyN using the 1-based index. A null value throws on the Length check.
        /// </summary>
        private void SetKey(string strValue, int index)
        {
            aLicenseKeys[index] = strValue;
            if (aLicenseKeys[index].Length > 5)
                aLicenseKeys[index] = aLicenseKeys[index].Substring(0, 5);
            OnPropertyChanged(string.Format("LicenseKey{0}", index + 1));
            // Submission is enabled only for a complete key that differs from the stored one, so
            // re-entering the current key leaves it disabled.
            if ((DoKeysMatch() == false) && (TotalKeyLengthValid() == true))
                KeyCanBeValidated = true;
            else
                KeyCanBeValidated = false;
        }

        public virtual event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string aName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(aName));
        }
    }
}

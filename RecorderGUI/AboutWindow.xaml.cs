using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Linq;
using System;

namespace RecorderGUI
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class CAboutWindow : Window
    {
        public CAboutWindow()
        {
            InitializeComponent();
        }

        public string ProductNameStr
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Name;
            }
        }

        public Version AssemblyVersion
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Rebases the version's Build number, which counts days from the origin date, onto the
        /// later base day by subtracting the 5114 days between the two fixed dates. A Build of 5200
        /// gives 86.
        /// </summary>
        public int BuildVersion
        {
            get
            {
                DateTime baseDay = new DateTime(2014, 1, 1);
                DateTime originDate = new DateTime(2000, 1, 1);
                TimeSpan durationFromYear2000To2014 = baseDay - originDate;

                int dayNumFrom2014 = AssemblyVersion.Build - (int)durationFromYear2000To2014.TotalDays;

                return dayNumFrom2014;
            }
        }

        /// <summary>
        /// Rebuilds the build timestamp from the numbering used when an assembly version ends in an
        /// asterisk: Build days plus Revision two-second steps, added to the origin date. A
        /// Revision of 18000 adds ten hours.
        /// </summary>
        public DateTime BuildDate
        {
            get
            { 
                return new DateTime(2000, 1, 1).Add(TimeSpan.FromDays(AssemblyVersion.Build)).Add(TimeSpan.FromSeconds(AssemblyVersion.Revision * 2));
            }
        }


        public string CopyrightStr
        {
            get
            {
                object[] attributes = Assembly.GetEntryAssembly().GetCustomAttributes(true);
                AssemblyCopyrightAttribute copyrightAttribute = attributes.FirstOrDefault( aAttr => aAttr is AssemblyCopyrightAttribute ) as AssemblyCopyrightAttribute;
                AssemblyCompanyAttribute companyAttribute = attributes.FirstOrDefault( aAttr => aAttr is AssemblyCompanyAttribute ) as AssemblyCompanyAttribute;
                if( copyrightAttribute != null && companyAttribute != null )
                {
                    return string.Format( "{0} {1}.", copyrightAttribute.Copyright, companyAttribute.Company );
                }
                return string.Empty;
            }
        }


        private void m_tOkBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Preview routing lets Escape close the dialog before any focused child control handles
        /// the key.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Navigation;

using ParLib.Protocols.UploadDownload.Messages.MemoBus;

namespace ZalroRel
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        #region Constants

        /// <summary>
        /// The file name is combined with the application base directory in the constructor. It is
        /// also used in the text shown when the file is missing.
        /// </summary>
        public const string LIBRARY_DLL = "ParLib.dll";

        #endregion Constants

        #region UI Binding Properties

        public string AppName { get; set; }

        public string Description { get; set; }

        public string Version { get; set; }

        public string CompiledOn { get; set; }

        public string LibVersion { get; set; }

        public string Company { get; set; }

        public string Copyright { get; set; }

        public string M1000DBVersion { get; set; }

        public string HPV1000DBVersion { get; set; }

        /// <summary>
        /// Backing field for Website. The setter also updates the hyperlink, so this cannot be an
        /// auto-property.
        /// </summary>
        private string _Website;

        public string Website
        {
            get
            {
                return _Website;
            }
            set
            {
                _Website = value;

                // Set URI for the hyperlink and then change the display run
                WebsiteHyperlink.NavigateUri = new Uri(value);
                // Replacing the inlines makes the link text show the same address it navigates to.
                WebsiteHyperlink.Inlines.Clear();
                WebsiteHyperlink.Inlines.Add(new Run(value));
            }
        }

        private string _Elevator;

        public string Elevator
        {
            get
            {
                return _Elevator;
            }
            set
            {
                _Elevator = value;

                // Set URI for the hyperlink and then change the display run
                ElevatorHyperlink.NavigateUri = new Uri(value);
                ElevatorHyperlink.Inlines.Clear();
                ElevatorHyperlink.Inlines.Add(new Run(value));
            }
        }

        #endregion UI Binding Properties

        #region Private Functions

        /// <summary>
        /// Reads the link time stamp from the PE file header. It returns the build time in local
        /// time.
        /// </summary>
        private DateTime RetrieveLinkerTimestamp()
        {
            // The caller is this class's constructor, so this resolves to the program's own file.
            string filePath = Assembly.GetCallingAssembly().Location;

            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            byte[] b = new byte[2048];
            Stream s = null;
            try
            {
                s = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                // Only the first 2048 bytes are read. The header offset must point far enough
                // inside them, or BitConverter throws.
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }

            // Offset 60 holds the position of the PE signature. The time stamp sits 8 bytes past
            // it, after the 4-byte signature and two 2-byte fields. For example, position 128
            // gives a stamp at bytes 136–139.
            int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
            int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
            // The stamp is a count of seconds since the Unix epoch in UTC. It is then shifted to
            // local time for display.
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            dt = dt.AddSeconds(secondsSince1970);
            dt = dt.ToLocalTime();
            return dt;
        }

        #endregion Private Functions

        #region Constructor

        public AboutDialog()
        {
            // Get assembly information
            Assembly assembly = Assembly.GetExecutingAssembly();
            // Indexing [0] throws if an attribute is absent, so the assembly must declare all
            // four.
            AssemblyProductAttribute productAttribute = (AssemblyProductAttribute)assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false)[0];
            AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false)[0];
            AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0];
            AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0];
            Version version = assembly.GetName().Version;
            CompiledOn = string.Format("Compiled on: {0}", RetrieveLinkerTimestamp().ToString());

            // Get the par lib version from the file version because versioning on the par lib
            // interferes with this program's assembly versioning
            string parLibInfo;
            try
            {
                // The library is looked up in the program folder, whatever the working directory.
                // Only a missing file is reported in the text; other failures propagate out of
                // the constructor.
                parLibInfo = FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LIBRARY_DLL)).FileVersion;
            }
            catch (FileNotFoundException)
            {
                parLibInfo = LIBRARY_DLL + " not found";
            }

            // Bind values to the UI
            AppName = productAttribute.Product;
            Description = descriptionAttribute.Description;
            Version = version.ToString();
            LibVersion = parLibInfo;
            Company = companyAttribute.Company;
            Copyright = copyrightAttribute.Copyright;

            // Get database versions
            string m1000Hash;
            string m1000Version;
            // Only the version out values are shown; the hashes go no further.
            JaltadexM1000JsonIterator.GetDBVersion("1",
                                                   out m1000Hash,
                                                   out m1000Version);
            M1000DBVersion = m1000Version;
            string hpv1000Hash;
            string hpv1000Version;
            JaltadexM1000JsonIterator.GetDBVersion("2",
                                                   out hpv1000Hash,
                                                   out hpv1000Version);
            HPV1000DBVersion = hpv1000Version;

            // Runs last so that every property is filled before the window's markup is loaded.
            InitializeComponent();
        }

        #endregion Constructor

        #region Event Handlers

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void WebsiteHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the absolute URI with a new process rather than navigating inside the window.
            // Setting Handled stops any further handling of the event.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void ElevatorHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #endregion Event Handlers

    }
}

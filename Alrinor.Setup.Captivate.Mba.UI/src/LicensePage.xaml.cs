/*
 * Opens the license page's links outside the installer: the constructor loads the page's XAML, and
 * the link handler starts a process for the clicked address.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// LicensePage
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class LicensePage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicensePage"/> class.
        /// </summary>
        public LicensePage()
        {
            InitializeComponent();
        }

        void NavigateHyperlink(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled stops WPF from also navigating the page's host to the
            // link.
            e.Handled = true;
        }
    }
}

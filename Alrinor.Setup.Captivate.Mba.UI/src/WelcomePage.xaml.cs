using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class WelcomePage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomePage"/> class.
        /// </summary>
        public WelcomePage()
        {
            // Loads the XAML. BrandLogo, Instructions and the navigation buttons stay null until
            // this call has run.
            InitializeComponent();
        }
    }
}

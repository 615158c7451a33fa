using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Interaction logic for UpgradePage.xaml
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class UpgradePage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpgradePage"/> class.
        /// </summary>
        public UpgradePage()
        {
            // Loads the XAML. BrandLogo, Instructions and the navigation buttons stay null until
            // this call has run.
            InitializeComponent();
        }
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Interaction logic for UninstallPage.xaml
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class UninstallPage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UninstallPage"/> class.
        /// </summary>
        public UninstallPage()
        {
            // Loads the XAML. BrandLogo and the navigation buttons stay null until this call has
            // run.
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Page for confirming cleanup.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class CleanupConfirmationPage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CleanupConfirmationPage"/> class.
        /// </summary>
        public CleanupConfirmationPage()
        {
            // Loads the XAML. FoldersToBeDeleted and the navigation buttons stay null until this
            // call has run.
            InitializeComponent();
        }
    }
}

using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Page for MBA destination directory.
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class DestinationFolderPage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DestinationFolderPage"/> class.
        /// </summary>
        public DestinationFolderPage()
        {
            // Loads the XAML. The folder text boxes, browse buttons and FileValidationMessage stay
            // null until this call has run.
            InitializeComponent();
        }
    }
}

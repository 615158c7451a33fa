using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Page for MBA setup progress.
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class ProgressPage : Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressPage"/> class.
        /// </summary>
        public ProgressPage()
        {
            // Loads the XAML. CopiedFile and the Back and Cancel buttons stay null until this call
            // has run.
            InitializeComponent();
        }
    }
}

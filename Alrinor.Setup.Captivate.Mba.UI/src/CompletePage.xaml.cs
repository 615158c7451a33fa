using System.Windows.Controls;
using Alrinor.Setup.Captivate.Setup;
using System.Diagnostics.CodeAnalysis;

namespace Alrinor.Setup.Captivate.Mba.UI
{
    /// <summary>
    /// Page for MBA setup completion.
    /// </summary>
    [SuppressMessage("", "CC0091", Justification = CdafCodingGuidelines.AutomaticallyGenerated)]
    public partial class CompletePage: Page
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompletePage"/> class.
        /// </summary>
        public CompletePage()
        {
            // Loads the XAML. Named elements such as Finish and LaunchCaptivate stay null until
            // this call has run.
            InitializeComponent();
        }
    }
}

/*
 * Page shown first on uninstall; adds nothing to its base.
 */
namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class UninstallViewModel : ViewModelBase
	{
		public UninstallViewModel(RootViewModel rootViewModel)
			: base(rootViewModel) { }
	}
}

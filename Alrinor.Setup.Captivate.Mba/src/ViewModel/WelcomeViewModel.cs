/*
 * First install page when detect found no major upgrade.
 */
namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class WelcomeViewModel : ViewModelBase
	{
		public WelcomeViewModel(RootViewModel rootViewModel)
			: base(rootViewModel) { }
	}
}

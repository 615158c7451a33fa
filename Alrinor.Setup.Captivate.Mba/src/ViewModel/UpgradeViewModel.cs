/*
 * First install page when detect found a major upgrade.
 */
namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class UpgradeViewModel : ViewModelBase
	{
		public UpgradeViewModel(RootViewModel rootViewModel)
			: base(rootViewModel) { }
	}
}

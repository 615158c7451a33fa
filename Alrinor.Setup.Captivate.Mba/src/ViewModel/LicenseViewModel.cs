/*
 * License page: Next is allowed only once the user has accepted the license, a flag kept in a
 * field with change notification.
 */
namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class LicenseViewModel : ViewModelBase
	{
		private bool licenseAccepted;

		public LicenseViewModel(RootViewModel rootViewModel)
			: base(rootViewModel) { }

		public bool LicenseAccepted
		{
			get => licenseAccepted;
			set => SetProperty(value, nameof(LicenseAccepted), ref licenseAccepted);
		}

		public override bool CanExecuteNext()
		{
			return LicenseAccepted;
		}
	}
}

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class ProgressViewModel : ViewModelBase
	{
		public ProgressViewModel(RootViewModel rootViewModel)
			: base(rootViewModel)
		{
			Bundle.PackageInProgressChanged += (sender, args) => OnPropertyChanged(nameof(CopiedFile));
		}

		/// <summary>
		/// The package that the engine is executing.
		/// </summary>
		public string CopiedFile => Bundle.PackageInProgress;
	}
}

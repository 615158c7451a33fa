/*
 * Builds every page once and keeps an ordered page list that detect decides. Next, Back and Cancel
 * are steered by the current page's index in that list. Bundle events switch pages.
 * DetectCompleted builds the list, and Completed jumps to the complete page. Without a full UI the
 * list stays empty and only progress and complete are shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Alrinor.Setup.Captivate.Mba.Models;
using Alrinor.Setup.Captivate.Mba.Services;
using Alrinor.Setup.HelperLibrary.Services;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	/// <summary>
	/// The main window's view model: holds the pages and moves between them.
	/// </summary>
	internal class RootViewModel : ViewModelBase
	{
		/// <summary>
		/// Empty until detect completes. IndexOf then gives -1, so Next and Back stay disabled.
		/// </summary>
		private readonly List<ViewModelBase> pages = new List<ViewModelBase>();
		private readonly WelcomeViewModel welcomeViewModel;
		private readonly UpgradeViewModel upgradeViewModel;
		private readonly LicenseViewModel licenseViewModel;
		private readonly DestinationFolderViewModel destinationFolderViewModel;
		private readonly UninstallViewModel uninstallViewModel;
		private readonly CleanupConfirmationViewModel cleanupConfirmationViewModel;
		private readonly ProgressViewModel progressViewModel;
		private readonly CompleteViewModel completeViewModel;
		private ViewModelBase currentViewModel;

		/// <summary>
		/// Shows the main window. The first page follows detect; without a full UI it is the
		/// progress page.
		/// </summary>
		public RootViewModel(CaptivateBundle bundle, IConfigurationService configurationService)
			: base(bundle)
		{
			// Must be registered before this constructor runs, or Get throws
			// InvalidOperationException.
			IInteractionService interactionService = SimpleIoc.Default.Get<IInteractionService>();
			welcomeViewModel = new WelcomeViewModel(this);
			upgradeViewModel = new UpgradeViewModel(this);
			licenseViewModel = new LicenseViewModel(this);
			destinationFolderViewModel = new DestinationFolderViewModel(this, interactionService, configurationService);
			uninstallViewModel = new UninstallViewModel(this);
			cleanupConfirmationViewModel = new CleanupConfirmationViewModel(this);
			progressViewModel = new ProgressViewModel(this);
			completeViewModel = new CompleteViewModel(this, interactionService);

			NextCommand = new RelayCommand(x => Next(), x => CanGoNext());
			// CanGoBack guarantees an index of at least 1, so index - 1 is valid.
			BackCommand = new RelayCommand(x => CurrentViewModel = pages[pages.IndexOf(CurrentViewModel) - 1], x => CanGoBack());
			// Disabled after a cancel and on the complete page.
			CancelCommand = new RelayCommand(x => Bundle.Cancel(), x => !Bundle.Cancelled && CurrentViewModel != completeViewModel);

			bundle.DetectCompleted += (sender, args) => ShowFirstPage();
			// Completed also fires when detect fails, so the complete page can appear with an
			// empty list. It is never in the list, so Next and Back stay disabled there.
			bundle.Completed += (sender, args) => CurrentViewModel = completeViewModel;
			if (!bundle.FullUi)
			{
				CurrentViewModel = progressViewModel;
			}

			// Application.Current.MainWindow must already exist when the root view model is built.
			Application.Current.MainWindow.DataContext = this;
			Application.Current.MainWindow.Show();
		}

		public ViewModelBase CurrentViewModel
		{
			get => currentViewModel;
			// after runs only on a real change, once the field holds the new page. Invalidating
			// makes WPF re-ask CanExecute at once instead of waiting for input.
			set => SetProperty(value, nameof(CurrentViewModel), ref currentViewModel, () =>
			{
				currentViewModel?.Activate();
				CommandManager.InvalidateRequerySuggested();
			});
		}

		public ICommand NextCommand { get; }

		public ICommand BackCommand { get; }

		public ICommand CancelCommand { get; }

		/// <summary>
		/// Install: Welcome or Upgrade, License, DestinationFolder, Progress. Uninstall:
		/// Uninstall, CleanupConfirmation when there are folders to delete, Progress.
		/// </summary>
		private void ShowFirstPage()
		{
			if (!Bundle.FullUi)
			{
				return;
			}

			pages.Clear();
			if (Bundle.RequestedAction == LaunchAction.Uninstall)
			{
				pages.Add(uninstallViewModel);
				if (Bundle.ApplicationDataFolders.Count > 0)
				{
					pages.Add(cleanupConfirmationViewModel);
				}
			}
			else
			{
				pages.Add(Bundle.IsUpgrade ? upgradeViewModel : welcomeViewModel);
				pages.Add(licenseViewModel);
				pages.Add(destinationFolderViewModel);
			}

			pages.Add(progressViewModel);
			// pages[0] always exists because Progress is always added.
			CurrentViewModel = pages[0];
		}

		private bool CanGoNext()
		{
			int index = pages.IndexOf(CurrentViewModel);
			// Install example: four pages; on DestinationFolder the index is 2 < 3, so the page
			// decides. On Progress the index is 3 and Next is off.
			return index >= 0 && index < pages.Count - 1 && CurrentViewModel.CanExecuteNext();
		}

		private bool CanGoBack()
		{
			// Progress is the last page, so Back would otherwise be allowed while apply may run.
			return pages.IndexOf(CurrentViewModel) > 0 && CurrentViewModel != progressViewModel;
		}

		private void Next()
		{
			// A page that refuses stays current, and nothing is planned.
			if (!CurrentViewModel.ExecuteNext())
			{
				return;
			}

			ViewModelBase next = pages[pages.IndexOf(CurrentViewModel) + 1];
			// DestinationFolder plans the install itself; the uninstall plans on leaving its last
			// page before Progress.
			if (next == progressViewModel && Bundle.RequestedAction == LaunchAction.Uninstall)
			{
				Bundle.Plan();
			}

			CurrentViewModel = next;
		}
	}
}

/*
 * Backs the final setup page. Its headline and instructions are chosen from the bundle's error
 * code and cancel flag, and the text differs for uninstall. It lists the log files of failed
 * packages. Closing can launch Captivate first, and then always exits with code 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Alrinor.Setup.Captivate.Mba.Models;
using Alrinor.Setup.Captivate.Mba.Properties;
using Alrinor.Setup.Captivate.Mba.Services;
using Alrinor.Setup.Captivate.Mba.UI.Resources;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class CompleteViewModel : ViewModelBase
	{
		private readonly IInteractionService interactionService;
		private ICommand closeCommand;
		private bool launchCaptivateSelected = true;

		public CompleteViewModel(RootViewModel rootViewModel, IInteractionService interactionService)
			: base(rootViewModel)
		{
			this.interactionService = interactionService ?? throw new ArgumentNullException(nameof(interactionService));
		}

		public ICommand CloseCommand
		{
			get
			{
				// The command is created on first access and cached. The launch check runs when
				// the command executes, so it uses the checkbox state at that moment.
				closeCommand ??= new RelayCommand(param =>
				{
					if (LaunchCaptivateSelected && Bundle.LaunchCaptivatePossible)
						interactionService.LaunchCaptivate();

					interactionService.ExitApplication(0);
				});
				return closeCommand;
			}
		}

		/// <summary>
		/// Other error codes fall back on the bundle's Cancelled flag. AccessDenied gets the
		/// generic failed headline but its own message.
		/// </summary>
		public string CompleteHeadline => Bundle.ErrorCode switch
		{
			SystemErrorCode.Success => SuccessHeader,
			SystemErrorCode.UserCancelled => UserCancelledHeader,
			SystemErrorCode.AccessDenied => FailedHeader,
			_ => Bundle.Cancelled ? UserCancelledHeader : FailedHeader,
		};


		public string CompleteInstructions => Bundle.ErrorCode switch
		{
			SystemErrorCode.Success => SuccessMessage,
			SystemErrorCode.UserCancelled => UserCancelledMessage,
			SystemErrorCode.AccessDenied => AccessDeniedMessage,
			_ => Bundle.Cancelled ? UserCancelledMessage : FailedMessage,
		};

		public bool HasAnyLogfilesToShow
		{
			get
			{
				// Logs are offered only when the result is nonzero, some package failed, the run
				// was not cancelled and at least one log file is recorded.
				if (Bundle.Result == 0) return false;
				if (!Bundle.PackageExecutionHistory.DidAnyFailed) return false;
				if (Bundle.Cancelled) return false;
				return Bundle.PackageExecutionHistory.HasAnyLogfile;
			}
		}

		public bool LaunchCaptivateSelected
		{
			get => launchCaptivateSelected;
			// SetProperty is given a callback that raises a change notice for CloseCommand.
			set => SetProperty(value, nameof(LaunchCaptivateSelected), ref launchCaptivateSelected, () => OnPropertyChanged(nameof(CloseCommand)));
		}

		public string LaunchCaptivateText
		{
			get
			{
				// The minor version is padded to two digits, so version 12.3 is shown as "12.03".
				var version = $"{Bundle.Version.Major}.{Bundle.Version.Minor:D2}";
				return string.Format(Strings.LaunchCaptivate, version);
			}
		}

		public List<LogEntryViewModel> Logfiles
		{
			get
			{
				if (!Bundle.PackageExecutionHistory.DidAnyFailed) return new List<LogEntryViewModel>();

				var logfileViewModels = new List<LogEntryViewModel>();
				// Entries are deduplicated by path, so two failed packages that share one log file
				// produce a single entry.
				foreach (string packageId in Bundle.PackageExecutionHistory.GetAllFailed())
				{
					foreach (var logfile in Bundle.PackageExecutionHistory.GetLogfilesForPackageId(packageId).Select(x => new LogEntryViewModel(x)))
					{
						if (!logfileViewModels.Exists(x => x.LogFilePath == logfile.LogFilePath))
						{
							logfileViewModels.Add(logfile);
						}
					}
				}
				return logfileViewModels;
			}
		}

		private string AccessDeniedMessage =>
			Strings.AccessDeniedMessage;

		private string FailedHeader =>
			Strings.CompleteFailed_Headline;

		private string FailedMessage
		{
			get
			{
				// Only the first failed package decides the message. An unsupported operating
				// system is checked before any package-specific case.
				PackageExecutionHistoryEntry firstFailed = Bundle.PackageExecutionHistory.GetFirstFailed();
				if (firstFailed.DetectResult == DetectResult.UnsupportedOperatingSystem)
					return Strings.OperatingSystemLaunchConditionFailed;

				switch (firstFailed.PackageId)
				{
					// For the bundle package, a downgrade error wins over a not-installed detect
					// result. Any other case falls through to the generic instructions.
					case CaptivateBundle.BundlePackageId:
						if (firstFailed.ErrorCode == SystemErrorCode.DowngradeDetected) return Strings.Downgrade_Warning;

						if (firstFailed.DetectResult == DetectResult.NotInstalled) return Strings.BundleInstalledLaunchConditionFailed;
						break;

					// Every ClmFullPackage failure returns here, either with a specific message or
					// with the general CLM failure text.
					case "ClmFullPackage":
						if (firstFailed.ErrorCode == SystemErrorCode.ProductVersion) return Strings.ClmInstallationFailedUpgradeNotPossible;

						if (firstFailed.ErrorCode == SystemErrorCode.HotfixesNotFound) return Strings.ClmInstallationFailedHotfixNotFound;

						if (firstFailed.ErrorCode == SystemErrorCode.PackagesInUse) return Strings.ClmInstallationFailedPackagesInUse;

						if (firstFailed.ErrorCode == SystemErrorCode.FailNoactionReboot) return Strings.ClmInstallationFailedRebootPending;

						return Strings.ClmInstallationFailedGeneral;
				}
				return Strings.CompleteFailed_Instructions;
			}
		}

		private string SuccessHeader =>
			Bundle.RequestedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall
			? Strings.Complete_Headline_Uninstall
			: Strings.Complete_Headline;

		private string SuccessMessage =>
			Bundle.RequestedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall
			? Strings.Complete_Instructions_Uninstall
			: Strings.Complete_Instructions;

		private string UserCancelledHeader =>
			Bundle.RequestedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall
			? Strings.Cancelled_Headline_Uninstall
			: Strings.Cancelled_Headline;

		private string UserCancelledMessage =>
			Bundle.RequestedAction == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.LaunchAction.Uninstall
			? Strings.Cancelled_Instructions_Uninstall
			: Strings.Cancelled_Instructions;
	}
}

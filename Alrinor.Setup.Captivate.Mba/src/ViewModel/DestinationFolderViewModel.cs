/*
 * Setup page where the user picks four folders: install, common application data, local user data
 * and default project location. Each property reads and writes the configuration service directly.
 * Each setter passes UpdateErrorMessage to SetProperty as its callback. The browse commands open a
 * folder picker starting at the current value and assign the result back through the setter. Next
 * is enabled while IsValid holds, and ExecuteNext asks the bundle to plan.
 */
using Alrinor.Setup.Captivate.Mba.Services;
using Alrinor.Setup.Captivate.Mba.UI.Resources;
using System;
using System.Windows.Input;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class DestinationFolderViewModel : ViewModelBase
	{
		private readonly IConfigurationService configurationService;
		private readonly IInteractionService interactionService;
		private string errormessage;

		public DestinationFolderViewModel(RootViewModel rootViewModel, IInteractionService interactionService, IConfigurationService configurationService)
			: base(rootViewModel)
		{
			this.interactionService = interactionService;
			this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));

			SelectCaptivateFolderCommand = new RelayCommand(x =>
			{
				// The key string and the current folder go to the picker; the returned path is
				// stored through the property setter.
				this.CaptivateDestinationDirectory = this.interactionService.SelectFolder("CaptivateDestinationDirectory", this.CaptivateDestinationDirectory);
			});

			SelectCaptivateCommonApplicationDataFolderCommand = new RelayCommand(x =>
			{
				this.CaptivateCommonApplicationDataFolder = this.interactionService.SelectFolder("CaptivateCommonApplicationDataFolder", this.CaptivateCommonApplicationDataFolder);
			});

			SelectUserDataFolderCommand = new RelayCommand(x =>
			{
				this.LocalUserDataDirectory = this.interactionService.SelectFolder("LocalUserDataDirectory", this.LocalUserDataDirectory);
			});

			SelectSelectDefaultProjectFolderCommand = new RelayCommand(x =>
			{
				this.DefaultProjectLocationDirectory = this.interactionService.SelectFolder("DefaultProjectLocationDirectory", this.DefaultProjectLocationDirectory);
			});
		}

		public string DefaultProjectLocationDirectory
		{
			get
			{
				// Reading sets IsValid to true when the stored path passes validation but never
				// sets it false; only UpdateErrorMessage clears it.
				if (Validation.IsPathValid(configurationService.AlrinorDocumentsRootFolder))
				{
					this.IsValid = true;
				}
				return configurationService.AlrinorDocumentsRootFolder;
			}
			// The new value is written straight into the configuration service rather than into a
			// backing field.
			set => this.SetProperty(value, nameof(DefaultProjectLocationDirectory), newValue =>
				{
					configurationService.AlrinorDocumentsRootFolder = newValue;
				},
				UpdateErrorMessage);
		}

		public string ErrorMessage
		{
			get => errormessage;
			set => SetProperty(value, nameof(ErrorMessage), ref errormessage);
		}
		public string CaptivateCommonApplicationDataFolder
		{
			get
			{
				if (Validation.IsPathValid(configurationService.CaptivateCommonApplicationDataFolder))
				{
					this.IsValid = true;
				}
				return configurationService.CaptivateCommonApplicationDataFolder;
			}
			set => this.SetProperty(value, nameof(CaptivateCommonApplicationDataFolder), newValue =>
			{
				configurationService.CaptivateCommonApplicationDataFolder = newValue;
			},
			UpdateErrorMessage);
		}

		public string CaptivateDestinationDirectory
		{
			get
			{
				if (Validation.IsPathValid(configurationService.CaptivateInstallFolder))
				{
					this.IsValid = true;
				}
				return configurationService.CaptivateInstallFolder;
			}
			set => this.SetProperty(value, nameof(CaptivateDestinationDirectory), newValue =>
				{
					configurationService.CaptivateInstallFolder = newValue;
				},
				UpdateErrorMessage);
		}

		public bool IsValid { get; set; }

		public string LocalUserDataDirectory
		{
			get
			{
				if (Validation.IsPathValid(configurationService.CaptivateLocalApplicationDataFolder))
				{
					this.IsValid = true;
				}
				return configurationService.CaptivateLocalApplicationDataFolder;
			}
			set => this.SetProperty(value, nameof(LocalUserDataDirectory), newValue =>
			{
				configurationService.CaptivateLocalApplicationDataFolder = newValue;
			},
			UpdateErrorMessage);
		}

		public ICommand SelectCaptivateCommonApplicationDataFolderCommand { get; }
		public ICommand SelectCaptivateFolderCommand { get; }
		public ICommand SelectSelectDefaultProjectFolderCommand { get; }
		public ICommand SelectUserDataFolderCommand { get; }

		public override bool CanExecuteNext() => IsValid;

		/// <summary>
		/// Bundle.Plan is called before Next reports success.
		/// </summary>
		public override bool ExecuteNext()
		{
			Bundle.Plan();
			return true;
		}

		/// <summary>
		/// Only the install folder is checked. An invalid one sets IsValid false and shows
		/// Destination_Invalid; a valid one clears the message, whatever the other three folders
		/// hold.
		/// </summary>
		public void UpdateErrorMessage()
		{
			if (!Validation.IsPathValid(CaptivateDestinationDirectory))
			{
				IsValid = false;
				ErrorMessage = Strings.Destination_Invalid;
				return;
			}

			IsValid = true;
			ErrorMessage = string.Empty;
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Threading;
using Alrinor.Setup.Captivate.Mba.Services;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using WixResult = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result;

namespace Alrinor.Setup.Captivate.Mba.Models
{
	/// <summary>
	/// The state of the run, kept from the engine's events. The engine raises them on its own
	/// thread; what the bundle tells the wizard reaches it on the dispatcher's thread.
	/// </summary>
	internal class CaptivateBundle
	{
		/// <summary>
		/// The id of the entries that the bundle adds for itself.
		/// </summary>
		public const string BundlePackageId = "CaptivateBundle";

		private readonly ICaptivateBootstrapper bootstrapper;
		private readonly IEngine engine;
		private readonly IInteractionService interactionService;
		private readonly IConfigurationService configurationService;
		private readonly Dispatcher dispatcher;
		private readonly Dictionary<string, DetectResult> detectResults = new Dictionary<string, DetectResult>();
		private bool applying;

		/// <summary>
		/// A null dispatcher means the current thread's. Detect starts once its loop runs.
		/// </summary>
		public CaptivateBundle(ICaptivateBootstrapper bootstrapper, IEngine engine, IInteractionService interactionService, IConfigurationService configurationService, Dispatcher dispatcher)
		{
			this.bootstrapper = bootstrapper ?? throw new ArgumentNullException(nameof(bootstrapper));
			this.engine = engine ?? throw new ArgumentNullException(nameof(engine));
			this.interactionService = interactionService ?? throw new ArgumentNullException(nameof(interactionService));
			this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
			this.dispatcher = dispatcher ?? Dispatcher.CurrentDispatcher;

			bootstrapper.DetectRelatedBundle += OnDetectRelatedBundle;
			bootstrapper.DetectPackageComplete += OnDetectPackageComplete;
			bootstrapper.DetectComplete += OnDetectComplete;
			bootstrapper.PlanComplete += OnPlanComplete;
			bootstrapper.ExecutePackageBegin += OnExecutePackageBegin;
			bootstrapper.ExecutePackageComplete += OnExecutePackageComplete;
			bootstrapper.Progress += (sender, args) => AnswerCancel(args);
			bootstrapper.CacheAcquireProgress += (sender, args) => AnswerCancel(args);
			bootstrapper.ExecuteProgress += (sender, args) => AnswerCancel(args);
			bootstrapper.ApplyComplete += OnApplyComplete;

			this.dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(engine.Detect));
		}

		/// <summary>
		/// Detect found nothing that stops the run.
		/// </summary>
		public event EventHandler DetectCompleted;

		/// <summary>
		/// The run is over: detect failed, or apply has completed.
		/// </summary>
		public event EventHandler Completed;

		public event EventHandler PackageInProgressChanged;

		public LaunchAction RequestedAction => bootstrapper.CommandAction;

		public bool FullUi => bootstrapper.CommandDisplay == Display.Full;

		public Version Version => engine.GetVersionVariable("WixBundleVersion");

		public PackageExecutionHistory PackageExecutionHistory { get; } = new PackageExecutionHistory();

		/// <summary>
		/// The application-data folders that an uninstall deletes once it has succeeded.
		/// </summary>
		public List<string> ApplicationDataFolders { get; } = new List<string>();

		public bool Cancelled { get; private set; }

		public SystemErrorCode ErrorCode { get; private set; }

		/// <summary>
		/// The exit code that the engine is given when the application ends.
		/// </summary>
		public int Result { get; private set; }

		public bool LaunchCaptivatePossible { get; private set; }

		public bool IsUpgrade { get; private set; }

		public string PackageInProgress { get; private set; }

		public void Plan()
		{
			engine.Plan(RequestedAction);
		}

		/// <summary>
		/// During apply the engine is asked to cancel through the progress events; before it, the
		/// run ends at once.
		/// </summary>
		public void Cancel()
		{
			Cancelled = true;
			if (!applying)
			{
				ErrorCode = SystemErrorCode.UserCancelled;
				Result = (int)SystemErrorCode.UserCancelled;
				interactionService.ExitApplication(Result);
			}
		}

		/// <summary>
		/// A failed status is an HRESULT whose low word is the Win32 code.
		/// </summary>
		private static SystemErrorCode ToErrorCode(int status)
		{
			return Hresult.Failed(status) ? (SystemErrorCode)(status & 0xFFFF) : SystemErrorCode.Success;
		}

		private void OnDetectRelatedBundle(object sender, DetectRelatedBundleEventArgs args)
		{
			// A newer bundle only stops an install; an older one is upgraded.
			if (args.Operation == RelatedOperation.Downgrade && RequestedAction == LaunchAction.Install)
			{
				PackageExecutionHistory.Add(new PackageExecutionHistoryEntry(BundlePackageId, SystemErrorCode.DowngradeDetected, DetectResult.Installed));
			}
			else if (args.Operation == RelatedOperation.MajorUpgrade)
			{
				IsUpgrade = true;
			}
		}

		private void OnDetectPackageComplete(object sender, DetectPackageCompleteEventArgs args)
		{
			detectResults[args.PackageId] = args.State == PackageState.Present ? DetectResult.Installed : DetectResult.NotInstalled;
		}

		private void OnDetectComplete(object sender, DetectCompleteEventArgs args)
		{
			Version windows = engine.GetVersionVariable("VersionNT64");
			if (windows == null || windows < new Version(10, 0))
			{
				PackageExecutionHistory.Add(new PackageExecutionHistoryEntry(BundlePackageId, SystemErrorCode.OldWinVersion, DetectResult.UnsupportedOperatingSystem));
			}

			if (PackageExecutionHistory.DidAnyFailed)
			{
				ErrorCode = PackageExecutionHistory.GetFirstFailed().ErrorCode;
				Result = (int)ErrorCode;
				Complete();
				return;
			}

			if (RequestedAction == LaunchAction.Uninstall)
			{
				foreach (string folder in new[] { configurationService.CaptivateCommonApplicationDataFolder, configurationService.CaptivateLocalApplicationDataFolder })
				{
					if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
					{
						ApplicationDataFolders.Add(folder);
					}
				}
			}

			TellWizard(() => DetectCompleted?.Invoke(this, EventArgs.Empty));
			if (!FullUi)
			{
				Plan();
			}
		}

		private void OnPlanComplete(object sender, PlanCompleteEventArgs args)
		{
			if (Cancelled)
			{
				return;
			}

			if (Hresult.Failed(args.Status))
			{
				Finish(args.Status);
				return;
			}

			applying = true;
			engine.Apply(interactionService.MainWindowHandle);
		}

		private void OnExecutePackageBegin(object sender, ExecutePackageBeginEventArgs args)
		{
			PackageInProgress = args.PackageId;
			TellWizard(() => PackageInProgressChanged?.Invoke(this, EventArgs.Empty));
		}

		private void OnExecutePackageComplete(object sender, ExecutePackageCompleteEventArgs args)
		{
			detectResults.TryGetValue(args.PackageId, out DetectResult detectResult);
			string logFile = engine.GetStringVariable("WixBundleLog_" + args.PackageId);
			PackageExecutionHistory.Add(new PackageExecutionHistoryEntry(args.PackageId, ToErrorCode(args.Status), detectResult, logFile));
		}

		private void AnswerCancel(ResultEventArgs args)
		{
			if (Cancelled)
			{
				args.Result = WixResult.Cancel;
			}
		}

		private void OnApplyComplete(object sender, ApplyCompleteEventArgs args)
		{
			Finish(args.Status);
		}

		/// <summary>
		/// Takes the run's result from the engine's status. A successful install can launch the
		/// application; a successful uninstall deletes the application-data folders.
		/// </summary>
		private void Finish(int status)
		{
			Result = status;
			ErrorCode = ToErrorCode(status);
			LaunchCaptivatePossible = ErrorCode == SystemErrorCode.Success && RequestedAction == LaunchAction.Install;
			if (ErrorCode == SystemErrorCode.Success && RequestedAction == LaunchAction.Uninstall)
			{
				foreach (string folder in ApplicationDataFolders)
				{
					try
					{
						Directory.Delete(folder, true);
					}
					catch (Exception exception)
					{
						Logger.Error($"Failed to delete {folder}: {exception.Message}");
					}
				}
			}

			Complete();
		}

		/// <summary>
		/// Without a full UI nobody is there to close the application, so it ends here.
		/// </summary>
		private void Complete()
		{
			TellWizard(() => Completed?.Invoke(this, EventArgs.Empty));
			if (!FullUi)
			{
				interactionService.ExitApplication(Result);
			}
		}

		private void TellWizard(Action action)
		{
			if (dispatcher.CheckAccess())
			{
				action();
			}
			else
			{
				dispatcher.Invoke(DispatcherPriority.Send, action);
			}
		}
	}
}

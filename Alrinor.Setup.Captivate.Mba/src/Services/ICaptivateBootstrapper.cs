using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// What the bundle needs of the bootstrapper application: the engine's command and the engine
	/// events that it listens to, as BootstrapperApplication raises them.
	/// </summary>
	public interface ICaptivateBootstrapper
	{
		LaunchAction CommandAction { get; }

		Display CommandDisplay { get; }

		ResumeType CommandResume { get; }

		string[] CommandGetCommandLineArgs();

		event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;

		event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;

		event EventHandler<DetectCompleteEventArgs> DetectComplete;

		event EventHandler<PlanCompleteEventArgs> PlanComplete;

		event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;

		event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;

		event EventHandler<ProgressEventArgs> Progress;

		event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;

		event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;

		event EventHandler<ApplyCompleteEventArgs> ApplyComplete;
	}
}

/*
 * Implements all three interfaces that CaptivateBundle takes, so one object serves as its
 * bootstrapper, engine and interaction service while a test drives the run by hand. Engine
 * requests such as Detect, Plan and Apply only append a line to EngineCalls. The bundle's
 * DetectCompleted and Completed events are logged in Told. Tests then raise the engine's events
 * one at a time through the Raise methods, in the order a run would send them. String and version
 * variables live in two dictionaries that the engine getters and setter read and write, so a test
 * can seed them before an event or inspect them afterwards.
 */
using System;
using System.Collections.Generic;
using Alrinor.Setup.Captivate.Mba.Models;
using Alrinor.Setup.Captivate.Mba.Services;
using Alrinor.Setup.Captivate.Mba.Tools;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Alrinor.Setup.Tests.Mba
{
    /// <summary>
    /// Plays the Burn engine, the bootstrapper application and the user around a bundle built as
    /// CaptivateBa builds it; it records what the bundle asks of them.
    /// </summary>
    internal sealed class BundleHost : ICaptivateBootstrapper, IEngine, IInteractionService
    {
        /// <summary>
        /// VersionNT64 starts at 10.0 so runs pass the Windows check. A test can lower it after
        /// construction, because the check takes effect only when detect completes. The
        /// command-line arguments go to the configuration, which puts the folders it recognises
        /// into StringVariables.
        /// </summary>
        public BundleHost(LaunchAction action, Display display = Display.Full, params string[] commandLine)
        {
            CommandAction = action;
            CommandDisplay = display;
            VersionVariables["VersionNT64"] = new Version(10, 0);
            VersionVariables["WixBundleVersion"] = new Version(5, 3, 1);
            Configuration = new ConfigurationService(this, new CommandLineParser(commandLine));
            // The bundle queues its Detect request on the current thread's dispatcher instead of
            // making it here. EngineCalls therefore stays empty until a test runs that dispatcher.
            Bundle = new CaptivateBundle(this, this, this, Configuration, null);
            Bundle.DetectCompleted += (sender, args) => Told.Add("DetectCompleted");
            Bundle.Completed += (sender, args) => Told.Add("Completed");
        }

        public CaptivateBundle Bundle { get; }

        public ConfigurationService Configuration { get; }

        public Dictionary<string, string> StringVariables { get; } = new Dictionary<string, string>();

        public Dictionary<string, Version> VersionVariables { get; } = new Dictionary<string, Version>();

        /// <summary>
        /// The engine calls, in order: "Detect", "Plan Install", "Apply 42", ...
        /// </summary>
        public List<string> EngineCalls { get; } = new List<string>();

        /// <summary>
        /// What the bundle told the wizard, in order.
        /// </summary>
        public List<string> Told { get; } = new List<string>();

        /// <summary>
        /// Stays null until the bundle calls ExitApplication. Tests read null as a run that did not
        /// exit on its own.
        /// </summary>
        public int? ExitCode { get; private set; }

        public LaunchAction CommandAction { get; }

        public Display CommandDisplay { get; }

        public ResumeType CommandResume => ResumeType.None;

        /// <summary>
        /// Apply records this handle, which is why the expected Apply entry reads "Apply 42".
        /// </summary>
        public IntPtr MainWindowHandle => new IntPtr(42);

        public event EventHandler<DetectRelatedBundleEventArgs> DetectRelatedBundle;

        public event EventHandler<DetectPackageCompleteEventArgs> DetectPackageComplete;

        public event EventHandler<DetectCompleteEventArgs> DetectComplete;

        public event EventHandler<PlanCompleteEventArgs> PlanComplete;

        public event EventHandler<ExecutePackageBeginEventArgs> ExecutePackageBegin;

        public event EventHandler<ExecutePackageCompleteEventArgs> ExecutePackageComplete;

        public event EventHandler<ProgressEventArgs> Progress;

        public event EventHandler<CacheAcquireProgressEventArgs> CacheAcquireProgress;

        public event EventHandler<ExecuteProgressEventArgs> ExecuteProgress;

        public event EventHandler<ApplyCompleteEventArgs> ApplyComplete;

        /// <summary>
        /// Empty, because the arguments reach the configuration through the CommandLineParser built
        /// in the constructor.
        /// </summary>
        public string[] CommandGetCommandLineArgs() => new string[0];

        public void Detect() => EngineCalls.Add("Detect");

        public void Plan(LaunchAction action) => EngineCalls.Add("Plan " + action);

        public void Apply(IntPtr hwndParent) => EngineCalls.Add("Apply " + hwndParent);

        /// <summary>
        /// Returns null for a name never set, which the configuration reads back as a folder not
        /// given.
        /// </summary>
        public string GetStringVariable(string name) => StringVariables.TryGetValue(name, out string value) ? value : null;

        public void SetStringVariable(string name, string value) => StringVariables[name] = value;

        public Version GetVersionVariable(string name) => VersionVariables.TryGetValue(name, out Version value) ? value : null;

        /// <summary>
        /// Answers as a user who keeps the folder already chosen.
        /// </summary>
        public string SelectFolder(string name, string currentPath) => currentPath;

        public void LaunchCaptivate()
        {
        }

        /// <summary>
        /// Only records the code, so nothing ends and the test can keep raising events.
        /// </summary>
        public void ExitApplication(int exitCode) => ExitCode = exitCode;

        /// <summary>
        /// Reports one related bundle with an upgrade relation. Only the operation varies, and the
        /// bundle's response to it depends on whether the launch action is install or uninstall.
        /// </summary>
        public void RaiseDetectRelatedBundle(RelatedOperation operation) =>
            DetectRelatedBundle?.Invoke(this, new DetectRelatedBundleEventArgs("{bundle}", RelationType.Upgrade, "", true, 0, operation));

        /// <summary>
        /// As with every Raise method, the event fires only if the bundle subscribed to it;
        /// otherwise nothing happens.
        /// </summary>
        public void RaiseDetectPackageComplete(string packageId, PackageState state) =>
            DetectPackageComplete?.Invoke(this, new DetectPackageCompleteEventArgs(packageId, 0, state));

        public void RaiseDetectComplete() => DetectComplete?.Invoke(this, new DetectCompleteEventArgs(0));

        public void RaisePlanComplete(int status) => PlanComplete?.Invoke(this, new PlanCompleteEventArgs(status));

        public void RaiseExecutePackageBegin(string packageId) =>
            ExecutePackageBegin?.Invoke(this, new ExecutePackageBeginEventArgs(packageId, true));

        public void RaiseExecutePackageComplete(string packageId, int status) =>
            ExecutePackageComplete?.Invoke(this, new ExecutePackageCompleteEventArgs(packageId, status, ApplyRestart.None, 0));

        public void RaiseApplyComplete(int status) => ApplyComplete?.Invoke(this, new ApplyCompleteEventArgs(status, ApplyRestart.None));

        /// <summary>
        /// What the bundle answers to each of the engine's progress events.
        /// </summary>
        public Result[] RaiseProgress()
        {
            // The argument objects are kept so their Result can be read after the handlers ran.
            // The bundle answers the engine by setting Result, for example Cancel once the user
            // has cancelled.
            var progress = new ProgressEventArgs(50, 50);
            var cacheAcquireProgress = new CacheAcquireProgressEventArgs("p", "p", 1, 2, 50);
            var executeProgress = new ExecuteProgressEventArgs("p", 50, 50);
            Progress?.Invoke(this, progress);
            CacheAcquireProgress?.Invoke(this, cacheAcquireProgress);
            ExecuteProgress?.Invoke(this, executeProgress);
            return new[] { progress.Result, cacheAcquireProgress.Result, executeProgress.Result };
        }
    }
}

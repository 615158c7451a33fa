/*
 * Runs a WiX Burn bootstrapper application whose entry point, Run, is called by the engine. Run
 * first rejects a second running instance through a named mutex. In full display mode it also
 * stops an install when an older 32-bit product is found, and relaunches itself elevated when
 * needed. It then builds the engine wrapper, configuration and interaction services, registers
 * them in SimpleIoc and resolves them into a CaptivateBundle. Finally it runs a WPF Application,
 * with a window only in full or passive mode, and always hands a result code to Engine.Quit from
 * its finally block. Each engine event override writes a log entry, then calls the base method.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Alrinor.Setup.Captivate.Mba.Models;
using Alrinor.Setup.Captivate.Mba.Services;
using Alrinor.Setup.Captivate.Mba.Tools;
using Alrinor.Setup.Captivate.Mba.UI;
using Alrinor.Setup.Captivate.Mba.ViewModel;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;
using System.Windows.Controls;
using Alrinor.Setup.HelperLibrary.Services;
using Microsoft.Win32;
using ErrorEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs;
using StartupEventArgs = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.StartupEventArgs;

namespace Alrinor.Setup.Captivate.Mba
{
    internal class CaptivateBa : BootstrapperApplication, ICaptivateBootstrapper
    {
        /// <summary>
        /// Caption for the message boxes shown by Run's catch block and by CheckArguments.
        /// </summary>
        private const string MsgCaption = "Alrinor Captivate Setup";
        /// <summary>
        /// Named system-wide, so separate installer processes share the same mutex. With true, the
        /// thread that runs this static initializer requests initial ownership if the mutex is
        /// newly created. Run tests it with a zero-timeout WaitOne to detect another running
        /// instance.
        /// </summary>
        private static Mutex appMutex = new Mutex(true, "Alrinor Captivate x64 Installer Mutex");
        /// <summary>
        /// This field and the two below stay null until InitializeIoC assigns them; the SimpleIoc
        /// registrations return them through lambdas.
        /// </summary>
        private IConfigurationService configurationService;
        private IInteractionService interactionService;
        private IEngine engineWrapper;

        /// <summary>
        /// These three properties pass the engine's Command values through for consumers that only
        /// hold an ICaptivateBootstrapper.
        /// </summary>
        public LaunchAction CommandAction
        {
            get { return Command.Action; }
        }

        public Display CommandDisplay
        {
            get { return Command.Display; }
        }

        public ResumeType CommandResume
        {
            get { return Command.Resume; }
        }

        /// <summary>
        /// Hands the uri to the shell with the "open" verb, so the shell's registered handler opens
        /// it. A wait cursor shows on the main window while Start runs, and the finally block
        /// restores the saved cursor even when Start throws. Exceptions still reach the caller.
        /// With no main window, the cursor is left alone.
        /// </summary>
        public static void LaunchUrl(string uri)
        {
            Cursor cursor = null;
            if (Application.Current.MainWindow != null)
            {
                cursor = Application.Current.MainWindow.Cursor;
                Application.Current.MainWindow.Cursor = Cursors.Wait;
            }

            try
            {
                Process newProcess = new Process
                {
                    StartInfo = { FileName = uri, UseShellExecute = true, Verb = "open" }
                };
                newProcess.Start();
            }
            finally
            {
                if (Application.Current.MainWindow != null)
                {
                    Application.Current.MainWindow.Cursor = cursor;
                }
            }
        }

        /// <summary>
        /// Returns the engine's raw argument array; InitializeIoC parses the same array, and the
        /// elevated relaunch in Run forwards it.
        /// </summary>
        public string[] CommandGetCommandLineArgs()
        {
            return Command.GetCommandLineArgs();
        }

        /// <summary>
        /// True when the current Windows token's principal is in the built-in Administrators role;
        /// Run pairs it with IsElevated.
        /// </summary>
        public static bool IsAdministrator()
        {
            var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Scans the process command line, not the engine's Command arguments, for an exact,
        /// case-sensitive "-burn.related.upgrade" entry. When it is present, Run skips the mutex
        /// test, so such a run goes ahead even while another instance holds the mutex.
        /// </summary>
        public static bool IsBurnUpgradeUninstallation()
        {
            string[] args = Environment.GetCommandLineArgs();
            foreach (string arg in args)
            {
                if (arg.Equals("-burn.related.upgrade"))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Checks whether the owner SID of the current token is the built-in Administrators SID.
        /// </summary>
        public static bool IsElevated()
        {
            return WindowsIdentity.GetCurrent().Owner.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid);
        }

        /// <summary>
        /// Returns true only when three checks pass in order: the Uninstall key for the fixed
        /// product code exists, the App Paths key for AlrinorCaptivate.exe exists, and that key's
        /// default value names an existing file. Any missing key returns false at once.
        /// </summary>
        public static bool IsWin32CaptivateInstalled()
        {
            RegistryKey localKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{776ABCA7-528D-4B29-9C76-8675779CC437}");
            if (localKey == null)
            {
                return false;
            }
            // The first key is only tested for existence, so it is disposed before the variable is
            // reused.
            localKey.Dispose();

            localKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\App Paths\\AlrinorCaptivate.exe");
            if (localKey == null)
            {
                return false;
            }

            // The empty name reads the key's default value. A missing value gives null, and
            // File.Exists then returns false.
            string keyValue = localKey.GetValue("")?.ToString();
            localKey.Dispose();
            Logger.Log(LogLevel.Verbose, "Found AlrinorCaptivate.exe in registry:" + keyValue);
            if (File.Exists(keyValue))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every override below follows this pattern. The log entry is written before base runs, so
        /// it is recorded even when an event subscriber throws.
        /// </summary>
        protected override void OnApplyBegin(ApplyBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnApplyBegin(args);
        }

        protected override void OnApplyComplete(ApplyCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnApplyComplete(args);
        }

        protected override void OnCacheAcquireBegin(CacheAcquireBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCacheAcquireBegin(args);
        }

        protected override void OnCacheAcquireComplete(CacheAcquireCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCacheAcquireComplete(args);
        }

        protected override void OnCacheBegin(CacheBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCacheBegin(args);
        }

        protected override void OnCacheComplete(CacheCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCacheComplete(args);
        }

        protected override void OnCachePackageBegin(CachePackageBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCachePackageBegin(args);
        }

        protected override void OnCachePackageComplete(CachePackageCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCachePackageComplete(args);
        }

        protected override void OnCacheVerifyBegin(CacheVerifyBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCacheVerifyBegin(args);
        }

        protected override void OnCacheVerifyComplete(CacheVerifyCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnCacheVerifyComplete(args);
        }

        protected override void OnDetectBegin(DetectBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectBegin(args);
        }


        protected override void OnDetectComplete(DetectCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectComplete(args);
        }

        protected override void OnDetectMsiFeature(DetectMsiFeatureEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectMsiFeature(args);
        }

        protected override void OnDetectPackageBegin(DetectPackageBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectPackageBegin(args);
        }

        protected override void OnDetectPackageComplete(DetectPackageCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectPackageComplete(args);
        }

        protected override void OnDetectPriorBundle(DetectPriorBundleEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectPriorBundle(args);
        }

        protected override void OnDetectRelatedBundle(DetectRelatedBundleEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectRelatedBundle(args);
        }

        protected override void OnDetectRelatedMsiPackage(DetectRelatedMsiPackageEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectRelatedMsiPackage(args);
        }

        protected override void OnDetectTargetMsiPackage(DetectTargetMsiPackageEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnDetectTargetMsiPackage(args);
        }

        protected override void OnElevate(ElevateEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnElevate(args);
        }

        protected override void OnError(ErrorEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnError(args);
        }

        protected override void OnExecuteBegin(ExecuteBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecuteBegin(args);
        }

        protected override void OnExecuteComplete(ExecuteCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecuteComplete(args);
        }

        protected override void OnExecuteFilesInUse(ExecuteFilesInUseEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecuteFilesInUse(args);
        }

        protected override void OnExecuteMsiMessage(ExecuteMsiMessageEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecuteMsiMessage(args);
        }

        protected override void OnExecutePackageBegin(ExecutePackageBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecutePackageBegin(args);
        }

        protected override void OnExecutePackageComplete(ExecutePackageCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecutePackageComplete(args);
        }

        protected override void OnExecutePatchTarget(ExecutePatchTargetEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnExecutePatchTarget(args);
        }

        protected override void OnPlanBegin(PlanBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanBegin(args);
        }

        protected override void OnPlanComplete(PlanCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanComplete(args);
        }

        protected override void OnPlanMsiFeature(PlanMsiFeatureEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanMsiFeature(args);
        }

        protected override void OnPlanPackageBegin(PlanPackageBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanPackageBegin(args);
        }

        protected override void OnPlanPackageComplete(PlanPackageCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanPackageComplete(args);
        }

        protected override void OnPlanRelatedBundle(PlanRelatedBundleEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanRelatedBundle(args);
        }

        protected override void OnPlanTargetMsiPackage(PlanTargetMsiPackageEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnPlanTargetMsiPackage(args);
        }

        protected override void OnRegisterBegin(RegisterBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnRegisterBegin(args);
        }

        protected override void OnRegisterComplete(RegisterCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnRegisterComplete(args);
        }

        protected override void OnResolveSource(ResolveSourceEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnResolveSource(args);
        }

        protected override void OnRestartRequired(RestartRequiredEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnRestartRequired(args);
        }

        protected override void OnShutdown(ShutdownEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnShutdown(args);
        }

        protected override void OnStartup(StartupEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnStartup(args);
        }

        protected override void OnSystemShutdown(SystemShutdownEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnSystemShutdown(args);
        }

        protected override void OnUnregisterBegin(UnregisterBeginEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnUnregisterBegin(args);
        }

        protected override void OnUnregisterComplete(UnregisterCompleteEventArgs args)
        {
            Logger.LogMethod(args);
            base.OnUnregisterComplete(args);
        }

        protected override void Run()
        {
            // Starts as 1 so that every early return and every caught exception reports failure to
            // the engine. Only a started elevated relaunch (0) or a completed Application.Run
            // (bundle.Result) replaces it.
            int result = 1;

            try
            {
                // pass log messages and other engine API use errors to the wix log
                Logger.AddLogWriter(new WixEngineLogWriter(Engine));
                Logger.Log(LogLevel.Verbose,"Running the WiX BA." + Environment.CurrentDirectory);


                // The && short-circuits, so an upgrade run never touches the mutex. Otherwise
                // WaitOne with a zero timeout returns false at once when another owner holds it,
                // and the early return leaves result at 1.
                if (!IsBurnUpgradeUninstallation() && !appMutex.WaitOne(TimeSpan.Zero, true))
                {
                    Logger.Log(LogLevel.Verbose,"There is already an instance running ...");
                    return;
                }

                // Passive and quiet runs skip both the 32-bit check and the elevation relaunch.
                if (Command.Display == Display.Full)
                {
                    // Only Install is blocked. An Uninstall in full mode still proceeds with the
                    // old 32-bit product present.
                    if (Command.Action == LaunchAction.Install && IsWin32CaptivateInstalled())
                    {
                        MessageBox.Show("A former 32-bit version of Alrinor Captivate has been detected on this device.\n\nUninstall it manually from the Windows - Settings - Apps & features panel. Then restart the installation of the 64-bit version.", "Installation failed", MessageBoxButton.OK);
                        Logger.Log(LogLevel.Verbose, "Former 32-bit version Alrinor Captivate detected, exit the installation");
                        return;
                    }
                    //if the bundle is not elevated, relaunch it as admin
                    Logger.Log(LogLevel.Verbose, "Is Admin:" + IsAdministrator().ToString() + "is Elevated:" + IsElevated().ToString());
                    // Both checks must pass. IsAdministrator tests role membership of the token,
                    // while IsElevated tests whether the token owner is the Administrators SID.
                    // Either being false triggers a relaunch, with the "runas" verb, of the bundle
                    // file that was first started, with the same action and arguments. This
                    // process then returns with result 0, or 1 when the relaunch did not start.
                    if (!IsAdministrator() || !IsElevated())
                    {
                        // Example: for Uninstall with arguments -log and a.txt, Arguments becomes
                        // /uninstall "-log" "a.txt". Each argument is wrapped in double quotes and
                        // joined by single spaces.
                        var startInfo = new ProcessStartInfo
                        {
                            UseShellExecute = true,
                            Verb = "runas",
                            FileName = Engine.StringVariables["WixBundleOriginalSource"],
                            Arguments = (Command.Action == LaunchAction.Uninstall ? "/uninstall " : string.Empty)
                                + string.Join(" ", Command.GetCommandLineArgs().Select(arg => "\"" + arg + "\""))
                        };
                        try
                        {
                            Process.Start(startInfo);
                            result = 0;
                            return;
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(LogLevel.Error, ex.Message);
                            return;
                        }
                    }
                }

                // Must run before the bundle is built, since the SimpleIoc Get calls below resolve
                // the instances registered there.
                InitializeIoC();

                // Any action other than Install or Uninstall ends here with result still 1, after
                // CheckArguments has shown its message.
                if (!CheckArguments())
                {
                    return;
                }

                // Creating the Application sets Application.Current, which CreateMainWindow and
                // both Run calls below depend on.
                new Application();
                CaptivateBundle bundle = new CaptivateBundle(
                    SimpleIoc.Default.Get<ICaptivateBootstrapper>(),
                    SimpleIoc.Default.Get<IEngine>(),
                    SimpleIoc.Default.Get<IInteractionService>(),
                    SimpleIoc.Default.Get<IConfigurationService>(),
                    null);

                //if we are in full ui mode, create a ui
                if (Command.Display == Display.Passive || Command.Display == Display.Full)
                {
                    Logger.Log(LogLevel.Verbose,"Creating a UI.");
                    CreateMainWindow(bundle);
                    // Application.Run returns once the last window closes, and control then
                    // reaches the bundle.Result read below.
                    Application.Current.ShutdownMode = ShutdownMode.OnLastWindowClose;
                    Application.Current.Run();
                }
                //otherwise, close the WPF application in initialize
                else
                {
                    // Here Run returns only after something calls Shutdown on the application,
                    // because no window closing ends it.
                    Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                    Application.Current.Run();
                }

                // Read only after Application.Run returns, so it reflects whatever the bundle
                // recorded while the application ran.
                result = bundle.Result;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above lands here. The message box appears whatever
                // the display mode, including quiet runs, and result stays 1.
                Logger.Log(LogLevel.Error,ex.ToString());
                MessageBox.Show(ex.ToString(), MsgCaption);
            }
            finally
            {
                // Every path reaches Engine.Quit with the current result, including the early
                // returns inside the try block.
                Engine.Quit(result);
            }
        }

        /// <summary>
        /// Builds an implicit DataTemplate keyed by the view-model type and adds it to the window's
        /// resources. WPF then renders a view-model instance of that type with a new instance of
        /// viewType. When DataTemplateKey is null, nothing is added.
        /// </summary>
        private void AddViewModelDataTemplate(Window window, Type viewModelType, Type viewType)
        {
            DataTemplate template = new DataTemplate(viewModelType) {VisualTree = new FrameworkElementFactory(viewType)};
            if (template.DataTemplateKey != null)
            {
                window.Resources.Add(template.DataTemplateKey, template);
            }
        }

        /// <summary>
        /// Only Install and Uninstall pass. Any other action, for example Repair, shows "The
        /// specified action (Repair) is not supported" and returns false. This message box appears
        /// even in quiet mode, since the display mode is not checked.
        /// </summary>
        private bool CheckArguments()
        {
            switch (Command.Action)
            {
                case LaunchAction.Install:
                case LaunchAction.Uninstall:
                    break;
                default:
                    MessageBox.Show(string.Format("The specified action ({0}) is not supported", Command.Action),
                        MsgCaption, MessageBoxButton.OK, MessageBoxImage.Hand);
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Registers eight view-model-to-page templates, sets the window as
        /// Application.Current.MainWindow and then constructs the RootViewModel with the bundle and
        /// configuration service. Setting MainWindow first means code that reads it, such as
        /// LaunchUrl, sees this window. The RootViewModel instance is not stored here, and nothing
        /// in this method calls Show on the window.
        /// </summary>
        private void CreateMainWindow(CaptivateBundle bundle)
        {
            RootWindow window = new RootWindow();

            //link the view models with the pages
            //must be strictly before the binding of the current window's DataContext
            AddViewModelDataTemplate(window, typeof(WelcomeViewModel), typeof(WelcomePage));
            AddViewModelDataTemplate(window, typeof(LicenseViewModel), typeof(LicensePage));
            AddViewModelDataTemplate(window, typeof(DestinationFolderViewModel), typeof(DestinationFolderPage));
            AddViewModelDataTemplate(window, typeof(ProgressViewModel), typeof(ProgressPage));
            AddViewModelDataTemplate(window, typeof(CompleteViewModel), typeof(CompletePage));
            AddViewModelDataTemplate(window, typeof(UninstallViewModel), typeof(UninstallPage));
            AddViewModelDataTemplate(window, typeof(UpgradeViewModel), typeof(UpgradePage));
            AddViewModelDataTemplate(window, typeof(CleanupConfirmationViewModel), typeof(CleanupConfirmationPage));

            Application.Current.MainWindow = window;
            new RootViewModel(bundle,SimpleIoc.Default.Get<IConfigurationService>());
        }

        /// <summary>
        /// Builds the services in dependency order. The engine wrapper comes first, because
        /// ConfigurationService needs it along with a parser over the engine's arguments.
        /// InteractionService then needs the configuration service.
        /// </summary>
        private void InitializeIoC()
        {
            Logger.Log(LogLevel.Verbose,"Initializing IoC ");
            engineWrapper = new EngineWrapper(Engine);
            configurationService = new ConfigurationService(engineWrapper, new CommandLineParser(Command.GetCommandLineArgs()));
            interactionService = new InteractionService(configurationService);

            // Each factory reads its field when resolved. The generic type for the last three
            // comes from the field's declared interface, which matches the Get calls in Run and
            // CreateMainWindow.
            SimpleIoc.Default.Register<ICaptivateBootstrapper>(() => this);
            SimpleIoc.Default.Register(() => interactionService);
            SimpleIoc.Default.Register(() => engineWrapper);
            SimpleIoc.Default.Register(() => configurationService);
        }
    }
}

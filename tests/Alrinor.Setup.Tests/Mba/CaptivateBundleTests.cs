/*
 * Drives a CaptivateBundle through BundleHost by raising the engine's events in run order. Each
 * test then checks the engine calls the bundle made, what it told the wizard, its Result and
 * ErrorCode, and its package history. In full display the test calls Plan itself, as the wizard
 * would. In the other displays detect completion leads to the next step with no call.
 */
using System;
using System.IO;
using System.Windows.Threading;
using Alrinor.Setup.Captivate.Mba.Models;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Alrinor.Setup.Tests.Mba
{
    /// <summary>
    /// The bundle's handling of the engine's events, through an install and an uninstall.
    /// </summary>
    public class CaptivateBundleTests
    {
        /// <summary>
        /// Builds the HRESULT for a Win32 error by setting the failure bit and the Win32 facility
        /// over the code; a code of 5 gives 0x80070005. The cast is unchecked because 0x80070000
        /// does not fit in an int. Package and apply statuses are raised in this form, and the
        /// bundle turns them back into a SystemErrorCode.
        /// </summary>
        private static int FromWin32(SystemErrorCode code) => unchecked((int)0x80070000) | (int)code;

        /// <summary>
        /// Runs the current thread's dispatcher until what it had queued is done.
        /// </summary>
        private static void RunDispatcherLoop()
        {
            // The frame-ending action is queued at Background priority, below the normal
            // priorities. PushFrame therefore runs the work queued before it at higher priority
            // and then returns, so the test does not block forever.
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        [Fact]
        public void InstallDetectsPlansAppliesAndRecordsAFailedPackageWithItsLogFile()
        {
            // The Detect request is queued rather than immediate, so nothing is recorded until the
            // dispatcher runs.
            var host = new BundleHost(LaunchAction.Install);
            Assert.Empty(host.EngineCalls);
            RunDispatcherLoop();
            Assert.Equal(new[] { "Detect" }, host.EngineCalls);

            // The engine keeps a package's log path in WixBundleLog_ followed by the package id.
            // The bundle is expected to copy this path into the failed history entry.
            host.StringVariables["WixBundleLog_ClmFullPackage"] = "/tmp/ClmFullPackage.log";
            // Absent at detect becomes DetectResult.NotInstalled in the failed entry.
            host.RaiseDetectPackageComplete("ClmFullPackage", PackageState.Absent);
            host.RaiseDetectComplete();
            host.Bundle.Plan();
            // Apply follows plan completion without a call from the test, using the host's main
            // window handle.
            host.RaisePlanComplete(0);
            host.RaiseExecutePackageBegin("ClmFullPackage");
            Assert.Equal("ClmFullPackage", host.Bundle.PackageInProgress);
            host.RaiseExecutePackageComplete("ClmFullPackage", FromWin32(SystemErrorCode.ProductVersion));
            host.RaiseApplyComplete(FromWin32(SystemErrorCode.ProductVersion));

            Assert.Equal(new[] { "Detect", "Plan Install", "Apply 42" }, host.EngineCalls);
            Assert.Equal(new[] { "DetectCompleted", "Completed" }, host.Told);
            PackageExecutionHistoryEntry failed = host.Bundle.PackageExecutionHistory.GetFirstFailed();
            Assert.Equal("ClmFullPackage", failed.PackageId);
            Assert.Equal(SystemErrorCode.ProductVersion, failed.ErrorCode);
            Assert.Equal(DetectResult.NotInstalled, failed.DetectResult);
            Assert.Equal(new[] { "/tmp/ClmFullPackage.log" }, failed.LogFiles);
            Assert.Equal(FromWin32(SystemErrorCode.ProductVersion), host.Bundle.Result);
            Assert.Equal(SystemErrorCode.ProductVersion, host.Bundle.ErrorCode);
            // A failed install does not offer to launch. In full display the bundle does not exit
            // by itself, so ExitCode stays null.
            Assert.False(host.Bundle.LaunchCaptivatePossible);
            Assert.Null(host.ExitCode);
        }

        [Fact]
        public void UninstallDeletesTheDataFoldersThatExistOnceItSucceeded()
        {
            using (var temp = new TempFolder())
            {
                // Only the common folder is created, so ApplicationDataFolders lists just the
                // folders that exist: common, not local.
                string common = Path.Combine(temp.Path, "common");
                string local = Path.Combine(temp.Path, "local");
                Directory.CreateDirectory(common);
                var host = new BundleHost(LaunchAction.Uninstall, Display.Full,
                    "CaptivateCommonApplicationDataFolder=" + common, "CaptivateLocalApplicationDataFolder=" + local);

                host.RaiseDetectComplete();
                Assert.Equal(new[] { common }, host.Bundle.ApplicationDataFolders);
                host.Bundle.Plan();
                host.RaisePlanComplete(0);
                host.RaiseApplyComplete(0);

                // No Detect appears because the dispatcher never runs in this test.
                Assert.Equal(new[] { "Plan Uninstall", "Apply 42" }, host.EngineCalls);
                // The existing data folder is deleted once apply reports success.
                Assert.False(Directory.Exists(common));
                Assert.Equal(0, host.Bundle.Result);
                Assert.Equal(SystemErrorCode.Success, host.Bundle.ErrorCode);
            }
        }

        [Fact]
        public void WithoutFullUiItPlansAfterDetectAndExitsAfterApply()
        {
            // With Display.None, detect completion plans at once and apply completion exits with
            // the result, here 0.
            var host = new BundleHost(LaunchAction.Install, Display.None);

            host.RaiseDetectComplete();
            Assert.Equal(new[] { "Plan Install" }, host.EngineCalls);
            host.RaisePlanComplete(0);
            host.RaiseApplyComplete(0);

            Assert.Equal(0, host.ExitCode);
            Assert.True(host.Bundle.LaunchCaptivatePossible);
        }

        [Fact]
        public void ANewerBundleStopsAnInstallAndAnOlderOneIsUpgraded()
        {
            var downgrade = new BundleHost(LaunchAction.Install);
            // A downgrade during an install fails the run with DowngradeDetected, recorded under
            // the bundle's own id. Only Completed is told, not DetectCompleted. Result is the bare
            // code, not an HRESULT.
            downgrade.RaiseDetectRelatedBundle(RelatedOperation.Downgrade);
            downgrade.RaiseDetectComplete();

            Assert.Equal(SystemErrorCode.DowngradeDetected, downgrade.Bundle.ErrorCode);
            Assert.Equal((int)SystemErrorCode.DowngradeDetected, downgrade.Bundle.Result);
            Assert.Equal("CaptivateBundle", downgrade.Bundle.PackageExecutionHistory.GetFirstFailed().PackageId);
            Assert.Equal(new[] { "Completed" }, downgrade.Told);

            var uninstall = new BundleHost(LaunchAction.Uninstall);
            // The same downgrade during an uninstall is ignored, and detect completes as usual.
            uninstall.RaiseDetectRelatedBundle(RelatedOperation.Downgrade);
            uninstall.RaiseDetectComplete();
            Assert.Equal(new[] { "DetectCompleted" }, uninstall.Told);

            var upgrade = new BundleHost(LaunchAction.Install);
            // A major upgrade does not fail the run; it marks the run as an upgrade as soon as the
            // related bundle is reported.
            upgrade.RaiseDetectRelatedBundle(RelatedOperation.MajorUpgrade);
            Assert.True(upgrade.Bundle.IsUpgrade);
        }

        [Fact]
        public void WindowsBefore10StopsTheRunAtDetect()
        {
            var host = new BundleHost(LaunchAction.Install, Display.Passive);
            // Set after construction to 6.3, below the host's 10.0. Detect completion then fails
            // with UnsupportedOperatingSystem and makes no Plan, and in passive display the bundle
            // exits with its nonzero result.
            host.VersionVariables["VersionNT64"] = new Version(6, 3);

            host.RaiseDetectComplete();

            Assert.Equal(DetectResult.UnsupportedOperatingSystem, host.Bundle.PackageExecutionHistory.GetFirstFailed().DetectResult);
            Assert.Empty(host.EngineCalls);
            Assert.Equal(host.Bundle.Result, host.ExitCode);
            Assert.NotEqual(0, host.Bundle.Result);
        }

        [Fact]
        public void CancelEndsTheRunBeforeApplyAndIsAnsweredToTheEngineDuringIt()
        {
            // A cancel between detect and plan takes effect at plan completion: the bundle exits
            // with UserCancelled and never calls Apply.
            var before = new BundleHost(LaunchAction.Install);
            before.RaiseDetectComplete();
            before.Bundle.Cancel();
            before.RaisePlanComplete(0);

            Assert.Equal((int)SystemErrorCode.UserCancelled, before.ExitCode);
            Assert.Equal(SystemErrorCode.UserCancelled, before.Bundle.ErrorCode);
            Assert.Empty(before.EngineCalls);

            var during = new BundleHost(LaunchAction.Install);
            during.RaiseDetectComplete();
            during.RaisePlanComplete(0);
            // Before the cancel, no progress event is answered with Cancel.
            Assert.DoesNotContain(Result.Cancel, during.RaiseProgress());
            during.Bundle.Cancel();

            // After the cancel, every progress event is answered with Cancel, and the bundle does
            // not exit on its own.
            Assert.Equal(new[] { Result.Cancel, Result.Cancel, Result.Cancel }, during.RaiseProgress());
            Assert.Null(during.ExitCode);
            Assert.True(during.Bundle.Cancelled);
        }
    }
}

/*
 * Serves the bundle and view models through the WPF application object. Window handle and shutdown
 * are marshalled onto the application's dispatcher thread. Engine events arrive on another thread
 * and call into this class.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Alrinor.Setup.Captivate.Mba.UI;
using Application = System.Windows.Application;

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// IInteractionService on the WPF application and its main window.
	/// </summary>
	internal class InteractionService : IInteractionService
	{
		private readonly IConfigurationService configurationService;

		public InteractionService(IConfigurationService configurationService)
		{
			this.configurationService = configurationService ?? throw new ArgumentNullException(nameof(configurationService));
		}

		/// <summary>
		/// OnPlanComplete runs on the engine's thread, so the handle is read on the UI thread. If
		/// the main window is not a RootWindow, the result is IntPtr.Zero.
		/// </summary>
		public IntPtr MainWindowHandle =>
			Application.Current.Dispatcher.Invoke(() => (Application.Current.MainWindow as RootWindow)?.Handle ?? IntPtr.Zero);

		public string SelectFolder(string name, string currentPath)
		{
			using (var dialog = new FolderBrowserDialog { Description = name, SelectedPath = currentPath })
			{
				// Any result but OK, such as a cancelled dialog, returns the path unchanged.
				return dialog.ShowDialog(Application.Current.MainWindow as RootWindow) == DialogResult.OK ? dialog.SelectedPath : currentPath;
			}
		}

		public void LaunchCaptivate()
		{
			// The folder is read from the engine variable at launch time, so a folder chosen in
			// the wizard is the one used.
			CaptivateBa.LaunchUrl(Path.Combine(configurationService.CaptivateInstallFolder, "AlrinorCaptivate.exe"));
		}

		/// <summary>
		/// Callable from any thread: the shutdown runs on the application's own.
		/// </summary>
		public void ExitApplication(int exitCode)
		{
			// Invoke blocks the caller until Shutdown has run, and Shutdown's code becomes the
			// process exit code.
			Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown(exitCode));
		}
	}
}

using System;

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// What the bundle and the view models ask of the user and of the application.
	/// </summary>
	public interface IInteractionService
	{
		/// <summary>
		/// The main window's handle, IntPtr.Zero without a window.
		/// </summary>
		IntPtr MainWindowHandle { get; }

		/// <summary>
		/// Lets the user choose a folder; currentPath when the user cancels.
		/// </summary>
		string SelectFolder(string name, string currentPath);

		void LaunchCaptivate();

		void ExitApplication(int exitCode);
	}
}

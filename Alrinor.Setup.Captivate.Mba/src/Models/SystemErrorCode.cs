namespace Alrinor.Setup.Captivate.Mba.Models
{
	/// <summary>
	/// The Win32 error codes that the engine reports or the bundle sets, and the bundle's own code
	/// beyond them.
	/// </summary>
	public enum SystemErrorCode
	{
		Success = 0,
		AccessDenied = 5,
		PackagesInUse = 32,
		FailNoactionReboot = 350,
		OldWinVersion = 1150,
		UserCancelled = 1602,
		ProductVersion = 1638,
		HotfixesNotFound = 1642,

		/// <summary>
		/// Set by the bundle when a newer bundle is installed; outside the Win32 range.
		/// </summary>
		DowngradeDetected = 0x10000,
	}
}

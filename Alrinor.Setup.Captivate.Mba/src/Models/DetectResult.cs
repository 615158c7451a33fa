namespace Alrinor.Setup.Captivate.Mba.Models
{
	/// <summary>
	/// What detect found for a package, or for the bundle itself.
	/// </summary>
	public enum DetectResult
	{
		Installed,
		NotInstalled,
		UnsupportedOperatingSystem,
	}
}

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// The folders that the setup installs to, which the bundle hands on to its packages.
	/// </summary>
	public interface IConfigurationService
	{
		string CaptivateInstallFolder { get; set; }

		string CaptivateCommonApplicationDataFolder { get; set; }

		string CaptivateLocalApplicationDataFolder { get; set; }

		string AlrinorDocumentsRootFolder { get; set; }
	}
}

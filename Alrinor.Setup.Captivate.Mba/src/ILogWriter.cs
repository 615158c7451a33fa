using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Alrinor.Setup.Captivate.Mba
{
	/// <summary>
	/// A target of the Logger's messages.
	/// </summary>
	public interface ILogWriter
	{
		void WriteLogEntry(LogLevel logLevel, string message);
	}
}

/*
 * ILogWriter that sends each log entry, with its level, to the WiX bootstrapper engine's log; a
 * null engine is refused at construction.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;

namespace Alrinor.Setup.Captivate.Mba
{
	internal class WixEngineLogWriter : ILogWriter
	{
		private readonly Engine wixEngine;

		public WixEngineLogWriter(Engine wixEngine)
		{
			this.wixEngine = wixEngine ?? throw new ArgumentNullException(nameof(wixEngine));
		}

		public void WriteLogEntry(LogLevel logLevel, string message)
		{
			wixEngine.Log(logLevel, message);
		}
	}
}

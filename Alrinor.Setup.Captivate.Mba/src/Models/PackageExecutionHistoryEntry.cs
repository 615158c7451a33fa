using System.Collections.Generic;

namespace Alrinor.Setup.Captivate.Mba.Models
{
	/// <summary>
	/// The outcome of one package, or of the bundle itself, in this run.
	/// </summary>
	public class PackageExecutionHistoryEntry
	{
		/// <summary>
		/// An empty or missing log file is left out.
		/// </summary>
		public PackageExecutionHistoryEntry(string packageId, SystemErrorCode errorCode, DetectResult detectResult, string logFile = null)
		{
			PackageId = packageId;
			ErrorCode = errorCode;
			DetectResult = detectResult;
			if (!string.IsNullOrEmpty(logFile))
			{
				LogFiles.Add(logFile);
			}
		}

		public string PackageId { get; }

		public SystemErrorCode ErrorCode { get; }

		public DetectResult DetectResult { get; }

		public List<string> LogFiles { get; } = new List<string>();

		public bool Failed => ErrorCode != SystemErrorCode.Success;
	}
}

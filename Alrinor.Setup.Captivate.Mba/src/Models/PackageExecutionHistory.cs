using System.Collections.Generic;
using System.Linq;

namespace Alrinor.Setup.Captivate.Mba.Models
{
	/// <summary>
	/// The entries of this run, in the order they were added.
	/// </summary>
	public class PackageExecutionHistory
	{
		private readonly List<PackageExecutionHistoryEntry> entries = new List<PackageExecutionHistoryEntry>();

		public bool DidAnyFailed => entries.Any(x => x.Failed);

		public bool HasAnyLogfile => entries.Any(x => x.LogFiles.Count > 0);

		public void Add(PackageExecutionHistoryEntry entry)
		{
			entries.Add(entry);
		}

		/// <summary>
		/// The ids of the failed entries, in order.
		/// </summary>
		public List<string> GetAllFailed()
		{
			return entries.Where(x => x.Failed).Select(x => x.PackageId).ToList();
		}

		/// <summary>
		/// The earliest failed entry, or null.
		/// </summary>
		public PackageExecutionHistoryEntry GetFirstFailed()
		{
			return entries.FirstOrDefault(x => x.Failed);
		}

		/// <summary>
		/// The log files of every entry of the package.
		/// </summary>
		public List<string> GetLogfilesForPackageId(string packageId)
		{
			return entries.Where(x => x.PackageId == packageId).SelectMany(x => x.LogFiles).ToList();
		}
	}
}

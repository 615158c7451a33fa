using System.IO;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	/// <summary>
	/// Checks of what the user enters.
	/// </summary>
	internal static class Validation
	{
		/// <summary>
		/// A non-empty, rooted path without invalid characters.
		/// </summary>
		public static bool IsPathValid(string path)
		{
			if (string.IsNullOrWhiteSpace(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
			{
				return false;
			}

			return Path.IsPathRooted(path);
		}
	}
}

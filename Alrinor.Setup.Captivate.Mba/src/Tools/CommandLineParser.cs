using System.Collections.Generic;

namespace Alrinor.Setup.Captivate.Mba.Tools
{
	/// <summary>
	/// Reads the NAME=value arguments that the engine hands on to the bootstrapper application.
	/// </summary>
	public class CommandLineParser
	{
		private readonly Dictionary<string, string> values = new Dictionary<string, string>();

		/// <summary>
		/// Arguments without '=' are passed over; a later NAME wins over an earlier one.
		/// </summary>
		public CommandLineParser(string[] args)
		{
			foreach (string arg in args ?? new string[0])
			{
				int separator = arg.IndexOf('=');
				if (separator > 0)
				{
					values[arg.Substring(0, separator)] = arg.Substring(separator + 1);
				}
			}
		}

		/// <summary>
		/// The value given for the name, or null.
		/// </summary>
		public string GetValue(string name)
		{
			return values.TryGetValue(name, out string value) ? value : null;
		}
	}
}

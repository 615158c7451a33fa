using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// What the bundle and the configuration need of the Burn engine.
	/// </summary>
	public interface IEngine
	{
		void Detect();

		void Plan(LaunchAction action);

		void Apply(IntPtr hwndParent);

		/// <summary>
		/// The variable's value, or null when it is not set.
		/// </summary>
		string GetStringVariable(string name);

		void SetStringVariable(string name, string value);

		/// <summary>
		/// The variable's value, or null when it is not set.
		/// </summary>
		Version GetVersionVariable(string name);
	}
}

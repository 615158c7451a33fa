/*
 * Passes the bundle's engine calls straight through to the Burn engine.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// IEngine on the Burn engine itself.
	/// </summary>
	internal class EngineWrapper : IEngine
	{
		private readonly Engine engine;

		public EngineWrapper(Engine engine)
		{
			this.engine = engine ?? throw new ArgumentNullException(nameof(engine));
		}

		public void Detect() => engine.Detect();

		public void Plan(LaunchAction action) => engine.Plan(action);

		public void Apply(IntPtr hwndParent) => engine.Apply(hwndParent);

		/// <summary>
		/// Contains is checked first so that an unset name gives null.
		/// </summary>
		public string GetStringVariable(string name) =>
			engine.StringVariables.Contains(name) ? engine.StringVariables[name] : null;

		public void SetStringVariable(string name, string value) => engine.StringVariables[name] = value;

		/// <summary>
		/// OnDetectComplete relies on null here for a missing VersionNT64.
		/// </summary>
		public Version GetVersionVariable(string name) =>
			engine.VersionVariables.Contains(name) ? engine.VersionVariables[name] : null;
	}
}

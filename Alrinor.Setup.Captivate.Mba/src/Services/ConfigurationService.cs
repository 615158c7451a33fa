/*
 * Mirrors four folder settings onto engine string variables; no copy of them is kept here. At
 * construction, any folder named on the command line overwrites its engine variable. After that,
 * every get and set goes straight through the engine. So a value set from the wizard is the one
 * later read by other code.
 */
using System;
using Alrinor.Setup.Captivate.Mba.Tools;

namespace Alrinor.Setup.Captivate.Mba.Services
{
	/// <summary>
	/// Each folder is the engine's string variable of the same name.
	/// </summary>
	internal class ConfigurationService : IConfigurationService
	{
		/// <summary>
		/// nameof makes each engine variable name equal to its property name, so renaming a
		/// property also renames the variable that the bundle must define.
		/// </summary>
		private static readonly string[] VariableNames =
		{
			nameof(CaptivateInstallFolder),
			nameof(CaptivateCommonApplicationDataFolder),
			nameof(CaptivateLocalApplicationDataFolder),
			nameof(AlrinorDocumentsRootFolder),
		};

		private readonly IEngine engine;

		/// <summary>
		/// A NAME=value argument for one of the folders sets its variable.
		/// </summary>
		public ConfigurationService(IEngine engine, CommandLineParser commandLineParser)
		{
			this.engine = engine ?? throw new ArgumentNullException(nameof(engine));
			// A folder missing from the command line keeps whatever value the engine already
			// holds.
			foreach (string name in VariableNames)
			{
				string value = commandLineParser.GetValue(name);
				// "NAME=" yields an empty string rather than null, so it still sets the variable,
				// to empty.
				if (value != null)
				{
					engine.SetStringVariable(name, value);
				}
			}
		}

		public string CaptivateInstallFolder
		{
			// Null when the engine has no such variable, as IEngine's getter promises.
			get => engine.GetStringVariable(nameof(CaptivateInstallFolder));
			set => engine.SetStringVariable(nameof(CaptivateInstallFolder), value);
		}

		public string CaptivateCommonApplicationDataFolder
		{
			get => engine.GetStringVariable(nameof(CaptivateCommonApplicationDataFolder));
			set => engine.SetStringVariable(nameof(CaptivateCommonApplicationDataFolder), value);
		}

		public string CaptivateLocalApplicationDataFolder
		{
			get => engine.GetStringVariable(nameof(CaptivateLocalApplicationDataFolder));
			set => engine.SetStringVariable(nameof(CaptivateLocalApplicationDataFolder), value);
		}

		public string AlrinorDocumentsRootFolder
		{
			get => engine.GetStringVariable(nameof(AlrinorDocumentsRootFolder));
			set => engine.SetStringVariable(nameof(AlrinorDocumentsRootFolder), value);
		}
	}
}

/*
 * Wraps one log file path with a command that opens the file in its associated program. The
 * command is enabled only while the file exists, and the existence check is repeated when it runs.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Input;

namespace Alrinor.Setup.Captivate.Mba.ViewModel
{
	internal class LogEntryViewModel : PropertyNotifyBase
	{
		private readonly RelayCommand openLogFileCommand;

		public LogEntryViewModel(string logFilePath)
		{
			LogFilePath = logFilePath;
			openLogFileCommand = new RelayCommand(OpenLogfile, CanOpenLogfile);
		}

		public string LogFilePath { get; set; }

		public ICommand OpenLogfileCommand => openLogFileCommand;

		public bool CanOpenLogfile(object argument)
		{
			return File.Exists(LogFilePath);
		}

		private void OpenLogfile(object argument)
		{
			// The file may have been removed after the command was enabled, so existence is
			// checked again before Process.Start opens it.
			if (!File.Exists(LogFilePath)) return;

			Process.Start(LogFilePath);
		}
	}
}

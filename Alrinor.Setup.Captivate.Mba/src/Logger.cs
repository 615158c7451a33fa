/*
 * Static fan-out logger: every message goes through Log, which holds a lock and passes the level
 * and text to each registered ILogWriter in the order they were added. AddLogWriter takes the same
 * lock, so writers can be added while other threads log. If no writer has been added, messages go
 * nowhere. LogMethod builds a richer message naming the calling method, the thread and each
 * argument's type and public property values.
 */
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;

namespace Alrinor.Setup.Captivate.Mba
{
	public static class Logger
	{
		private static List<ILogWriter> logWriters = new List<ILogWriter>();
		private static object logWritersSync = new();
		public static LogLevel LogLevelDefault { get; set; } = LogLevel.Standard;

		public static void AddLogWriter(ILogWriter logWriter)
		{
			lock (logWritersSync)
			{
				logWriters.Add(logWriter);
			}
		}

		public static void Debug(string message)
		{
			Log(LogLevel.Debug, message);
		}

		public static void Error(string message)
		{
			Log(LogLevel.Error, message);
		}

		public static void Log(LogLevel logLevel, string message)
		{
			// Writers are called while the lock is held, so entries from different threads reach
			// each writer one whole message at a time.
			lock (logWritersSync)
			{
				foreach (var logWriter in logWriters)
				{
					logWriter.WriteLogEntry(logLevel, message);
				}
			}
		}

		public static void Log(string message)
		{
			Log(LogLevelDefault, message);
		}

		[DebuggerStepThrough]
		public static void LogMethod(params object[] args)
		{
			try
			{
				StackTrace trace = new StackTrace();
				string message = GetLogMethodMessage(trace, args);
				Log(LogLevelDefault, message);
			}
			catch (Exception ex)
			{
				// Building the message runs property getters on the arguments; if any of them
				// throws, the exception is logged as an Error instead of reaching the caller.
				Log(LogLevel.Error, $"Failed to log method: {ex}");
			}
		}

		/// <summary>
		/// Writes a header line per argument, e.g. "\targ[0]:Int32", then the value or each
		/// property on its own indented line; null arguments get only "\targ[n]:null".
		/// </summary>
		private static void AppendArgumentString(StringBuilder builder, int argumentIndex, object? argument)
		{
			if (argument == null)
			{
				builder.AppendLine();
				builder.Append($"\targ[{argumentIndex}]:null");
				return;
			}

			Type type = argument.GetType();

			builder.AppendLine();
			builder.Append($"\targ[{argumentIndex}]:{type.Name}");

			// Enums and primitives print their value; other types list their public instance
			// properties, one per line, leaving out indexers, which have no value without an index.
			if (type.IsEnum || type.IsPrimitive)
			{
				builder.AppendLine();
				// An enum argument prints its member name, while a primitive such as the int 5
				// prints "5".
				var message = type.IsEnum ? type.GetEnumName(argument) : argument.ToString();
				builder.Append("\t\t" + message);
				return;
			}

			var properties = type.GetProperties(BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.Public);
			foreach (var property in properties.Where(p => p.GetIndexParameters().Length == 0))
			{
				builder.AppendLine();
				builder.Append($"\t\t{property.Name}: {property.GetValue(argument)}");
			}
		}

		private static string GetLogMethodMessage(StackTrace trace, params object[] args)
		{
			// The trace was captured inside LogMethod, so frame 0 is LogMethod and frame 1 is the
			// method that called it.
			MethodBase method = trace.GetFrame(1).GetMethod();
			// " / Dispatcher" is added only when a WPF application exists and the current thread
			// is its dispatcher thread.
			string dispatcherState = Application.Current?.Dispatcher?.CheckAccess() == true ? " / Dispatcher" : string.Empty;
			var stringBuilder = new StringBuilder();
			stringBuilder.Append($"{method.DeclaringType}.{method.Name} (Thread: {System.Threading.Thread.CurrentThread.ManagedThreadId}{dispatcherState})");

			if (args == null)
				return stringBuilder.ToString();

			for (int i = 0; i < args.Length; i++)
			{
				AppendArgumentString(stringBuilder, i, args[i]);
			}
			return stringBuilder.ToString();
		}
	}
}

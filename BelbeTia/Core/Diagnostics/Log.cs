using System;
using System.Diagnostics;
using System.IO;

namespace BelbeTia.Core.Diagnostics
{
	/// <summary>
	/// The application log. Messages at or below LogLevel.Level go to the trace listeners and, when
	/// LogToFile is set, are appended to LogFile.
	/// </summary>
	public static class Log
	{
		private static readonly object _sync = new object();
		private static readonly LogLevel _logLevel = new LogLevel();
		private static string _logFile;

		/// <summary>
		/// Puts the time in front of every line.
		/// </summary>
		public static bool LogTime;

		/// <summary>
		/// Appends every line to LogFile as well.
		/// </summary>
		public static bool LogToFile;

		public static LogLevel LogLevel
		{
			get { return _logLevel; }
		}

		/// <summary>
		/// The log file; by default the program's name with ".log" in Information.DataRoot.
		/// </summary>
		public static string LogFile
		{
			get
			{
				if (_logFile == null)
					return Path.Combine(Information.DataRoot ?? AppDomain.CurrentDomain.BaseDirectory,
						Path.ChangeExtension(AppDomain.CurrentDomain.FriendlyName, ".log"));
				return _logFile;
			}
			set { _logFile = value; }
		}

		public static void Error(string message)
		{
			Write(Logger.Category.Error, message, null);
		}

		public static void Error(string message, Exception ex)
		{
			Write(Logger.Category.Error, message, ex);
		}

		public static void Warning(string message)
		{
			Write(Logger.Category.Warning, message, null);
		}

		public static void Warning(string message, Exception ex)
		{
			Write(Logger.Category.Warning, message, ex);
		}

		public static void Info(string message)
		{
			Write(Logger.Category.Info, message, null);
		}

		public static void Verbose(string message)
		{
			Write(Logger.Category.Verbose, message, null);
		}

		private static void Write(Logger.Category category, string message, Exception ex)
		{
			if (category > _logLevel.Level)
				return;

			string line = category + ": " + message;
			if (ex != null)
				line += Environment.NewLine + ex;
			if (LogTime)
				line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + line;

			lock (_sync)
			{
				Trace.WriteLine(line);
				if (!LogToFile)
					return;
				try
				{
					Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(LogFile)));
					File.AppendAllText(LogFile, line + Environment.NewLine);
				}
				catch (Exception e)
				{
					// A log that cannot be written must not stop the program.
					Trace.WriteLine("Unable to write the log file: " + e.Message);
				}
			}
		}
	}
}

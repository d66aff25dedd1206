using System;
using System.Collections.Generic;
using System.Text;

using BelbeTia.Core.Diagnostics;
using BelbeTia.Downloader;

namespace Comrade
{
	/// <summary>
	/// The program's command line: options -login:NAME, -password:WORD, -debug:LEVEL (a number or
	/// a Logger.Category name), -patchfailed (also with '/' and '=') and a comrade: link, whose login
	/// (or nick) is the login when no -login is given. Anything else is ignored.
	/// </summary>
	public class CommandLine
	{
		private string _login;
		private string _password;
		private Logger.Category _debugLevel = Logger.Category.None;
		private bool _patchFailed;
		private string _protocolString;
		private Queue.DownloadProtocol _downloadProtocol;

		public CommandLine(string commandLine)
		{
			foreach (string arg in Split(commandLine))
			{
				if (Queue.IsProtocolString(arg))
				{
					_protocolString = arg;
					continue;
				}
				if (arg.Length < 2 || (arg[0] != '-' && arg[0] != '/'))
					continue;
				int separator = arg.IndexOfAny(new char[] { ':', '=' });
				string name = (separator < 0 ? arg.Substring(1) : arg.Substring(1, separator - 1)).ToLower();
				string value = separator < 0 ? string.Empty : arg.Substring(separator + 1);
				switch (name)
				{
					case "login":
						_login = value;
						break;
					case "password":
						_password = value;
						break;
					case "debug":
						Enum.TryParse(value, true, out _debugLevel);
						break;
					case "patchfailed":
						_patchFailed = true;
						break;
				}
			}
			if (_protocolString != null)
				_downloadProtocol = Queue.Parse(_protocolString);
			if (string.IsNullOrEmpty(_login) && _downloadProtocol != null)
				_login = string.IsNullOrEmpty(_downloadProtocol.Login) ? _downloadProtocol.Nick : _downloadProtocol.Login;
		}

		/// <summary>The account to sign in with.</summary>
		public string Login
		{
			get { return _login; }
		}

		public string Password
		{
			get { return _password; }
		}

		/// <summary>The log level asked for; None when not given.</summary>
		public Logger.Category DebugLevel
		{
			get { return _debugLevel; }
		}

		/// <summary>The patch installer reports that it failed.</summary>
		public bool PatchFailed
		{
			get { return _patchFailed; }
		}

		/// <summary>The comrade: link, until it is consumed.</summary>
		public string ProtocolString
		{
			get { return _protocolString; }
		}

		/// <summary>The download the link asks for, until it is consumed; null when there is none.</summary>
		public Queue.DownloadProtocol DownloadProtocol
		{
			get { return _downloadProtocol; }
		}

		/// <summary>
		/// The link has been handled and is not to be handled again.
		/// </summary>
		public void ConsumeProtocol()
		{
			_protocolString = null;
			_downloadProtocol = null;
		}

		/// <summary>
		/// Splits at white space; double quotes hold text with spaces together and are dropped.
		/// </summary>
		private static IEnumerable<string> Split(string commandLine)
		{
			StringBuilder arg = new StringBuilder();
			bool quoted = false, any = false;
			foreach (char c in commandLine ?? string.Empty)
			{
				if (c == '"')
				{
					quoted = !quoted;
					any = true;
				}
				else if (char.IsWhiteSpace(c) && !quoted)
				{
					if (any)
						yield return arg.ToString();
					arg.Length = 0;
					any = false;
				}
				else
				{
					arg.Append(c);
					any = true;
				}
			}
			if (any)
				yield return arg.ToString();
		}
	}
}

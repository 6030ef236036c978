using wellevia.Interfaces;
using System;
using System.Linq;

namespace wellevia.Services
{
	/// <summary>
	/// Reads named arguments such as "-sfile file.ini" or "-silent" from the command line.
	/// </summary>
	internal class ArgsService : IArgsService
	{
		private readonly string[] _args;

		internal ArgsService(string[] args)
		{
			// Empty entries come from two spaces in a row in forwarded arguments.
			_args = args.Where(x => !string.IsNullOrEmpty(x)).ToArray();
		}

		public string GetArgValue(string argName)
		{
			var index = Array.IndexOf(_args, argName);
			if (index < 0)
			{
				return null;
			}
			// A flag without a value gives an empty string.
			if (index + 1 < _args.Length && !_args[index + 1].StartsWith('-'))
			{
				return _args[index + 1];
			}
			return string.Empty;
		}

		public string GetArgValues()
		{
			return string.Join(" ", _args);
		}
	}
}

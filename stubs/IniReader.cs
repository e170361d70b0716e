// Stand-in for Org.Mentalis.Files.IniReader, an outside library that no registry serves: reads a
// value from a section of an INI file, as the Windows profile API that it wraps does, taking '\'
// as a path separator. A missing file, section or key gives "".
using System;
using System.IO;

namespace Org.Mentalis.Files
{
	public class IniReader
	{
		private string path;

		public IniReader(string file)
		{
			path = file.Replace('\\', Path.DirectorySeparatorChar);
		}

		public string Section { get; set; }

		public string ReadString(string key)
		{
			if (!File.Exists(path))
				return "";
			string current = null;
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
					current = line.Substring(1, line.Length - 2).Trim();
				else if (equals >= 0 && string.Equals(current, Section, StringComparison.OrdinalIgnoreCase)
					&& string.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
					return line.Substring(equals + 1).Trim();
			}
			return "";
		}
	}
}

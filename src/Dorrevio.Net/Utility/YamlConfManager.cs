/*
 * Keeps the config as sections of string key-value pairs in a static field. Lookups before loading
 * throw NullReferenceException, and a missing section or key throws KeyNotFoundException.
 */
using System.Collections.Generic;
using System.IO;
using YamlDotNet.Serialization;

namespace Dorrevio.Net.Utility
{
	public class YamlConfManager
	{
		private static Dictionary<string, Dictionary<string, string>> _mConfig;

		public static void LoadYamlConfiguration(string path)
		{
			_mConfig = new Deserializer().Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(path));
		}

		public static string GetScalarValue(string section, string key)
		{
			return _mConfig[section][key];
		}
	}
}

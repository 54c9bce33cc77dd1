/*
 * Looks up any key in the appSetting section of the loaded YAML config, on every access.
 */
using Dorrevio.Net.Utility;

namespace Dorrevio.Net.Settings
{
	public enum WEBSITE_SETTING
	{
		CLOUD_REPORTING_USERNAME,
		CLOUD_REPORTING_PASSWORD
	}

	public class AppSetting
	{
		public static readonly AppSetting Settings = new AppSetting();

		public string this[string key] => YamlConfManager.GetScalarValue("appSetting", key);
	}
}

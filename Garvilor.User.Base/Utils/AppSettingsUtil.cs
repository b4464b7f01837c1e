using System.Collections.Generic;

namespace Garvilor.User.Base.Utils
{
    /// <summary>
    /// Keeps the rows of the AppSettings table that AppSettingsService loads.
    /// </summary>
    public static class AppSettingsUtil
    {
        private static Dictionary<string, string> _settings = new Dictionary<string, string>();

        public static void SetAppSettings(Dictionary<string, string> settings)
        {
            _settings = settings;
        }

        public static string GetAppSettingString(string key)
        {
            return _settings.TryGetValue(key, out var value) ? value : null;
        }
    }
}

/*
 * Answers SDK config lookups by re-parsing the whole text from SDKWrapper.Instance.GetGlobalConfig
 * on each call into a fresh key/value map, so changes to that text take effect on the next lookup.
 */
using System.Collections.Generic;

namespace U8SDK
{
    /// <summary>
    /// Reads the SDK's global config: one key=value a line, spaces around both trimmed.
    /// </summary>
    public static class GlobalConfig
    {
        static string Get(string key)
        {
            var config = new Dictionary<string, string>();
            foreach (string line in SDKWrapper.Instance.GetGlobalConfig().Split('\n'))
            {
                int eq = line.IndexOf('=');
                // Only the first '=' splits, so values may contain '='; lines with no '=' or a
                // leading '=' are skipped, a repeated key keeps its last value, and Trim also
                // drops a trailing '\r'.
                if (eq > 0) config[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            string value;
            // A missing key gives null, which makes the int getters throw from int.Parse.
            return config.TryGetValue(key, out value) ? value : null;
        }

        public static string GetSDKVersionCode()
        {
            return Get("U8_SDK_VERSION_CODE");
        }

        public static int GetChannelID()
        {
            return int.Parse(Get("U8_Channel"));
        }

        public static int GetAppID()
        {
            return int.Parse(Get("U8_APPID"));
        }

        public static string GetAppKey()
        {
            return Get("U8_APPKEY");
        }

        public static string GetU8ServerAuthUrl()
        {
            return Get("U8_AUTH_URL");
        }
    }
}

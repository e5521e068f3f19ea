/*
 * Reads appSettings values by key; the int and bool readers go through GetConfigString, so a
 * missing key throws ConfigurationErrorsException before any parsing is tried.
 */
using System;
using System.Configuration;

namespace AlleRel.Common
{
    /// <summary>
    /// 读取App.config中appSettings的配置项；缺少的配置项抛出ConfigurationErrorsException
    /// </summary>
    public class ConfigHelper
    {
        public static string GetConfigString(string key)
        {
            string value = ConfigurationManager.AppSettings[key];
            if (value == null)
            {
                throw new ConfigurationErrorsException("缺少配置项 : " + key);
            }
            return value;
        }

        public static int GetConfigInt(string key)
        {
            // A value that is not a whole number, such as "3.5", makes int.Parse throw
            // FormatException; no default is returned.
            return int.Parse(GetConfigString(key));
        }

        public static bool GetConfigBool(string key)
        {
            return bool.Parse(GetConfigString(key));
        }
    }
}

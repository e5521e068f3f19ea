/*
 * Input checks used elsewhere in the program: dotted IPv4 syntax, null or blank, digits only, and
 * a trailing comma. IsInt expects a non-null string, while the other three return false for null.
 */
using System;
using System.Text.RegularExpressions;

namespace AlleRel.Common
{
    public class DataValid
    {

        private const float E = (float)1e-10;

        public static bool IsIPAddr(string ip)
        {
            if (ip == null || ip.Equals(""))
            {
                return false;
            }
            Regex reg = new Regex(@"^((?:(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d)))\.){3}(?:25[0-5]|2[0-4]\d|((1\d{2})|([1-9]?\d))))$");
            if (reg.IsMatch(ip))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否为空
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool IsNull(object obj)
        {
            // Strings are trimmed first, so "   " counts as null just as "" does; any other type
            // is null only when the reference is.
            if (obj == null) return true;
            if (obj is string)
            {
                if (string.IsNullOrEmpty(((string)obj).Trim())) return true;
            }
            return false;
        }

        /// <summary>
        /// 是否是整数
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsInt(string value)
        {
            // Every character must be numeric, so a sign or a decimal point gives false, while an
            // empty string has no characters to test and returns true.
            for (int i = 0; i < value.Length; i++)
            {
                if (!Char.IsNumber(value, i))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 判断字符串是否是英文逗号结尾
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsEndWithComma(string str)
        {
            if (DataValid.IsNull(str))
            {
                return false;
            }
            str = str.Trim();
            // Requiring a trimmed length of at least 2 rejects a lone ",", so "a," is true and ","
            // is false.
            if (str.Length < 2)
            {
                return false;
            }
            else if (str.Substring(str.Length - 1, 1).Equals(","))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}

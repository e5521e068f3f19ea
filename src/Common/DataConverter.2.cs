/*
 * Converts between hex text and bytes. Both methods first strip '-' and ' ' separators, then read
 * the remaining text two characters at a time as base-16 bytes. One method decodes those bytes
 * into a string with the supplied Encoding; the other returns the raw bytes.
 */
using System;
using System.Text;

namespace AlleRel.Common
{
    public class DataConverter
    {
        /// <summary>
        /// Hex字节数组转换为字符串
        /// </summary>
        public static String HexStrToStr(string hexstr, Encoding encode)
        {
            String s = "";
            hexstr = hexstr.Trim();
            hexstr = hexstr.Replace("-", "");
            hexstr = hexstr.Replace(" ", "");
            // Integer division drops a trailing odd character; for example, "41-42-4" becomes
            // "41424" and yields two bytes.
            byte[] Hex = new byte[hexstr.Length / 2];
            for (int i = 0; i < hexstr.Length / 2; i++)
            {
                s = hexstr.Substring(i * 2, 2);
                // A pair that is not valid hex makes Convert.ToByte throw, and nothing here
                // catches it.
                Hex[i] = Convert.ToByte(s, 16);
            }
            return encode.GetString(Hex);
        }

        /// <summary>
        /// Hex字节转换为byte[]
        /// </summary>
        public static byte[] StrToHexByte(string hexString)
        {
            // Example: "AB-CD" becomes "ABCD", which yields the bytes 0xAB and 0xCD.
            hexString = hexString.Replace("-", "");
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
            {
                // Padding makes the length even, so the array below has length ceil(n/2) for n
                // characters of input.
                hexString += " ";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];

            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return returnBytes;
        }
    }
}

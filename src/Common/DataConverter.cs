/*
 * Converts between hex text and bytes. Hex pairs, optionally separated by dashes or spaces, become
 * bytes, and one method then decodes those bytes as text with a given Encoding.
 */
using System;
using System.Text;

namespace AlleRel.Common
{
    public class DataConverter
    {
        public static string HexStrToStr(string hexstr, Encoding encode)
        {
            string strPart;
            hexstr = hexstr.Trim();
            hexstr = hexstr.Replace("-", "");
            hexstr = hexstr.Replace(" ", "");
            byte[] bBuffer = new byte[hexstr.Length / 2];
            // Length/2 rounds down, so an odd trailing digit is dropped; e.g. "41 42" gives bytes
            // 0x41 and 0x42, which decode as "AB" in ASCII.
            for (int i = 0; i < hexstr.Length / 2; i++)
            {
                strPart = hexstr.Substring(i * 2, 2);   //每两个字符描述一个字节
                bBuffer[i] = Convert.ToByte(strPart, 16);
            }

            return encode.GetString(bBuffer);
        }

        public static byte[] StrToHexByte(string hexString)
        {
            // Dashes and spaces are removed first, so "0A-FF" and "0A FF" both yield {0x0A, 0xFF}.
            hexString = hexString.Replace("-", "");
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
            {
                hexString += " ";
            }

            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;

        }
    }
}

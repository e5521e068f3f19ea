/*
 * The 16-byte MD5 digest always becomes 24 Base64 characters ending in "=="; a null text makes
 * Encoding.GetBytes throw ArgumentNullException.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace AlleRel.Common
{
    /// <summary>
    /// 登录服务器请求的签名（data_digest）：文本按 UTF-8 取 MD5，再做 Base64。
    /// </summary>
    public static class Md5AndBase64
    {
        public static string encode(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return Convert.ToBase64String(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}

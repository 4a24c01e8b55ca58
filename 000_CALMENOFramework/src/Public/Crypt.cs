/*
 * Produces lowercase hex MD5 digests for signatures, stored password digests and payment-gateway
 * checks.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CALMENO.Public
{
    /// <summary>
    /// 签名与密码摘要
    /// </summary>
    public static class Crypt
    {
        /// <summary>
        /// MD5(text + key) 的小写十六进制；length 大于 0 时只取前 length 位
        /// </summary>
        public static string CreateSign(string text, int length, string key, string encoding = "utf-8")
        {
            string sign = MD5Hex(text + key, Encoding.GetEncoding(encoding));
            // A length of 0, a negative length or one of 32 or more returns the full digest;
            // length 8 keeps the first 8 hex characters.
            return length > 0 && length < sign.Length ? sign.Substring(0, length) : sign;
        }

        /// <summary>
        /// 保存到库中的密码摘要
        /// </summary>
        public static string CreateMD5Password(string password)
        {
            // A null password is hashed as an empty string, not rejected.
            return MD5Hex(password ?? "", Encoding.UTF8);
        }

        public static string MD5Hex(string text, Encoding encoding)
        {
            using (MD5 md5 = MD5.Create())
            {
                // BitConverter gives uppercase pairs joined by dashes. Removing the dashes and
                // lowercasing yields the 32-character form that callers compare against.
                return BitConverter.ToString(md5.ComputeHash(encoding.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }
    }
}

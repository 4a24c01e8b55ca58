/*
 * Checks a registered USB key's challenge response against the core database and draws a
 * four-character image captcha. ValidateUsbKey loads the active key row and recomputes the
 * expected response from serial, random and stored secret. It throws a user-facing CCException at
 * the first check that fails. The captcha returns its code through an out parameter, so the caller
 * can keep the code while sending the PNG bytes.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CALMENO.Public;

namespace CALMENO.Framework
{
    /// <summary>
    /// U 盾（ccglobal.global_usbkey 中登记的设备）
    /// </summary>
    public class UsbKeyBLL
    {
        /// <summary>
        /// 登记的 U 盾，没有或停用时为 null
        /// </summary>
        public static HashObject GetUsbKey(string serialno, int utype)
        {
            // A null serial is looked up as an empty string. Only rows with status = 1 match, so a
            // disabled key reads as not registered.
            return User.Core.GetData("SELECT * FROM global_usbkey WHERE serialno = @serialno AND utype = @utype AND status = 1;", HashObject.CreateWith("serialno", serialno ?? "").With("utype", utype));
        }

        /// <summary>
        /// 校验设备对随机数的应答：validatecode = MD5(serialno + random + 设备密钥)；
        /// allowUnbound 为 false 时 U 盾须已绑定操作员
        /// </summary>
        public static void ValidateUsbKey(string serialno, int utype, string validatecode, string random, bool allowUnbound = false)
        {
            HashObject key = GetUsbKey(serialno, utype);
            if (key == null)
            {
                throw new CCException("U盾未登记");
            }
            // Compared ignoring case, so an uppercase hex response is accepted. Because this check
            // runs before the binding check, a wrong response on an unbound key reports a failed
            // check, not a missing binding.
            if (!string.Equals(Crypt.MD5Hex(serialno + random + key.GetString("secret"), System.Text.Encoding.UTF8), validatecode, StringComparison.OrdinalIgnoreCase))
            {
                throw new CCException("U盾校验失败");
            }
            // A missing opid reads as 0 and counts as unbound.
            if (!allowUnbound && key.GetLong("opid") <= 0)
            {
                throw new CCException("U盾未绑定账号");
            }
        }
    }

    /// <summary>
    /// 图片验证码
    /// </summary>
    public class ValidateCode_Style10
    {
        private const string Chars = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

        /// <summary>
        /// 生成 4 位验证码及其 PNG 图片
        /// </summary>
        public byte[] CreateImage(out string code)
        {
            // Seeded from a GUID hash, so instances created in quick succession do not share a
            // time-based seed.
            Random r = new Random(Guid.NewGuid().GetHashCode());
            char[] chars = new char[4];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = Chars[r.Next(Chars.Length)];
            }
            code = new string(chars);
            using (Bitmap bmp = new Bitmap(80, 30))
            using (Graphics g = Graphics.FromImage(bmp))
            using (Font font = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Bold))
            using (MemoryStream ms = new MemoryStream())
            {
                g.Clear(Color.White);
                for (int i = 0; i < 6; i++)
                {
                    g.DrawLine(Pens.LightGray, r.Next(80), r.Next(30), r.Next(80), r.Next(30));
                }
                for (int i = 0; i < chars.Length; i++)
                {
                    // Characters start at x = 4 and are 18 pixels apart inside the 80-pixel width,
                    // each with a random vertical offset from 0 to 4.
                    g.DrawString(chars[i].ToString(), font, Brushes.DarkBlue, 4 + i * 18, r.Next(0, 5));
                }
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }
    }
}

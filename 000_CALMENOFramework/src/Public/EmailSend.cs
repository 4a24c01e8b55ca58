using System;
using System.Net.Mail;

namespace CALMENO.Public.Email
{
    /// <summary>
    /// 邮件发送：服务器与发件人来自配置的 system.net/mailSettings
    /// </summary>
    public class EmailSend
    {
        /// <summary>
        /// 发送邮件：{ success: "true"/"false", message }
        /// </summary>
        public HashObject Send(string[] to, string title, string body, bool isHtml)
        {
            try
            {
                using (SmtpClient client = new SmtpClient())
                using (MailMessage mail = new MailMessage { Subject = title, Body = body, IsBodyHtml = isHtml })
                {
                    foreach (string address in to)
                    {
                        mail.To.Add(address);
                    }
                    client.Send(mail);
                }
                return HashObject.CreateWith("success", "true").With("message", "");
            }
            catch (Exception e)
            {
                return HashObject.CreateWith("success", "false").With("message", e.Message);
            }
        }
    }
}

/*
 * Sends one message to a list of recipients and reports the outcome in a HashObject instead of
 * throwing. Configuration errors, bad addresses and send failures all end up in the returned
 * message.
 */
using System;
using System.Configuration;
using System.Net.Configuration;
using System.Net.Mail;

namespace CALMENO.Public.Email
{
    /// <summary>
    /// 邮件发送：投递方式、投递目录、服务器与发件人来自配置的 system.net/mailSettings/smtp（Mono 的 SmtpClient 不读投递方式与目录）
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
                SmtpSection smtp = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
                // Delivery method and pickup directory are copied from the section by hand. A
                // missing section throws and is reported through the catch.
                using (SmtpClient client = new SmtpClient { DeliveryMethod = smtp.DeliveryMethod, PickupDirectoryLocation = smtp.SpecifiedPickupDirectory.PickupDirectoryLocation })
                using (MailMessage mail = new MailMessage { Subject = title, Body = body, IsBodyHtml = isHtml })
                {
                    // A malformed address throws before Send, so no mail goes out.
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
                // Every failure returns success "false" with the exception text and is not
                // rethrown.
                return HashObject.CreateWith("success", "false").With("message", e.Message);
            }
        }
    }
}

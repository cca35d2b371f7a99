/*
 * Sends one message per recipient through a single SmtpClient, logging in with the sender's
 * address and password. Every message shares the same subject, body and format.
 */
using System.Net;
using System.Net.Mail;
using System.Text;

namespace LANTAVIASoft.SendMail
{
    /// <summary>
    /// Sends mail over SMTP.
    /// </summary>
    public static class LANTAVIASendMail
    {
        /// <summary>sends one mail to each address of the ';' list toAddress, copied to the ',' list ccList</summary>
        public static void SendEmail(string connectionString, string host, int port, string displayName, string fromAddress, string password, string toAddress, string ccList, string subject, bool isBodyHtml, string body)
        {
            using (SmtpClient client = new SmtpClient(host, port))
            {
                // Set before Credentials, because assigning UseDefaultCredentials replaces
                // Credentials.
                client.UseDefaultCredentials = false;
                client.Credentials = new NetworkCredential(fromAddress, password);
                // "A; B;" gives two messages: blank pieces are skipped and each address is
                // trimmed. A null list throws.
                foreach (string to in toAddress.Split(';'))
                {
                    if (string.IsNullOrWhiteSpace(to))
                    {
                        continue;
                    }
                    using (MailMessage message = new MailMessage())
                    {
                        message.From = new MailAddress(fromAddress, displayName);
                        message.To.Add(to.Trim());
                        // The copy list is rebuilt for each message, so every recipient's mail
                        // copies all cc addresses; a null ccList adds none.
                        foreach (string cc in (ccList ?? "").Split(','))
                        {
                            if (!string.IsNullOrWhiteSpace(cc))
                            {
                                message.CC.Add(cc.Trim());
                            }
                        }
                        message.Subject = subject;
                        message.SubjectEncoding = Encoding.UTF8;
                        message.Body = body;
                        message.BodyEncoding = Encoding.UTF8;
                        message.IsBodyHtml = isBodyHtml;
                        // An exception here ends the loop, so later recipients receive nothing.
                        client.Send(message);
                    }
                }
            }
        }
    }
}

/*
 * Sends plain email through SMTP, using the host, port, credentials, sender and SSL flag read from
 * the EmailSettings configuration section on each send. Any failure while building or sending the
 * message is written as a warning to the console and rethrown to the caller.
 */
using System.Net;
using System.Net.Mail;

namespace Apimanager_backend.Services;

public interface IEmailService
{
    public Task SendEmailAsync(string toEmail, string subject, string body);
}

public class EmailService: IEmailService
{
    private readonly IConfigurationSection settings;

    public EmailService(IConfiguration configuration)
    {
        settings = configuration.GetSection("EmailSettings");
    }

    public async Task SendEmailAsync(string toEmail, string subject, string body)
    {
        try
        {
            var email = new MailMessage();
            email.To.Add(new MailAddress(toEmail));
            email.From = new MailAddress(settings["From"]!);
            email.Subject = subject;
            email.Body = body;
        
            using (var smtpClient = new SmtpClient())
            {
                smtpClient.UseDefaultCredentials = false;  // 禁用系统默认凭据
                smtpClient.Credentials = new NetworkCredential(settings["UserName"], settings["Password"]);
                smtpClient.Host = settings["Host"]; // 邮件服务器
                // Port and EnableSsl must be present and parseable; otherwise Parse throws, and
                // the catch below logs and rethrows the error.
                smtpClient.Port = int.Parse(settings["Port"]!);
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.EnableSsl = bool.Parse(settings["EnableSsl"]!);
            
                // Send is synchronous, so the calling thread blocks until the server answers.
                smtpClient.Send(email);
            }
        }
        catch (Exception)
        {
            await Console.Out.WriteLineAsync(@$"[WARN]Email sent failed, please check the Email address.\n[INFO] subject: 【{subject}】 \n[INFO] toEmail: 【{toEmail}】");
            throw;
        }
    }
}

using System.Net;
using System.Net.Mail;

namespace Apimanager_backend.Services;

public interface IEmailService
{
    public Task SendEmailAsync(string toEmail, string subject, string body);
}

public class EmailService: IEmailService
{
    public async Task SendEmailAsync(string toEmail, string subject, string body)
    {
        try
        {
            var email = new MailMessage();
            email.To.Add(new MailAddress(toEmail));
            email.From = new MailAddress("noreply@mailer.example");
            email.Subject = subject;
            email.Body = body;
        
            using (var smtpClient = new SmtpClient())
            {
                smtpClient.UseDefaultCredentials = false;  // 禁用系统默认凭据
                smtpClient.Credentials = new NetworkCredential("noreply@mailer.example", "<SMTP_PASSWORD>");
                smtpClient.Host = "smtp-mail.outlook.com"; // 邮件服务器
                smtpClient.Port = 587; 
                smtpClient.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtpClient.EnableSsl = true;
            
                smtpClient.Send(email);
            }
        }
        catch (Exception)
        {
            await Console.Out.WriteLineAsync(@$"[WARN]Email sent failed, please check the Email address.\n[INFO] subject: 【{subject}】 \n[INFO] toEmail: 【{toEmail}】");
        }
    }
}

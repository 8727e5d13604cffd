/*
 * Holds SMTP delivery settings: server, port, SSL, credentials and addresses. Host and From must
 * be supplied when the object is created. Sender is optional.
 */
using System.Net.Mail;
using Tortevik.SqlBak3.Common.Net;

namespace Tortevik.SqlBak3.App.Common.Settings;

public class SmtpSettings : ISmtpSettings
{
    public required string Host { get; init; }

    public required MailAddress From { get; init; }

    public MailAddress? Sender { get; init; }
    
    public int Port { get; init; }

    public bool EnableSsl { get; init; }

    public bool UseDefaultCredentials { get; init; }

    public string? UserName { get; init; }

    public string? Password { get; init; }
}

using System.Net.Mail;

namespace Tortevik.SqlBak3.Common.Net;

/// <summary>
/// From is non-nullable and Sender is nullable, so implementations must always supply From, while
/// Sender may be left null.
/// </summary>
public interface ISmtpSettings
{
    /// <summary>
    /// Gets the SMTP host.
    /// </summary>
    /// <value>
    /// The SMTP host.
    /// </value>
    public string Host { get; }

    /// <summary>
    /// Gets the from address to be used as sender email address.
    /// </summary>
    /// <value>
    /// The from address.
    /// </value>
    public MailAddress From { get; }

    /// <summary>
    /// Gets the sender address.
    /// </summary>
    /// <value>
    /// The sender address.
    /// </value>
    public MailAddress? Sender { get; }

    /// <summary>
    /// Gets the port.
    /// </summary>
    /// <value>
    /// The port.
    /// </value>
    public int Port { get; }

    /// <summary>
    /// Enables the SSL.
    /// </summary>
    public bool EnableSsl { get; }

    /// <summary>
    /// Use the default credentials for authentication.
    /// </summary>
    public bool UseDefaultCredentials { get; }

    /// <summary>
    /// Gets the user name to authenticate on SMTP server.
    /// </summary>
    /// <value>
    /// The user name.
    /// </value>
    public string? UserName { get; }

    /// <summary>
    /// Gets the password to authenticate on SMTP server.
    /// </summary>
    /// <value>
    /// The password.
    /// </value>
    public string? Password { get; }
}

/// <summary>
/// 25 is the standard SMTP port. Both flags default to true, unlike default(bool), so an unset
/// field does not match them.
/// </summary>
public static class SmtpDefaults
{
    public const int Port = 25;

    public const bool UseDefaultCredentials = true;
    public const bool EnableSsl = true;
}

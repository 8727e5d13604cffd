/*
 * A MailAddress that can also serve as a generic INotificationRecipient. Its display text comes
 * from MailAddress.ToString. Equality looks only at the address part and ignores letter case and
 * display name.
 */
using System.Net.Mail;
using Tortevik.SqlBak3.App.Notification.Common;

namespace Tortevik.SqlBak3.App.Notification.Email;

public sealed class EmailNotificationRecipient : MailAddress, INotificationRecipient
{
    public EmailNotificationRecipient(string address) : base(address)
    {
    }

    public EmailNotificationRecipient(string address, string displayName) : base(address, displayName)
    {
    }

    public EmailNotificationRecipient(MailAddress mailAddress) : this(mailAddress.Address, mailAddress.DisplayName)
    {
    }

    public string GetDisplayName() => ToString();

    /// <summary>
    /// Two recipients whose addresses differ only in case, or only in display name, count as equal;
    /// a recipient of another type matches only by reference.
    /// </summary>
    public bool Equals(INotificationRecipient? other)
        => (other == this)
           || (other is EmailNotificationRecipient emailNotificationRecipient
               && string.Equals(emailNotificationRecipient.Address, Address, StringComparison.OrdinalIgnoreCase));
}

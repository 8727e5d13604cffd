/*
 * Holds the data for a test email. Its creation time is copied from a test notification model or
 * set to the current UTC time, and its subject is built from the product name.
 */
using Tortevik.SqlBak3.App.Notification.Common.Models;

namespace Tortevik.SqlBak3.App.Notification.Email.Models;

public class TestEmailModel : BaseEmailModel
{
    public TestEmailModel()
    {
        CreatedAt = DateTime.UtcNow;
    }

    public TestEmailModel(TestNotificationModel notificationModel)
    {
        CreatedAt = notificationModel.CreatedAt;
    }

    public override bool RecipientDepended => false;
    public override string Subject { get => string.Format(EmailStrings.Subject_TestEmail1, ProductName); }

    public DateTime CreatedAt { get; }
}

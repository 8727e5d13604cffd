/*
 * Minimal payload whose only data is its UTC creation time, stamped once in the constructor and
 * read-only afterwards.
 */
namespace Tortevik.SqlBak3.App.Notification.Common.Models
{
    public class TestNotificationModel : BaseNotificationModel
    {
        public TestNotificationModel()
        {
            CreatedAt = DateTime.UtcNow;
        }

        public DateTime CreatedAt { get; }
    }
}

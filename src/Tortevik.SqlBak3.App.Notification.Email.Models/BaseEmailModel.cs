/*
 * Holds what every notification email shares: product and agent identity, which must be set in an
 * object initializer, plus a recipient and a time zone that can change after construction. The
 * time zone starts as the machine's local zone. ToTimeZone turns any DateTime into that zone's
 * wall-clock time. Attachments and the unsubscribe URL are hooks that default to an empty sequence
 * and null.
 */
using Tortevik.SqlBak3.App.Common;
using Tortevik.Utils;

using System.Net.Mail;


namespace Tortevik.SqlBak3.App.Notification.Email.Models
{
    public abstract class BaseEmailModel
    {
        protected BaseEmailModel()
        {
            TimeZone = TimeZoneInfo.Local;
        }

        public abstract bool RecipientDepended { get; }
        public required string ProductName { get; init; }
        public required string AgentId { get; init; }
        public required string AgentName { get; init; }
        public ISqlBakAppUrlBuilder UrlBuilder { get; init; }

        public MailAddress Recipient { get; set; }
        public TimeZoneInfo TimeZone { get; set; }
        public string TimeZoneName => TimeZone.DisplayName;
        public abstract string Subject { get; }

        public DateTime ToTimeZone(DateTime value)
        {
            // The value is first normalised to UTC through ToUTC, because ConvertTimeFromUtc
            // expects a UTC input.
            return TimeZoneInfo.ConvertTimeFromUtc(value.ToUTC(), TimeZone);
        }

        public IAsyncEnumerable<Attachment> GetAttachmentsAsync()
        {
            // The hook is called with its default cancellation token.
            return DoGetAttachmentsAsync();
        }

        protected virtual IAsyncEnumerable<Attachment> DoGetAttachmentsAsync(CancellationToken cancellationToken = default)
        {
            return AsyncEnumerable.Empty<Attachment>();
        }

        public virtual string GetUnsubscribeUrl(MailAddress mailAddress)
        {
            return null!;
        }
    }
}

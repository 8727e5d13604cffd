/*
 * Per-recipient outcome of a send: a success flag plus an optional error message. The generic form
 * exposes a typed Recipient and answers GetRecipient from it.
 */
namespace Tortevik.SqlBak3.App.Notification.Common
{
    public interface INotificationResult<T> : INotificationResult where T : INotificationRecipient
    {
        T Recipient { get; }

        INotificationRecipient INotificationResult.GetRecipient() => Recipient;
    }

    public interface INotificationResult
    {
        INotificationRecipient GetRecipient();
        bool IsSuccess { get; }
        string? ErrorMessage { get; }
    }
}

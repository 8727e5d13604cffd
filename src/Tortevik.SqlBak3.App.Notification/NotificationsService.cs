/*
 * Picks the email or Slack sender from the channel's runtime type and passes the model and context
 * to it unchanged. It returns that sender's asynchronous stream of results, and the logger goes to
 * the base class. Any other channel type raises NotImplementedException.
 */
using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Email;
using Tortevik.SqlBak3.App.Notification.Slack;
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.Notification
{
    internal class NotificationsService : AbstractNotificationService
    {
        private readonly IEmailNotificationService _emailNotificationsService;
        private readonly ISlackNotificationService _slackNotificationsService;

        public NotificationsService(ILogger<NotificationsService> logger, IEmailNotificationService emailNotificationsService, ISlackNotificationService slackNotificationsService) : base(logger)
        {
            _emailNotificationsService = emailNotificationsService;
            _slackNotificationsService = slackNotificationsService;
        }

        /// <summary>
        /// The method is an expression body, not an iterator, so an unknown or null channel throws
        /// as soon as it is called, before any enumeration. A null channel matches neither type
        /// pattern, and its type name prints as empty. A channel implementing both interfaces takes
        /// the email branch.
        /// </summary>
        protected override IAsyncEnumerable<INotificationResult> DoSendNotificationAsync(INotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
            => notificationChannel switch
            {
                IEmailNotificationChannel emailNotificationChannel => _emailNotificationsService.SendNotificationAsync(emailNotificationChannel, model, context),
                ISlackNotificationChannel slackNotificationChannel => _slackNotificationsService.SendNotificationAsync(slackNotificationChannel, model, context),
                _ => throw new System.NotImplementedException($"Unknown notification channel type \"{notificationChannel?.GetType()}\".")
            };
    }
}

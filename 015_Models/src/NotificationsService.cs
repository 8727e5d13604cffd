using Microsoft.Extensions.Logging;
using Tortevik.SqlBak3.App.Notification.Common;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.App.Notification.Email;
using System.Collections.Generic;

namespace Tortevik.SqlBak3.App.Notification
{
    internal class NotificationsService : AbstractNotificationService
    {
        private readonly IEmailNotificationService _emailNotificationsService;

        public NotificationsService(ILogger<NotificationsService> logger, IEmailNotificationService emailNotificationsService) : base(logger)
        {
            _emailNotificationsService = emailNotificationsService;
        }

        protected override IAsyncEnumerable<INotificationResult> DoSendNotificationAsync(INotificationChannel notificationChannel, BaseNotificationModel model, NotificationContext context)
            => notificationChannel switch
            {
                IEmailNotificationChannel emailNotificationChannel => _emailNotificationsService.SendNotificationAsync(emailNotificationChannel, model, context),
                _ => throw new System.NotImplementedException($"Unknown notification channel type \"{notificationChannel?.GetType()}\".")
            };
    }
}

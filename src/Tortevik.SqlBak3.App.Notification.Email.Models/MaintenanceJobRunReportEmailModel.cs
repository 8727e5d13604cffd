/*
 * Extends the job-run report email with the sources a maintenance job processed and the outcome of
 * each maintenance handler per source. The number of sources plus handlers becomes DetailsCount,
 * which the base compares with its limit to decide whether the text attachment is built. In that
 * attachment, the override appends one line per source, followed by numbered handler status lines.
 * Sources and handlers are wrapped into arrays on first access and reused afterwards.
 */
using System.Net.Mail;
using Tortevik.SqlBak3.App.Notification.Common.Models;
using Tortevik.SqlBak3.Common.Maintenance;
using Tortevik.SqlBak3.Common.Source;
using Tortevik.SqlBak3.Common.Source.Ext;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.App.Notification.Email.Models;

public class MaintenanceJobRunReportEmailModel : JobRunReportEmailModel<MaintenanceJobRunReportNotificationModel>
{
    private IEnumerable<SourceItem>? _sources;

    public MaintenanceJobRunReportEmailModel(MaintenanceJobRunReportNotificationModel notificationModel) : base(notificationModel)
    {
    }

    public IEnumerable<SourceItem> Sources => _sources ??= _notificationModel.Sources.Select(p => new SourceItem(p)).ToArray();

    /// <summary>
    /// Starts from the number of sources and adds each source's handler count. For example, two
    /// sources with 3 and 4 handlers give 2 + 3 + 4 = 9.
    /// </summary>
    public override int DetailsCount => Sources.Aggregate(Sources.Count(), (a, s) => a + s.MaintenanceHandlers.Count());

    protected override async Task WriteTxtInfoAsync(StreamWriter streamWriter, CancellationToken cancellationToken)
    {
        // Calling the base first places the source list after the finished-at line.
        await base.WriteTxtInfoAsync(streamWriter, cancellationToken).ConfigureAwait(false);

        foreach (var source in Sources)
        {
            await streamWriter.WriteLineAsync(source.SourceKindName + ": " + source.DisplaySourceName, cancellationToken).ConfigureAwait(false);

            // A source without handlers gets only its name line.
            if (source.MaintenanceHandlers.Any())
            {
                // Numbering restarts at 1 for each source.
                int handlerIndex = 1;
                foreach (var handlerItem in source.MaintenanceHandlers)
                {
                    // SourceScript handlers are described by the source type name, and all other
                    // handlers by their own type name. IsSuccess picks between the success and
                    // failure text.
                    var status =
                        handlerItem.IsSuccess
                            ? handlerItem.MaintenanceHandlerType == MaintenanceHandlerTypeEnum.SourceScript
                                ? string.Format(JobRunReportStrings.TXT_SourceScriptHandlerSuccess1, source.SourceTypeName)
                                : string.Format(JobRunReportStrings.TXT_MaintenanceHandlerSuccess1, handlerItem.MaintenanceHandlerTypeName)
                            : handlerItem.MaintenanceHandlerType == MaintenanceHandlerTypeEnum.SourceScript
                                ? string.Format(JobRunReportStrings.TXT_SourceScriptHandlerFailed1, source.SourceTypeName)
                                : string.Format(JobRunReportStrings.TXT_MaintenanceHandlerFailed1, handlerItem.MaintenanceHandlerTypeName);

                    // Indents each entry by two spaces and numbers it, as in "  1. status".
                    await streamWriter.WriteLineAsync($"  {handlerIndex:d}. {status}", cancellationToken).ConfigureAwait(false);
                    handlerIndex++;
                }
            }
        }
    }

    public class SourceItem
    {
        private readonly MaintenanceJobRunReportNotificationModel.SourceItem _item;

        private IEnumerable<MaintenanceHandlerItem>? _maintenanceHandlers;

        public SourceItem(MaintenanceJobRunReportNotificationModel.SourceItem item)
        {
            _item = item;
        }

        public SourceTypeEnum SourceType => _item.SourceType;

        public SourceObjectKindEnum ObjectKind => _item.SourceType.GetObjectKind();

        public string SourceName => _item.SourceName;

        public string SourceKindName => _item.SourceType.GetSourceKind().GetDisplayName()!;

        public string SourceTypeName => _item.SourceType.GetDisplayName()!;

        /// <summary>
        /// Produces the type display name followed by the source name in double quotes.
        /// </summary>
        public string DisplaySourceName => _item.SourceType.GetDisplayName()! + " \"" + _item.SourceName + "\"";

        /// <summary>
        /// Wrapped once and cached, so DetailsCount and the text writer enumerate the same array.
        /// </summary>
        public IEnumerable<MaintenanceHandlerItem> MaintenanceHandlers => _maintenanceHandlers ??= _item.MaintenanceHandlers.Select(p => new MaintenanceHandlerItem(p)).ToArray();
    }

    public class MaintenanceHandlerItem
    {
        private readonly MaintenanceJobRunReportNotificationModel.MaintenanceHandlerItem _item;

        public MaintenanceHandlerItem(MaintenanceJobRunReportNotificationModel.MaintenanceHandlerItem item)
        {
            _item = item;
        }

        public MaintenanceHandlerTypeEnum MaintenanceHandlerType => _item.MaintenanceHandlerType;

        public string MaintenanceHandlerTypeName => _item.MaintenanceHandlerType.GetDisplayName()!;

        public bool IsSuccess => _item.IsSuccess;
    }
}

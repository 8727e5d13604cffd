using System;
using System.Linq;

using Microsoft.Extensions.Logging;

using Tortevik.Utils;

using Ms = Microsoft.Extensions.Logging;
using Rx = Rebex;

namespace Tortevik.SqlBak3.App.Storage.FTP;

/// <summary>
///     Обёртка вокруг интерфейса <see cref="Ms::ILogger" />, исключающая зацикливание в обработчиках событий
///     клиентов FTP/SFTP Rebex.
///     <br />
///     https://support.rebex.net/net-ftp-ssl-sftp/forums/topic/connected-event-triggers-waitforalldataprocessed-leading-to-an-exception
/// </summary>
internal class FtpClientLogWriter : Rx::LogWriterBase
{
    private readonly Ms::ILogger _logger;
    private readonly int _maxLogMessageLines;

    /// <summary>
    ///     Создаёт экземпляр класса <see cref="FtpClientLogWriter" />.
    /// </summary>
    public FtpClientLogWriter(Ms::ILogger logger, int maxLogMessageLines)
    {
        _logger = logger;

        // The limit is at least 1, so a truncated message keeps at least one real line before the
        // marker.
        _maxLogMessageLines = Math.Max(1, maxLogMessageLines);

        if (_logger is null)
        {
            Level = Rx::LogLevel.Off;
        }
        else
        {
            // Warning, Error and Critical all map to Rebex Error, so any of them being enabled
            // lets Rebex errors through.
            Level =
                _logger.IsEnabled(Ms::LogLevel.Trace) ? Rx::LogLevel.Verbose :
                _logger.IsEnabled(Ms::LogLevel.Debug) ? Rx::LogLevel.Debug :
                _logger.IsEnabled(Ms::LogLevel.Information) ? Rx::LogLevel.Info :
                _logger.IsEnabled(Ms::LogLevel.Warning) || _logger.IsEnabled(Ms::LogLevel.Error) || _logger.IsEnabled(Ms::LogLevel.Critical)
                    ? Rx::LogLevel.Error
                    : Rx::LogLevel.Off;
        }
    }

    private static Ms::LogLevel ToLogLevel(Rx::LogLevel rebexLogLevel)
    {
        // Any Rebex level other than these four is logged as Error.
        Ms::LogLevel logLevel =
            rebexLogLevel == Rx::LogLevel.Off ? Ms::LogLevel.None :
            rebexLogLevel == Rx::LogLevel.Verbose ? Ms::LogLevel.Trace :
            rebexLogLevel == Rx::LogLevel.Debug ? Ms::LogLevel.Debug :
            rebexLogLevel == Rx::LogLevel.Info ? Ms::LogLevel.Information :
            Ms::LogLevel.Error;

        return logLevel;
    }

    /// <summary>
    ///     Пишет сообщение в журнал, используя интерфейс <see cref="Ms::ILogger" />.
    /// </summary>
    /// <param name="level">Уровень сообщения в журнале.</param>
    /// <param name="objectType">Тип объекта в контексте которого происходит запись в журнал.</param>
    /// <param name="objectId">Уникальный идентификатор объекта в рамках класса в контексте которого происходит запись в журнал</param>
    /// <param name="area">Теги, применимые к сообщению в журнале.</param>
    /// <param name="message">Сообщение для записи в журнал.</param>
    public override void Write(
        Rx::LogLevel level,
        Type objectType,
        int objectId,
        string area,
        string message)
    {
        if (_logger is not null && Level != Rx::LogLevel.Off && level <= Level)
        {
            string[] messageLines = message.SplitToLines().ToArray();
            // The +1 keeps a message that is only one line over the limit whole, because
            // truncating it would swap one line for the marker line. With a limit of 3, a 4-line
            // message is written as is, and a 5-line one becomes 3 lines plus the marker.
            if (messageLines.Length > _maxLogMessageLines + 1)
            {
                message = string.Join(
                    Environment.NewLine,
                    messageLines
                        .Take(_maxLogMessageLines)
                        .Concat(FtpStrings.MessageTruncated.Enumerate()));
            }

            // The message is passed as an argument, not as the template, so braces in the text are
            // not read as placeholders.
            _logger.Log(ToLogLevel(level), "{area}: {message}", area, message);
        }
    }
}

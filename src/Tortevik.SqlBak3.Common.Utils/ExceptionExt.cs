/*
 * Flattens an exception chain into one delimited string of messages, following InnerException
 * links and recursing into each AggregateException's inner exceptions.
 */
using System.Text;

namespace Tortevik.SqlBak3.Common.Utils;

public static class ExceptionExt
{
    public static string GetFullMessage(this Exception exception, string delimiter = " > ", ushort deep = 32)
    {
        StringBuilder? result = null;
        ushort depth = 1;
        Exception? inner = exception;
        string? prevMessage = null;
        // Depth starts at 1 and must stay below deep, so the default 32 reads at most 31 links,
        // and deep of 0 or 1 returns an empty string.
        while (inner != null && depth < deep)
        {
            string message = inner.Message;
            AggregateException? ex = inner as AggregateException;
            // A message equal to the one just before it is skipped, but aggregates always print so
            // their inner exceptions are still listed.
            if (ex != null || !Equals(message, prevMessage))
            {
                if (result == null) result = new StringBuilder(message);
                else result.Append(delimiter).Append(message);
                if (ex != null)
                    foreach (Exception i in ex.InnerExceptions)
                        result.Append(delimiter).Append(i.GetFullMessage(delimiter, deep));
            }

            depth++;
            inner = inner.InnerException;
            prevMessage = message;
        }

        return result?.ToString() ?? string.Empty;
    }
}

/*
 * Wraps B2 error data in an exception. Its message formats the numeric HTTP status, the error code
 * and the error message, and the status and lower-case code stay readable.
 */
using System.Net;
using Tortevik.SqlBak3.App.Storage.BackblazeB2.Data;

namespace Tortevik.SqlBak3.App.Storage.BackblazeB2;

/// <summary>
/// An error answer of the B2 API.
/// </summary>
internal class BackblazeB2Exception(B2ErrorData errorData)
    : Exception(string.Format(BackblazeB2Strings.ERROR_ApiArror3, (int)errorData.StatusCode, errorData.ErrorCode, errorData.ErrorMessage))
{
    public HttpStatusCode StatusCode => errorData.StatusCode;

    public string? ErrorCodeLowCase => errorData.ErrorCodeLowCase;
}

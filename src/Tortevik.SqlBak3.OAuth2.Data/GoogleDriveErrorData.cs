/*
 * Formats an OAuth2 error body through the shared ErrorData rules, labelled as Google Drive
 * storage.
 */
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class GoogleDriveErrorData : ErrorData
{
	public override string GetErrorMessage() => GetErrorMessage(StorageTypeEnum.GoogleDrive);
}

/*
 * Formats an OAuth2 error body through the shared ErrorData rules, labelled as Yandex.Disk
 * storage.
 */
using Tortevik.SqlBak3.Common.Storage;

namespace Tortevik.SqlBak3.OAuth2.Data;

internal class YandexDiskErrorData : ErrorData
{
	public override string GetErrorMessage() => GetErrorMessage(StorageTypeEnum.YandexDisk);
}

using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Backup
{
	/// <summary>
	/// Backup procedure order.
	/// </summary>
	[EnumName("BPO")]
	public enum BackupProcedureOrderEnum : short
	{
		[EnumMember(Value = @"unknown")]
		Unknown = 0,

		[EnumMember(Value = @"backup_all_compress_send")]
		BackupAllCompressSend = 1,
		
		/// <summary>
		/// The job default in BackupDefaults. Unknown is 0, so an unset value reads as Unknown.
		/// </summary>
		[EnumMember(Value = @"backup_one_compress_send")]
		BackupOneCompressSend = 2,
	}

	/// <summary>
	/// Backup algorithm enum its.
	/// </summary>
	public static class BackupProcedureOrderEnumDefs
	{
		public const string EnumName = @"BPO";

		// NOTE THAT the values, once assigned in business logic, cannot be changed or added, only new values can be added to with the backward compatibility.

		public const string Unknown_EnumMember = @"unknown";
		public const string BackupAllCompressSend_EnumMember = @"backup_all_compress_send";
		public const string BackupOneCompressSend_EnumMember = @"backup_one_compress_send";
	}
}

using System.Runtime.Serialization;
using System.ComponentModel.DataAnnotations;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Backup
{
	[EnumName("BK")]
	public enum BackupKindEnum : short
	{
		/// <summary>
		/// Display order is the member's own numeric value, so renumbering a member also moves it
		/// in ordered lists.
		/// </summary>
		[EnumMember(Value = @"unknown")]
		[Display(Order = (int)Unknown, ResourceType = typeof(EnumStrings),
			Name = @"BackupKind_Unknown_Name",  // NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupKind_Unknown_ShortName")]
		Unknown = 0,

		[EnumMember(Value = @"full")]
		[Display(Order = (int)Full, ResourceType = typeof(EnumStrings),
			Name = @"BackupKind_Full_Name",  // NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupKind_Full_ShortName")]
		Full = 1,

		[EnumMember(Value = @"differential")]
		[Display(Order = (int)Differential, ResourceType = typeof(EnumStrings),
			Name = @"BackupKind_Differential_Name",  // NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupKind_Differential_ShortName")]
		Differential = 2,

		[EnumMember(Value = @"incremental")]
		[Display(Order = (int)Incremental, ResourceType = typeof(EnumStrings),
			Name = @"BackupKind_Incremental_Name",  // NOTE THAT the resource name is bound to the terms used in the translation dictionary
			ShortName = @"BackupKind_Incremental_ShortName")]
		Incremental = 3,
	}

	/// <summary>
	/// Keep these equal to the EnumMember strings. JobEnvironment does not use them: it emits the
	/// upper-cased member name, e.g. FULL.
	/// </summary>
	public static class BackupKindEnumDefs
	{
		public const string EnumName = @"BK";

		public const string Unknown_EnumMember = @"unknown";
		public const string Full_EnumMember = @"full";
		public const string Differential_EnumMember = @"differential";
		public const string Incremental_EnumMember = @"incremental";
	}
}

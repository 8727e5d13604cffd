/*
 * Chooses what extraction does when a target file already exists: throw, skip, or override. The
 * Defs constants drop the Action suffix of the member names but keep the same serialized strings.
 */
using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common.Archive
{
	[EnumName("EEFA")]
	public enum ExtractExistingFileActionEnum : short
	{
		[EnumMember(Value = @"throw")]
		ThrowAction = 0,

		[EnumMember(Value = @"skip")]
		SkipAction = 1,

		[EnumMember(Value = @"override")]
		OverrideAction = 2,
	}

	public static class ExtractExistingFileActionEnumDefs
	{
		public const string EnumName = @"EEFA";

		public const string Throw_EnumMember = @"throw";
		public const string Skip_EnumMember = @"skip";
		public const string Override_EnumMember = @"override";
	}
}

using System.Runtime.Serialization;
using Tortevik.SqlBak3.Common.Resource;
using Tortevik.Utils;

namespace Tortevik.SqlBak3.Common
{
	/// <summary>
	/// Pattern type enum.
	/// </summary>
	[EnumName("PT")]
	public enum PatternTypeEnum : short
	{
		/// <summary>
		/// Wildcard is 0 and is the pattern type default in BackupDefaults.
		/// </summary>
		[EnumMember(Value = @"wildcard")]
		Wildcard = 0,

		[EnumMember(Value = @"regex")]
		Regex = 1,
	}

	/// <summary>
	/// Pattern type enum des.
	/// </summary>
	public static class PatternTypeEnumDefs
	{
		public const string EnumName = @"PT";

		public const string Wildcard_EnumMember = @"wildcard";
		public const string Regex_EnumMember = @"regex";
	}
}

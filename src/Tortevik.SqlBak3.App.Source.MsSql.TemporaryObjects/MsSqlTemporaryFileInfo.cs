/*
 * Packs a backup file path and the connection string of the server that owns it into one text
 * token, and parses such tokens back. Each part is optionally encrypted by the protector, then
 * UTF-8 and Base64 encoded, so the colon separators never occur inside a part. Parsing reverses
 * these steps, and it keeps a part's decoded text as is when decryption fails.
 */
using System.Text;
using System.Text.RegularExpressions;
using Tortevik.Utils.Security;

namespace Tortevik.SqlBak3.App.Source.MsSql.TemporaryObjects
{
	internal class MsSqlTemporaryFileInfo
	{
		private const string PathPrefix = "MSSQLBACKUP";
		private const string Base64TestPattern = @"([A-Za-z0-9+\/]{4})*([A-Za-z0-9+\/]{4}|[A-Za-z0-9+\/]{3}=|[A-Za-z0-9+\/]{2}==)";
		
		/// <summary>
		/// Matches only a whole token: the prefix, then the connection-string part in group cs,
		/// then the path part in group p, each a non-empty Base64 string with correct padding.
		/// </summary>
		private static Regex PathRegex = new Regex(@"^MSSQLBACKUP:(?'cs'([A-Za-z0-9+\/]{4})*([A-Za-z0-9+\/]{4}|[A-Za-z0-9+\/]{3}=|[A-Za-z0-9+\/]{2}==)):(?'p'([A-Za-z0-9+\/]{4})*([A-Za-z0-9+\/]{4}|[A-Za-z0-9+\/]{3}=|[A-Za-z0-9+\/]{2}==))$", RegexOptions.Singleline);
		
		
		public MsSqlTemporaryFileInfo(string path, string connectionString)
		{
			Path = path;
			ConnectionString = connectionString;
		}
		
		
		public string Path {get; init;}
		public string ConnectionString {get; init;}
		
		
		
		
		public string ToTemporaryObjectPath(IStringProtector? stringProtector = null)
		{
			// Without a protector, a path of a.bak becomes YS5iYWs=, which gives
			// MSSQLBACKUP:<connection string part>:YS5iYWs=.
			var p_base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringProtector?.Encrypt(Path) ?? Path));
			var cs_base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(stringProtector?.Encrypt(ConnectionString) ?? ConnectionString));
			
			var ret = $"{PathPrefix}:{cs_base64}:{p_base64}";
			
			return ret;
		}
		
		public static bool IsMsSqlTemporaryFile(string path) => PathRegex.IsMatch(path);
		
		
		public static MsSqlTemporaryFileInfo? FromTemporaryObjectPath(string s, IStringProtector? stringProtector = null)
		{
			var match = PathRegex.Match(s);
			
			MsSqlTemporaryFileInfo? ret;
			
			if(match.Success)
			{
				var p_base64 = Encoding.UTF8.GetString(Convert.FromBase64String(match.Groups["p"].Value));
				var cs_base64 = Encoding.UTF8.GetString(Convert.FromBase64String(match.Groups["cs"].Value));
				
				if(stringProtector != null)
				{
					p_base64 = stringProtector.TryDecrypt(p_base64, out var value0) && (value0 != null) ? value0 : p_base64;
					cs_base64 = stringProtector.TryDecrypt(cs_base64, out var value1) && (value1 != null) ? value1 : cs_base64;
				}
				
				ret = new MsSqlTemporaryFileInfo(p_base64, cs_base64);
			}
			else
			{
				ret = null;
			}
			
			return ret;
		}
	}
}

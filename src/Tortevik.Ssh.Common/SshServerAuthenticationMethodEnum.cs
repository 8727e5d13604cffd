/*
 * The two ways an SSH server login can authenticate, with their serialized names and stored
 * numbers.
 */
using System.Runtime.Serialization;

namespace Tortevik.Ssh.Common;

[Tortevik.Utils.EnumName("SSHAM")]
public enum SshServerAuthenticationMethodEnum : short
{
	[EnumMember(Value = "password")]
	Password = 1,

	[EnumMember(Value = "public_key")]
	PublicKey = 4,
}

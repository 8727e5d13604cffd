namespace Tortevik.Common;

public static class TortevikDefs
{
	/// <summary>
	/// The Rebex licence key: none, since the Rebex stand-in (stubs/Rebex) needs no key.
	/// </summary>
	public const string RebexLicenseKey = "";
}

namespace Tortevik.Common;

/// <summary>
/// The product version.
/// </summary>
public class AppVersion(Version version)
{
	public Version Version { get; } = version;

	/// <summary>
	/// Shows major.minor.build; Version.ToString(3) throws if the build part is not set.
	/// </summary>
	public string ToDisplayString() => Version.ToString(3);
}

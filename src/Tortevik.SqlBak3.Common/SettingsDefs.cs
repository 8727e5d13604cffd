/*
 * Limits IDs to at most 26 letters, digits or hyphens, and allows an empty ID.
 */
namespace Tortevik.SqlBak3.Common;

public static class SettingsDefs
{
    public const int IdValueMaxLength = 26;
    public static string IdValueRegexPattern => $@"^[a-zA-Z0-9\-]{{0,{IdValueMaxLength}}}$";
}

using AppCommon = Tortevik.SqlBak3.App.Common;

namespace Tortevik.SqlBak3.App.SqlBakCli.Common;

/// <summary>
/// SQLBak command line application actions.
/// </summary>
internal interface ISqlBakCliApp : AppCommon.ISqlBakApp, AppCommon.ISqlBakAppInfo
{
	/// <summary>
	/// Path of the settings file used by the command line application.
	/// </summary>
	public string AppSettingsFilePath
	{
		get;
	}
}

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Common {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class CliStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal CliStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.App.SqlBakCli.Cli.Common.CliStrings", typeof(CliStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Common_App_DisplayName {
            get {
                return ResourceManager.GetString("Common_App_DisplayName", resourceCulture);
            }
        }
        
        internal static string Common_AppSettingsFilePath_Msg1 {
            get {
                return ResourceManager.GetString("Common_AppSettingsFilePath_Msg1", resourceCulture);
            }
        }
        
        internal static string Common_AppUsage_Msg2 {
            get {
                return ResourceManager.GetString("Common_AppUsage_Msg2", resourceCulture);
            }
        }
        
        internal static string Common_Arg_ShowHelp_DisplayName {
            get {
                return ResourceManager.GetString("Common_Arg_ShowHelp_DisplayName", resourceCulture);
            }
        }
        
        internal static string Common_ArgumentInvalidValue_Err2 {
            get {
                return ResourceManager.GetString("Common_ArgumentInvalidValue_Err2", resourceCulture);
            }
        }
        
        internal static string Common_Usage_Msg2 {
            get {
                return ResourceManager.GetString("Common_Usage_Msg2", resourceCulture);
            }
        }
        
        internal static string Common_UsageWithOptions_Msg2 {
            get {
                return ResourceManager.GetString("Common_UsageWithOptions_Msg2", resourceCulture);
            }
        }
        
        internal static string Config_AppConfigSaved_Msg2 {
            get {
                return ResourceManager.GetString("Config_AppConfigSaved_Msg2", resourceCulture);
            }
        }
        
        internal static string Config_Arg_User_DisplayName {
            get {
                return ResourceManager.GetString("Config_Arg_User_DisplayName", resourceCulture);
            }
        }
        
        internal static string Config_Cmd_Description_Linux {
            get {
                return ResourceManager.GetString("Config_Cmd_Description_Linux", resourceCulture);
            }
        }
        
        internal static string Config_Cmd_Description_Windows {
            get {
                return ResourceManager.GetString("Config_Cmd_Description_Windows", resourceCulture);
            }
        }
        
        internal static string Config_Cmd_DisplayName_Linux {
            get {
                return ResourceManager.GetString("Config_Cmd_DisplayName_Linux", resourceCulture);
            }
        }
        
        internal static string Config_Cmd_DisplayName_Windows {
            get {
                return ResourceManager.GetString("Config_Cmd_DisplayName_Windows", resourceCulture);
            }
        }
        
        internal static string Config_MayNeedReloginUser_Msg1 {
            get {
                return ResourceManager.GetString("Config_MayNeedReloginUser_Msg1", resourceCulture);
            }
        }
        
        internal static string Encrypt_Cmd_Description2 {
            get {
                return ResourceManager.GetString("Encrypt_Cmd_Description2", resourceCulture);
            }
        }
        
        internal static string Encrypt_Cmd_DisplayName {
            get {
                return ResourceManager.GetString("Encrypt_Cmd_DisplayName", resourceCulture);
            }
        }
        
        internal static string Encrypt_EnterStringForEncryption_Msg {
            get {
                return ResourceManager.GetString("Encrypt_EnterStringForEncryption_Msg", resourceCulture);
            }
        }
        
        internal static string Encypt_Arg_File_DisplayName {
            get {
                return ResourceManager.GetString("Encypt_Arg_File_DisplayName", resourceCulture);
            }
        }
        
        internal static string Encypt_Arg_Text_DisplayName {
            get {
                return ResourceManager.GetString("Encypt_Arg_Text_DisplayName", resourceCulture);
            }
        }
        
        internal static string Help_Arg_ShowVersion_DisplayName {
            get {
                return ResourceManager.GetString("Help_Arg_ShowVersion_DisplayName", resourceCulture);
            }
        }
        
        internal static string Help_CommandsHeader {
            get {
                return ResourceManager.GetString("Help_CommandsHeader", resourceCulture);
            }
        }
        
        internal static string Help_EmptyUsage_Msg1 {
            get {
                return ResourceManager.GetString("Help_EmptyUsage_Msg1", resourceCulture);
            }
        }
        
        internal static string Help_OptionsHeader {
            get {
                return ResourceManager.GetString("Help_OptionsHeader", resourceCulture);
            }
        }
        
        internal static string NotificationFailed_Msg2 {
            get {
                return ResourceManager.GetString("NotificationFailed_Msg2", resourceCulture);
            }
        }
        
        internal static string NotificationSuccess_Msg2 {
            get {
                return ResourceManager.GetString("NotificationSuccess_Msg2", resourceCulture);
            }
        }
        
        internal static string RunBackupJob_Arg_BackupKind_DisplayName2 {
            get {
                return ResourceManager.GetString("RunBackupJob_Arg_BackupKind_DisplayName2", resourceCulture);
            }
        }
        
        internal static string RunBackupJob_Arg_CopyOnly_DisplayName {
            get {
                return ResourceManager.GetString("RunBackupJob_Arg_CopyOnly_DisplayName", resourceCulture);
            }
        }
        
        internal static string RunBackupJob_Cmd_Description2 {
            get {
                return ResourceManager.GetString("RunBackupJob_Cmd_Description2", resourceCulture);
            }
        }
        
        internal static string RunBackupJob_Cmd_DisplayName {
            get {
                return ResourceManager.GetString("RunBackupJob_Cmd_DisplayName", resourceCulture);
            }
        }
        
        internal static string RunMaintenanceJob_Cmd_Description2 {
            get {
                return ResourceManager.GetString("RunMaintenanceJob_Cmd_Description2", resourceCulture);
            }
        }
        
        internal static string RunMaintenanceJob_Cmd_DisplayName {
            get {
                return ResourceManager.GetString("RunMaintenanceJob_Cmd_DisplayName", resourceCulture);
            }
        }
        
        internal static string RunRestoreJob_Arg_JobSettingsFileName_DisplayName {
            get {
                return ResourceManager.GetString("RunRestoreJob_Arg_JobSettingsFileName_DisplayName", resourceCulture);
            }
        }
        
        internal static string RunRestoreJob_Arg_LogLevel_DisplayName2 {
            get {
                return ResourceManager.GetString("RunRestoreJob_Arg_LogLevel_DisplayName2", resourceCulture);
            }
        }
        
        internal static string RunRestoreJob_Arg_VerifyOnly_DisplayName {
            get {
                return ResourceManager.GetString("RunRestoreJob_Arg_VerifyOnly_DisplayName", resourceCulture);
            }
        }
        
        internal static string RunRestoreJob_Cmd_Description2 {
            get {
                return ResourceManager.GetString("RunRestoreJob_Cmd_Description2", resourceCulture);
            }
        }
        
        internal static string RunRestoreJob_Cmd_DisplayName {
            get {
                return ResourceManager.GetString("RunRestoreJob_Cmd_DisplayName", resourceCulture);
            }
        }
        
        internal static string TestEmail_Arg_EmailAddress {
            get {
                return ResourceManager.GetString("TestEmail_Arg_EmailAddress", resourceCulture);
            }
        }
        
        internal static string TestEmail_Cmd_Description2 {
            get {
                return ResourceManager.GetString("TestEmail_Cmd_Description2", resourceCulture);
            }
        }
        
        internal static string TestEmail_Cmd_DisplayName {
            get {
                return ResourceManager.GetString("TestEmail_Cmd_DisplayName", resourceCulture);
            }
        }
        
        internal static string TestSlack_Arg_Url {
            get {
                return ResourceManager.GetString("TestSlack_Arg_Url", resourceCulture);
            }
        }
        
        internal static string TestSlack_Cmd_Description2 {
            get {
                return ResourceManager.GetString("TestSlack_Cmd_Description2", resourceCulture);
            }
        }
        
        internal static string TestSlack_Cmd_DisplayName {
            get {
                return ResourceManager.GetString("TestSlack_Cmd_DisplayName", resourceCulture);
            }
        }
    }
}

namespace Tortevik.SqlBak3.App.SqlBakCli.Cli.Common {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class AppStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.App.SqlBakCli.Cli.Common.AppStrings", typeof(AppStrings).Assembly);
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

        internal static string Common_UnknownCommand_Err1 {
            get {
                return ResourceManager.GetString("Common_UnknownCommand_Err1", resourceCulture);
            }
        }

        internal static string TestEmail_Failed_Err1 {
            get {
                return ResourceManager.GetString("TestEmail_Failed_Err1", resourceCulture);
            }
        }

        internal static string TestEmail_Success_Msg1 {
            get {
                return ResourceManager.GetString("TestEmail_Success_Msg1", resourceCulture);
            }
        }

        internal static string TestSlack_Failed_Err1 {
            get {
                return ResourceManager.GetString("TestSlack_Failed_Err1", resourceCulture);
            }
        }

        internal static string TestSlack_Success_Msg1 {
            get {
                return ResourceManager.GetString("TestSlack_Success_Msg1", resourceCulture);
            }
        }
    }
}

namespace Tortevik.SqlBak3.App.SqlBakCli.DC {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class DcStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DcStrings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.App.SqlBakCli.DC.DcStrings", typeof(DcStrings).Assembly);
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

        internal static string DuplicateKeepSettings {
            get {
                return ResourceManager.GetString("DuplicateKeepSettings", resourceCulture);
            }
        }

        internal static string InvalidArchivePassword {
            get {
                return ResourceManager.GetString("InvalidArchivePassword", resourceCulture);
            }
        }

        internal static string ObjectsForBackupNotSpecified {
            get {
                return ResourceManager.GetString("ObjectsForBackupNotSpecified", resourceCulture);
            }
        }

        internal static string ValidCustomId {
            get {
                return ResourceManager.GetString("ValidCustomId", resourceCulture);
            }
        }

        internal static string ValidTimeoutSec {
            get {
                return ResourceManager.GetString("ValidTimeoutSec", resourceCulture);
            }
        }
    }
}

namespace Tortevik.SqlBak3.App.Storage.FTP {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal class FtpStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal FtpStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.App.Storage.FTP.FtpStrings", typeof(FtpStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to File with same name already exists: {0}..
        /// </summary>
        internal static string ERROR_FileWithSameNameExists1 {
            get {
                return ResourceManager.GetString("ERROR_FileWithSameNameExists1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Initial path may not exist on the server..
        /// </summary>
        internal static string ERROR_InitialPathFailed {
            get {
                return ResourceManager.GetString("ERROR_InitialPathFailed", resourceCulture);
            }
        }
        
        internal static string ERROR_InvalidPath {
            get {
                return ResourceManager.GetString("ERROR_InvalidPath", resourceCulture);
            }
        }
        
        internal static string ERROR_InvalidPrivateKey {
            get {
                return ResourceManager.GetString("ERROR_InvalidPrivateKey", resourceCulture);
            }
        }
        
        internal static string ERROR_InvalidSftpServerFingerprint {
            get {
                return ResourceManager.GetString("ERROR_InvalidSftpServerFingerprint", resourceCulture);
            }
        }
        
        internal static string ERROR_NoPrivateKey {
            get {
                return ResourceManager.GetString("ERROR_NoPrivateKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unsupported SFTP authentication method: &quot;{0}&quot;..
        /// </summary>
        internal static string ERROR_UnsupportedSftpAuthenticationMethod1 {
            get {
                return ResourceManager.GetString("ERROR_UnsupportedSftpAuthenticationMethod1", resourceCulture);
            }
        }
        
        internal static string MessageTruncated {
            get {
                return ResourceManager.GetString("MessageTruncated", resourceCulture);
            }
        }
    }
}

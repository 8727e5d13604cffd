namespace Tortevik.SqlBak3.App.Notification.Email {
    using System;


    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Templates {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Templates() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.SqlBak3.App.Notification.Email.Templates", typeof(Templates).Assembly);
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
        
        internal static byte[] BackupJobRunReportEmail {
            get {
                object obj = ResourceManager.GetObject("BackupJobRunReportEmail", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] JobRunReport {
            get {
                object obj = ResourceManager.GetObject("JobRunReport", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] JobRunsTooLongEmail {
            get {
                object obj = ResourceManager.GetObject("JobRunsTooLongEmail", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] Layout {
            get {
                object obj = ResourceManager.GetObject("Layout", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] MaintenanceJobRunReportEmail {
            get {
                object obj = ResourceManager.GetObject("MaintenanceJobRunReportEmail", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        internal static byte[] ReasonBlock {
            get {
                object obj = ResourceManager.GetObject("ReasonBlock", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] RestoreJobRunReportEmail {
            get {
                object obj = ResourceManager.GetObject("RestoreJobRunReportEmail", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Looks up a localized resource of type System.Byte[].
        /// </summary>
        internal static byte[] TestEmail {
            get {
                object obj = ResourceManager.GetObject("TestEmail", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}

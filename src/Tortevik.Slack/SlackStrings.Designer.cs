namespace Tortevik.Slack {
    /// <summary>
    ///   Strongly-typed and parameterized string resources.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class SlackStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SlackStrings() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Tortevik.Slack.SlackStrings", typeof(SlackStrings).Assembly);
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
        ///   Looks up a localized string similar to context block should not contain more than 10 elements.
        /// </summary>
        internal static string ERROR_ContextBlockElementsTooMuch {
            get {
                return ResourceManager.GetString("ERROR_ContextBlockElementsTooMuch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to context block should have at least one element.
        /// </summary>
        internal static string ERROR_ContextBlockWithoutElements {
            get {
                return ResourceManager.GetString("ERROR_ContextBlockWithoutElements", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The message must have either `text` or `blocks` JSON property..
        /// </summary>
        internal static string ERROR_InvalidMessage {
            get {
                return ResourceManager.GetString("ERROR_InvalidMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to invalid section block element.
        /// </summary>
        internal static string ERROR_InvalidSectionElement {
            get {
                return ResourceManager.GetString("ERROR_InvalidSectionElement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to section block contains maximum 10 fields.
        /// </summary>
        internal static string ERROR_SectionBlockFieldsTooMuch {
            get {
                return ResourceManager.GetString("ERROR_SectionBlockFieldsTooMuch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Slack API request has failed with the following http status code  &apos;{0}&apos;:
        ///{1}.
        /// </summary>
        internal static string ERROR_SlackApiError2 {
            get {
                return ResourceManager.GetString("ERROR_SlackApiError2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The length of `{0}` should be in range `{1}`, `{2}`..
        /// </summary>
        internal static string ERROR_StringPropertyValueLength {
            get {
                return ResourceManager.GetString("ERROR_StringPropertyValueLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to invalid value for property &apos;{0}&apos;: {1}.
        /// </summary>
        internal static string InvalidPropertyValueError2 {
            get {
                return ResourceManager.GetString("InvalidPropertyValueError2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to property is not specified: {0}.
        /// </summary>
        internal static string PropertyIsNotDefinedError1 {
            get {
                return ResourceManager.GetString("PropertyIsNotDefinedError1", resourceCulture);
            }
        }
    }
}

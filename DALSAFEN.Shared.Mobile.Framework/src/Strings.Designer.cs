namespace DALSAFEN.Shared.Mobile.Framework {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Strings() {
        }
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DALSAFEN.Shared.Mobile.Framework.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Popup_Title_Not_Installed {
            get {
                return ResourceManager.GetString("Popup_Title_Not_Installed", resourceCulture);
            }
        }
        
        internal static string Popup_Install_App_Message {
            get {
                return ResourceManager.GetString("Popup_Install_App_Message", resourceCulture);
            }
        }
        
        internal static string Popup_Install_App {
            get {
                return ResourceManager.GetString("Popup_Install_App", resourceCulture);
            }
        }
        
        internal static string SendLogs_Cancel {
            get {
                return ResourceManager.GetString("SendLogs_Cancel", resourceCulture);
            }
        }
        
        internal static string SendLogs_Error {
            get {
                return ResourceManager.GetString("SendLogs_Error", resourceCulture);
            }
        }
        
        internal static string SendLogs_NoInternet {
            get {
                return ResourceManager.GetString("SendLogs_NoInternet", resourceCulture);
            }
        }
        
        internal static string SendLogs_OK {
            get {
                return ResourceManager.GetString("SendLogs_OK", resourceCulture);
            }
        }
        
        internal static string SendLogs_Sending {
            get {
                return ResourceManager.GetString("SendLogs_Sending", resourceCulture);
            }
        }
        
        internal static string SendLogs_SentSuccessfully {
            get {
                return ResourceManager.GetString("SendLogs_SentSuccessfully", resourceCulture);
            }
        }
        
        internal static string SendLogs_Title {
            get {
                return ResourceManager.GetString("SendLogs_Title", resourceCulture);
            }
        }
    }
}

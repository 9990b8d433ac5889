namespace DALSAFEN.Mobile.Modules.HoursOfService.BLE {
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Strings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DALSAFEN.Mobile.Modules.HoursOfService.BLE.Strings", typeof(Strings).Assembly);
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

        internal static string BLE_Disabled_Message {
            get {
                return ResourceManager.GetString("BLE_Disabled_Message", resourceCulture);
            }
        }

        internal static string BLE_Disabled_Title {
            get {
                return ResourceManager.GetString("BLE_Disabled_Title", resourceCulture);
            }
        }

        internal static string BLE_Not_Supported_Message {
            get {
                return ResourceManager.GetString("BLE_Not_Supported_Message", resourceCulture);
            }
        }

        internal static string BLE_Not_Supported_Title {
            get {
                return ResourceManager.GetString("BLE_Not_Supported_Title", resourceCulture);
            }
        }

        internal static string Button_Cancel {
            get {
                return ResourceManager.GetString("Button_Cancel", resourceCulture);
            }
        }

        internal static string Button_Continue {
            get {
                return ResourceManager.GetString("Button_Continue", resourceCulture);
            }
        }

        internal static string Button_Enable {
            get {
                return ResourceManager.GetString("Button_Enable", resourceCulture);
            }
        }

        internal static string Button_OK {
            get {
                return ResourceManager.GetString("Button_OK", resourceCulture);
            }
        }

        internal static string Button_Try_Again {
            get {
                return ResourceManager.GetString("Button_Try_Again", resourceCulture);
            }
        }

        internal static string Cannot_Connect_Message_Format {
            get {
                return ResourceManager.GetString("Cannot_Connect_Message_Format", resourceCulture);
            }
        }

        internal static string Cannot_Connect_Title {
            get {
                return ResourceManager.GetString("Cannot_Connect_Title", resourceCulture);
            }
        }

        internal static string Device_Not_Selected_Message {
            get {
                return ResourceManager.GetString("Device_Not_Selected_Message", resourceCulture);
            }
        }

        internal static string Device_Not_Selected_Title {
            get {
                return ResourceManager.GetString("Device_Not_Selected_Title", resourceCulture);
            }
        }

        internal static string None_Found_Message {
            get {
                return ResourceManager.GetString("None_Found_Message", resourceCulture);
            }
        }

        internal static string None_Found_Title {
            get {
                return ResourceManager.GetString("None_Found_Title", resourceCulture);
            }
        }

        internal static string PopUp_Button_OK {
            get {
                return ResourceManager.GetString("PopUp_Button_OK", resourceCulture);
            }
        }

        internal static string PopUp_Message_Bluetooth_Off {
            get {
                return ResourceManager.GetString("PopUp_Message_Bluetooth_Off", resourceCulture);
            }
        }

        internal static string PopUp_Message_PermissionMissing {
            get {
                return ResourceManager.GetString("PopUp_Message_PermissionMissing", resourceCulture);
            }
        }

        internal static string PopUp_Message_PermissionRequired {
            get {
                return ResourceManager.GetString("PopUp_Message_PermissionRequired", resourceCulture);
            }
        }

        internal static string PopUp_Title_Bluetooth_Off {
            get {
                return ResourceManager.GetString("PopUp_Title_Bluetooth_Off", resourceCulture);
            }
        }

        internal static string PopUp_Title_Permission_Popup {
            get {
                return ResourceManager.GetString("PopUp_Title_Permission_Popup", resourceCulture);
            }
        }
    }
}

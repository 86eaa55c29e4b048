namespace ResStrings {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class SecurityStrings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SecurityStrings() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALTool.ResStrings.SecurityStrings", typeof(SecurityStrings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AddButton {
            get {
                return ResourceManager.GetString("AddButton", resourceCulture);
            }
        }
        
        public static string Administrators {
            get {
                return ResourceManager.GetString("Administrators", resourceCulture);
            }
        }
        
        public static string AdministratorsDescription {
            get {
                return ResourceManager.GetString("AdministratorsDescription", resourceCulture);
            }
        }
        
        public static string CancelButton {
            get {
                return ResourceManager.GetString("CancelButton", resourceCulture);
            }
        }
        
        public static string HelpDeskOperators {
            get {
                return ResourceManager.GetString("HelpDeskOperators", resourceCulture);
            }
        }

        public static string ModifyAdministratorsTitle {
            get {
                return ResourceManager.GetString("ModifyAdministratorsTitle", resourceCulture);
            }
        }

        public static string ModifyButton {
            get {
                return ResourceManager.GetString("ModifyButton", resourceCulture);
            }
        }

        public static string ModifyOperatorsTitle {
            get {
                return ResourceManager.GetString("ModifyOperatorsTitle", resourceCulture);
            }
        }
        
        public static string ModifyWindowColumnTitle {
            get {
                return ResourceManager.GetString("ModifyWindowColumnTitle", resourceCulture);
            }
        }
        
        public static string ModifyWindowLabel {
            get {
                return ResourceManager.GetString("ModifyWindowLabel", resourceCulture);
            }
        }
        
        public static string OkButton {
            get {
                return ResourceManager.GetString("OkButton", resourceCulture);
            }
        }
        
        public static string OnStartLicenseErrorText {
            get {
                return ResourceManager.GetString("OnStartLicenseErrorText", resourceCulture);
            }
        }
        
        public static string OperatorsDescription {
            get {
                return ResourceManager.GetString("OperatorsDescription", resourceCulture);
            }
        }
        
        public static string RemoveButton {
            get {
                return ResourceManager.GetString("RemoveButton", resourceCulture);
            }
        }
 
        public static string RoleMembers {
            get {
                return ResourceManager.GetString("RoleMembers", resourceCulture);
            }
        }
        
        public static string SecurityDescription {
            get {
                return ResourceManager.GetString("SecurityDescription", resourceCulture);
            }
        }
    }
}

namespace ALService.MSE {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MSERes {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MSERes() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALService.RemoteControl.Listeners.MSExchange.MSERes", typeof(MSERes).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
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
        
        internal static string STR_ERR_ARCHIVE_USER_NOT_EXISTS {
            get {
                return ResourceManager.GetString("STR_ERR_ARCHIVE_USER_NOT_EXISTS", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ARCHIVE_USER_NOT_HAS_MAILBOX {
            get {
                return ResourceManager.GetString("STR_ERR_ARCHIVE_USER_NOT_HAS_MAILBOX", resourceCulture);
            }
        }
        
        internal static string STR_ERR_BAD_EML {
            get {
                return ResourceManager.GetString("STR_ERR_BAD_EML", resourceCulture);
            }
        }
        
        internal static string STR_ERR_BAD_PASSWORD_CHANGE {
            get {
                return ResourceManager.GetString("STR_ERR_BAD_PASSWORD_CHANGE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_BAD_ZIP {
            get {
                return ResourceManager.GetString("STR_ERR_BAD_ZIP", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_ADD_NEW_TO_ARCHIVE {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_ADD_NEW_TO_ARCHIVE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_ADD_TO_ARCHIVE {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_ADD_TO_ARCHIVE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_CREATE_DIR {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_CREATE_DIR", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_FIND_AD_PATH {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_FIND_AD_PATH", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_GET_AD_PROPERTY {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_GET_AD_PROPERTY", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_LIST_TERM_CONTENT {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_LIST_TERM_CONTENT", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_MERGE_ARCHIES {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_MERGE_ARCHIES", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_MOVE_FILE {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_MOVE_FILE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_READ_JOURNAL_RULES {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_READ_JOURNAL_RULES", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_REMOVE_FILE {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_REMOVE_FILE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANNOT_SET_AD_PROPERTY {
            get {
                return ResourceManager.GetString("STR_ERR_CANNOT_SET_AD_PROPERTY", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANT_CREATE_ARCHIVE {
            get {
                return ResourceManager.GetString("STR_ERR_CANT_CREATE_ARCHIVE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANT_FIND_SERVER {
            get {
                return ResourceManager.GetString("STR_ERR_CANT_FIND_SERVER", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANT_GET_STORAGE_DIRECTORY {
            get {
                return ResourceManager.GetString("STR_ERR_CANT_GET_STORAGE_DIRECTORY", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CANT_RECEIVE_MESSAGES_LIST {
            get {
                return ResourceManager.GetString("STR_ERR_CANT_RECEIVE_MESSAGES_LIST", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CHECK_CONNECTION {
            get {
                return ResourceManager.GetString("STR_ERR_CHECK_CONNECTION", resourceCulture);
            }
        }
        
        internal static string STR_ERR_CONFIGURE_ARCHIVING {
            get {
                return ResourceManager.GetString("STR_ERR_CONFIGURE_ARCHIVING", resourceCulture);
            }
        }
        
        internal static string STR_ERR_DAYS_WASNOT_SPEC {
            get {
                return ResourceManager.GetString("STR_ERR_DAYS_WASNOT_SPEC", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_BODY {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_BODY", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_DOMAIN {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_DOMAIN", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_FROM {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_FROM", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_FS_EMAIL {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_FS_EMAIL", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_SERVER_AND_GROUP {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_SERVER_AND_GROUP", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_SMTP {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_SMTP", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_SUBJECT {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_SUBJECT", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ENTER_TO {
            get {
                return ResourceManager.GetString("STR_ERR_ENTER_TO", resourceCulture);
            }
        }
        
        internal static string STR_ERR_EXCH_ORG_NOT_FOUND {
            get {
                return ResourceManager.GetString("STR_ERR_EXCH_ORG_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string STR_ERR_EXCHANGE_SERVER_NOT_FOUND {
            get {
                return ResourceManager.GetString("STR_ERR_EXCHANGE_SERVER_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string STR_ERR_FILE_NOT_FOUND_IN_ZIP {
            get {
                return ResourceManager.GetString("STR_ERR_FILE_NOT_FOUND_IN_ZIP", resourceCulture);
            }
        }
        
        internal static string STR_ERR_INPUT_DATE {
            get {
                return ResourceManager.GetString("STR_ERR_INPUT_DATE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_INVALID_SMTP_PORT {
            get {
                return ResourceManager.GetString("STR_ERR_INVALID_SMTP_PORT", resourceCulture);
            }
        }
        
        internal static string STR_ERR_IP_RANGE_DUPLICATE {
            get {
                return ResourceManager.GetString("STR_ERR_IP_RANGE_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_LONGTEXT {
            get {
                return ResourceManager.GetString("STR_ERR_LONGTEXT", resourceCulture);
            }
        }
        
        internal static string STR_ERR_MAIL_INFO_WASNOT_SPEC {
            get {
                return ResourceManager.GetString("STR_ERR_MAIL_INFO_WASNOT_SPEC", resourceCulture);
            }
        }
        
        internal static string STR_ERR_MONTHS_WASNOT_SPEC {
            get {
                return ResourceManager.GetString("STR_ERR_MONTHS_WASNOT_SPEC", resourceCulture);
            }
        }
        
        internal static string STR_ERR_NO_EXCH {
            get {
                return ResourceManager.GetString("STR_ERR_NO_EXCH", resourceCulture);
            }
        }
        
        internal static string STR_ERR_NO_EXCH_ORG {
            get {
                return ResourceManager.GetString("STR_ERR_NO_EXCH_ORG", resourceCulture);
            }
        }
        
        internal static string STR_ERR_NO_MAILBOX {
            get {
                return ResourceManager.GetString("STR_ERR_NO_MAILBOX", resourceCulture);
            }
        }
        
        internal static string STR_ERR_NO_STORES_FOUND {
            get {
                return ResourceManager.GetString("STR_ERR_NO_STORES_FOUND", resourceCulture);
            }
        }
        
        internal static string STR_ERR_NO_SUCH_DOMAIN {
            get {
                return ResourceManager.GetString("STR_ERR_NO_SUCH_DOMAIN", resourceCulture);
            }
        }
        
        internal static string STR_ERR_NO_SUCH_USER {
            get {
                return ResourceManager.GetString("STR_ERR_NO_SUCH_USER", resourceCulture);
            }
        }
        
        internal static string STR_ERR_PASSWORDS_DIFFER {
            get {
                return ResourceManager.GetString("STR_ERR_PASSWORDS_DIFFER", resourceCulture);
            }
        }
        
        internal static string STR_ERR_PATH_WASNOT_SPEC {
            get {
                return ResourceManager.GetString("STR_ERR_PATH_WASNOT_SPEC", resourceCulture);
            }
        }
        
        internal static string STR_ERR_PROFILE_NOT_FOUND {
            get {
                return ResourceManager.GetString("STR_ERR_PROFILE_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string STR_ERR_REMOVE_OLD_MESSAGES {
            get {
                return ResourceManager.GetString("STR_ERR_REMOVE_OLD_MESSAGES", resourceCulture);
            }
        }
        
        internal static string STR_ERR_REPORT {
            get {
                return ResourceManager.GetString("STR_ERR_REPORT", resourceCulture);
            }
        }
        
        internal static string STR_ERR_REQEST_BEGIN {
            get {
                return ResourceManager.GetString("STR_ERR_REQEST_BEGIN", resourceCulture);
            }
        }
        
        internal static string STR_ERR_REQEST_DOUBLE {
            get {
                return ResourceManager.GetString("STR_ERR_REQEST_DOUBLE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_REQEST_END {
            get {
                return ResourceManager.GetString("STR_ERR_REQEST_END", resourceCulture);
            }
        }
        
        internal static string STR_ERR_SET_TASK {
            get {
                return ResourceManager.GetString("STR_ERR_SET_TASK", resourceCulture);
            }
        }
        
        internal static string STR_ERR_SHARED_OBJECT_DUPLICATE {
            get {
                return ResourceManager.GetString("STR_ERR_SHARED_OBJECT_DUPLICATE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_STG_FOLDER_APPLY {
            get {
                return ResourceManager.GetString("STR_ERR_STG_FOLDER_APPLY", resourceCulture);
            }
        }
        
        internal static string STR_ERR_TO_BIG_DATE {
            get {
                return ResourceManager.GetString("STR_ERR_TO_BIG_DATE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_TUNEUP_SERVER {
            get {
                return ResourceManager.GetString("STR_ERR_TUNEUP_SERVER", resourceCulture);
            }
        }
        
        internal static string STR_ERR_UNSUPPORTED_ITEM {
            get {
                return ResourceManager.GetString("STR_ERR_UNSUPPORTED_ITEM", resourceCulture);
            }
        }
        
        internal static string STR_ERR_USERNAME_FORMAT {
            get {
                return ResourceManager.GetString("STR_ERR_USERNAME_FORMAT", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_DATE {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_DATE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_DOMAIN_ORG {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_DOMAIN_ORG", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_DOMAIN_USERNAME {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_DOMAIN_USERNAME", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_EXCHNSTORE {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_EXCHNSTORE", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_FILENAME {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_FILENAME", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_FOLDER_NAME {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_FOLDER_NAME", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_GUID {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_GUID", resourceCulture);
            }
        }
        
        internal static string STR_ERR_WRONG_SERVER_AND_GROUP {
            get {
                return ResourceManager.GetString("STR_ERR_WRONG_SERVER_AND_GROUP", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ZIP_CORRUPTED {
            get {
                return ResourceManager.GetString("STR_ERR_ZIP_CORRUPTED", resourceCulture);
            }
        }
        
        internal static string STR_ERR_ZIP_NOT_FOUND {
            get {
                return ResourceManager.GetString("STR_ERR_ZIP_NOT_FOUND", resourceCulture);
            }
        }
    }
}

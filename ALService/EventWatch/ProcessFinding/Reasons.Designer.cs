namespace ALService.EventWatch.ProcessFinding {
	/// <summary>
	///   класс ресурса со строгим типом для поиска локализованных строк и т.д.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Reasons {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Reasons() {
		}

/// <summary>
///   возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALService.EventWatch.ProcessFinding.Reasons", typeof(Reasons).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

/// <summary>
///   Перезаписывает свойство CurrentUICulture текущего потока для всех
///   обращений к ресурсу с помощью этого класса ресурса со строгим типом.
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

		internal static string AccountExpired {
			get {
				return ResourceManager.GetString("AccountExpired", resourceCulture);
			}
		}

		internal static string AsyncClocks {
			get {
				return ResourceManager.GetString("AsyncClocks", resourceCulture);
			}
		}

		internal static string Disabled {
			get {
				return ResourceManager.GetString("Disabled", resourceCulture);
			}
		}

		internal static string Locked {
			get {
				return ResourceManager.GetString("Locked", resourceCulture);
			}
		}

		internal static string LogonRights {
			get {
				return ResourceManager.GetString("LogonRights", resourceCulture);
			}
		}

		internal static string LTBatch {
			get {
				return ResourceManager.GetString("LTBatch", resourceCulture);
			}
		}

		internal static string LTCachedInt {
			get {
				return ResourceManager.GetString("LTCachedInt", resourceCulture);
			}
		}

		internal static string LTInteractive {
			get {
				return ResourceManager.GetString("LTInteractive", resourceCulture);
			}
		}

		internal static string LTNetwork {
			get {
				return ResourceManager.GetString("LTNetwork", resourceCulture);
			}
		}

		internal static string LTNetworkClearText {
			get {
				return ResourceManager.GetString("LTNetworkClearText", resourceCulture);
			}
		}

		internal static string LTNewCredentials {
			get {
				return ResourceManager.GetString("LTNewCredentials", resourceCulture);
			}
		}

		internal static string LTRemoteInt {
			get {
				return ResourceManager.GetString("LTRemoteInt", resourceCulture);
			}
		}

		internal static string LTService {
			get {
				return ResourceManager.GetString("LTService", resourceCulture);
			}
		}

		internal static string LTUnlock {
			get {
				return ResourceManager.GetString("LTUnlock", resourceCulture);
			}
		}

		internal static string PAccountLockedOut {
			get {
				return ResourceManager.GetString("PAccountLockedOut", resourceCulture);
			}
		}

		internal static string PAccountLockedOutCode {
			get {
				return ResourceManager.GetString("PAccountLockedOutCode", resourceCulture);
			}
		}

		internal static string PasswordChangingRequired {
			get {
				return ResourceManager.GetString("PasswordChangingRequired", resourceCulture);
			}
		}

		internal static string PasswordExpired {
			get {
				return ResourceManager.GetString("PasswordExpired", resourceCulture);
			}
		}

		internal static string PInvLogon {
			get {
				return ResourceManager.GetString("PInvLogon", resourceCulture);
			}
		}

		internal static string PInvLogonCode {
			get {
				return ResourceManager.GetString("PInvLogonCode", resourceCulture);
			}
		}

		internal static string PLogonTypeRights {
			get {
				return ResourceManager.GetString("PLogonTypeRights", resourceCulture);
			}
		}

		internal static string PLogonTypeRightsCode {
			get {
				return ResourceManager.GetString("PLogonTypeRightsCode", resourceCulture);
			}
		}

		internal static string Reason529 {
			get {
				return ResourceManager.GetString("Reason529", resourceCulture);
			}
		}

		internal static string Reason530 {
			get {
				return ResourceManager.GetString("Reason530", resourceCulture);
			}
		}

		internal static string Reason531 {
			get {
				return ResourceManager.GetString("Reason531", resourceCulture);
			}
		}

		internal static string Reason532 {
			get {
				return ResourceManager.GetString("Reason532", resourceCulture);
			}
		}

		internal static string Reason533 {
			get {
				return ResourceManager.GetString("Reason533", resourceCulture);
			}
		}

		internal static string Reason534 {
			get {
				return ResourceManager.GetString("Reason534", resourceCulture);
			}
		}

		internal static string Reason535 {
			get {
				return ResourceManager.GetString("Reason535", resourceCulture);
			}
		}

		internal static string Reason536 {
			get {
				return ResourceManager.GetString("Reason536", resourceCulture);
			}
		}

		internal static string Reason537 {
			get {
				return ResourceManager.GetString("Reason537", resourceCulture);
			}
		}

		internal static string Reason539 {
			get {
				return ResourceManager.GetString("Reason539", resourceCulture);
			}
		}

		internal static string UserNotExists {
			get {
				return ResourceManager.GetString("UserNotExists", resourceCulture);
			}
		}

		internal static string WinBug {
			get {
				return ResourceManager.GetString("WinBug", resourceCulture);
			}
		}

		internal static string WorkstationRestriction {
			get {
				return ResourceManager.GetString("WorkstationRestriction", resourceCulture);
			}
		}

		internal static string WrongPassword {
			get {
				return ResourceManager.GetString("WrongPassword", resourceCulture);
			}
		}

		internal static string WrongTime {
			get {
				return ResourceManager.GetString("WrongTime", resourceCulture);
			}
		}
	}
}

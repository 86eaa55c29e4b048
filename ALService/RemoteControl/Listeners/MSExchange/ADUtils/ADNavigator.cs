/*
 * Wraps one Active Directory object, addressed by an LDAP path, and exposes lookups, attribute
 * reads and writes, password-age checks and security-descriptor edits for users, domains and
 * Exchange configuration objects. Static factories check a domain path and then search under it,
 * and instance searches return new navigators built only from distinguished names. Each navigator
 * binds its DirectoryEntry lazily through DE(), using the static credentials if SetUser was called
 * first. Write methods change the cached entry and call CommitChanges themselves, while CheckPath
 * and GetDistinguishedName bind with the process's own credentials.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management;
using System.Collections.Generic;
using System.Security.AccessControl;

namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
	public class ADNavigator
	{
		#region Static members
		/// <summary>
		/// Credentials shared by every instance; DE() reads them only when it creates an entry, so
		/// entries already bound keep their old credentials until Refresh is called.
		/// </summary>
		private static string userName = null;
		private static string password = null;

		/// <summary>
		/// Must be called before a navigator first calls DE() for the credentials to apply to it.
		/// </summary>
		public static void SetUser(string user, string pass)
		{
			userName = user;
			password = pass;
		}

        public static void ClearUser()
        {
            userName = null;
            password = null;
        }
		#endregion
			
		private readonly string dn;	
		private DirectoryEntry de = null;

		public ADNavigator(string path)
		{
			dn = path;
		}
		/// <summary>
		/// Reads distinguishedName at once, so the entry must already be bindable; the entry is
		/// kept as the cache DE() returns.
		/// </summary>
		public ADNavigator(DirectoryEntry DE)
		{
			dn = DE.Properties["distinguishedName"][0].ToString();
			de = DE;
		}
		
		public static ADNavigator MachineDomain()
		{
			DirectoryEntry DE = Domain.GetComputerDomain().GetDirectoryEntry();
			return new ADNavigator(DE);

		}

		/// <summary>
		/// GetDistinguishedName only checks that the domain resolves; the search runs from the
		/// navigator on the raw domain path and returns null when no user matches.
		/// </summary>
		public static ADNavigator User(string userDomain,string sAMAccounName)
		{
			ADNavigator dm = new ADNavigator(userDomain);
			string dn = GetDistinguishedName(userDomain);
			if(string.IsNullOrEmpty(dn))
				throw new ADNavigatorException(string.Format("There is no such domain {0}.",userDomain));
			return dm.GetUserBySAMAccountName(sAMAccounName);
		}

		/// <summary>
		/// Returns the first group whose name matches, or null; the domain check throws before any
		/// search.
		/// </summary>
		public static ADNavigator Group(string groupDomain,string groupName)
		{
			ADNavigator dm = new ADNavigator(groupDomain);
			string dn = GetDistinguishedName(groupDomain);
			if (string.IsNullOrEmpty(dn))
				throw new ADNavigatorException(string.Format("There is no such domain {0}.", groupDomain));
			List<ADNavigator> res = dm.GetObjectsByClassAndName("group",groupName);
			if (res.Count == 0)
			{
				return null;
			}
			else
			{
				return res[0];
			}
		}

		public static ADNavigator ExchangeOrganization(string oneDomain, string orgName)
		{
			// The organization DN is built under CN=Microsoft
			// Exchange,CN=Services,CN=Configuration of the resolved domain DN and checked with
			// CheckPath before a navigator is returned.
			string dn = GetDistinguishedName(oneDomain);
			if (string.IsNullOrEmpty(dn))
				throw new ADNavigatorException(string.Format("There is no such domain {0}.", oneDomain));
			if(!CheckPath("CN=" + orgName + ",CN=Microsoft Exchange,CN=Services,CN=Configuration," + dn))
				throw new ADNavigatorException(string.Format("Exchange organization {0} not found in domain {1}.", orgName, oneDomain));
			return new ADNavigator("CN=" + orgName + ",CN=Microsoft Exchange,CN=Services,CN=Configuration," + dn);
		}

		public static ADNavigator ExchangeServer(string oneDomain, string exchServerName)
		{
			string dn = GetDistinguishedName(oneDomain);
			if (string.IsNullOrEmpty(dn))
				throw new ADNavigatorException(string.Format("There is no such domain {0}.", oneDomain));
            DirectoryEntry de = new DirectoryEntry("LDAP://CN=Configuration," + dn);
			DirectorySearcher ds = new DirectorySearcher(de,string.Format("(&(objectClass=msExchExchangeServer)(name={0}))",EscapeLdapFilterValue(exchServerName)));
			// FindOne returns null when nothing matches, and the resulting NullReferenceException
			// is caught here and rethrown as ADNavigatorException, as is any bind failure.
			try
			{
				dn = ds.FindOne().GetDirectoryEntry().Properties["distinguishedName"][0].ToString();
			}
			catch
			{
				throw new ADNavigatorException(string.Format("There is no MS Exchange server {0} in the {1}.", exchServerName, oneDomain));
			}
			return new ADNavigator(dn);
		}

		/// <summary>
		/// No domain check is made; the result is null when no object carries that mailbox GUID.
		/// </summary>
		public static ADNavigator ExchangeMailboxOwner(string domain, Guid mailboxGuid)
		{
			ADNavigator adn = new ADNavigator(domain);
			return adn.GetObjectByMailboxGuid(mailboxGuid);
		}

		public static ADNavigator ExchangeMailboxOwner(string domain, string mailboxNickName)
		{
			ADNavigator adn = new ADNavigator(domain);
			return adn.GetObjectByMailboxNickName(mailboxNickName);
		}

		/// <summary>
		/// Returns the first computer whose name matches, or null.
		/// </summary>
		public static ADNavigator DomainMachine(string domain,string machine)
		{
			ADNavigator dm = new ADNavigator(domain);
			string dn = GetDistinguishedName(domain);
			if (string.IsNullOrEmpty(dn))
				throw new ADNavigatorException(string.Format("There is no such domain {0}.", domain));
			List<ADNavigator> res = dm.GetObjectsByClassAndName("computer", machine);
			if(res.Count == 0)
			{
				return null;
			}
			else
			{
				return res[0];
			}
		}

		public List<ADNavigator> NestedExchangeClientAccessArrays(string adSiteDistinguishedName)
		{
			string filter = "(&(ObjectClass=msExchClientAccessArray)(msExchServerSite=" + EscapeLdapFilterValue(adSiteDistinguishedName) + "))";
			return GetObjectsByFilter(filter);
		}

		public List<ADNavigator> NestedExchangeServersWithClientAccessRoleOnSite(string adSiteDistinguishedName)
		{
			// The OID is the LDAP bitwise-AND matching rule, so a server matches when bit value 4
			// is set in msExchCurrentServerRoles, whatever its other bits; array objects are
			// excluded by class.
			string filter = "(&(ObjectClass=msExchExchangeServer)(!ObjectClass=msExchClientAccessArray)(msExchCurrentServerRoles:1.2.840.113556.1.4.803:=4)(msExchServerSite=" + EscapeLdapFilterValue(adSiteDistinguishedName) + "))";
			return GetObjectsByFilter(filter);
		}

		public List<ADNavigator> NestedExchangeServers()
		{
			return GetObjectsByFilter("(&(ObjectClass=msExchExchangeServer)(!ObjectClass=msExchClientAccessArray))");
		}

		public List<ADNavigator> NestedExchangeClientAccessArrays()
		{
			return GetObjectsByFilter("(ObjectClass=msExchClientAccessArray)");
		}

		public String ExchangeServerVersion
		{
			get
			{
				object value = GetPropertyValue("SerialNumber");
				if (value != null)
				{
					return value.ToString();					
				}
				return null;
			}
		}

        public String ExchangeServerSite
        {
            get
            {
                object value = GetPropertyValue("msExchServerSite");
                if (value == null)
                    return null;
                return value.ToString();
            }
        }

        /// <summary>
        /// The stored value must be a boxed int or the cast throws; a missing attribute maps to
        /// None.
        /// </summary>
        public MSExchangeUtils.ExchangeServerRoles ExchangeServerRoles
        {
            get
            {
                object v = GetPropertyValue("msExchCurrentServerRoles");
                if (v != null)
                {
                    int intToConvert = (int)v;
                    return (MSExchangeUtils.ExchangeServerRoles)intToConvert;                    
                }
                return MSExchangeUtils.ExchangeServerRoles.None;
            }
        }

		/// <summary>
		/// Return all ms exchange mailstrore
		/// </summary>
        public List<ADNavigator> NestedMailStroes()
		{
			return GetObjectsByClass("msExchPrivateMDB");
		}

		/// <summary>
		/// Return exchange mailstrore in server
		/// </summary>
        public List<ADNavigator> NestedServerMailStroes(string serverDN)
		{
			// Unlike GetObjectsByFilter this search sets no PageSize, and it matches stores by the
			// exact owning-server DN passed in.
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(&(objectClass=msExchPrivateMDB)(msExchOwningServer=" + EscapeLdapFilterValue(serverDN) + "))"
			};
            using (SearchResultCollection mdbCollection = ser.FindAll())
                return mdbCollection.Cast<SearchResult>().Select(entry => new ADNavigator(entry.Properties["DistinguishedName"][0].ToString())).ToList();

		}

		/// <summary>
		/// The descriptor is edited and written back into the same entry's ObjectSecurity, and only
		/// CommitChanges sends it to the directory.
		/// </summary>
		public void RevokeAccessToExchServer(SecurityIdentifier SID)
		{
			DirectoryEntry de = DE();
            SDDLProcessor sddlPrc = new SDDLProcessor(de.ObjectSecurity);
            sddlPrc.RemoveRules(SID);
            sddlPrc.SetTo(de.ObjectSecurity);
            de.CommitChanges();
            
		}

		public void GarndFullAccessToExchServer(SecurityIdentifier SID)
		{
			DirectoryEntry de = DE();
			ActiveDirectorySecurity objSecD = de.ObjectSecurity;
			// A null descriptor is reported as an ADNavigatorException before the edit starts.
			if (objSecD == null)
				throw new ADNavigatorException("Can not read security descriptor from " + de.Properties["distinguishedName"][0].ToString() +
					". Possible reason is access denied.");
            SDDLProcessor sddlPrc = new SDDLProcessor(de.ObjectSecurity);
            // Existing rules for the SID are removed before the new allow entry with container
            // inheritance is added.
            sddlPrc.RemoveRules(SID);
            sddlPrc.AddRule("A;CI;CCDCLCSWRPWPDTLOCRSDRCWDWO;;;" + SID.ToString());
			sddlPrc.SetTo(de.ObjectSecurity);
			de.CommitChanges();

		}

		public string MsExchMessageJournalRecipient
		{
			get
			{
				DirectoryEntry de = DE();
                // The attribute is fetched from the server only when the cache lacks it; "" is
                // returned if it is still missing.
                if (!de.Properties.Contains("msExchMessageJournalRecipient"))
                    de.RefreshCache(new string[] { "msExchMessageJournalRecipient" }); 
				if (!de.Properties.Contains("msExchMessageJournalRecipient"))
					return "";					
                return de.Properties["msExchMessageJournalRecipient"][0].ToString();
			}
			set
			{
				SetPropertyValue("msExchMessageJournalRecipient", value);
			}
		}

		public void ClearMsExchMessageJournalRecipient()
		{
			DirectoryEntry de = DE();
			// Clearing the value collection removes the attribute, and the change is committed at
			// once.
			de.Properties["msExchMessageJournalRecipient"].Clear();
			de.CommitChanges();
		}

		public ADNavigator GetOwningExchange()
		{
			// msExchOwningServer must be present, since a null value would throw on ToString.
			return new ADNavigator(GetPropertyValue("msExchOwningServer").ToString());
		}

		public ADNavigator GetStorageGroup(string Name)
		{
			ADNavigator res = null;
			// DirectorySearcher defaults to a subtree search, so the first matching storage group
			// anywhere below this object is returned, or null.
			DirectorySearcher ser = new DirectorySearcher(DE());
			ser.Filter = "(&(objectClass=msExchStorageGroup)(name=" + EscapeLdapFilterValue(Name) + "))";
			SearchResult mdbGroup = ser.FindOne();
			if (mdbGroup != null)
			{
				res = new ADNavigator((string)mdbGroup.Properties["DistinguishedName"][0]);
			}
			return res;

		}

		public ADNavigator GetPrivateMDB(string Name)
		{
			ADNavigator res = null;
			DirectorySearcher ser = new DirectorySearcher(DE());
			ser.Filter = "(&(objectClass=msExchPrivateMDB)(name=" + EscapeLdapFilterValue(Name) + "))";
			SearchResult mdb = ser.FindOne();
			if (mdb != null)
			{
				res = new ADNavigator((string)mdb.Properties["DistinguishedName"][0]);
			}
			return res;

		}

		public bool IsDelegationAllowed
		{
			get
			{
				System.DirectoryServices.DirectoryEntry de = DE();
				// userAccountControl must already be in the entry's cache, as this reads index 0
				// without a refresh.
				int iFlags = (int)(de.Properties["userAccountControl"][0]);
				return (iFlags & (int)ADS_USER_FLAG_ENUM.ADS_UF_TRUSTED_FOR_DELEGATION) != 0;
			}
		}

		public void AllowDelegation()
		{
			System.DirectoryServices.DirectoryEntry de = DE();
			int iFlags = (int)(de.Properties["userAccountControl"][0]);
			// OR-ing sets only the delegation bit and leaves every other flag as it was, so
			// repeated calls are harmless.
			iFlags = iFlags | (int)ADS_USER_FLAG_ENUM.ADS_UF_TRUSTED_FOR_DELEGATION;
			de.Properties["userAccountControl"][0] = iFlags;
			de.CommitChanges();
		}

		public TimeSpan? MaxPWDAge()
		{
			DirectorySearcher ser = new DirectorySearcher(DE());
			// A base-scope search reads only this object; it is meant for a domain root, which is
			// where IsPasswordExpired calls it via GetDomain.
			ser.SearchScope = SearchScope.Base;
			ser.Filter = "(distinguishedName=" + EscapeLdapFilterValue(dn) + ")";
			ser.PropertiesToLoad.Add("maxPWDAge");
			SearchResult dm = ser.FindOne();
			Int64 maxAgeTicks;
			try
			{
                maxAgeTicks = (Int64)(dm.Properties["maxPWDAge"][0]);
                // The attribute holds a negative count of 100-nanosecond ticks, so Abs gives the
                // length, for example -36288000000000 becomes 42 days.
                return TimeSpan.FromTicks(Math.Abs(maxAgeTicks));
                
            }
			catch(Exception e)
			{
				// Any cast failure is logged and the caller gets null, which IsPasswordExpired and
				// GetPasswordDaysLeft treat as no expiry limit.
				TraceLog.Instance.TraceWarning(global::ALService.Infrastructure.TraceSubsystem.RemoteControl,
					"Max pwd age: '" + dm.Properties["maxPWDAge"][0] + "' " + e.ToString());
				return null;
			}            
			
		}

		public DateTime LastPWDSet()
		{
			DirectorySearcher ser = new DirectorySearcher(DE());
			ser.SearchScope = SearchScope.Base;
			ser.Filter = "(distinguishedName=" + EscapeLdapFilterValue(dn) + ")";
			ser.PropertiesToLoad.Add("pwdLastSet");
			SearchResult dm = ser.FindOne();
			// The value counts ticks from 1601 while DateTime counts from year 1, which the year
			// shift below lines up; callers compare the result with local DateTime.Now.
			Int64 pwdLastSetTicks = (Int64)(dm.Properties["pwdLastSet"][0]);
			DateTime dt = DateTime.FromBinary(pwdLastSetTicks);
			dt = dt.AddYears(1600); //Because of different epoch
			return dt;

		}

		public bool IsAccountPwdNeverExpires()
		{			
            // GetPropertyValue returns null when the attribute is missing, and unboxing null to
            // int throws.
            int iFlags = (int)GetPropertyValue("userAccountControl");
            return (iFlags & (int)ADS_USER_FLAG_ENUM.ADS_UF_DONT_EXPIRE_PASSWD) != 0;           
		}

		public bool IsPasswordExpired()
		{
			// Any failure, including a missing pwdLastSet, yields false rather than an exception.
			try
			{
                TimeSpan? maxPWDAge = GetDomain().MaxPWDAge();
                if (!maxPWDAge.HasValue)
                    return false;

				// Expired means the never-expires flag is clear and set time plus maximum age is
				// already past, for example set 50 days ago with a 42-day maximum.
				return ( !IsAccountPwdNeverExpires() && 
					( LastPWDSet().Add(maxPWDAge.Value) < DateTime.Now ) );
			}
			catch
			{
				return false;
			}
		}

		public TimeSpan GetPasswordDaysLeft()
		{
            if (IsAccountPwdNeverExpires())
            {
                // This constructor takes days and hours, so 30 days plus 24 hours is a 31-day
                // span.
                return new TimeSpan(30, 24, 0, 0);
            }
                        
            TimeSpan? maxPWDAge = GetDomain().MaxPWDAge();
            if (!maxPWDAge.HasValue)
            {
                return new TimeSpan(30, 24, 0, 0);
            }
            // With a 42-day maximum and a password set 40 days ago this gives 2 days; set 50 days
            // ago it gives -8 days, clamped to zero below.
            TimeSpan daysLeft = maxPWDAge.Value - (DateTime.Now - LastPWDSet());

            if (daysLeft < TimeSpan.Zero)
                return TimeSpan.Zero;
            else
                return daysLeft;
		}

		/// <summary>
		/// Failures are logged and returned rather than thrown, and null means the ADSI SetPassword
		/// call succeeded.
		/// </summary>
		public Exception SetPassword(string newPassword)
		{
			try
			{
                DE().Invoke("SetPassword", new object[] { newPassword });
			}
			catch(Exception e)
			{
				TraceLog.Instance.TraceError(global::ALService.Infrastructure.TraceSubsystem.RemoteControl, e);
				return e;
			}
			return null;
		}

		public bool IsDisabled()
		{
			// Tests bit 0x0002 of userAccountControl, and false is returned when the attribute is
			// not cached.
			return ( ( DE().Properties.Contains("userAccountControl") )&&
				  (((int)DE().Properties["userAccountControl"][0] & 0x0002) != 0)
				);
		}

		public string PrincipialName
		{
			get
			{
                DirectoryEntry de = DE();
                // The cache is refreshed on every read, so the value reflects the server, and ""
                // is returned when it is absent or unreadable.
                de.RefreshCache(new string[] { "userPrincipalName" }); 
				string Principial = "";
				try
				{
                    if (de.Properties.Contains("userPrincipalName"))
						Principial = de.Properties["userPrincipalName"][0].ToString();
				}
				catch { }
				return Principial;
			}
		}

		public string MailNickName
		{
			get
			{
                return DE().Properties["mailNickName"][0].ToString();
			}
		}

		public string SAMAccountName
		{
			get
			{
				return DE().Properties["sAMAccountName"][0].ToString();
			}
		}

		public bool ChekAccessToMailbox(ADNavigator adn)
		{
			if (adn == null)
				return false;
			// This is a case-sensitive culture comparison, unlike Equals, which ignores case.
			return (string.Compare(this.DistinguishedName, adn.DistinguishedName) == 0);
		}

		public ADNavigator HomeMDB()
		{
			object homeMDB = GetPropertyValue("HomeMDB");
			if (homeMDB != null)
				return new ADNavigator(homeMDB.ToString());			
			return null;
		}

		public Guid MailboxGuid
		{
			get
			{
				// Guid(byte[]) reads the bytes in the same order Guid.ToByteArray writes them,
				// which GetObjectByMailboxGuid relies on.
				byte[] bGuid = (byte[])DE().Properties["MsExchMailboxGUID"][0];
				return new Guid(bGuid);				
			}
		}

		public List<ADNavigator> GetObjectsByFilter(string filter)
		{
			List<ADNavigator> returnedValue = new List<ADNavigator>();
			// PageSize 1000 makes FindAll page through results, so large subtrees are returned in
			// full rather than cut off at a single page.
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = filter,
				PageSize = 1000
			};
            using (SearchResultCollection mdbCollection = ser.FindAll())
            {
                foreach (string dn in mdbCollection.Cast<SearchResult>().Select(entry => entry.Properties["DistinguishedName"][0].ToString()))
                {
                    TraceLog.Instance.TraceInformation(global::ALService.Infrastructure.TraceSubsystem.RemoteControl, "Listed: " + dn);
					returnedValue.Add(new ADNavigator(dn));
                }
            }
			return returnedValue;
		}

		public override bool Equals(object obj)
		{
			ADNavigator other = obj as ADNavigator;
			if (other == null)
				return false;
			// Equality is a case-insensitive DN comparison, and GetHashCode hashes the DN the same
			// way.
			return(string.Compare(other.dn,this.dn,true) == 0);			
		}

		public override string ToString()
		{
			return Name;
		}

		public override int GetHashCode()
		{
			// A null dn hashes as the empty string, so a navigator without a path still hashes
			// without throwing.
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(dn ?? string.Empty);
		}

		public void Refresh()
		{
			// Dropping the cached entry makes the next DE() call rebind, which also picks up
			// credentials set since.
			de = null;
		}

		public string DistinguishedName
		{
			get
			{
                return DE().Properties["DistinguishedName"][0].ToString();
            }
		}

		public string Name
		{
			get
			{
				return DE().Properties["Name"][0].ToString();
			}
		}

		public string Cn
		{
			get
			{
				return DE().Properties["cn"][0].ToString();				
			}
		}

		public string Mail
		{
			get
			{
				if (DE().Properties.Contains("mail"))
					return DE().Properties["mail"][0].ToString();
				return "";
			}
		}

		public bool HasMail
		{
			get
			{
				try
				{
					return (DE().Properties["mail"].Count > 0 && DE().Properties["mail"][0].ToString() != "");
				}
				catch { }
				return false;				
			}
		}

		public int MsExchRecipientDisplayType
		{
			get
			{
                DirectoryEntry de = DE();
                de.RefreshCache(new string[] { "msExchRecipientDisplayType" });
                if (de.Properties.Contains("msExchRecipientDisplayType"))
                {
                    return (int)de.Properties["msExchRecipientDisplayType"][0];
                }
                return -1;                
			}
		}

		public string CanonicalName
		{
			get
			{
                DirectoryEntry de = DE();
                // The refresh is needed because canonicalName is constructed by the server and is
                // loaded into the cache only when requested by name.
                de.RefreshCache(new string[] { "canonicalName" }); 
				string canonicalName = de.Properties["canonicalName"][0].ToString();
				//Delete last "/" in string
				if (canonicalName.Length == 0)
					return canonicalName;
				// A trailing slash is dropped, for example "corp.example/Users/" becomes
				// "corp.example/Users".
				if(canonicalName[canonicalName.Length - 1] == '/')
				{
					canonicalName = canonicalName.Remove(canonicalName.Length - 1);
				}
				return canonicalName;
			}
		}

		public Guid GUID
        {
			get
			{
				byte[] bGuid = (byte[])DE().Properties["objectGUID"][0];
                return new Guid(bGuid);
			}
		}

		public SecurityIdentifier SID
		{
			get
			{
				byte[] bSID = (byte[])DE().Properties["objectSID"][0];
				return new SecurityIdentifier(bSID, 0);
			}
		}
		
		public string GetSDDL()
		{			
			// Only the access-control section of the descriptor is rendered, not owner, group or
			// audit entries.
			return  DE().ObjectSecurity.GetSecurityDescriptorSddlForm(AccessControlSections.Access);
			
		}

		public ADNavigator GetDomain()
		{
			// The greedy match runs from the first "DC=" to the end, so
			// "CN=u1,OU=Staff,DC=corp,DC=example" gives "DC=corp,DC=example".
			return new ADNavigator(Regex.Matches(DistinguishedName, "DC=.*")[0].Value);
		}

		public ADNavigator GetConfiguration()
		{
			return new ADNavigator("CN=Configuration," +Regex.Matches(DistinguishedName, "DC=.*")[0].Value);
		}

		public string GetDomainNetbiosName()
		{
			DirectorySearcher ser = new DirectorySearcher(GetConfiguration().DE());
			// A crossRef matches only when its nCName equals this DN exactly, so this gives a name
			// only for a domain root, such as one returned by GetDomain; otherwise "".
			ser.Filter = "(&(objectClass=crossRef)(nCName=" + EscapeLdapFilterValue(DistinguishedName) + "))";
			ser.PropertiesToLoad.Add("nEtbiosName");			
			SearchResult dm = ser.FindOne();
			if (dm != null)
			{
				if(dm.Properties.Contains("nEtbiosName"))
					return dm.Properties["nEtbiosName"][0].ToString();
			}
			return "";

		}

		/// <summary>
		/// Return DirectoryEntry for current ADNavigator
		/// </summary>
		public DirectoryEntry DE()
		{
			// The entry is bound lazily once and cached; later calls reuse it until Refresh clears
			// it.
			if(de == null)
			{
				if (userName == null)
					de = new DirectoryEntry("LDAP://" + dn);
				else
					de = new DirectoryEntry("LDAP://" + dn, userName, password);
			}
			// A missing distinguishedName is only traced, and the entry is still returned.
			if(!de.Properties.Contains("distinguishedName"))
			{
				TraceLog.Instance.TraceInformation(global::ALService.Infrastructure.TraceSubsystem.RemoteControl,
					"Can not read distinguished name property from " + dn);				
			}
			return de;
		}
				
		/// <summary>
		/// Return immediate parent
		/// </summary>
		public ADNavigator GetParent()
		{
			return new ADNavigator(DE().Parent);

		}

		public ADNavigator GetParentExchangeServer()
		{
			ADNavigator current = this;
			// The walk has no depth limit: it stops only at an ancestor of class
			// msExchExchangeServer, or when a call throws.
			while(!current.IsExchangeServer())
			{
				current = current.GetParent();
			}
			return current;

		}

		public bool IsObjectCalss(string className)
		{
            // Class names are compared without regard to case against every value of objectClass.
            return GetPropertyValues("objectClass").Cast<string>().Any(cName => String.Compare(cName, className, true) == 0);
		}

		/// <summary>
		/// Returns true if current object is exchange server
		/// </summary>
		public bool IsExchangeServer()
		{
			return IsObjectCalss("msExchExchangeServer");
		}

		/// <summary>
		/// Set specified LDAP property with defined value
		/// </summary>
		public void SetPropertyValue(string propertyName,Object value)
		{
			try
			{
				DirectoryEntry de = DE();
				// A present attribute has its first value replaced and others kept, while a
				// missing one gets the value added; the change is committed at once.
				if (de.Properties.Contains(propertyName))
				{
					de.Properties[propertyName][0] = value;
				}
				else
				{
					de.Properties[propertyName].Add(value);
				}
				de.CommitChanges();
			}
			catch
			{
				throw new ADNavigatorException(string.Format("Can't set property {0} for {1} to {2}.",dn,propertyName,value));
			}
		}

		/// <summary>
		/// Like Get-ItemProperty in shell
		/// </summary>
		public object GetPropertyValue(string propertyName)
		{
			DirectoryEntry de = DE();
			Object v = null;
			// The cached value is used when present; otherwise only this one attribute is fetched,
			// and null means it does not exist on the object.
			if (de.Properties.Contains(propertyName))
			{
				// Fast
				v = de.Properties[propertyName][0];
			}
			else
			{
				// Slow
				de.RefreshCache(new string[] { propertyName }); 
				if (de.Properties.Contains(propertyName))
				{
					v = de.Properties[propertyName][0];
				}
			}
			return v;
		}

		public PropertyValueCollection GetPropertyValues(string propertyName)
		{
			try
			{
				DirectoryEntry de = DE();
				// No refresh is done here, so an attribute the cache has not loaded is reported as
				// null.
				return de.Properties.Contains(propertyName) ? de.Properties[propertyName] : null;
			}
			catch
			{
				throw new ADNavigatorException(string.Format("Can't get property {0} from {1}.", dn, propertyName));
			}
		}
		
		/// <summary>
		/// Export NestedObjects to List
		/// </summary>
		public List<ADNavigator> GetObjectsByClass(string className)
		{
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(objectClass=" + className + ")",
				PageSize = 1000
			};
            using (SearchResultCollection mdbCollection = ser.FindAll())
                return mdbCollection.Cast<SearchResult>().Select(entry => new ADNavigator(entry.Properties["DistinguishedName"][0].ToString())).ToList();
		}

		/// <summary>
		/// Export NestedObjects to List with preload properties
		/// </summary>
		public List<ADNavigator> GetObjectsByClass(string className, string[] propertiesToLoad)
		{
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(objectClass=" + className + ")",
				PageSize = 1000
			};
			foreach (string prop in propertiesToLoad)
				ser.PropertiesToLoad.Add(prop);

			// Results are built from the DN, so it is loaded even when the caller's list omits it.
			ser.PropertiesToLoad.Add("distinguishedName"); // Required, the results are built from it
            using (SearchResultCollection mdbCollection = ser.FindAll())
                return mdbCollection.Cast<SearchResult>().Select(entry => new ADNavigator(entry.Properties["DistinguishedName"][0].ToString())).ToList();
		}		

		/// <summary>
		/// Return list of properties values for specified objects
		/// </summary>
		public List<string> GetObjectPropertiesByClass(string className, string propertyName)
		{
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree
			};
			ser.PropertiesToLoad.Add(propertyName);
			ser.Filter = "(objectClass=" + className + ")";
			ser.PageSize = 1000;
			// Objects lacking the attribute are skipped, and only the first value of each is
			// returned.
			using (SearchResultCollection mdbCollection = ser.FindAll())
                return mdbCollection.Cast<SearchResult>().Where(entry => entry.Properties.Contains(propertyName)).Select(
                    entry => entry.Properties[propertyName][0].ToString()).ToList(); 
								
		}

		/// <summary>
		/// Return ADNavigator using object SID
		/// </summary>
		public ADNavigator GetObjectBySID(SecurityIdentifier SID)
		{
			ADNavigator res = null;
			// The SID is turned into its binary form and each byte escaped, since objectSid is
			// matched as raw bytes.
			byte[] sidBytes = new byte[SID.BinaryLength];
			SID.GetBinaryForm(sidBytes, 0);
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(objectSid=" + BytesToString(sidBytes) + ")"
			};
			SearchResult dm = ser.FindOne();
			if (dm != null)
			{
				res = new ADNavigator((string)dm.Properties["DistinguishedName"][0]);
			}
			return res;
		}

		public void Delete()
		{
			DirectoryEntry de = DE();
            // DeleteTree removes the object together with every child object below it.
            de.DeleteTree();
			de.CommitChanges();
		}

		/// <summary>
		/// Return ADNavigator using object mailbox guid.
		/// </summary>
		public ADNavigator GetObjectByMailboxGuid(Guid mailboxGuid)
		{
			ADNavigator res = null;
			// ToByteArray yields the same byte order that MailboxGuid reads back, so the filter
			// matches the stored binary attribute.
			byte[] guidBytes = mailboxGuid.ToByteArray();
			
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(msExchMailboxGuid=" + BytesToString(guidBytes) + ")"
			};
			SearchResult mailbox = ser.FindOne();
			if (mailbox != null)
			{
				res = new ADNavigator((string)mailbox.Properties["DistinguishedName"][0]);
			}
			return res;
		}

		public ADNavigator GetObjectByMailboxNickName(string mailboxNickName)
		{
			ADNavigator res = null;

			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(mailNickName=" + EscapeLdapFilterValue(mailboxNickName) + ")"
			};
			SearchResult mailbox = ser.FindOne();
            if (mailbox != null)
            {
                res = new ADNavigator((string)mailbox.Properties["DistinguishedName"][0]);
            }
            return res;
		}

		/// <summary>
		/// Export NestedObjects to List
		/// </summary>
		public List<ADNavigator> GetObjectsByClassAndName(string ClassName,string Name)
		{
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				Filter = "(&(objectClass=" + ClassName + ")(name=" + EscapeLdapFilterValue(Name) + "))"
			};
            using (SearchResultCollection mdbCollection = ser.FindAll())
                return mdbCollection.Cast<SearchResult>().Select(entry => new ADNavigator(entry.Properties["DistinguishedName"][0].ToString())).ToList();
        }

		public bool IsExists()
		{
			// Binds with the process's own credentials, not those from SetUser.
			return CheckPath(dn);
		}

		protected List<ADNavigator> GetExchangeOrganizationRecipientPolices()
		{
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				SearchScope = SearchScope.Subtree,
				Filter = "(objectClass=msExchRecipientPolicy)"
			};
            using (SearchResultCollection mdbCollection = ser.FindAll())
                return mdbCollection.Cast<SearchResult>().Select(entry => new ADNavigator(entry.Properties["DistinguishedName"][0].ToString())).ToList();
        }

		public List<string> GetExchangeOrganizationRecipientPolicyGatewayProxySMTP()
		{
			List<string> result = new List<string>();
            foreach (PropertyValueCollection objPropertyVals in
                    GetExchangeOrganizationRecipientPolices().Select(adn => adn.GetPropertyValues("gatewayProxy")))
            {
                if (objPropertyVals == null)
                    continue;
                // Only values starting with "smtp" in any case are kept, and the text after the
                // first '@' is taken, so "SMTP:@corp.example" gives "corp.example"; without '@',
                // IndexOf is -1 and the whole string is kept.
                result.AddRange(objPropertyVals.Cast<string>().Where(s => s.StartsWith("smtp", StringComparison.CurrentCultureIgnoreCase)).Select(s => s.Substring(s.IndexOf('@') + 1)));
            }
            return result;
		}

		/// <summary>
		/// Return user object using his SAMAccount name.
		/// </summary>
		public ADNavigator GetUserBySAMAccountName(string sAMAccountName)
		{
			DirectorySearcher ser = new DirectorySearcher(DE())
			{
				Filter = "(&(objectClass=user)(sAMAccountName=" + EscapeLdapFilterValue(sAMAccountName) + "))"
			};
			SearchResult dm = ser.FindOne();
			if (dm != null)
			{
				return new ADNavigator((string)dm.Properties["distinguishedName"][0]);
			}
			else
				return null;
        }

		public static bool CheckPath(string path)
		{
			// Any bind failure, or an entry without distinguishedName, counts as not existing.
			bool res = true;
			try
			{
				DirectoryEntry entry = new DirectoryEntry("LDAP://" + path);
				if (!entry.Properties.Contains("distinguishedName"))
				{
					res = false;
				}
			}
			catch
			{
				res = false;
			}
			return res;
		}

		public static string GetDistinguishedName(string path)
		{
			// On failure the error is logged and "" is returned, which callers test with
			// IsNullOrEmpty.
			string res = "";
			try
			{
				DirectoryEntry entry = new DirectoryEntry("LDAP://" + path);
				if (entry.Properties.Contains("distinguishedName"))
				{
					res = entry.Properties["distinguishedName"][0].ToString();
				}
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(global::ALService.Infrastructure.TraceSubsystem.RemoteControl,
					"Error on " + path + ": " + e);
			}
			return res;
		}

		/// <summary>
		/// Each byte becomes a backslash and two lowercase hex digits, so {0x01, 0xAB} gives
		/// "\01\ab", the form an LDAP filter needs to match binary attributes.
		/// </summary>
		public static string BytesToString(byte[] data)
		{
			StringBuilder sb = new StringBuilder();
			foreach (byte b in data)
			{
				sb.Append(@"\");
				sb.AppendFormat("{0:x2}", b);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Backslash, asterisk, parentheses and NUL are written as backslash-hex escapes so user
		/// text cannot change the filter's structure; "a*(b" becomes "a\2a\28b", and null stays
		/// null.
		/// </summary>
		private static string EscapeLdapFilterValue(string value)
		{
			if (value == null)
				return null;
			StringBuilder sb = new StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': sb.Append(@"\5c"); break;
					case '*': sb.Append(@"\2a"); break;
					case '(': sb.Append(@"\28"); break;
					case ')': sb.Append(@"\29"); break;
					case '\0': sb.Append(@"\00"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}
				
	}
}

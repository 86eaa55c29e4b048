using System;
using System.DirectoryServices;
using System.Security.Principal;
using ALService.Infrastructure;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;
using EllaVanLib;

namespace ALService.RemoteControl.Listeners.MSExchange
{
    public class JournalUser :IComparable
    {
        string pDomain;
        string pUserName;
        string pPassword;

        bool pIsOwn;

        public string Name
        {
            get
            {
                return pUserName;
            }
        }

        public string Password
        {
            get
            {
                return pPassword;
            }
        }

        public string Domain
        {
            get
            {
                return pDomain;
            }
        }

        public bool IsOwn
        {
            get
            {
                return pIsOwn;
            }
            set
            {
                pIsOwn = value;
            }
        }

        /// <summary>
        /// Follows user, then its homeMDB, then the Exchange server that owns that store; null if
        /// the user or homeMDB is missing.
        /// </summary>
        public ADNavigator GetUserMailboxServer()
        {
            ADNavigator user = ADNavigator.User(pDomain, pUserName);
            if (user == null)
                return null;

            ADNavigator homeMdb = user.HomeMDB();
            if (homeMdb == null)
                return null;

            return homeMdb.GetOwningExchange();
        }

        /// <summary>
        /// Checks run in order, and the first one that fails gives the state: existence, mailbox,
        /// password expiry, then logon with the stored credentials.
        /// </summary>
        public JournalUserState GetState()
        {
            ADNavigator user = null;
            try
            {
                user = ADNavigator.User(pDomain, pUserName);
            }
            catch (Exception ex)
            {
                // An AD lookup error is only logged, so the user is then reported as NotExists.
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, ex);
            }

            bool userExists = (user != null) && user.IsExists();
            bool userHasMail = false;
            if (userExists)
            {
                userHasMail = user.HasMail;
            }

            if (!userExists)
                return JournalUserState.NotExists;
            if (!userHasMail)
                return JournalUserState.HasNoMailbox;
            if (user.IsPasswordExpired())
                return JournalUserState.PasswordExpired;

            string errorMessage = "";
            bool credentialsValid = Win32SDK.CheckSchedTaskAccount(pDomain, pUserName, pPassword, ref errorMessage);
            if (!credentialsValid)
                return JournalUserState.InvalidCredentials;
            return JournalUserState.Ok;
        }

        public string DistinguishedName
        {
            get
            {
                ADNavigator user = ADNavigator.User(pDomain, pUserName);
                return user.DistinguishedName;
            }
        }

        public SecurityIdentifier SID
        {
            get
            {
                ADNavigator user = ADNavigator.User(pDomain, pUserName);
                return user.SID;
            }
        }

        public JournalUser(string domain, string userName, string password, bool isOwn)
        {
            pDomain = domain;
            pUserName = userName;
            pPassword = password;
            pIsOwn = isOwn;
        }

        /// <summary>
        /// Orders users by distinguished name; any error, or an object that is not a JournalUser,
        /// gives -1.
        /// </summary>
        public int CompareTo(object obj)
        {
            try
            {
                if (obj is JournalUser)
                {
                    return String.Compare(this.DistinguishedName, ((JournalUser) obj).DistinguishedName);
                }
            }
            catch
            {
            }
            return -1;
        }
    }
}

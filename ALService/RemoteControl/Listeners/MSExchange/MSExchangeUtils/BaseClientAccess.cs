/*
 * Abstract base for Exchange client access roles that stores the server and the accessing
 * account's credentials. Subclasses create mailboxes through InitMailbox. It also keeps a lazily
 * created map of failed mailboxes keyed by user name.
 */
using System;
using System.Collections.Generic;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
    public abstract class BaseClientAccess : IExchangeClientAccessRole
    {
        #region fields
        protected IExchangeServer PServer;
        private Dictionary<string, Exception> pFailedMailboxes;
        protected string PUserName;
        protected string PUserPassword;
        protected string PUserDomain;
        #endregion

        #region c-tors            
        protected BaseClientAccess(IExchangeServer server, string userDoamin,
            string userName, string userPassword)
        {
            PUserDomain = userDoamin;
            PUserName = userName;
            PUserPassword = userPassword;
            PServer = server;
        }       
        #endregion

        public IExchangeServer Server { get { return PServer; } }

        /// <summary>
        /// Delegates to the subclass's InitMailbox; nothing is cached here.
        /// </summary>
        public IExchangeMailbox GetMailBox(ADNavigator user)
        {
            return InitMailbox(user);
        }

        protected abstract IExchangeMailbox InitMailbox(ADNavigator user);

        /// <summary>
        /// Creates the map on first use and otherwise empties it.
        /// </summary>
        protected void ClearFailedMailboxes()
        {
            if (pFailedMailboxes == null)
            {
                pFailedMailboxes = new Dictionary<string, Exception>();
                return;
            }
            pFailedMailboxes.Clear();
        }

        protected void AddMailboxToFailed(ADNavigator user, Exception ex)
        {
            if (pFailedMailboxes == null)
            {
                pFailedMailboxes = new Dictionary<string, Exception>();
            }
            // Dictionary.Add throws ArgumentException if the same user name is already recorded
            // and ClearFailedMailboxes has not run since.
            pFailedMailboxes.Add(user.Name, ex);
        }

        public string AccessorUserName { get { return PUserName;}}

        public string AccessorUserDoamin { get { return PUserDomain; } }

        public string AccessorUserPassword { get { return PUserPassword; } }

    }
}

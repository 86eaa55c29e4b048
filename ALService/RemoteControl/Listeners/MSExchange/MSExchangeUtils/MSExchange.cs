/*
 * Abstractions over an Exchange server reached through directory objects. A server yields a client
 * access role, optionally from explicit accessor domain, name and password. The role opens a
 * user's mailbox from an ADNavigator, and the mailbox exposes its folders and inbox. A folder
 * lists message stubs, either all at once or by page, and each stub can be opened as an
 * IMailMessage, marked read or deleted.
 */
using System;
using System.Collections.Generic;
using ALService.RemoteControl.Listeners.MSExchange.ADUtils;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
    /// <summary>
    /// Values are distinct bits that combine, e.g. Mailbox | ClientAccess is 0x06; None is 0, so
    /// test a role with (roles &amp; role) != 0 rather than equality.
    /// </summary>
    [Flags]
    public enum ExchangeServerRoles
    {
        None             = 0x00,
        Mailbox          = 0x02,
        ClientAccess     = 0x04,
        UnifiedMessaging = 0x10,
        HubTransport     = 0x20,
        EdgeTransport    = 0x40,
    }

    /// <summary>
    /// Stored as a byte; 0 has no name, so default(ExchangeServerVersion) matches no member.
    /// </summary>
    public enum ExchangeServerVersion : byte
    {
        Exch3  = 1,
        Exch7  = 2,
        Exch10 = 4,
    }

    public interface IExchangeServer
    {
        bool UseSecure { get; }
        string ServerName { get; }
        List<ADNavigator> MailStores();
        bool IsOnLine();
        ExchangeServerVersion Version { get; }
        ADNavigator GetADN();
        IExchangeClientAccessRole GetClientAccessRole(string accessorDomain, string accessorname, string accessorPassword);
        IExchangeClientAccessRole GetClientAccessRole();
    }

    public interface IExchangeClientAccessRole
    {
        IExchangeMailbox GetMailBox(ADNavigator user);
        IExchangeServer Server { get; }
        string AccessorUserName { get; }
        string AccessorUserDoamin { get; }
        string AccessorUserPassword { get; }
    }

    public interface IExchangeMailbox
    {
        List<IExchangeMailFolder> Folders { get; }
        string Name { get; }
        IExchangeClientAccessRole Server { get; }
        IExchangeMailFolder GetInbox();
        string DistingushedName { get; }
    }

    public interface IExchangeMailFolder
    {
        IMessageSet GetMessages();
        /// <summary>
        /// The paged overload returns one page as a List, while GetMessages() returns the whole set
        /// as an IMessageSet with a Count.
        /// </summary>
        List<IMailMessageStub> GetMessages(int page, int pageSize);
        string Name { get; }
        IExchangeMailbox Mailbox { get; }
    }

    /// <summary>
    /// Коллекция сообщений, полученная через интерфейс IExchangeIndexStoreWithMailRoot
    /// </summary>
    public interface IMessageSet : IEnumerable<IMailMessageStub>
    {
        int Count { get; }
    }

    public interface IMailMessageStub
    {
        void Delete();
        void SetAsRead();
        IMailMessage Open();
    }

}

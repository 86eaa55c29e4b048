/*
 * Mail item abstractions: IMailMessage joins index info, header fields, item details and stream
 * access with the message text and sender. JournalUserState names the possible states of a journal
 * user, from NotExists to Ok.
 */
using System;
using System.IO;

namespace ALService.RemoteControl.Listeners.MSExchange
{
    public enum JournalUserState
    {
        NotExists,
        HasNoMailbox,
        PasswordExpired,
        InvalidCredentials,
        Ok

    }

    public enum MailItemType
    {
        Message, 
        File
    }

    /// <summary>
    /// IMSGIndexInfo and IMailAttachment declare no members.
    /// </summary>
    public interface IMSGIndexInfo
    {
    }

    public interface IMailAttachment
    {
    }

    public interface IMSGInfo
    {
        DateTime MsgDateField { get; }
        string IDField { get; }
        string Subject { get; }
    }

    public interface IMailItem
    {
        string Name { get; }
        MailItemType MailItemType { get; }
        int Size { get; }
        string AttachPath { get; }
    }

    public interface IMailMessage: IMSGIndexInfo, IMSGInfo, IMailItem, IStreamed
    {
        string Text { get; }
        string From { get; }
    }

    public interface IStreamed
    {
        Stream GetStream();
    }

}

/*
 * Enumerations for MIME parsing: part content kinds, content disposition, body format and transfer
 * encoding.
 */
namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public enum MIMEMessageContentType
    {
        Text,
        HTML,
        Alternative,
        Mixed,
        Message,
        Att,
        Relative,
        SkipingPart,
        Report,
        EndOfPart,
    }

    public enum MIMEMessageContentDisposition { Attachment, Inline }

    /// <summary>
    /// Text and HTML start at 1 and Unknown is -1; 0 has no name, so a default value matches no
    /// member.
    /// </summary>
    public enum BodyFormatType { Text = 1, HTML = 2, Unknown = -1 }

    public enum ContentEncoding { Base64, Binary, QuotedPrintable}
}

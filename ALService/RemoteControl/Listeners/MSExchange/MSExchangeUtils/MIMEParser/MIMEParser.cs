namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    using System.IO;

    /// <summary>
    /// Wraps an .eml stream; the reader is created once, so GetMessage reads on from wherever the
    /// previous call stopped.
    /// </summary>
    public class MIMEParser
    {
        #region Members

        private readonly MIMEDocumentStreamReader pLines;
        #endregion

        public MIMEParser(Stream emlFile)
        {
            pLines = new MIMEDocumentStreamReader(emlFile);
        }

        #region Public Methods

        public MIMEMessage GetMessage(bool isOfline)
        {
            return MIMEMessage.Extract(pLines, isOfline);
        }
        #endregion
    }
}

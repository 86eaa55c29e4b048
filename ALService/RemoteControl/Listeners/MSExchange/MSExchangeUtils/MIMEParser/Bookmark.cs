/*
 * Captures the reader's position when created as the start and, on the first LockBookmark call,
 * the current position as the end. Length and GetStream describe that span. Until the bookmark is
 * locked, Length is computed against -1.
 */
namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
public class Bookmark
{
	// Fields
    public Bookmark(MIMEDocumentStreamReader reader)
    {
        pParent = reader;
        pStart = reader.Position;
    }
	private long pEnd = -1;
	private readonly MIMEDocumentStreamReader pParent;
	private readonly long pStart;
	
	/// <summary>
	/// Only the first call fixes the end; later calls leave it unchanged.
	/// </summary>
	public void LockBookmark()
    {
        if (pEnd == -1)
        {
            pEnd = pParent.Position;
        }
    }
	
	// Properties
    public long Length
    {
        get
        {
            return(pEnd - pStart);
        }
    }
	public long Start
    {
        get
        {
            return(pStart);
        }
    }
	
	public UnClosableStream GetStream()
	{
	    return(pParent.GetSubStream(this));
	}
}
}

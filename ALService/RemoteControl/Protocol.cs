/*
 * Mail access protocols; POP3 is 0, the default value.
 */
namespace ALService.RemoteControl
{
    public enum Protocol
    {
        POP3,
        MSExchange
    }
}

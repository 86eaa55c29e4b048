/*
 * Allow or deny outcome for an access entry, with NotSpecified at 0 as the default.
 */
namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
    public enum AccessParserAType
    {
        NotSpecified,
        Allow,
        Deny
    }
}

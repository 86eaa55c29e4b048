namespace ALService.RemoteControl.Listeners.MSExchange.ADUtils
{
    /// <summary>
    /// userAccountControl bits read and set by ADNavigator (the ADS_USER_FLAG_ENUM values of the
    /// Active Directory Service Interfaces).
    /// </summary>
    public enum ADS_USER_FLAG_ENUM
    {
        ADS_UF_DONT_EXPIRE_PASSWD = 0x10000,
        ADS_UF_TRUSTED_FOR_DELEGATION = 0x80000
    }
}

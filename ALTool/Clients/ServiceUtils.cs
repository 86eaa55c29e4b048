/*
 * Resolves a SID with a new UtilsServiceClient for each call, disposed by the using block when the
 * call returns.
 */
using System.Windows;
using ALTool.ALService;
using System.Net.NetworkInformation;
using System.ServiceModel;

namespace ALTool.Clients
{
    static class ServiceUtils
    {
        public static string ResolveSID(string sid)
        {
            using (var client = new UtilsServiceClient())
            {
                return client.ResolveSID(sid);
            }
        }
    }
}

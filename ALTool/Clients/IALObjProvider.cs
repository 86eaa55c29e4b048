/*
 * Contract for checking whether an object with the given SID string is present.
 */
using System.ServiceModel;
using System.Security.Permissions;
using System.Windows;
using ALTool.Logs;
using ALTool.Utils;

namespace ALTool.Clients {
	interface IALObjProvider {
        bool ContainsALObjWithSID(string sid);
	}
}

/*
 * Exposes ILManager's per-SID lookup of DCSpyEventArgs through an instance method.
 */
using ALService.EventWatch;

namespace ALService.Examination
{
	public class ILFacade
	{
		public DCSpyEventArgs[] Logons(string sid)
		{
			return ILManager.Instance.GetILForSid(sid);
		}
	}
}

using ALTool.ALService;
using System;

namespace ALTool.Utils
{
   /// <summary>
   /// Event data that carries the LicenseInfo from a service fault to LicenseException handlers.
   /// </summary>
   public class LicenseInfoEventArgs: EventArgs
    {
       public LicenseInfo LicenseInfo { get; private set; }

       public LicenseInfoEventArgs( LicenseInfo info )
       {
           LicenseInfo = info;
       }
    }
}

/*
 * Picks the event-watcher creator from two registry settings under the product key in HKLM: UseWMI
 * selects the WMI-based creator or the event-log one, and ReadLogHours is copied onto whichever
 * creator is built.
 */
using System;
using Microsoft.Win32;
using EllaVanLib;
using ALService.Infrastructure;
using ALService.Properties;
using System.ServiceModel;

namespace ALService.EventWatch.Factory
{
    class CreatorsFactory
    {
        public IEventWatcherCreator GetEventWatcherCreator()
        {
            IEventWatcherCreator creator;
            if (UseWMI)
                creator = new WMIWatcherCreator();
            else
                creator = new EventLogWatcherCreator();
            creator.ReadLogHours = ReadLogHours;
            return creator;
        }


        internal static bool UseWMI
        {
            get
            {
                try
                {
                    RegistryKey key = DB_Utils.GetOrCreateWorkedRegistryKey(
                                @"Ellavan\" + Resources.ProductCode,
                                    Registry.LocalMachine);
                    // An absent value counts as 1, so WMI is the default; any failure, such as a
                    // value that is not an integer, is logged and also yields WMI.
                    int useWMI = (int)key.GetValue("UseWMI", 1);
                    return useWMI != 0;
                }
                catch (Exception err)
                {
                    TraceLog.Instance.TraceWarning(Infrastructure.TraceSubsystem.Core, err);
                    return true;
                }
            }
        }

        private static int ReadLogHours
        {
            get
            {
               int result = 1;
               try
                {
                    // Registry.GetValue takes the key's full path from Name; a missing value gives
                    // 24, while a read or cast failure keeps the initial 1.
                    result = (int)Registry.GetValue(
                        DB_Utils.GetOrCreateWorkedRegistryKey(@"Ellavan\" + Resources.ProductCode, Registry.LocalMachine).Name,
                     "ReadLogHours", 24);
                }
               catch (Exception err)
               {
                   TraceLog.Instance.TraceWarning(TraceSubsystem.Monitoring, err);
               }
               return result;
            }
        }
    }
}

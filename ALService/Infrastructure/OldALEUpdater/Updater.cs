/*
 * Migrates files from an older installation at service start. It replaces the license and converts
 * alinfo.bin into alinfo.xml and settings.xml in the current directory. Each public step traces
 * its own exceptions instead of throwing, so startup continues when migration fails.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using ALService.Entities.ALInfos;

namespace ALService.Infrastructure.OldALEUpdater
{
    public class Updater
    {
        public void ReplaceLicense()
        {
            try
            {
                var licReplacer = new LicenseReplacer();
                licReplacer.ReplaceLicense();
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Updating, e.ToString());
            }
        }

        private void Write(object obj, string path)
        {
            if (obj == null)
                return;

            // FileMode.Create truncates an existing file, and the serializer is built for the
            // object's runtime type. A null object writes nothing.
            using (var fileStream = File.Open(path, FileMode.Create))
            {
                var serializer = new DataContractSerializer(obj.GetType());
                serializer.WriteObject(fileStream, obj);
            }
        }

        public ALInfoData GetALInfo(string infoPath)
        {
            if (File.Exists(infoPath))
            {
                // Returns null when the file is absent. Otherwise the whole file is read and
                // parsed before it is returned.
                var alinfoData = new ALInfoData(File.ReadAllBytes(infoPath));
                alinfoData.Parse();
                return alinfoData;
            }
            return null;
        }

        public void UpdateSettings()
        {
            try
            {
                // These paths depend on the current directory, which OnStart sets before calling
                // this method.
                string currentDirectory = Environment.CurrentDirectory;
                var alinfoPath = Path.Combine(currentDirectory, @"alinfo.bin");
                if (!File.Exists(alinfoPath))
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.Updating,
                        "File ALINFO.BIN doesnt exist, skipping");
                    return;
                }
                var alinfoXMLPath = Path.Combine(currentDirectory, @"alinfo.xml");
                var settingsXMLPath = Path.Combine(currentDirectory, @"settings.xml");
                // An existing settings.xml means conversion has already run, so alinfo.bin is left
                // as it is.
                if (File.Exists(settingsXMLPath))
                {
                    TraceLog.Instance.TraceInformation(TraceSubsystem.Updating, "File SETTINGS.XML exists, skipping...");
                    return;
                }

                var info = GetALInfo(alinfoPath);
                if (info != null)
                {
                    try
                    {
                        // alinfo.bin is deleted only after both writes succeed. If the first write
                        // fails, the next start retries; once settings.xml exists, later starts
                        // skip conversion.
                        Write(info.ALObjects, alinfoXMLPath);
                        Write(info.Settings, settingsXMLPath);
                        File.Delete(alinfoPath);
                    }
                    catch (Exception e)
                    {
                        TraceLog.Instance.TraceWarning(TraceSubsystem.Updating, e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Updating, e);
            }
        }
    }
}

/*
 * Holds the service configuration, serialized as a data contract: managed objects, notification
 * settings, remote-control listener settings and security entities.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Net.Mail;
using System.Runtime.Serialization;
using System.Security.Principal;
using ALService.Entities.ManagedObjects;
using ALService.Infrastructure;
using ALService.RemoteControl;
using ALService.Security;


namespace ALService
{
    [DataContract]
    public class Settings
    {
        private const string helpdeskOp = "EllaVan Account Help Desk";
       
        /// <summary>
        /// Fills defaults for new settings: SMTP port 25, a fixed sender address, a disabled
        /// listener on port 110, and two security entities. If read back with
        /// DataContractSerializer, which does not run constructors, these defaults are not applied.
        /// </summary>
        public Settings()
        {
            ManagedObjects = new HashSet<ManagedObject>();
            Notifications = new NotificationsSettings();
            ListenSettings = new RemoteControlSettings();
            Notifications.SMTPPort = 25;
            Notifications.FromAddress = @"ale@example.com";
            ListenSettings.Port = 110;
            ListenSettings.IsEnabled = false;
            SecurityEntities = new List<SecurityEntity>();

            // Translating the well-known SID gives the local name of the built-in Administrators
            // group, in the system's language.
            string adminsname =
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null).
                Translate(typeof(NTAccount)).Value;

            SecurityEntities.Add(new SecurityEntity(adminsname, "Administrators"));

            // The help-desk entity is added under a fixed account name with the HelpDeskOperators
            // role.
            SecurityEntities.Add(new SecurityEntity(helpdeskOp, "HelpDeskOperators"));
        }

        private void SetDefaultManagedObject()
        {
            try
            {
                Domain domain = Domain.GetCurrentDomain();
                ManagedObjects.Add(new ManagedObject { Kind = ManagedObjectTypes.PDCOnly, Name = domain.Name });
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
            }

        }


        [DataMember]
        public HashSet<ManagedObject> ManagedObjects { get; set; }
        [DataMember]
        public NotificationsSettings Notifications { get; set; }
        [DataMember]
        public List<SecurityEntity> SecurityEntities { get; set; }
        [DataMember]
        public RemoteControlSettings ListenSettings{ get; set; }
}
}

/*
 * Forwards settings requests to the settings service: each internal method wraps one
 * ISettingsManager call in a lambda and hands it to the inherited ServiceAction, returning
 * whatever that gives back.
 */
using System.Collections.Generic;



using ALTool.ALService;



namespace ALTool.Clients

{
    /// <summary>
    /// Client for the settings service; each call goes through ServiceAction with the shown
    /// fallback flags.
    /// </summary>
    class SettingsClient : DefaultServiceClient<ALService.SettingsManagerClient, ALService.ISettingsManager>

    {

        public SettingsClient() : base(null)

        {

        }



        /// <summary>
        /// Builds a fresh SettingsManagerClient on each call; this class keeps no proxy of its own.
        /// </summary>
        protected override SettingsManagerClient CreateClient()

        {
            return new SettingsManagerClient();
        }



        internal bool WasSetup()

        {

            return this.ServiceAction((x) => x.WasSetup(), false);

        }



        internal bool ResetSettings(List<ManagedObject> managedObjects)

        {

            // The managedObjects list is captured by the lambda as given; it is neither copied nor
            // checked here.
            return this.ServiceAction((x) => x.ResetSettings(managedObjects), false);

        }

        internal void SetNotificationsSettings(NotificationsSettings notificationsSettings)

        {

            // Uses the three-argument ServiceAction overload and discards any result.
            ServiceAction(x => x.SetNotificationsSettings(notificationsSettings), false, false);

        }



        internal NotificationsSettings GetNotificationsSettings()
        {
            return this.ServiceAction(x => x.GetNotificationsSettings(), false);
        }



        internal List<ManagedObject> GetManagedObjects()
        {
            return this.ServiceAction(x => x.GetManagedObjects(), false);
        }

    }

}

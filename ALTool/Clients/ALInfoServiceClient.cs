/*
 * Wraps a duplex WCF client for the AL info service. Each member forwards one call through the
 * inherited ServiceAction helper. Notifications pushed by the service reach the constructor's
 * callback through the InstanceContext built in CreateClient. LoadAllObjects replays a bulk fetch
 * through that same callback, so the consumer handles initial loads and live changes in one place.
 */
using System;
using System.Linq;
using ALTool.ALService;
using System.ServiceModel;

namespace ALTool.Clients
{
    class ALInfoServiceClient : DefaultServiceClient<ALInfoClient, IALInfo>, IALObjProvider
    {
        InstanceContext ctx;
        IALInfoCallback callback;

        bool shouldSubscribe;

        protected override ALInfoClient CreateClient()
        {
            // The context wraps whatever callback is stored when the client is created, and the
            // service's pushed notifications are dispatched to it.
            ctx = new InstanceContext(callback);
            return new ALInfoClient(ctx);
        }

        protected override void OnClose()
        {
            // ctx stays null until CreateClient has run, and only a context in the Opened state is
            // closed.
            if (ctx != null && ctx.State == CommunicationState.Opened)
            {
                ctx.Close();
            }
        }

        public ALInfoServiceClient(IALInfoCallback callback, bool shouldSubscribe = true)
            : base(null)
        {
            this.shouldSubscribe = shouldSubscribe;
            this.callback = callback;
        }

        internal void SubscribeOnALInfo()
        {
            ServiceAction(x => x.SubscribeOnALInfo(), false, false);
        }

        internal void RemoveALObj(string sid)
        {
            ServiceAction(x => x.RemoveALObj(sid), false, false);
        }

        internal void AddALObjByLDAPPath(string ldapPath)
        {
            ServiceAction(x => x.AddALObjByLDAPPath(ldapPath), false, false);
        }

        public int LockedCount
        {
            get
            {
                return ServiceAction(x => x.LockedCount(), false);
            }
        }

        public int NotLockedCount
        {
            get
            {
                return ServiceAction(x => x.UnlockedCount(), false);
            }
        }

        internal void LoadAllObjects(bool locked, bool notlocked)
        {
            var transferModel = ServiceAction(x => x.GetAllObjects(locked, notlocked), false);
            // Each object is announced as an Add carrying the totals of the whole transfer, so
            // every call passes the same counts; an empty Objects collection produces no callback
            // at all.
            foreach (var obj in transferModel.Objects)
            {
                callback.OnCollectionChanged(CollectionChangeTypes.Add, obj, transferModel.LockedCount, transferModel.NotLockedCount);
            }
        }

        public bool ContainsALObjWithSID(string sid)
        {
            return ServiceAction(x => x.Contains(sid), false);
        }
    }
}

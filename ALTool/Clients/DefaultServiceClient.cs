/*
 * Wraps a WCF client of type TClient so that subclasses run service calls through one shared,
 * lazily created client. Every call goes through ServiceAction. A fault carrying LicenseInfo is
 * turned into the LicenseException event, which is raised on the GUI dispatcher when one was
 * given. Any other exception makes it trace the error if asked, rebuild the client once and retry.
 * csLock guards the event's subscriber list, and csObj serialises calls on the client, so at most
 * one call uses it at a time. Close and Dispose close the channel and then run the OnClose hook
 * for subclasses.
 */
using ALTool.ALService;
using ALTool.Utils;
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ALTool.Clients
{
    public abstract class DefaultServiceClient<TClient, TChannel>: IDisposable 
                          where TClient : ClientBase<TChannel>
                          where TChannel: class
    {
        /// <summary>
        /// Created on first use by ServiceAction or by Reconnect. It is only ever read or replaced
        /// inside csObj, apart from Close.
        /// </summary>
        TClient client;
        protected readonly object csLock = new object();
        object csObj = new object();

        public DefaultServiceClient( Dispatcher dispatcher = null )
        {
            // Registers the new instance with the shared ClientEventRegister as soon as it is
            // constructed.
            ClientEventRegister.Instance.RegisterClient( this );
            GuiDispatcher = dispatcher;
        }

        /// <summary>
        /// With no dispatcher the action runs at once on the calling thread; otherwise
        /// Dispatcher.Invoke blocks until the GUI thread has run it.
        /// </summary>
        protected void InvokeInGuiThread( Action act )
        {
            if ( null != GuiDispatcher )
                GuiDispatcher.Invoke( act );
            else
                act();
        }

        private Dispatcher GuiDispatcher { get; set; }
        event EventHandler<LicenseInfoEventArgs> licenseException;
        /// <summary>
        /// The explicit add and remove take csLock, the same lock OnLicenseException holds while it
        /// reads the handler list.
        /// </summary>
        public event EventHandler<LicenseInfoEventArgs> LicenseException
        {
            add
            {
                lock ( csLock )
                    licenseException += value;
            }
            remove
            {
                lock ( csLock )
                    licenseException -= value;
            }
        }
        /// <summary>
        /// The handlers see the fault detail wrapped in LicenseInfoEventArgs. When no one is
        /// subscribed, nothing runs.
        /// </summary>
        protected void OnLicenseException( LicenseInfo info )
        {
            Action act = null;
            lock ( csLock )
                if ( null != licenseException )
                {
                    if ( null == act )
                        act = () => licenseException( this, new LicenseInfoEventArgs( info ) );
                    this.InvokeInGuiThread( act );
                }
        }

        protected abstract TClient CreateClient();
        /// <summary>
        /// Dispose closes and aborts the current channel before CreateClient supplies a new one.
        /// The old instance is not reused after this.
        /// </summary>
        protected void Reconnect()
        {
            if ( null != client )
                Dispose();
            client = CreateClient();
        }

        /// <summary>
        /// On a license fault this returns default(TRes), which is null for reference types and 0
        /// for int, so callers cannot tell it apart from a real empty answer. Any other exception
        /// is retried exactly once on a fresh client, and an exception from the retry propagates to
        /// the caller.
        /// </summary>
        protected TRes ServiceAction<TRes>( Func<TClient, TRes> act, bool trace = false )
        {
            try
            {
                lock ( csObj )
                {
                    if ( null == client )
                        client = CreateClient();
                    return act( client );
                }
            } 
            catch (FaultException<LicenseInfo> fault)
            {
                this.OnLicenseException( fault.Detail );
                return default(TRes);
            }
            catch ( Exception e )
            {
                // The retry takes csObj again, so no other call can see the client while it is
                // being replaced.
                lock ( csObj )
                {
                    if ( trace )
                        Trace.TraceWarning( e.ToString() );
                    Reconnect();
                    return act( client );
                }
            }
        }

        protected void ServiceAction( Action<TClient> act
                                    , bool            inDedicatedThread = false
                                    , bool            trace = false
                                    )
        {
            // Wraps the void action as a Func returning null so that both overloads share one
            // retry and fault path.
            var func = new Func<TClient, object>( x => { act( x ); return null; } );
            if ( inDedicatedThread )
            {
                // The queued call gives the caller no result and no completion signal; a failure
                // that outlasts the retry is traced, as no caller is there to catch it.
                ThreadPool.QueueUserWorkItem( o =>
                {
                    try
                    {
                        this.ServiceAction( func, trace );
                    }
                    catch ( Exception e )
                    {
                        Trace.TraceWarning( e.ToString() );
                    }
                } );
            }
            else
                this.ServiceAction( func, trace );
        }


        /// <summary>
        /// Close followed by Abort, each with exceptions swallowed, means a channel that fails to
        /// close cleanly is still torn down. The return when no client exists leaves the method
        /// entirely, so OnClose is not called in that case.
        /// </summary>
        internal void Close()
        {
            try
            {
                if ( null == client )
                    return;
                client.Close();
                client.Abort();
            }
            catch { }
            try
            {
                this.OnClose();
            }
            catch { }
        }

        /// <summary>
        /// Hook for subclasses, called after the channel is shut down. Its exceptions are
        /// swallowed.
        /// </summary>
        protected virtual void OnClose() { }

        public void Dispose()
        {
            try
            {
                this.Close();
            }
            catch { }
        }
    }
}

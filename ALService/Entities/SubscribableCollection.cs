/*
 * Keeps an observable collection of elements and pushes each added, removed or replaced element to
 * the callback channels of clients that subscribed through the current WCF operation context.
 * Subscribe records the caller's context and then calls the DoSubscribe hook on a new thread.
 * Every collection change goes through OnCollectionChanged, which maps the change to a
 * CollectionChangeTypes value. RaiseOnCollectionChangedCallbacks asks ChooseCollectionChange for a
 * per-type action and calls it on each subscriber's channel. Contexts whose channel throws are
 * dropped from the subscriber set.
 */
namespace ALService.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;

    using global::ALService.Entities.ALInfos;

    internal abstract class SubscribableCollection<OnChangeCallback, TElement> : ObservableCollection<TElement>,
                                                                                 ICollectionCallbackActionChooser
                                                                                     <OnChangeCallback, TElement>,
                                                                                 ISubscribable
    {
        /// <summary>
        /// Subscribed client contexts; the set is also its own lock, because subscribe threads and
        /// change notifications reach it concurrently.
        /// </summary>
        private HashSet<OperationContext> _opContexts = new HashSet<OperationContext>();

        private readonly object csDoSubscribe = new object();

        private readonly object csCallback = new object();

        public SubscribableCollection()
        {
            // Hooking the event here sends every add, remove and replace through
            // OnCollectionChanged before any subscriber exists.
            CollectionChanged += OnCollectionChanged;
        }

        public void Subscribe()
        {
            // Read on the calling thread, because the lambda below runs on a new thread where the
            // caller's context is not current.
            OperationContext context = OperationContext.Current;
            bool addContext = true;
            lock (_opContexts)
            {
                if (context != null && !_opContexts.Contains(context))
                {
                    // A new context is skipped when another stored context has the same SessionId
                    // and an open channel, so a session that is already subscribed gets no second
                    // entry.
                    addContext =
                        !_opContexts.Any(x => x.SessionId.Equals(context.SessionId) && x.Channel.State == CommunicationState.Opened);
                }
                else
                {
                    addContext = false;
                }
            }
            // A foreground thread, so the process does not end while DoSubscribe is still running.
            var thr = new Thread(
            () =>
                {
                    if (addContext)
                    {
                        lock (_opContexts)
                        {
                            _opContexts.Add(context);
                        }
                    }

                    // Runs even when the context was not added, for example when Subscribe is
                    // called without an operation context.
                    DoSubscribe();
                });

            thr.IsBackground = false;
            thr.Start();
        }

        protected virtual void DoSubscribe()
        {
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            NotifyCollectionChangedAction action = args.Action;
            // Serialises notifications so that callbacks for concurrent changes are not
            // interleaved.
            lock (csCallback)
            {
                // Built as lambdas so that NewItems or OldItems is read only for the actions that
                // fill it.
                Func<List<TElement>> ItemsAdd = () => args.NewItems.Cast<TElement>().ToList();
                Func<List<TElement>> ItemsRemove = () => args.OldItems.Cast<TElement>().ToList();
                // Move and Reset match no case and send no callbacks; Clear is covered by
                // ClearItems.
                switch (action)
                {
                    case NotifyCollectionChangedAction.Add:
                        ItemsAdd().ForEach(RaiseOnElementAdded);
                        break;
                        
                    case NotifyCollectionChangedAction.Remove:
                        ItemsRemove().ForEach(RaiseOnElementRemoved);
                        break;

                    // The replaced old item gets no Remove callback.
                    case NotifyCollectionChangedAction.Replace:
                        // Replace reports the new item as modified.
                        ItemsAdd().ForEach(RaiseOnElementModified);
                        break;
                }
            }
        }

        #region Events

        protected virtual void RaiseOnElementModified(TElement element)
        {
            RaiseOnCollectionChangedCallbacks(CollectionChangeTypes.Modify, element);
        }

        protected virtual void RaiseOnElementAdded(TElement element)
        {
            RaiseOnCollectionChangedCallbacks(CollectionChangeTypes.Add, element);
        }

        protected virtual void RaiseOnElementRemoved(TElement element)
        {
            RaiseOnCollectionChangedCallbacks(CollectionChangeTypes.Remove, element);
        }

        protected override void ClearItems()
        {
            // Clear raises only a Reset, which OnCollectionChanged ignores, so a Remove is sent
            // for each item first, using a snapshot taken before the clear.
            this.ToList().ForEach(x => RaiseOnCollectionChangedCallbacks(CollectionChangeTypes.Remove, x));
            base.ClearItems();
        }

        #endregion

        #region CSMethods

        protected void InvokeCallbacks(Action<OnChangeCallback> action)
        {
            if (action != null)
            {
                var notworkingCallbacks = new HashSet<OperationContext>();
                List<OperationContext> callbacks;
                lock (_opContexts)
                {
                    // Taking a snapshot keeps remote calls outside the lock, so a slow client does
                    // not block Subscribe.
                    callbacks = _opContexts.ToList();    
                }

                callbacks.ForEach(
                    x =>
                        {
                            try
                            {
                                var callback = x.GetCallbackChannel<OnChangeCallback>();
                                action(callback);
                            }
                            catch
                            {
                                // Any exception, such as a closed or faulted channel, marks the
                                // context for removal.
                                notworkingCallbacks.Add(x);
                            }
                        });
                lock (_opContexts)
                {
                    // Removal waits until the loop ends, so the set is not changed while the
                    // snapshot is being walked.
                    _opContexts.RemoveWhere(x => notworkingCallbacks.Contains(x));
                }
            }
        }

        private void InvokeCallbacks(Action<OnChangeCallback, TElement> action, TElement element)
        {
            InvokeCallbacks(x => action(x, element));
        }

        #endregion

        /// <summary>
        /// A null action from ChooseCollectionChange means the callback contract has nothing for
        /// this change type, and no client is called.
        /// </summary>
        protected virtual void RaiseOnCollectionChangedCallbacks(CollectionChangeTypes type, TElement element)
        {
            try
            {
                var changeCallback = ChooseCollectionChange(type);
                if (changeCallback != null)
                {
                    InvokeCallbacks(changeCallback, element);
                }
            }
            catch (NotImplementedException)
            {
                // A NotImplementedException from choosing or running the callback is logged only
                // as a warning.
                TraceLog.Instance.TraceWarning(
                    Infrastructure.TraceSubsystem.Core,
                    "Subscribable collection changed: {0} isn't implemented in {1}",
                    type,
                    typeof(OnChangeCallback));
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceError(
                    Infrastructure.TraceSubsystem.Monitoring, "{0}:\n{1}", e.Message, e.StackTrace);
            }
        }

        public virtual Action<OnChangeCallback, TElement> ChooseCollectionChange(CollectionChangeTypes type)
        {
            // The base returns null, so no callbacks are sent unless a subclass overrides this.
            return null;
        }
    }
}

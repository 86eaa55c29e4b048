/*
 * Keeps accounts in three lists (all, locked, not locked) plus a list that stays empty, and
 * mirrors one chosen list into this observable collection so that bound views show it.
 * ChangeCollection sorts each incoming change into the lists by IsLockedOut and matches accounts
 * by Sid. A change to the list being shown is also replayed on the collection. Subclasses convert
 * between T and IALObj, find shown items by Sid, and may override InvokeFunc to run collection
 * edits elsewhere. Switching lists and applying changes both take the csObj lock.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ALObjFilter
{
    public abstract class ALObjDataProvider<T>: ObservableCollection<T>
    {
        public List<IALObj> LockedObjects { get { return lockedObjs; } }
        public List<IALObj> NotLockedObjects { get { return notLockedObjs; } }
        public  List<IALObj> AllObjects{ get { return allObjects; } }
        public List<IALObj> Empty { get { return empty; } }

        List<IALObj> lockedObjs = new List<IALObj>();
        List<IALObj> notLockedObjs = new List<IALObj>();
        List<IALObj> allObjects = new List<IALObj>();
        List<IALObj> empty = new List<IALObj>();
       
        
        List<IALObj> CurrentCollection;
        object csObj = new object();

        /// <summary>
        /// Compares Sids ignoring case under the current culture, so "S-1-5-21" and "s-1-5-21"
        /// match.
        /// </summary>
        Func<string, string, bool> matchStrings =                     (f, s) =>    String.Compare(f, s, true) == 0;

        protected ALObjDataProvider()
        {       
            SwitchCollectionToAllObjs();
        }

        public void SwitchCollectionToLockedObjs()
        {
            SwitchChoosenCollection(lockedObjs);
        }
        public void SwitchCollectionToNotLockedObjs()
        {
            SwitchChoosenCollection(notLockedObjs);
        }
        public void SwitchCollectionToAllObjs()
        {
            SwitchChoosenCollection(allObjects);
        }
        public void SwitchCollectionToEmpty()
        {
            SwitchChoosenCollection(empty);
        }
        /// <summary>
        /// Picking the list that is already shown returns at once, so the collection is not
        /// rebuilt. Otherwise the collection is cleared and refilled with each account converted by
        /// CastToData.
        /// </summary>
        void SwitchChoosenCollection(List<IALObj> collection)
        {
            lock (csObj)
            {
                if (CurrentCollection == collection)
                    return;
                CurrentCollection = collection;
                 
                InvokeFunc(Clear);

                collection.ForEach(x =>
                 {
                     InvokeFunc(() => { Add(CastToData(x)); });                   
                 });
            }
        }

        public int LockedCount { get { return lockedObjs.Count; } }
        public int NotLockedCount { get { return notLockedObjs.Count; } }
        public int TotalCount { get { return allObjects.Count; } }
      
        public void ChangeCollection(ChangeTypes type, T alObj)
        {
            IALObj obj;
            // The same lock as SwitchChoosenCollection, so a switch cannot run while a change is
            // half applied across the three lists.
            lock (csObj)
            {
                obj = CastFromData(alObj);
                if (type == ChangeTypes.Remove)
                {
                    Remove(allObjects, obj);
                    Remove(lockedObjs, obj);
                    Remove(notLockedObjs, obj);
                }
                else
                {
                    // Only an explicit true counts as locked. A null IsLockedOut goes to the
                    // not-locked branch, and the account is then removed from the locked list.
                    if (obj.IsLockedOut == true)
                    {
                        Add(allObjects, obj, type);
                        Add(lockedObjs, obj, type);
                        Remove(notLockedObjs, obj);
                    }
                    else
                    {
                        Add(allObjects, obj, type);
                        Add(notLockedObjs, obj, type);
                        Remove(lockedObjs, obj);

                    }
                }
            }
        }

        void Remove(List<IALObj> collection, IALObj obj)
        {
            // Matches by Sid rather than by reference, because the object built by CastFromData is
            // usually a new instance.
            IALObj found = collection.FirstOrDefault(x => matchStrings(x.Sid, obj.Sid));
            if (found != null)
            {
                collection.Remove(found);
                if (collection == CurrentCollection)
                {
                    // The shown item is looked up again by Sid, because the displayed T differs
                    // from the stored IALObj.
                    InvokeFunc(() => { Remove(ObjectBySid(found.Sid)); });
                }
            }
        }

        void Add(List<IALObj> collection, IALObj obj, ChangeTypes changeType)
        {
            if (obj == null)
                return;
            // An entry with the same Sid is replaced and the new one goes to the end, so a Sid
            // appears at most once per list.
            IALObj existing = collection.FirstOrDefault(x => matchStrings(x.Sid, obj.Sid));
            if (existing != null)
            {
                collection.Remove(existing);
                collection.Add(obj);
            }
            else
                collection.Add(obj);
            
            if (collection == CurrentCollection) 
            {
                T found = ObjectBySid(obj.Sid);
                // An account not yet shown is added, whether it came as an Add or as a Modify
                // that moved it into this set.
                if (found == null)
                {
                    InvokeFunc(() => { Add(CastToData(obj)); });
                }
                else
                {
                    InvokeFunc(() => { ModifyObject(found, CastToData(obj)); });
                }
            }
        }
        
        protected IEnumerable<T> GetALObjects(bool locked, bool notLocked)
        {
            return GetCollection(locked, notLocked).Select(CastToData);
        }

        /// <summary>
        /// If both flags are set, returns all accounts; locked only gives the locked list, not
        /// locked only the not-locked list, and neither gives the empty list.
        /// </summary>
        IEnumerable<IALObj> GetCollection(bool locked, bool notLocked)
        {
            if (locked)
            {
                if (notLocked)
                {
                    return allObjects;
                }
                else
                {
                    return lockedObjs;
                }
            }

            if (notLocked)
            {
                return notLockedObjs;
            }
            return empty;
        }

        protected abstract T ObjectBySid(string sid);
        protected abstract T CastToData(IALObj obj);
        protected abstract IALObj CastFromData(T obj);        
        protected abstract void ModifyObject(T target, T source);
        /// <summary>
        /// By default the action runs inline on the calling thread, still inside the lock.
        /// </summary>
        protected virtual void InvokeFunc(Action func)
        {
            func();
        }
    }
}

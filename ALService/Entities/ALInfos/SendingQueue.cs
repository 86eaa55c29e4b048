/*
 * Queues account object changes per Sid and drops pending changes that a newer one supersedes.
 * SendChanges hands the queue out in batches to a caller-supplied sender. Both methods lock the
 * same list, so adding a change blocks while a batch is being sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ALService.Infrastructure;

namespace ALService.Entities.ALInfos
{
    internal class SendingQueue
    {
        private List<ALObjChanging> Changings = new List<ALObjChanging>();

        public void AddChanging(CollectionChangeTypes changeType, ALObjData data)
        {
            try
            {
                var e = new ALObjChanging() { ChangeType = changeType, Data = data };
                lock (Changings)
                {
                    switch (changeType)
                    {
                        case CollectionChangeTypes.Remove:
                            // A removal cancels every pending change for that Sid before the
                            // removal itself is queued.
                            Changings.RemoveAll(x => x.Data.Sid == e.Data.Sid);
                            break;
                        case CollectionChangeTypes.Add:
                        case CollectionChangeTypes.Modify:
                            // A pending entry is dropped when the new one has at least as many bad
                            // passwords and either more lockouts, or equal lockouts together with
                            // the same lock state or an unlocked state. For example, pending
                            // {BadPwd 2, Lockouts 1, locked} with new {3, 1, unlocked} removes the
                            // pending entry, while pending BadPwd 5 against new BadPwd 3 keeps
                            // both.
                            Changings.RemoveAll(x => x.Data.Sid.Equals(e.Data.Sid) &&
                                     x.Data.BadPwdCount <= e.Data.BadPwdCount &&
                                    (x.Data.LockoutsCount < e.Data.LockoutsCount ||
                                    (x.Data.LockoutsCount == e.Data.LockoutsCount &&
                                    (x.Data.IsLockedOut == e.Data.IsLockedOut || e.Data.IsLockedOut == false))));
                            break;
                    }
                    Changings.Add(e);
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Network, ex);
            }
        }

        public void SendChanges(Action<IEnumerable<ALObjChanging>> sender, int count = 50)
        {
            try
            {
                while (true)
                {
                    lock (Changings)
                    {
                        if (Changings.Count == 0) break;
                        // Take is deferred, so sender must enumerate the batch before it returns.
                        // The items are removed only afterwards, so a sender that throws leaves
                        // the batch queued.
                        sender(Changings.Take(count));

                        // For example, 120 items with count 50 are sent as batches of 50, 50 and
                        // then 20. The last batch is below 50, so the list is cleared and the loop
                        // ends.
                        if (Changings.Count < count)
                        {
                            Changings.Clear();
                            break;
                        }
                        else
                            Changings.RemoveRange(0, count);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceError(TraceSubsystem.Network, ex);
            }
        }
    }

    [DataContract]
    public class ALObjChanging
    {
        [DataMember]
        public ALObjData Data { get; set; }

        [DataMember]
        public CollectionChangeTypes ChangeType { get; set; }
    }
}

/*
 * An observable, bindable list of the security entities that belong to one role. It loads that
 * list in the background, then saves or discards the user's edits as one step. Update clears the
 * list, fetches entities from the SecurityClient on a pool thread, adds them on the dispatcher
 * thread, and keeps a snapshot as oldValues. Commit sends the difference between the snapshot and
 * the current items. Rollback restores the snapshot, and AsyncToString builds a name list. The
 * updated event makes these three wait until a load has finished, and csObj keeps the load, the
 * diffing and the restoring from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using ALTool.ALService;
using ALTool.Clients;

namespace ALTool
{
	public class RoleCollection : ObservableCollection<SecurityEntity>
	{
		private class SecurityEntityComparer : IEqualityComparer<SecurityEntity>
		{
			#region IEqualityComparer<SecurityEntity> Members

			public bool Equals(SecurityEntity x, SecurityEntity y)
			{
				return x.GetHashCode() == y.GetHashCode();
			}

			public int GetHashCode(SecurityEntity obj)
			{
				return obj.Role.GetHashCode() ^ obj.Sid.GetHashCode();
			}

			#endregion
		}

		private readonly object csObj = new object();
		private readonly SecurityClient client;
		private readonly Dispatcher dispatcher;

		private List<SecurityEntity> oldValues = new List<SecurityEntity>();
		private readonly ManualResetEvent updated = new ManualResetEvent(true);

		public RoleCollection(string role, Dispatcher dispatcher, SecurityClient client)
		{
			Role = role;
			this.dispatcher = dispatcher;
			this.client = client;
		}

		private void InvokeInGuiThread(Action action)
		{
			// This blocks the pool thread until the action has run on the dispatcher thread, so
			// the items are in place before the next step runs.
			dispatcher.Invoke(action);
		}

		public string Role { get; private set; }

		public void Update()
		{
			// Set again when loading finishes, so Commit, Rollback and AsyncToString wait for the
			// loaded snapshot.
			updated.Reset();
			try
			{
				// Clearing on the dispatcher thread is required because views bound to this
				// collection must be changed on their own thread.
				InvokeInGuiThread(Clear);

				ThreadPool.QueueUserWorkItem(o =>
				{
					lock (csObj)
						try
						{
							var entities = client.GetEntitiesByRole(Role).ToList();
							entities.ForEach(x => InvokeInGuiThread(() => Add(x)));
							// The snapshot is taken after every synchronous Add has run, so it
							// matches what the user sees at the start of editing.
							oldValues = this.ToList();
						}
						catch (ObjectDisposedException) { }
						catch (Exception ex)
						{
							Trace.TraceWarning("{0}\n{1}", ex.Message, ex.StackTrace);
						}
						finally
						{
							// Setting the event in finally means Commit, Rollback and
							// AsyncToString waiters are released even when loading fails.
							updated.Set();
						}
				});
			}
			catch(Exception ex)
			{
				Trace.TraceWarning("{0}\n{1}", ex.Message, ex.StackTrace);
				// This covers a failure before the work item is queued, where the finally above
				// never runs.
				updated.Set();
			}
		}

		private string GetNameBySid(string sid)
		{
			try
			{
				return ServiceUtils.ResolveSID(sid);
			}
			catch(Exception ex)
			{
				Trace.TraceError("{0}\n{1}", ex.Message, ex.StackTrace);
				// An empty name is filtered out by ToString, so an unresolvable SID drops out of
				// the text instead of breaking it.
				return string.Empty;
			}
		}

		public void Commit()
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				updated.WaitOne();
				lock (csObj)
				{
					// Removals are listed before additions. For example, a snapshot {A, B} and
					// current items {B, C} produce Remove A and then Add C. Membership is decided
					// by the default equality of SecurityEntity.
					var changes = oldValues.Except(this).Select(x => new SecurityEntityChanging { ChangeType = CollectionChangeTypes.Remove, Entity = x }).ToList();
					changes.AddRange(this.Except(oldValues).Select(x => new SecurityEntityChanging { ChangeType = CollectionChangeTypes.Add, Entity = x }));
					client.ChangeSecurityEntities(changes.ToList());
				}
			});
		}

		public void Rollback()
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				updated.WaitOne();
				lock (csObj)
				{
					InvokeInGuiThread(Clear);
					// Each snapshot entity goes back in through Add, which skips duplicates.
					oldValues.ForEach(x => InvokeInGuiThread(() => Add(x)));
				}
			});
		}

		public void AsyncToString(Action<string> callback)
		{
			ThreadPool.QueueUserWorkItem(o =>
			{
				updated.WaitOne();
				// ToString takes csObj itself, so it cannot run while a load, commit or rollback
				// holds the lock.
				string result = ToString();
				// The callback always runs on the dispatcher thread, so it may touch UI elements
				// directly.
				dispatcher.Invoke((Action) (() => callback(result)));
			});
		}

		public override string ToString()
		{
			string result;
			lock (csObj)
				result = this
				.Select(x => GetNameBySid(x.Sid))
				.Where(x => !string.IsNullOrEmpty(x))
				.DefaultIfEmpty(string.Empty)
				.Aggregate((x, y) => x + "; " + y);
			return result;
		}

		public new void Add(SecurityEntity entity)
		{
			// An entity whose Role and Sid both match an existing item is ignored. Because this
			// member hides the base Add, the check applies only to calls made through the
			// RoleCollection type.
			if (!this.Any(x => x.Role == entity.Role && x.Sid == entity.Sid))
				base.Add(entity);
		}
	}
}

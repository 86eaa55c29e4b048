/*
 * Keeps a UI-bound list of account records in step with change notifications from a service.
 * Callbacks can arrive on any thread and are handed to the GUI thread. There, each record is
 * added, updated in place or removed, depending on the change type and on whether the locked and
 * not-locked menu filters show it. The same handler refreshes the locked and not-locked counters.
 * It enables the unlock button when exactly one remaining entry is locked, and tells the main
 * window about removals and modifications. Records are matched by SID, compared
 * case-insensitively.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using ALObjFilter;
using ALTool.ALService;
using ALTool.Clients;

namespace ALTool
{
	class ALObjsCollection : ObservableCollection<ALObjData>, IALInfoCallback
	{
		#region Properties

		public IALObjProvider Provider
		{
			get;
			set;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Static lock shared by every instance, so updates from all collections run one at a time.
		/// </summary>
		static readonly object csCollChange = new object();

		private readonly Label      labelNotLocked;
		private readonly Label      labelLocked;
		private readonly MenuItem   miLocked;
		private readonly MenuItem   miNotlocked;
		private readonly ListView   accountsView;
		private readonly Button     unlockButton;
		private readonly MainWindow window;

		#endregion

		#region Ctors

		/// <summary>
		/// Caches controls from the main window, so the window must have created them before this
		/// constructor runs.
		/// </summary>
		public ALObjsCollection(MainWindow mw)
		{
			window         = mw;
			labelNotLocked = mw.labelNotLocked;
			labelLocked    = mw.labelLocked;
			miLocked       = mw.menuItemLockedOut;
			miNotlocked    = mw.menuItemNotLocked;
			unlockButton   = mw.buttonUnlock;
			accountsView   = mw.listViewAccounts;
		}

		#endregion

		#region IALInfoCallback Members

		public void OnCollectionChanged(CollectionChangeTypes type, ALObjData obj, int lockedCount, int notLockedCount)
		{
			// ObservableCollection and WPF controls must be changed on the dispatcher thread, so
			// the work is queued to the GUI thread rather than done on the caller's thread.
			AppMain.InvokeInGuiThread(delegate
				{
					OnCollectionChangedInGuiThread(type, obj, lockedCount, notLockedCount);
				});
		}

		public void OnCollectionChangedInGuiThread(CollectionChangeTypes type, ALObjData obj, int lockedCount, int notLockedCount)
		{
			lock (csCollChange)
			{
				if (type == CollectionChangeTypes.Remove)
				{
					window.RemoveDetails(obj.Sid);
				}

				// Re-runs the window's selection handler with null event args so that
				// selection-dependent state is refreshed after every change.
				window.ListViewAccountsSelectionChanged(this, null);

				// A record whose IsLockedOut is null counts as not locked. For example,
				// IsLockedOut true with the locked menu item unchecked gives false, and the
				// existing entry is removed even on a Modify.
				bool visible = (obj.IsLockedOut == true && miLocked.IsChecked) ||
							   (obj.IsLockedOut != true && miNotlocked.IsChecked);

				ALObjData found = ObjectBySid(obj.Sid);
				// A Modify for a visible record with no existing entry falls through to Add, so a
				// record that newly matches the filter appears. An Add for a SID already present
				// changes nothing.
				if (type == CollectionChangeTypes.Remove || !visible)
				{
					if (found != null)
						Remove(found);
				}
				else if (type == CollectionChangeTypes.Modify && found != null)
				{
					ModifyObject(found, obj);
				}
				else if( found == null )
				{
					Add(obj);
				}

				// Only with exactly one entry is the button set from that entry; otherwise its
				// state is left as it was.
				if (Count == 1)
				{
					unlockButton.IsEnabled = this.First().IsLockedOut == true;
				}

				// The counters show the totals passed in, not this collection's Count, which may
				// hold only the filtered subset.
				labelLocked.Content    = lockedCount;
				labelNotLocked.Content = notLockedCount;

				if (type == CollectionChangeTypes.Modify)
				{
					window.ALObjChanged(obj.Sid);
				}
			}
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// Returns the first entry whose SID matches ignoring case, or null if none does.
		/// </summary>
		protected ALObjData ObjectBySid(string sid)
		{
			return this.FirstOrDefault(x => String.Compare(x.Sid, sid, true) == 0);
		}

		/// <summary>
		/// The cast throws InvalidCastException for any IALObj that is not an ALObjEntry. A null
		/// IsLockedOut becomes false. LockoutTime's ticks are treated as UTC, whatever their Kind,
		/// and converted to local time.
		/// </summary>
		protected ALObjData CastToData(IALObj obj)
		{
			ALObjEntry entry = (ALObjEntry)obj;

			return new ALObjData()
			{
				Sid = entry.Sid,
				BadPwdCount = entry.BadPwdCount,
				CurrentOperation = entry.CurrentOperation,
				DCName = entry.DCName,
				ExtensionData = entry.ExtensionData,
				FullName = entry.FullName,
				IsLockedOut = entry.IsLockedOut ?? false,
				IsLockedOutStr = entry.IsLockedOutStr,
				LockoutsCount = entry.LockoutsCount,
				LockoutTime = entry.LockoutTime.HasValue ? (DateTime?)new DateTime(entry.LockoutTime.Value.Ticks, DateTimeKind.Utc).ToLocalTime() : null,
				Workstation = entry.Workstation
			};
		}

		/// <summary>
		/// Copies the fields into a new ALObjEntry; LockoutTime is copied as is, with no time zone
		/// conversion.
		/// </summary>
		protected IALObj CastFromData(ALObjData obj)
		{
			return new ALObjEntry()
							 {
								 BadPwdCount = obj.BadPwdCount,
								 CurrentOperation = obj.CurrentOperation,
								 DCName = obj.DCName,
								 ExtensionData = obj.ExtensionData,
								 FullName = obj.FullName,
								 IsLockedOut = obj.IsLockedOut,
								 IsLockedOutStr = obj.IsLockedOutStr,
								 LockoutsCount = obj.LockoutsCount,
								 LockoutTime = obj.LockoutTime,
								 Sid = obj.Sid,
								 Workstation = obj.Workstation
							 };
		}

		/// <summary>
		/// Updates the existing instance in place so bound views see property-change notifications
		/// instead of an item replacement. Sid and ExtensionData are not copied. If either argument
		/// is null, nothing happens.
		/// </summary>
		protected void ModifyObject(ALObjData target, ALObjData obj)
		{
			if (target == null || obj == null)
				return;

			target.BadPwdCount = obj.BadPwdCount;
			target.CurrentOperation = obj.CurrentOperation;
			target.DCName = obj.DCName;
			target.FullName = obj.FullName;
			target.IsLockedOut = obj.IsLockedOut;
			target.IsLockedOutStr = obj.IsLockedOutStr;
			target.LockoutsCount = obj.LockoutsCount;
			target.LockoutTime = obj.LockoutTime;
			target.Workstation = obj.Workstation;			
		}

		#endregion

		#region Nested types

		/// <summary>
		/// Plain property bag implementing IALObj, used by the conversion helpers.
		/// </summary>
		class ALObjEntry : IALObj
		{
			#region IALObj Members

			public string Sid { get; set; }
			public bool? IsLockedOut { get; set; }
			public int BadPwdCount { get; set; }
			public string CurrentOperation { get; set; }
			public string DCName { get; set; }
			public System.Runtime.Serialization.ExtensionDataObject ExtensionData { get; set; }
			public string FullName { get; set; }
			public string IsLockedOutStr { get; set; }
			public int LockoutsCount { get; set; }
			public DateTime? LockoutTime { get; set; }
			public string Workstation { get; set; }

			#endregion IALObj Members
		}

		#endregion
	}
}

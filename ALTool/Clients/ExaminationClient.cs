/*
 * Keeps a local copy of the examination task elements pushed by the audit-log service and feeds
 * them to per-SID session models. CreateClient opens a duplex channel with this object as the
 * callback, so the service calls OnSessionElementChanged. That method tracks users under
 * examination, logs the change, merges the element into allData, links it to its parent and raises
 * an update on the SID's SessionModel. allData uses this class as its comparer, so adding an
 * element with a known Id copies its fields into the stored one instead of storing a second copy.
 * A timer renews the subscription every refreshRate milliseconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ALTool.ALService;
using ALTool.Logs;
using ALTool.Utils;
using ALTool.Examination;
using System.Diagnostics;
using System.Windows.Threading;

namespace ALTool.Clients
{
	internal class ExaminationClient : DefaultServiceClient<TasksAuditLogClient, ITasksAuditLog>, ITasksAuditLogCallback, IEqualityComparer<SessionElemData>
	{		
		private SchedulerServiceClient scheduler;

		/// <summary>
		/// 60000 ms, so the subscription is renewed once a minute.
		/// </summary>
		private long refreshRate = (long)TimeSpan.FromMinutes(1).TotalMilliseconds;

		InstanceContext ctx;

		Dictionary<string, SessionModel> sessionModels = new Dictionary<string, SessionModel>();

		Timer refreshTimer;

		HashSet<SessionElemData> allData;

		readonly object csElem = new object();

		readonly object csLog = new object();
		
		List<ILog> loggers = new List<ILog>{new TxtLog()};
		
		HashSet<string> examiningUsers = new HashSet<string>();

		public MainWindow MainWindow { get; set; }

		protected override TasksAuditLogClient CreateClient()
		{
			// The InstanceContext wraps this object, so service callbacks reach the
			// ITasksAuditLogCallback methods here. Subscribing at once starts them flowing on the
			// new channel.
			ctx = new InstanceContext(this);
			var client = new TasksAuditLogClient(ctx);
			client.SubscribeOnTasks();
			return client;
		}

		protected override void OnClose()
		{
			if (ctx != null && ctx.State == CommunicationState.Opened)
			{
				ctx.Close();
			}
		}

		public ExaminationClient(SchedulerServiceClient scheduler, Dispatcher dispatcher, MainWindow mainWindow)
			: base(dispatcher)
		{
			MainWindow = mainWindow;
			allData = new HashSet<SessionElemData>(this);
			this.scheduler = scheduler;
			LoadSessionElems();
			// The timer is created from a pool thread. Its first tick comes refreshRate after
			// creation and each later tick refreshRate after that, each calling Subcribe.
			ThreadPool.QueueUserWorkItem(o =>
			{
				refreshTimer = new Timer(x =>
				{
					Subcribe();
				}, null, refreshRate, refreshRate);
			});
		}

		public ExaminationClient()
			: base(null)
		{
		}

		internal List<string> SidsWithDetails(List<string> sids)
		{
			return ServiceAction(x => x.SidsWithDetails(sids), true);
		}

		internal bool HasDetails(string sid)
		{
			lock (csElem)
			{
				// SID is matched ignoring case, so differently cased SIDs count as one.
				return allData.Any(x => string.Compare(x.SID, sid, true) == 0);
			}
		}

		internal bool HasDetails(ALObjData obj)
		{
			return HasDetails(obj.Sid);
		}


		private void LoadSessionElems()
		{
			ServiceAction(x => x.Refresh());
		}

		public SessionModel GetSessionElems(string sid)
		{
			lock (sessionModels)
			{
				if (sessionModels.ContainsKey(sid))
					return sessionModels[sid];
				var newModel = new SessionModel();
				sessionModels.Add(sid, newModel);
				return newModel;
			}
		}

		/// <summary>
		/// Follows ParentID links through allData until it reaches a top-level element or a parent
		/// that isn't stored. For example, result 3 with parent 2, whose parent 1 is top-level,
		/// yields element 1. The same thread re-enters the csElem lock on each recursion, which
		/// Monitor allows.
		/// </summary>
		SessionElemData GetTopElement(SessionElemData el)
		{
			if (!(el is InvestigationResultData) || el.IsTopLevel)
				return el;
			lock (csElem)
			{
				var top = allData.FirstOrDefault(x => x.Id == (el as InvestigationResultData).ParentID);
				if (top == null)
					return el;
				return GetTopElement(top);
			}
		}

		private void CopySecondToFirst(SessionElemData x, SessionElemData y)
		{
			InvokeInGuiThread(() =>
			{
				if (x != null && y != null)
				{
					lock (x)
					{
						x.Id = y.Id;
						x.CallerSid = y.CallerSid;
						x.ComputerName = y.ComputerName;
						x.Description = y.Description;
						x.ErrorText = y.ErrorText;
						x.ExtensionData = y.ExtensionData;
						x.FinishTime = y.FinishTime;
						x.SID = y.SID;
						x.StartTime = y.StartTime;
						x.Status = y.Status;
						x.Text = y.Text;
						x.Type = y.Type;
						if (x is InvestigationResultData && y is InvestigationResultData)
						{
							var xResult = x as InvestigationResultData;
							var yResult = y as InvestigationResultData;
							xResult.IsShown = yResult.IsShown;
							xResult.ExceptionMessage = yResult.ExceptionMessage;
							xResult.InnerResults = yResult.InnerResults;
						}
					}
				}
			});
		}

		/// <summary>
		/// HashSet calls this only for elements with the same hash, that is the same Id. A match
		/// also copies y's fields into x, so adding an already stored Id refreshes the stored
		/// element.
		/// </summary>
		public bool Equals(SessionElemData x, SessionElemData y)
		{
			if (x.Id != y.Id) return false;
			CopySecondToFirst(x, y);
			return true;
		}

		public int GetHashCode(SessionElemData obj)
		{
			return obj.Id;
		}

		public void WriteToLog(string txt)
		{
			ServiceAction(x => x.PrintLog(txt));
		}

		/// <summary>
		/// allData entries match sid ignoring case, but the session model is removed only under the
		/// exact sid key.
		/// </summary>
		internal void RemoveDetails(string sid)
		{
			lock (csElem)
			{
				allData.RemoveWhere(x => string.Compare(x.SID, sid, true) == 0);
				lock (sessionModels)
					if (sessionModels.ContainsKey(sid))
						sessionModels.Remove(sid);
			}
		}

		void AddChildren(InvestigationResultData child)
		{
			try
			{
				var parentId = child.ParentID;
				InvestigationResultData parent;
				lock (csElem)
					parent = allData.FirstOrDefault(x => x.Id == parentId) as InvestigationResultData;
				// The Id check keeps a repeated notification for the same child from adding it to
				// its parent twice.
				if (parent != null && !parent.InnerResults.Any(x => x.Id == child.Id))
				{
					lock (parent.InnerResults)
					{
						parent.InnerResults.Add(child);
					}
				}
			}
			catch(Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}
		public void OnSessionElementChanged(SessionElemData element, SessionChangeTypes changeType)
		{
			try
			{
				if (MainWindow == null)
					return;
				MainWindow.ListViewAccountsSelectionChanged(this, null);
				element.Text = element.GetHeader();

				if (String.IsNullOrEmpty(element.Text)) 
					return;

				// Only top-level investigation results change examiningUsers: a created,
				// unfinished task marks its SID as under examination, and a Done status clears it.
				if ((element is InvestigationResultData) && (element as InvestigationResultData).IsTopLevel)
				{
					if (changeType == SessionChangeTypes.Created && element.Status != TaskStatuses.Done)
						examiningUsers.Add(element.SID);
					if (element.Status == TaskStatuses.Done)
						examiningUsers.Remove(element.SID);
				}

				// Loggers run on a pool thread, so writing the log doesn't hold up the callback.
				ThreadPool.QueueUserWorkItem(delegate(object o)
				{
					loggers.ForEach(x => x.LogChange(element, changeType));
				});

				if (element.Status == TaskStatuses.WaitingToStart && element is InvestigationResultData) //nothing to do
				{
					return;
				}

				// allData.Add merges into the stored element when the Id already exists, through
				// Equals, which copies on the GUI thread; so the add runs there, under csElem like
				// every other use of allData.
				InvokeInGuiThread(() =>
				{
					lock (csElem)
						allData.Add(element);
				});

				if (!element.IsTopLevel && element is InvestigationResultData)
					AddChildren(element as InvestigationResultData);

				// Session models hold the top-level element, so a change to a child is reported
				// against its root.
				var top = GetTopElement(element);

				if (element.StartTime != null && element.SID != null)
				{
					if (!sessionModels.ContainsKey(element.SID))
						GetSessionElems(element.SID);
					sessionModels[element.SID].AddElement(top);
				}

				if (element.SID != null && sessionModels.ContainsKey(element.SID))
				{
					lock (csSession)
					{
						SessionElemData elem;
						lock (csElem)
						{
							elem = allData.FirstOrDefault(x => x.Id == element.Id);
						}
							
						// Nothing is raised if the element never reached allData or its Id is
						// listed in processedElements.
						if (elem == null || processedElements.Contains(elem.Id))
							return;

						sessionModels[element.SID].RaiseOnUpdate(top.Id, element, changeType);
					}
				}
			}
			catch(Exception ex)
			{
				Trace.TraceError(ex.ToString());
			}
		}

		public void Examine(string sid, string computerName)
		{
			// Subscribing first lets the callbacks for the new investigation task arrive.
			Subcribe();
			scheduler.AddTask(TaskTypes.Investigate, sid, computerName);
		}

		internal void Subcribe()
		{
			ServiceAction(x => x.SubscribeOnTasks());
		}

		readonly object csSession = new object();
		HashSet<int> processedElements = new HashSet<int>();
		internal void Cancel(SessionElemData sessionElemData)
		{
			ServiceAction(x => x.StopExecution(sessionElemData.Id));
			examiningUsers.Remove(sessionElemData.SID);
			if (MainWindow != null)
				MainWindow.ListViewAccountsSelectionChanged(this, null);
		}

		internal bool IsExaminingUser(string sid)
		{
			return examiningUsers.Contains(sid);
		}
	}
}

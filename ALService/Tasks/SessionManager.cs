/*
 * Keeps per-user session elements keyed by security identifier, tracks them by id, pushes their
 * changes to subscribed WCF callback clients and persists them to sessions.xml beside the service
 * binaries. Elements enter through AddElem or Load; after SubscribeOnChange their change events
 * reach ElemSomethingChanged, which records them by id, filters changes, notifies clients and
 * queues a background save when a top-level or canceled element finishes. csObj guards the id
 * counter and files, csCallback the collections, and Save takes both in that order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Principal;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.Diagnostics;
using System.Threading;
using System.IO;
using ALService.Contracts;
using ALService.Contracts.SessionExtensions;
using ALService.Entities.ALInfos;
using ALService.Examination.Results;
using ALService.Infrastructure;

namespace ALService.Tasks
{
	/// <summary>Менеджер сессий</summary>
	internal class SessionManager
	{
		#region Поля
		/// <summary>
		/// Guards curSessionID and file access; where both locks are held it is taken before
		/// csCallback, as in Save and Load.
		/// </summary>
		private readonly object csObj = new object();
		/// <summary>Синхросекция для обратных вызовов</summary>
		private readonly object csCallback = new object();
		/// <summary>Сериализатор</summary>
		private readonly DataContractSerializer serializer = new DataContractSerializer(typeof(SessionsState),
			new Type[] { typeof(SessionElemData), typeof(InvestigationResultData) },
			Int32.MaxValue, true, true, new SessionSurrogate());
		/// <summary>файл сесий</summary>
		private static readonly string fileName;
		/// <summary>файл сесий</summary>
		private static readonly string newFileName;
		/// <summary>Элементы сессий</summary>
		private readonly Dictionary<SecurityIdentifier, List<SessionElem>> elems = new Dictionary<SecurityIdentifier, List<SessionElem>>();
		/// <summary>Обратные вызовы</summary>
		private readonly HashSet<OperationContext> _opContexts = new HashSet<OperationContext>();
		/// <summary>Элементы</summary>
		private readonly Dictionary<Int32, SessionElem> elemsById = new Dictionary<Int32, SessionElem>();
		/// <summary>Текущий id сессии</summary>
		private Int32 curSessionID;
		#endregion
		#region Свойства
		public static SessionManager Instance { get; private set; }
		#endregion
		#region Конструкторы
		static SessionManager()
		{
			fileName = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "sessions.xml");
			newFileName = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "~sessions.xml");
			Instance = new SessionManager();
		}

		private SessionManager()
		{ }
		#endregion
		#region Методы
		/// <summary>Новый идент. сессии</summary>
		public Int32 NextSessionID
		{
			// Pre-increments under lock, so each caller gets a distinct id following the loaded
			// counter; e.g. after loading 41 the next id is 42.
			get { lock (csObj) { return ++curSessionID; } }
		}
		/// <summary>Добавить</summary>
		public void AddElem(SecurityIdentifier sid, SessionElem elem)
		{
			lock (csCallback)
			{
				// The list for a sid is created on its first element, so a user's elements
				// accumulate in insertion order.
				if (!elems.ContainsKey(sid))
					elems[sid] = new List<SessionElem>();
				elems[sid].Add(elem);
			}
		}
		/// <summary>Удалить</summary>
		public void RemoveSidElems(SecurityIdentifier sid)
		{
			lock (csCallback)
			{
				if (elems.ContainsKey(sid))
				{
					// Elements not yet Done are canceled through StopExecution before the sid's
					// list is dropped; their elemsById entries remain.
					elems[sid].Where(x => x.Status != TaskStatuses.Done).ToList().ForEach(x => StopExecution(x.Id));
					elems.Remove(sid);
				}
			}
		}
		/// <summary>Подписаться на изм.</summary>
		public void SubscribeOnChange(SessionElem elem)
		{
			elem.SomethingChanged += ElemSomethingChanged;
		}
		private Boolean IsTopElement(SessionElem elem)
		{
			if (elem is InvestigationResult && (elem as InvestigationResult).Parent != null)
				return false;
			return true;
		}
		private Boolean IsCanceled(SessionElem elem)
		{
			return elem is InvestigationResult && (elem as InvestigationResult).Canceled;
		}
		/// <summary>Изм. элемента</summary>
		private void ElemSomethingChanged(Object sender, SessionChangedEventArgs e)
		{
			lock (csCallback)
			{
				// A save is queued when a top-level or canceled element gets its finish time and
				// some sid has elements; it runs on the thread pool so the handler does not write
				// the file itself.
				if (e.ChangeType == SessionChangeTypes.FinishTime && elems.Count != 0)
					if (IsTopElement(e.SessionElem) || IsCanceled(e.SessionElem))
						ThreadPool.QueueUserWorkItem(SaveCallback);

				// For canceled results only finish, status and creation changes go on; others are
				// dropped before elemsById is even updated.
				if (IsCanceled(e.SessionElem) && 
					e.ChangeType != SessionChangeTypes.FinishTime && 
					e.ChangeType != SessionChangeTypes.Status &&
					e.ChangeType != SessionChangeTypes.Created)
						return;

				elemsById[e.SessionElem.Id] = e.SessionElem;

				// Elements waiting to start are recorded by id but not announced to clients.
				if (e.SessionElem.Status == TaskStatuses.WaitingToStart)
					return;

				// Progress changes and finish-time changes of child results are never sent to
				// clients.
				if (e.SessionElem is InvestigationResult && (e.SessionElem as InvestigationResult).Parent != null && e.ChangeType == SessionChangeTypes.FinishTime 
					|| e.ChangeType == SessionChangeTypes.Progress)
					return;

				// Callbacks are iterated over a copy and those that throw are collected, then
				// removed, so a dead client stops getting updates without breaking the loop.
				var notworkingCallbacks = new HashSet<OperationContext>();

				_opContexts.ToList().ForEach(x =>
				{
					try
					{
						var chan = x.GetCallbackChannel<ITasksAuditLogCallback>();
						if (e.SessionElem is InvestigationResult)
							chan.OnSessionElementChanged((InvestigationResultData)(e.SessionElem as InvestigationResult), e.ChangeType);
						else
							chan.OnSessionElementChanged((SessionElemData)e.SessionElem, e.ChangeType);
					}
					catch (Exception)
					{ notworkingCallbacks.Add(x); }
				});

				_opContexts.RemoveWhere(notworkingCallbacks.Contains);
			}
		}
		/// <summary>Обработчик событий</summary>
		private void SaveCallback(Object o) { Save(); }
		/// <summary>Загрузить</summary>
		internal void Load()
		{
			// A missing file leaves the manager empty with the counter at zero; a read or parse
			// error is logged and keeps whatever was added before it.
			try
			{
				lock (csObj)
				{
					if (File.Exists(fileName))
					{
						using (var reader = File.Open(fileName, FileMode.OpenOrCreate))
						{
							var state = serializer.ReadObject(reader) as SessionsState;
							curSessionID = state.SessionID;
							// Loaded elements go back under their sid strings as
							// SecurityIdentifier keys; elemsById is not filled here.
							state.SessionElems.ToList().ForEach(x => x.Value.ToList().ForEach(el => AddElem(new SecurityIdentifier(x.Key), el)));
						}
					}
				}
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
			}
		}
		/// <summary>Сохранить</summary>
		public void Save()
		{
			try
			{
				lock (csObj)
				lock (csCallback)
				{
					// Writing to the tilde file first, then replacing sessions.xml, leaves the old
					// file intact if serialization fails.
					using (var writer = File.Open(newFileName, FileMode.Create))
					{
						var state = new SessionsState();
						state.SessionID = curSessionID;
						elems.ToList()
							.Select(y => new KeyValuePair<String, List<SessionElem>>(y.Key.Value, y.Value))
							.ToList()
							.ForEach(y => state.SessionElems.Add(y.Key, y.Value));
						serializer.WriteObject(writer, state);
					}
					if (File.Exists(fileName)) File.Delete(fileName);
					File.Move(newFileName, fileName);
				}
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
			}
		}
		/// <summary>Привести</summary>
		private SessionElemData CastSessionElem(SessionElem elem)
		{
			if (elem is InvestigationResult)
				return (InvestigationResultData)(elem as InvestigationResult);
			return (SessionElemData)elem;
		}
		public Boolean HasDetails(String sid)
		{
			try
			{
				// An invalid sid string makes the SecurityIdentifier constructor throw, which is
				// logged and answered with false.
				var securityId = new SecurityIdentifier(sid);
				lock (csCallback)
					return elems.ContainsKey(securityId) && elems[securityId].Count != 0;
			}
			catch (Exception e)
			{
				TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
				return false;
			}
		}
		/// <summary>Получить записи</summary>
		public SessionElemData[] GetSessionElements(DateTime from, DateTime to)
		{
			// Start dates without time are compared to the bounds; e.g. to = 10 March 00:00 still
			// includes an element started at 10 March 23:59.
			lock (csCallback)
				return elems.SelectMany(x => x.Value).Where(x => x.StartTime.HasValue && x.StartTime.Value.Date >= from && x.StartTime.Value.Date <= to).Select(CastSessionElem).ToArray();
		}
		/// <summary>Получить записи</summary>
		public SessionElemData[] GetSessionElements(String sid)
		{
			// An unknown sid yields an empty array; an invalid sid string throws from the
			// SecurityIdentifier constructor.
			lock (csCallback)
				return (!elems.ContainsKey(new SecurityIdentifier(sid)) ? new SessionElem[0] : elems[new SecurityIdentifier(sid)].ToArray()).Select(CastSessionElem).ToArray();
		}
		/// <summary>
		/// Подписаться на задачи
		/// </summary>
		public void SubscribeOnTasks()
		{
			// The current operation context is added only if it exists and no stored context has
			// the same session id, so one client session subscribes once.
			lock (csCallback)
			{
				var context = OperationContext.Current;
				var toAdd = true;
				lock (_opContexts)
					toAdd = context != null && !_opContexts.Contains(context) && !_opContexts.Any(x => x.SessionId.Equals(context.SessionId));
				if (toAdd)
					lock (_opContexts)
						_opContexts.Add(context);
			}
		}
		/// <summary>
		/// Получить элемент
		/// </summary>
		internal SessionElem GetElem(Int32 id)
		{
			// Throws KeyNotFoundException for an id that never raised a change event.
			lock (csCallback)
				return elemsById[id];
		}
		/// <summary>
		/// Обновить
		/// </summary>
		internal void Refresh()
		{
			// Replays every element as Created, which fills elemsById and resends all of them to
			// every subscribed callback.
			lock (csCallback)
				elems.SelectMany(x => x.Value).ToList().ForEach(x => ElemSomethingChanged(this, new SessionChangedEventArgs(x, SessionChangeTypes.Created)));
		}
		/// <summary>
		/// Остановить выполнение
		/// </summary>
		internal void StopExecution(Int32 id)
		{
			// Only investigation results can be canceled; other or unknown ids are ignored.
			if (elemsById.ContainsKey(id) && elemsById[id] is InvestigationResult)
				(elemsById[id] as InvestigationResult).Cancel();
		}
		#endregion
	}
}

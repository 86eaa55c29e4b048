/*
 * Keeps failed-logon events in memory, grouped by user SID, and persists them to an XML file so
 * they survive a restart. A single instance is created by the static constructor; its constructor
 * loads the file on a background thread and only then starts a loop that saves every 30 seconds.
 * Callers add, query and remove events under a lock on the dictionary. A separate clean loop, once
 * started, trims each user's history by time and writes the result at once. Saves go to a
 * temporary file that then replaces the data file, and overlapping saves are merged through a
 * flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using ALService.EventWatch.ProcessFinding;
using ALService.Infrastructure;
using System.Diagnostics;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using NetWrixLib;
using System.Security.AccessControl;

namespace ALService
{
	namespace EventWatch
	{
		internal class ILManager
		{
			/// <summary>
			/// Both file names are built from the folder derived from the application base
			/// directory; the data file is only written by renaming the temporary file.
			/// </summary>
			private static readonly string ILDataFileName;
			private static readonly string newFileName;

			/// <summary>
			/// Set by a save that finds another save running, so that the running save makes one
			/// more pass.
			/// </summary>
			private bool needSave;
			/// <summary>
			/// Lock on this dictionary for every read and write; Monitor locks are reentrant, so
			/// nested calls such as Load calling Add do not deadlock.
			/// </summary>
			private readonly Dictionary<SecurityIdentifier, HashSet<DCSpyEventArgs>> ILs =
				new Dictionary<SecurityIdentifier, HashSet<DCSpyEventArgs>>();
			/// <summary>
			/// Held for a whole save so that only one thread writes the files at a time.
			/// </summary>
			private readonly object csIOop = new object();
			private readonly object csNeedSave = new object();

			private BackgroundWorker worker = new BackgroundWorker();
			private int saveTimeout = 30;//sec
			private ILManager()
			{
				// Loading runs under the dictionary lock, so callers block until it finishes, and
				// the save loop starts only afterwards, so a periodic save cannot replace the file
				// before it has been read.
				Thread onstartThread = new Thread(delegate()
				{
					LoadWrapper();

					worker.WorkerSupportsCancellation = true;
					worker.DoWork += delegate(object sender, DoWorkEventArgs e)
					{
						SaveLoop();
					};
					worker.RunWorkerAsync();
				})
				{ IsBackground = true, Name = "ILManager onstart thread" };

				onstartThread.Start();
			}

			public static ILManager Instance
			{
				get;
				private set;
			}

			static ILManager()
			{ 
				ILDataFileName = Path.Combine(
					Path.GetDirectoryName(
						AppDomain.CurrentDomain.BaseDirectory), "inv_logon.xml");
				newFileName = Path.Combine(
					Path.GetDirectoryName(
						AppDomain.CurrentDomain.BaseDirectory), "~inv_logon.xml");
				// Runs the private constructor, which starts loading in the background before any
				// caller can use the instance.
				Instance = new ILManager();
			}

			/// <summary>
			/// Add invalid logon using DCWatcher event
			/// </summary>
			public bool Add(DCSpyEventArgs e)
			{
				try
				{
					SecurityIdentifier sid = e.Sid;
					if (sid == null)
						return false;

					// Duplicates are decided by DCSpyEventArgsComparer; Add returns false for a
					// duplicate as well as for a missing SID.
					lock (ILs)
					{
						if (!ILs.ContainsKey(sid))
							ILs[sid] = new HashSet<DCSpyEventArgs>(new DCSpyEventArgsComparer());

						return ILs[sid].Add(e);
					}
				}
				catch (Exception ex)
				{
					TraceLog.Instance.TraceError(TraceSubsystem.Core, "{1}\n\t{0}", ex, e.EventID);
					throw;
				}
			}

			public void Remove(SecurityIdentifier sid)
			{
				lock (ILs)
				{
					if (ILs.ContainsKey(sid))
						ILs.Remove(sid);
				}
			}

			/// <summary>
			/// Server names match case-insensitively; for stored record numbers 40 and 12 from
			/// "dc1" the result is 12, and with none it is 0.
			/// </summary>
			public uint MinRecordNumber (string serverName)
			{
				Func<string, bool> isEqual = c => string.Compare(serverName, c, true) == 0;

				// A server with no stored events gets 0 instead of an exception.
				return this.AsFlatArray().Where(x => isEqual(x.DCName)).Min(x => (uint?)x.RecordNumber) ?? 0;
			}

			public EventLogRecord GetLastEvent(string serverName)
			{
				Func<string, bool> isEqual = c => string.Compare(serverName, c, true) == 0;

				List<DCSpyEventArgs> list = this.AsFlatArray().Where(x => isEqual (x.DCName)).ToList();
				if (list.Count == 0) return new EventLogRecord();

				// Takes the newest timestamp and, among events sharing it, the highest record
				// number: events at 10:00 numbered 5 and 7 and at 09:00 numbered 9 give (7,
				// 10:00).
				IGrouping<DateTime, DCSpyEventArgs> newestGroup = list.GroupBy(x => x.TimeGenerated).OrderByDescending(x => x.Key).First();

				return new EventLogRecord(newestGroup.Max(x => x.RecordNumber), newestGroup.Key);
			}

			public DCSpyEventArgs[] GetILForSid (string strSid)
			{
				// The string passes through UnbraceSid first; the SecurityIdentifier constructor
				// throws if the result is not a valid SID string.
				SecurityIdentifier sid = new SecurityIdentifier(ALService.UnbraceSid(strSid));

				lock (ILs)
				{
					// Only events whose EventID is in DCSpy.EvLogonFailure are returned.
					return
						ILs.ContainsKey(sid)
						? ILs[sid].Where(x => DCSpy.EvLogonFailure.Contains(x.EventID)).ToArray()
						: new DCSpyEventArgs[0];
				}
			}

			/// <summary>
			/// Get maximum FailLogonEventNumber for the client of the supplied event
			/// </summary>
			/// <param name="args"></param>
			/// <returns></returns>
			public uint MaxPrevIndex(ProcessEventArgs args)
			{
				lock (ILs)
				{
					if (!ILs.ContainsKey(args.Sid))
						return 0;

					HashSet<DCSpyEventArgs> userEvents = ILs[args.Sid];
					// Only ProcessEventArgs from the same client name, compared
					// case-insensitively, with a nonzero FailLogonEventNumber count.
					List<DCSpyEventArgs> list =
						userEvents.Where(x => string.Compare(x.ClientName, args.ClientName, true) == 0
											&& x is ProcessEventArgs
											&& (x as ProcessEventArgs).FailLogonEventNumber != 0
							).ToList();

					if (list.Count == 0) 
						return 0;

					return list.Max(x => (x as ProcessEventArgs).FailLogonEventNumber);
				}
			}

			/// <summary>
			/// Checks if ILManager contains invalid logon corresponding to supplied DCSpyEventArgs
			/// </summary>
			/// <param name="ea"></param>
			/// <returns></returns>
			public bool Contains(DCSpyEventArgs ea)
			{
				lock (ILs)
				{
					// Unlike the set's comparer, this matches on DC name, compared
					// case-sensitively, and record number only.
					return
						ILs.ContainsKey(ea.Sid)
						? ILs[ea.Sid].Any(x => x.DCName != null && x.DCName.Equals(ea.DCName) && x.RecordNumber == ea.RecordNumber)
						: false;
				}
			}

			private DCSpyEventArgs[] AsFlatArray()
			{
				lock (ILs)
				{
					// Copies every user's events into a new array while the lock is held, so
					// callers can enumerate it without the lock.
					return ILs.SelectMany(x => x.Value).ToArray();
				}
			}

			#region save/load


			private void SaveLoop()
			{
				// Cancellation is checked before each sleep, so the first save happens one
				// interval after loading.
				while (!worker.CancellationPending)
				{
					Thread.Sleep(TimeSpan.FromSeconds(saveTimeout));
					Save();
				}
			}

			public void Save(bool async = true)
			{
				// The save thread is a foreground thread, so the process does not end until the
				// write completes.
				if (async)
					new Thread(() => AsyncSave()) { IsBackground = false }.Start();
				else
					AsyncSave();
			}

			private void AsyncSave()
			{
				try
				{
					// A caller that cannot take the I/O lock sets needSave and returns; the thread
					// already saving then repeats its write so the newer data is included.
					if (Monitor.TryEnter(csIOop))
					{
						try
						{
							do
							{
								lock (csNeedSave)
								{
									// Cleared before taking the snapshot, so a request raised
									// during this pass causes another pass.
									needSave = false;
								}

								string fileName = ILDataFileName;
								using (FileStream fs = File.Create(newFileName))
								{
									// AsFlatArray copies the entries under the ILs lock, so
									// serialisation works on a snapshot while Add and Remove go
									// on.
									DCSpyEventArgs[] arr = AsFlatArray();
									new DataContractSerializer(arr.GetType(), new Type[] { typeof(DCSpyEventArgs), typeof(ProcessEventArgs) }).WriteObject(fs, arr);
								}

								// The old file is only deleted after the new one has been fully
								// written; if serialisation throws, the previous data file stays
								// in place.
								if (File.Exists(fileName))
								{
									File.Delete(fileName);
								}
								File.Move(newFileName, fileName);
							}
							while (needSave);
						}
						finally
						{
							Monitor.Exit(csIOop);
						}
					}
					else
					{
						lock(csNeedSave)
						{
							needSave = true;
						}
					}
				}
				catch (Exception e)
				{
					TraceLog.Instance.TraceError(TraceSubsystem.Core, "{0}", e);
				}
			}

			private void LoadWrapper()
			{
				lock (ILs)
				{
					Stopwatch sw = new Stopwatch();
					sw.Start();
					TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "InvLogon loading started");
					try
					{
						Load();
					}
					catch 
					{
						throw;
					}
					finally
					{
						sw.Stop();
						TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "InvLogon loading finished for {0}", sw.Elapsed);
					}
				}
			}

			private void Load()
			{
				try
				{
					if (!File.Exists(ILDataFileName))
						return;

					DCSpyEventArgs[] dcSpyEventArgs = new DCSpyEventArgs[0];
					try
					{
						// The known types list lets ProcessEventArgs entries, a subtype, be read
						// back from the array.
						using (Stream stream = File.OpenRead(ILDataFileName))
							dcSpyEventArgs = new DataContractSerializer(dcSpyEventArgs.GetType(),
													 new Type[] { typeof(DCSpyEventArgs), typeof(ProcessEventArgs) }).
								ReadObject(stream) as DCSpyEventArgs[];
					}
					catch
					{
						try
						{
							// A file that cannot be read is renamed with a ".b" suffix, replacing
							// any earlier one, and loading ends with an empty store.
							string fileName = ILDataFileName + ".b";

							if (File.Exists(fileName))
							{
								File.Delete(fileName);
							}

							File.Move(ILDataFileName, fileName);

							TraceLog.Instance.TraceError(TraceSubsystem.Core, "Bad file format, old file renamed to {0}", fileName);
							return;
						}
						catch (Exception ex)
						{
							TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
							return;
						}

					}

					// Goes through Add so entries are regrouped by SID and duplicates are dropped.
					dcSpyEventArgs.ToList().ForEach(x => Add(x));

				}
				catch (Exception ex)
				{
					TraceLog.Instance.TraceError(TraceSubsystem.Core, ex);
					throw;
				}
			}

			#endregion



			/// <summary>
			/// Start deleting old invalid logons loop.
			/// </summary>
			public void StartCleanLoop()
			{
				// The interval is read once here; changing the registry value takes effect only
				// when the loop is started again.
				int interval = InvLogonCleaningInterval;
				ThreadPool.QueueUserWorkItem(
					o => CleanLoop(interval));
			}

			/// <summary>
			/// Gets InvLogonCleaningInterval from registry
			/// </summary>
			private static int InvLogonCleaningInterval
			{
				get
				{
					try
					{
						// Registry.GetValue returns the default 30 only when the value is missing;
						// if the read or the int cast fails, the warning is logged and 0 is
						// returned, which stops CleanLoop from running.
						return
							(int)
							Registry.GetValue(
								DB_Utils.GetOrCreateWorkedRegistryKey("Netwrix\\" + Properties.Resources.ProductCode, Registry.LocalMachine).Name,
								"InvLogonCleaningPeriod",
								30);
					}
					catch (Exception e)
					{
						TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
						return 0;
					}
				}
			}

			/// <summary>
			/// Gets InvLogonKeepTime from registry
			/// </summary>
			private static int InvLogonKeepTime
			{
				get
				{
					try
					{
						// Read in hours by Clean; returning 0 on error turns the age limit off.
						return
							(int)
							Registry.GetValue(
								DB_Utils.GetOrCreateWorkedRegistryKey("Netwrix\\" + Properties.Resources.ProductCode, Registry.LocalMachine).Name,
								"invLogonKeepTime",
								30);
					}
					catch (Exception e)
					{
						TraceLog.Instance.TraceWarning(TraceSubsystem.Core, e);
						return 0;
					}
				}
			}

			/// <summary>
			/// Delete old invalid logons loop.
			/// </summary>
			/// <param name="minutes"></param>
			private void CleanLoop(int minutes)
			{
				try
				{
					// Cleaning runs immediately, then every interval; the sleep is the interval
					// converted to milliseconds.
					if (minutes <= 0)
						return;

					while (true)
					{
						lock(ILs)
						{
							Clean();
						}

						Thread.Sleep(minutes * 60 * 1000);
					}
				}
				catch (Exception ex)
				{
					TraceLog.Instance.TraceWarning(TraceSubsystem.Core, ex);
				}
			}

			/// <summary>
			/// Delete all invalid logons that are unusual or out of date
			/// </summary>
			private void Clean()
			{
				int invLogonKeepTime = InvLogonKeepTime;

                Stopwatch sw = new Stopwatch();
                sw.Start();
                TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "Cleaning invalid logons... invLogonKeepTime = {0} hour(s)", invLogonKeepTime);

				lock (ILs)
				{
					foreach (var pair in ILs)
					{
						if (pair.Value != null)
						{
							// Walks each user's events from newest to oldest and keeps them until
							// a stop condition is met.
							List<DCSpyEventArgs> sorted = pair.Value.OrderByDescending(x => x.TimeGenerated).ToList();

							DCSpyEventArgs first = sorted.FirstOrDefault();
							if (first != null)
							{
								List<DCSpyEventArgs> keptEvents = new List<DCSpyEventArgs>();
								keptEvents.Add(first);

								for (int i = 1; i < sorted.Count; i++)
								{
									//Обнаружен провал
									if ((sorted[i - 1].TimeGenerated - sorted[i].TimeGenerated) >= TimeSpan.FromHours(6))
										break;

									//Старые события
									TimeSpan age = first.TimeGenerated - sorted[i].TimeGenerated;
									// Age is measured from the newest event of this user, not from
									// the current time, in hours; a value of 0 turns the age limit
									// off.
									if ((age >= TimeSpan.FromHours(invLogonKeepTime)) && (invLogonKeepTime != 0))
										break;

									//Помещаем в чистый список
									keptEvents.Add(sorted[i]);
								}

								// The set is refilled in place, so the dictionary is not modified
								// while it is being enumerated.
								pair.Value.Clear();
								pair.Value.UnionWith(keptEvents);
							}
						}
					}
					// Saves synchronously while the dictionary lock is held, so the file reflects
					// the cleaned data.
					Save(false);
				}

                // The interval is read from the registry again here, so the reported time may
                // differ from the running loop's actual interval.
                TraceLog.Instance.TraceInformation(TraceSubsystem.Core, "Cleaning is finished, it took {2}. Next cleaning will be in {0} minute(s), at {1}.",
                    InvLogonCleaningInterval, DateTime.Now + TimeSpan.FromMinutes(InvLogonCleaningInterval), sw.Elapsed.ToString());
            }
		}
	}
}

namespace ALService.EventWatch
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Security.Principal;
    using System.Threading;
    using global::ALService.Infrastructure;

    /// <summary>
    /// Process-wide store of the last event log record read from each domain controller, persisted
    /// as XML in the service directory so reading can resume after a restart.
    /// </summary>
    internal class ReadEventsManager
    {
        private const string filename = "readEvents.xml";
        private const string newFileName = "readEvents.xml.new";
        private readonly object csObj = new object();
        private Dictionary<string, EventLogRecord> records;
        private ManualResetEvent stopWork = new ManualResetEvent(false);

        static ReadEventsManager()
        {
            Instance = new ReadEventsManager();
        }

        private ReadEventsManager()
        {
            Load();
        }

        private string FilePath
        {
            get { return Path.Combine(ProgramInfo.ServiceDirectoryPath, filename); }
        }

        private string NewFilePath
        {
            get { return Path.Combine(ProgramInfo.ServiceDirectoryPath, newFileName); }
        }

        public static ReadEventsManager Instance { get; private set;}

        /// <summary>
        /// Any read or parse failure is logged and leaves an empty map, so a damaged file makes
        /// every controller start from a blank record rather than stopping the service.
        /// </summary>
        private void Load()
        {
            lock (csObj)
            {
                try
                {
                    if (!File.Exists(FilePath))
                    {
                        records = new Dictionary<string, EventLogRecord>();
                        return;
                    }

                    using (var fs = File.OpenRead(FilePath))
                    {
                        var serializer = new DataContractSerializer(typeof (Dictionary<string, EventLogRecord>));
                        records = (Dictionary<string, EventLogRecord>) serializer.ReadObject(fs);
                    }
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
                    records = new Dictionary<string, EventLogRecord>();
                }
            }
        }

        /// <summary>
        /// Writes to a side file first and only then replaces the main file, so a failure during
        /// serialization leaves the previous file intact.
        /// </summary>
        private void Save()
        {
            lock (csObj)
            {
                try
                {
                    var serializer = new DataContractSerializer(typeof (Dictionary<string, EventLogRecord>));
                    using (var fs = File.Create(NewFilePath))
                    {
                        serializer.WriteObject(fs, records);
                    }
                    if (File.Exists(FilePath))
                    {
                        File.Delete(FilePath);
                    }
                    File.Move(NewFilePath, FilePath);
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceError(TraceSubsystem.Core, e);
                }
            }
        }

        /// <summary>
        /// Saves every 20 seconds until Stop signals; a change made inside the last interval is
        /// written by the final Save in Stop.
        /// </summary>
        private void FlushLoop()
        {
            while (!stopWork.WaitOne(20000))
            {
                Save();
            }
        }

        public void Stop()
        {
            stopWork.Set();
            Save();
        }

        public void Start()
        {
            // A foreground thread keeps the process alive until Stop sets the event.
            var flushThread = new Thread(FlushLoop) {IsBackground = false};
            flushThread.Start();
        }

        /// <summary>
        /// Keys are lower-cased, so "DC1" and "dc1" share one record; a later call overwrites the
        /// earlier one.
        /// </summary>
        public void AddProcessedEvent(string dcName, uint recordNumber, DateTime timeGenerated)
        {
            var record = new EventLogRecord(recordNumber, timeGenerated);
            lock (csObj)
            {
                records[dcName.ToLower()] = record;
            }
        }

        public EventLogRecord GetLastEventLogRecord(string dcName)
        {
            lock (csObj)
            {
                // An unknown controller gets a default record rather than null.
                return records.ContainsKey(dcName.ToLower()) ? records[dcName.ToLower()] : new EventLogRecord();
            }
        }
    }
}

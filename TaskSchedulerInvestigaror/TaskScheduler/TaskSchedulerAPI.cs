/*
 * Lists the tasks registered with the Windows Task Scheduler COM service on a computer. The
 * imported class and interfaces bind to that service by GUID and by late-bound dispatch IDs.
 * TaskSchedulerAPI.Connect creates and connects the service object. GetTasks then walks the folder
 * tree from the root, collects the registered tasks and maps each one to a Task. GetTasks needs
 * Connect to have run first, because the service is held in a field that only Connect sets.
 * Failures while reading one folder or one task are absorbed rather than thrown.
 */
using System;
using ALService.Examination;
using ALService.Examination.Results;
using System.Collections;
using System.Collections.Generic;
using ALService.Infrastructure;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Security.Principal;
using System.IO;
using ALService;

namespace TaskSchedulerInvestigaror.TaskScheduler
{
    /// <summary>
    /// COM class object with no members of its own. Creating it with new and casting it to
    /// ITaskService, as Connect does, yields the service instance.
    /// </summary>
    [Guid("0F87369F-A4E5-4CFC-BD3E-73E6154572DD")]
    [ComImport, ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate)]
    class TaskSchedulerClass
    {
    }
    /// <summary>
    /// Dispatch interface of one registered task. Calls go through IDispatch by DispId, so each
    /// DispId must match the service's numbering; the order of the declarations does not matter.
    /// </summary>
    [Guid("9C86F320-DEE3-4DD1-B972-A303F26B061E")]
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    interface IRegisteredTask
    {
        [DispId(13)]
        ITaskDefinition Definition { get; }
        [DispId(3)]
        bool Enabled { get; set; }
        [DispId(8)]
        DateTime LastRunTime { get; }
        [DispId(9)]
        int LastTaskResult { get; }
        [DispId(1)]
        string Name { get; }
        [DispId(12)]
        DateTime NextRunTime { get; }
        [DispId(11)]
        int NumberOfMissedRuns { get; }
        [DispId(0)]
        string Path { get; }
        [DispId(2)]
        int State { get; }
        [DispId(14)]
        string Xml { get; }
        [DispId(7)]
        object GetInstances(int flags);
        [TypeLibFunc(65)]
        [DispId(1610743825)]
        void GetRunTimes(ref int pstStart, ref int pstEnd, ref uint pCount, IntPtr pRunTimes);
        [DispId(15)]
        string GetSecurityDescriptor(int securityInformation);
        [DispId(5)]
        object Run(object @params);
        [DispId(6)]
        object RunEx(object @params, int flags, int sessionID, string user);
        [DispId(16)]
        void SetSecurityDescriptor(string sddl, int flags);
        [DispId(17)]
        void Stop(int flags);
    }
    /// <summary>
    /// GetTasks reads only Principal from a definition, to get the account the task runs under.
    /// </summary>
    [ComImport, Guid("F5BC8FC5-536D-4F77-B852-FBC1356FDEB6"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    interface ITaskDefinition
    {
        [DispId(13)]
        object Actions { get; set; }
        [DispId(11)]
        string Data { get; set; }
        [DispId(12)]
        IPrincipal Principal { get; set; }
        [DispId(1)]
        object RegistrationInfo { get; set; }
        [DispId(7)]
        object Settings { get; set; }
        [DispId(2)]
        object Triggers { get; set; }
        [DispId(14)]
        string XmlText { get; set; }
    }
    /// <summary>
    /// UserId supplies the AccountName that TasksInvestigationResult later translates to a SID for
    /// matching.
    /// </summary>
    [Guid("D98D51E5-C9B4-496A-A9C1-18980261CF0F"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    interface IPrincipal
    {
        [DispId(2)]
        string DisplayName { get; set; }
        [DispId(5)]
        string GroupId { get; set; }
        [DispId(1)]
        string Id { get; set; }
        [DispId(4)]
        int LogonType { get; set; }
        [DispId(6)]
        int RunLevel { get; set; }
        [DispId(3)]
        string UserId { get; set; }
    }
    /// <summary>
    /// A folder in the task tree. TasksFromFolderRecursive uses GetTasks and GetFolders on it to
    /// descend the tree.
    /// </summary>
    [Guid("8CFAC062-A080-4C15-9A88-AA7C2AF80DFC"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    interface ITaskFolder
    {
        [DispId(1)]
        string Name { get; }
        [DispId(0)]
        string Path { get; }
        [DispId(5)]
        ITaskFolder CreateFolder(string subFolderName, object sddl);
        [DispId(6)]
        void DeleteFolder(string subFolderName, int flags);
        [DispId(9)]
        void DeleteTask(string Name, int flags);
        [DispId(3)]
        ITaskFolder GetFolder(string Path);
        [DispId(4)]
        ITaskFolderCollection GetFolders(int flags);
        [DispId(12)]
        string GetSecurityDescriptor(int securityInformation);
        [DispId(7)]
        IRegisteredTask GetTask(string Path);
        [DispId(8)]
        IRegisteredTaskCollection GetTasks(int flags);
        [DispId(10)]
        IRegisteredTask RegisterTask(string Path, string XmlText, int flags, object UserId, object password, int LogonType, object sddl);
        [DispId(11)]
        IRegisteredTask RegisterTaskDefinition(string Path, ITaskDefinition pDefinition, int flags, object UserId, object password, int LogonType, object sddl);
        [DispId(13)]
        void SetSecurityDescriptor(string sddl, int flags);
    }
    /// <summary>
    /// DispId -4 is the standard dispatch ID for a new enumerator. It lets foreach and Cast iterate
    /// the collection.
    /// </summary>
    [Guid("79184A66-8664-423F-97F1-637356A5D812"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    interface ITaskFolderCollection : IEnumerable
    {
        [DispId(-4)]
        new IEnumerator GetEnumerator();
        [DispId(1610743808)]
        int Count { get; }
        [DispId(0)]
        ITaskFolder this[object index] { get; }
    }
    /// <summary>
    /// Enumerated through DispId -4 the same way as ITaskFolderCollection.
    /// </summary>
    [Guid("86627EB4-42A7-41E4-A4D9-AC33A72F2D52"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
    interface IRegisteredTaskCollection : IEnumerable
    {
        [DispId(-4)]
        new IEnumerator GetEnumerator();
        [DispId(1610743808)]
        int Count { get; }
        [DispId(0)]
        IRegisteredTask this[object index] { get; }
    }
    /// <summary>
    /// Entry object of the service. TaskSchedulerAPI.Connect calls Connect on it, and GetTasks then
    /// calls GetFolder to get the root path.
    /// </summary>
    [Guid("2FABA4C7-4DA9-4013-9697-20CC3FD40F85"), ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    interface ITaskService
    {
        [DispId(5)]
        bool Connected { get; }
        [DispId(7)]
        string ConnectedDomain { get; }
        [DispId(6)]
        string ConnectedUser { get; }
        [DispId(8)]
        uint HighestVersion { get; }
        [DispId(0)]
        string TargetServer { get; }
        /// <summary>
        /// The parameters are typed object so that Type.Missing can be passed to leave user, domain
        /// and password unspecified.
        /// </summary>
        [DispId(4)]
        void Connect(object serverName, object user, object domain, object password);
        [DispId(1)]
        ITaskFolder GetFolder(string Path);
        [DispId(2)]
        object GetRunningTasks(int flags);
        [DispId(3)]
        ITaskDefinition NewTask(uint flags);
    }

    /// <summary>
    /// ITaskSchedulerProxy over the COM service. TasksInvestigator tries this class first and falls
    /// back to the EllaVanLib proxy only if Connect throws.
    /// </summary>
    class TaskSchedulerAPI : ITaskSchedulerProxy
    {
        /// <summary>
        /// Null until Connect assigns it. GetTasks uses it without a check.
        /// </summary>
        private ITaskService scheduler;

        public IEnumerable<Task> GetTasks()
        {
            // A single backslash is the root folder path, so the walk starts at the top of the
            // tree.
            var folder = scheduler.GetFolder("\\");
            var tasks = TasksFromFolderRecursive(folder);
            // Each task's definition is read on its own, so a task that cannot be read is captured
            // on its own entry instead of ending the enumeration.
            return tasks.Select(x =>
            {
                try
                {
                    // The account comes from the task definition's principal, while the run time
                    // and name come straight from the registered task.
                    return new Task { AccountName = x.Definition.Principal.UserId, MostRecentRunTime = x.LastRunTime, Name = x.Name };
                }
                catch (Exception ex)
                {
                    return new Task { Name = x.Name, Exception = ex };
                }
            });
        }

        /// <summary>
        /// Walks depth-first: a folder's own tasks come first, then the tasks of each subfolder in
        /// the order GetFolders returns them. Each level catches its own failures. A failing
        /// subfolder therefore drops only that subtree, while a failure in this folder's own
        /// listing drops this folder and everything below it.
        /// </summary>
        private IEnumerable<IRegisteredTask> TasksFromFolderRecursive (ITaskFolder folder)
        {
            
            try
            {
                // ToList forces the COM collection to be read inside the try. Failures are then
                // caught here instead of surfacing later, when the caller enumerates the result.
                var result = folder.GetTasks(1).Cast<IRegisteredTask>().ToList();
                // ToList makes the whole recursive walk of the subfolders run inside this try as
                // well.
                var subfolderTasks = folder.GetFolders(0).Cast<ITaskFolder>().SelectMany(x => TasksFromFolderRecursive(x)).ToList();
                // Union removes duplicates using the default equality of the COM wrapper objects,
                // and it keeps the first-seen order.
                return result.Union(subfolderTasks);
             }
            catch (Exception)
            {
                // Returns an empty list without rethrowing, so this folder and all folders below
                // it contribute no tasks.
                return new List<IRegisteredTask>();
            }
        }

        public ITaskSchedulerProxy Connect(string compName)
        {
            // Strips leading and trailing slashes of both kinds. For example, "\\HOST" becomes
            // "HOST" before the name is passed to the service.
            compName = compName.Trim('\\', '/');
            // Using new on the ComImport class creates the COM object. The as cast then asks that
            // object for the ITaskService interface.
            scheduler = new TaskSchedulerClass() as ITaskService;
            // Type.Missing leaves user, domain and password unspecified. Any exception from this
            // call propagates to TasksInvestigator.Connect, which then switches to the fallback
            // proxy.
            scheduler.Connect(compName, Type.Missing, Type.Missing, Type.Missing);
            return this;
        }
    }
}

/*
 * Contract for a watcher bound to one server state: it is started with Run, halted with Stop,
 * disposed when no longer needed, and raises EventArrived with DCSpyEventArgs. ConnectionStates
 * and AuditStates enumerate connection and audit status values.
 */
using System;
using System.DirectoryServices;
using System.ServiceProcess;
using System.Management;
using System.Security;
using System.Security.Principal;
using ALService.Plugins;
using ALService.Security;
using ALS = ALService;
using DAL = ALService.Entities.ALInfos;

namespace ALService.EventWatch
{
    public enum ConnectionStates { Initializing, Connecting, ReadingLog, Ok, Error }
    public enum AuditStates { Unknown, Enabled, Disabled, Checking, Error, ILDisabled }

    interface IEventWatcher : IDisposable
    {
        void Run();
        void Stop();
        int ReadLogHours { get; set; }
        MonitoredServerState ServerState { get;  set; }

        event EventHandler<DCSpyEventArgs> EventArrived;
    }
}

namespace ALTool.ALService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.IScheduler")]
    public interface IScheduler {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IScheduler/AddTask")]
        void AddTask(ALTool.ALService.TaskTypes tt, string ALObjSID, string additionalParameter);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.IUtilsService")]
    public interface IUtilsService {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUtilsService/ResolveSID", ReplyAction="http://tempuri.org/IUtilsService/ResolveSIDResponse")]
        string ResolveSID(string sid);
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IALInfoChannel : ALTool.ALService.IALInfo, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ALInfoClient : System.ServiceModel.DuplexClientBase<ALTool.ALService.IALInfo>, ALTool.ALService.IALInfo {
        
        public ALInfoClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public void SubscribeOnALInfo() {
            base.Channel.SubscribeOnALInfo();
        }
        
        public void AddALObjByLDAPPath(string ldapALObj) {
            base.Channel.AddALObjByLDAPPath(ldapALObj);
        }
        
        public void AddALObjByName(string upnALObj) {
            base.Channel.AddALObjByName(upnALObj);
        }
        
        public void RemoveALObj(string sidALObj) {
            base.Channel.RemoveALObj(sidALObj);
        }
        
        public ALTool.ALService.ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria) {
            return base.Channel.TakeALObjects(from, count, locked, notlocked, criteria);
        }
        
        public ALTool.ALService.ALObjTransferModel FindALObjects(string name, int from, int count) {
            return base.Channel.FindALObjects(name, from, count);
        }
        
        public int LockedCount() {
            return base.Channel.LockedCount();
        }
        
        public int UnlockedCount() {
            return base.Channel.UnlockedCount();
        }
        
        public bool Contains(string sid) {
            return base.Channel.Contains(sid);
        }
        
        public ALTool.ALService.ALObjTransferModel GetAllObjects(bool locked, bool notlocked) {
            return base.Channel.GetAllObjects(locked, notlocked);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ILicenseManagerChannel : ALTool.ALService.ILicenseManager, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class LicenseManagerClient : System.ServiceModel.ClientBase<ALTool.ALService.ILicenseManager>, ALTool.ALService.ILicenseManager {
        
        public LicenseManagerClient() {
        }
        
        public ALTool.ALService.LicenseInfo GetLicenseInfo() {
            return base.Channel.GetLicenseInfo();
        }
        
        public bool EnterLicense(string name, string count, string code) {
            return base.Channel.EnterLicense(name, count, code);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IMonitoredServersListChannel : ALTool.ALService.IMonitoredServersList, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class MonitoredServersListClient : System.ServiceModel.DuplexClientBase<ALTool.ALService.IMonitoredServersList>, ALTool.ALService.IMonitoredServersList {
        
        public MonitoredServersListClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public void RefreshStates() {
            base.Channel.RefreshStates();
        }
        
        public void SubscribeOnMonitoredServers() {
            base.Channel.SubscribeOnMonitoredServers();
        }
        
        public System.Collections.Generic.List<ALTool.ALService.MonitoredServerState> GetMonitoredServers() {
            return base.Channel.GetMonitoredServers();
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IRemoteControlSettingsChannel : ALTool.ALService.IRemoteControlSettings, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class RemoteControlSettingsClient : System.ServiceModel.ClientBase<ALTool.ALService.IRemoteControlSettings>, ALTool.ALService.IRemoteControlSettings {
        
        public RemoteControlSettingsClient() {
        }
        
        public ALTool.ALService.RemoteControlSettings GetRemoteControlSettings() {
            return base.Channel.GetRemoteControlSettings();
        }
        
        public void SetRemoteControlSettings(ALTool.ALService.RemoteControlSettings settings) {
            base.Channel.SetRemoteControlSettings(settings);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISecuritySettingsChannel : ALTool.ALService.ISecuritySettings, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SecuritySettingsClient : System.ServiceModel.ClientBase<ALTool.ALService.ISecuritySettings>, ALTool.ALService.ISecuritySettings {
        
        public SecuritySettingsClient() {
        }
        
        public System.Collections.Generic.List<ALTool.ALService.SecurityEntity> GetEntities() {
            return base.Channel.GetEntities();
        }
        
        public System.Collections.Generic.List<ALTool.ALService.SecurityEntity> GetEntitiesByRole(string role) {
            return base.Channel.GetEntitiesByRole(role);
        }
        
        public void AddEntity(ALTool.ALService.SecurityEntity entity) {
            base.Channel.AddEntity(entity);
        }
        
        public void RemoveEntity(ALTool.ALService.SecurityEntity entity) {
            base.Channel.RemoveEntity(entity);
        }
        
        public void CheckProgramAccess() {
            base.Channel.CheckProgramAccess();
        }
        
        public void CheckSettingsAccess() {
            base.Channel.CheckSettingsAccess();
        }
        
        public string GetSidFromLdapPath(string ldapPath) {
            return base.Channel.GetSidFromLdapPath(ldapPath);
        }
        
        public void ChangeSecurityEntities(System.Collections.Generic.List<ALTool.ALService.SecurityEntityChanging> changes) {
            base.Channel.ChangeSecurityEntities(changes);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISettingsManagerChannel : ALTool.ALService.ISettingsManager, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SettingsManagerClient : System.ServiceModel.ClientBase<ALTool.ALService.ISettingsManager>, ALTool.ALService.ISettingsManager {
        
        public SettingsManagerClient() {
        }
        
        public System.Collections.Generic.List<ALTool.ALService.ManagedObject> GetManagedObjects() {
            return base.Channel.GetManagedObjects();
        }
        
        public bool AddManagedObject(ALTool.ALService.ManagedObjectTypes type, string name) {
            return base.Channel.AddManagedObject(type, name);
        }
        
        public bool RemoveManagedObject(ALTool.ALService.ManagedObjectTypes type, string name) {
            return base.Channel.RemoveManagedObject(type, name);
        }
        
        public bool RemoveAllManagedObjects() {
            return base.Channel.RemoveAllManagedObjects();
        }
        
        public ALTool.ALService.NotificationsSettings GetNotificationsSettings() {
            return base.Channel.GetNotificationsSettings();
        }
        
        public void SetNotificationsSettings(ALTool.ALService.NotificationsSettings settings) {
            base.Channel.SetNotificationsSettings(settings);
        }
        
        public bool WasSetup() {
            return base.Channel.WasSetup();
        }
        
        public bool ResetSettings(System.Collections.Generic.List<ALTool.ALService.ManagedObject> objects) {
            return base.Channel.ResetSettings(objects);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITasksAuditLogChannel : ALTool.ALService.ITasksAuditLog, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class TasksAuditLogClient : System.ServiceModel.DuplexClientBase<ALTool.ALService.ITasksAuditLog>, ALTool.ALService.ITasksAuditLog {
        
        public TasksAuditLogClient(System.ServiceModel.InstanceContext callbackInstance) : 
                base(callbackInstance) {
        }
        
        public System.Collections.Generic.List<ALTool.ALService.SessionElemData> GetSessionElements(string sid) {
            return base.Channel.GetSessionElements(sid);
        }
        
        public ALTool.ALService.SessionElemData GetReport(int id) {
            return base.Channel.GetReport(id);
        }
        
        public void Refresh() {
            base.Channel.Refresh();
        }
        
        public void PrintLog(string txt) {
            base.Channel.PrintLog(txt);
        }
        
        public bool HasDetails(string sid) {
            return base.Channel.HasDetails(sid);
        }
        
        public System.Collections.Generic.List<string> SidsWithDetails(System.Collections.Generic.List<string> sids) {
            return base.Channel.SidsWithDetails(sids);
        }
        
        public void SubscribeOnTasks() {
            base.Channel.SubscribeOnTasks();
        }
        
        public void StopExecution(int id) {
            base.Channel.StopExecution(id);
        }
        
        public bool IsUserExamining(string sid) {
            return base.Channel.IsUserExamining(sid);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ISchedulerChannel : ALTool.ALService.IScheduler, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class SchedulerClient : System.ServiceModel.ClientBase<ALTool.ALService.IScheduler>, ALTool.ALService.IScheduler {
        
        public SchedulerClient() {
        }
        
        public void AddTask(ALTool.ALService.TaskTypes tt, string ALObjSID, string additionalParameter) {
            base.Channel.AddTask(tt, ALObjSID, additionalParameter);
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IUtilsServiceChannel : ALTool.ALService.IUtilsService, System.ServiceModel.IClientChannel {
    }
    
    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class UtilsServiceClient : System.ServiceModel.ClientBase<ALTool.ALService.IUtilsService>, ALTool.ALService.IUtilsService {
        
        public UtilsServiceClient() {
        }
        
        public string ResolveSID(string sid) {
            return base.Channel.ResolveSID(sid);
        }
    }
}

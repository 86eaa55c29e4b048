namespace ALTool.ALService {
    using System.Runtime.Serialization;
    using System;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AuditStates", Namespace="http://schemas.datacontract.org/2004/07/ALService.EventWatch")]
    public enum AuditStates : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Enabled = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Checking = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 4,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ILDisabled = 5,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ConnectionStates", Namespace="http://schemas.datacontract.org/2004/07/ALService.EventWatch")]
    public enum ConnectionStates : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Initializing = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Connecting = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ReadingLog = 2,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Ok = 3,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 4,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ManagedObjectTypes", Namespace="http://schemas.datacontract.org/2004/07/ALService")]
    [System.FlagsAttribute()]
    public enum ManagedObjectTypes : int {
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AllDomainControllers = 0,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PDCOnly = 1,
        
        /// <remarks/>
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DC = 2,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.IALInfo", CallbackContract=typeof(IALInfoCallback))]
    public interface IALInfo {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IALInfo/SubscribeOnALInfo")]
        void SubscribeOnALInfo();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/AddALObjByLDAPPath", ReplyAction="http://tempuri.org/IALInfo/AddALObjByLDAPPathResponse")]
        void AddALObjByLDAPPath(string ldapALObj);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/AddALObjByName", ReplyAction="http://tempuri.org/IALInfo/AddALObjByNameResponse")]
        void AddALObjByName(string upnALObj);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/RemoveALObj", ReplyAction="http://tempuri.org/IALInfo/RemoveALObjResponse")]
        void RemoveALObj(string sidALObj);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/TakeALObjects", ReplyAction="http://tempuri.org/IALInfo/TakeALObjectsResponse")]
        ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/FindALObjects", ReplyAction="http://tempuri.org/IALInfo/FindALObjectsResponse")]
        ALObjTransferModel FindALObjects(string name, int from, int count);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/LockedCount", ReplyAction="http://tempuri.org/IALInfo/LockedCountResponse")]
        int LockedCount();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/UnlockedCount", ReplyAction="http://tempuri.org/IALInfo/UnlockedCountResponse")]
        int UnlockedCount();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/Contains", ReplyAction="http://tempuri.org/IALInfo/ContainsResponse")]
        bool Contains(string sid);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IALInfo/GetAllObjects", ReplyAction="http://tempuri.org/IALInfo/GetAllObjectsResponse")]
        ALObjTransferModel GetAllObjects(bool locked, bool notlocked);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IALInfoCallback {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IALInfo/OnCollectionChanged")]
        void OnCollectionChanged(CollectionChangeTypes type, ALObjData obj, int lockedCount, int notLockedCount);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.ILicenseManager")]
    public interface ILicenseManager {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseManager/GetLicenseInfo", ReplyAction="http://tempuri.org/ILicenseManager/GetLicenseInfoResponse")]
        LicenseInfo GetLicenseInfo();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ILicenseManager/EnterLicense", ReplyAction="http://tempuri.org/ILicenseManager/EnterLicenseResponse")]
        bool EnterLicense(string name, string count, string code);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.IMonitoredServersList", CallbackContract=typeof(IMonitoredServersListCallback))]
    public interface IMonitoredServersList {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoredServersList/RefreshStates", ReplyAction="http://tempuri.org/IMonitoredServersList/RefreshStatesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/IMonitoredServersList/RefreshStatesLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        void RefreshStates();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IMonitoredServersList/SubscribeOnMonitoredServers")]
        void SubscribeOnMonitoredServers();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IMonitoredServersList/GetMonitoredServers", ReplyAction="http://tempuri.org/IMonitoredServersList/GetMonitoredServersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/IMonitoredServersList/GetMonitoredServersLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        System.Collections.Generic.List<ALTool.ALService.MonitoredServerState> GetMonitoredServers();
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IMonitoredServersListCallback {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IMonitoredServersList/MonitoredServerAdded")]
        void MonitoredServerAdded(MonitoredServerState obj);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IMonitoredServersList/MonitoredServerRemoved")]
        void MonitoredServerRemoved(MonitoredServerState obj);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IMonitoredServersList/MonitoredServerModify")]
        void MonitoredServerModify(MonitoredServerState obj);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IMonitoredServersList/MonitoredServerStateChanged")]
        void MonitoredServerStateChanged(MonitoredServerState obj);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.IRemoteControlSettings")]
    public interface IRemoteControlSettings {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteControlSettings/GetRemoteControlSettings", ReplyAction="http://tempuri.org/IRemoteControlSettings/GetRemoteControlSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/IRemoteControlSettings/GetRemoteControlSettingsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        ALTool.ALService.RemoteControlSettings GetRemoteControlSettings();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IRemoteControlSettings/SetRemoteControlSettings", ReplyAction="http://tempuri.org/IRemoteControlSettings/SetRemoteControlSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/IRemoteControlSettings/SetRemoteControlSettingsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        void SetRemoteControlSettings(ALTool.ALService.RemoteControlSettings settings);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.ISecuritySettings")]
    public interface ISecuritySettings {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/GetEntities", ReplyAction="http://tempuri.org/ISecuritySettings/GetEntitiesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISecuritySettings/GetEntitiesLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        System.Collections.Generic.List<SecurityEntity> GetEntities();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/GetEntitiesByRole", ReplyAction="http://tempuri.org/ISecuritySettings/GetEntitiesByRoleResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISecuritySettings/GetEntitiesByRoleLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        System.Collections.Generic.List<SecurityEntity> GetEntitiesByRole(string role);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/AddEntity", ReplyAction="http://tempuri.org/ISecuritySettings/AddEntityResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISecuritySettings/AddEntityLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        void AddEntity(SecurityEntity entity);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/RemoveEntity", ReplyAction="http://tempuri.org/ISecuritySettings/RemoveEntityResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISecuritySettings/RemoveEntityLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        void RemoveEntity(SecurityEntity entity);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/CheckProgramAccess", ReplyAction="http://tempuri.org/ISecuritySettings/CheckProgramAccessResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ALTool.ALService.WebAuthorizationError), Action="http://tempuri.org/ISecuritySettings/CheckProgramAccessWebAuthorizationErrorFault" +
            "", Name="WebAuthorizationError", Namespace="http://schemas.datacontract.org/2004/07/ALService.Contracts")]
        void CheckProgramAccess();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/CheckSettingsAccess", ReplyAction="http://tempuri.org/ISecuritySettings/CheckSettingsAccessResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(ALTool.ALService.WebAuthorizationError), Action="http://tempuri.org/ISecuritySettings/CheckSettingsAccessWebAuthorizationErrorFault" +
            "", Name="WebAuthorizationError", Namespace="http://schemas.datacontract.org/2004/07/ALService.Contracts")]
        void CheckSettingsAccess();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/GetSidFromLdapPath", ReplyAction="http://tempuri.org/ISecuritySettings/GetSidFromLdapPathResponse")]
        string GetSidFromLdapPath(string ldapPath);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISecuritySettings/ChangeSecurityEntities", ReplyAction="http://tempuri.org/ISecuritySettings/ChangeSecurityEntitiesResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISecuritySettings/ChangeSecurityEntitiesLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        void ChangeSecurityEntities(System.Collections.Generic.List<SecurityEntityChanging> changes);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.ISettingsManager")]
    public interface ISettingsManager {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/GetManagedObjects", ReplyAction="http://tempuri.org/ISettingsManager/GetManagedObjectsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/GetManagedObjectsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        System.Collections.Generic.List<ManagedObject> GetManagedObjects();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/AddManagedObject", ReplyAction="http://tempuri.org/ISettingsManager/AddManagedObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/AddManagedObjectLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        bool AddManagedObject(ALTool.ALService.ManagedObjectTypes type, string name);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/RemoveManagedObject", ReplyAction="http://tempuri.org/ISettingsManager/RemoveManagedObjectResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/RemoveManagedObjectLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        bool RemoveManagedObject(ALTool.ALService.ManagedObjectTypes type, string name);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/RemoveAllManagedObjects", ReplyAction="http://tempuri.org/ISettingsManager/RemoveAllManagedObjectsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/RemoveAllManagedObjectsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        bool RemoveAllManagedObjects();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/GetNotificationsSettings", ReplyAction="http://tempuri.org/ISettingsManager/GetNotificationsSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/GetNotificationsSettingsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        NotificationsSettings GetNotificationsSettings();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/SetNotificationsSettings", ReplyAction="http://tempuri.org/ISettingsManager/SetNotificationsSettingsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/SetNotificationsSettingsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        void SetNotificationsSettings(NotificationsSettings settings);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/WasSetup", ReplyAction="http://tempuri.org/ISettingsManager/WasSetupResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ISettingsManager/WasSetupLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        bool WasSetup();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettingsManager/ResetSettings", ReplyAction="http://tempuri.org/ISettingsManager/ResetSettingsResponse")]
        bool ResetSettings(System.Collections.Generic.List<ManagedObject> objects);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ALService.ITasksAuditLog", CallbackContract=typeof(ITasksAuditLogCallback))]
    public interface ITasksAuditLog {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITasksAuditLog/GetSessionElements", ReplyAction="http://tempuri.org/ITasksAuditLog/GetSessionElementsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ITasksAuditLog/GetSessionElementsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        System.Collections.Generic.List<SessionElemData> GetSessionElements(string sid);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITasksAuditLog/GetReport", ReplyAction="http://tempuri.org/ITasksAuditLog/GetReportResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ITasksAuditLog/GetReportLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        SessionElemData GetReport(int id);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ITasksAuditLog/Refresh")]
        void Refresh();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ITasksAuditLog/PrintLog")]
        void PrintLog(string txt);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITasksAuditLog/HasDetails", ReplyAction="http://tempuri.org/ITasksAuditLog/HasDetailsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ITasksAuditLog/HasDetailsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        bool HasDetails(string sid);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITasksAuditLog/SidsWithDetails", ReplyAction="http://tempuri.org/ITasksAuditLog/SidsWithDetailsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(LicenseInfo), Action="http://tempuri.org/ITasksAuditLog/SidsWithDetailsLicenseInfoFault", Name="LicenseInfo", Namespace="http://schemas.datacontract.org/2004/07/ALService.License")]
        System.Collections.Generic.List<string> SidsWithDetails(System.Collections.Generic.List<string> sids);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ITasksAuditLog/SubscribeOnTasks")]
        void SubscribeOnTasks();
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ITasksAuditLog/StopExecution")]
        void StopExecution(int id);
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITasksAuditLog/IsUserExamining", ReplyAction="http://tempuri.org/ITasksAuditLog/IsUserExaminingResponse")]
        bool IsUserExamining(string sid);
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITasksAuditLogCallback {
        
        /// <remarks/>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/ITasksAuditLog/OnSessionElementChanged")]
        void OnSessionElementChanged(SessionElemData element, SessionChangeTypes changeType);
    }
}

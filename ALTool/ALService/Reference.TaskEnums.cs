namespace ALTool.ALService {
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskTypes", Namespace="http://schemas.datacontract.org/2004/07/ALService.Infrastructure")]
    public enum TaskTypes : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unlock = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Investigate = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PasswordReset = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NextLogonPwdReset = 3,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="TaskStatuses", Namespace="http://schemas.datacontract.org/2004/07/ALService.Tasks")]
    public enum TaskStatuses : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Scheduled = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Done = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Warning = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Text = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WaitingToStart = 6,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SessionChangeTypes", Namespace="http://schemas.datacontract.org/2004/07/ALService.Tasks")]
    public enum SessionChangeTypes : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StartTime = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FinishTime = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Status = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Created = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Visibility = 5,
    }
}

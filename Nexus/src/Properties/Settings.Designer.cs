namespace Nexus.Properties {
  
  
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
  internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
    
    private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
    
    public static Settings Default {
      get {
        return defaultInstance;
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
    [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/MessageRelay/Message.asmx")]
    public string Nexus_MessageRelay_Message {
      get {
        return ((string)(this["Nexus_MessageRelay_Message"]));
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
    [global::System.Configuration.DefaultSettingValueAttribute("http://localhost/RMDS_L2_WS/RMDS_L2_WS.asmx")]
    public string Nexus_RMDS_L2_WS_RMDS_L2_WS {
      get {
        return ((string)(this["Nexus_RMDS_L2_WS_RMDS_L2_WS"]));
      }
    }
    
    [global::System.Configuration.ApplicationScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
    [global::System.Configuration.DefaultSettingValueAttribute("http://10.1.2.92/EventLogs.asmx")]
    public string Nexus_Burners_EventsService_EventLogs {
      get {
        return ((string)(this["Nexus_Burners_EventsService_EventLogs"]));
      }
    }
  }
}

#pragma warning disable 1591

namespace FennoRel.VersionReporting {
    
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="VersionReporting.IVersionReporting")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IVersionReporting {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IVersionReporting/ReportVersion", ReplyAction="http://tempuri.org/IVersionReporting/ReportVersionResponse")]
        void ReportVersion(int majorVersion, int minorVersion, int buildNumber, int revisionNumber, string licenseKey, string licenseName, bool isProduction, string databaseName, string databaseServer, string webServer);
    }
    
}

#pragma warning restore 1591

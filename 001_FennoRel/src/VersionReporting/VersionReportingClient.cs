namespace FennoRel.VersionReporting {
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VersionReportingClient : System.ServiceModel.ClientBase<FennoRel.VersionReporting.IVersionReporting>, FennoRel.VersionReporting.IVersionReporting {
        
        public VersionReportingClient() {
        }
        
        public VersionReportingClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public VersionReportingClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VersionReportingClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VersionReportingClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void ReportVersion(int majorVersion, int minorVersion, int buildNumber, int revisionNumber, string licenseKey, string licenseName, bool isProduction, string databaseName, string databaseServer, string webServer) {
            base.Channel.ReportVersion(majorVersion, minorVersion, buildNumber, revisionNumber, licenseKey, licenseName, isProduction, databaseName, databaseServer, webServer);
        }
    }
}

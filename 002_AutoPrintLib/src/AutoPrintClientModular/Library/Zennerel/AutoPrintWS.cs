namespace Zennerel.AutoPrint.Library.Zennerel.AutoPrintWS {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "1.1.4322.573")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AutoPrintWSSoap", Namespace="http://provider.zennerel.com/AutoPrintWS")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(Response))]
    public class AutoPrintWS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        public AutoPrintWS() {
            this.Url = global::Zennerel.AutoPrint.Library.Properties.Settings.Default.AutoPrintClientModular_Zennerel_AutoPrintWS_AutoPrintWS;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/Setup", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("SetupResult", IsNullable=true)]
        public Response Setup(string user, string password, string pin) {
            object[] results = this.Invoke("Setup", new object[] {
                        user,
                        password,
                        pin});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginSetup(string user, string password, string pin, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Setup", new object[] {
                        user,
                        password,
                        pin}, callback, asyncState);
        }
        
        public Response EndSetup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/GetConfiguration", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetConfigurationResult", IsNullable=true)]
        public Response GetConfiguration(string guid, string pin, string user) {
            object[] results = this.Invoke("GetConfiguration", new object[] {
                        guid,
                        pin,
                        user});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginGetConfiguration(string guid, string pin, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetConfiguration", new object[] {
                        guid,
                        pin,
                        user}, callback, asyncState);
        }
        
        public Response EndGetConfiguration(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/ClearOldDocuments", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("ClearOldDocumentsResult", IsNullable=true)]
        public Response ClearOldDocuments(string guid, string pin, string user) {
            object[] results = this.Invoke("ClearOldDocuments", new object[] {
                        guid,
                        pin,
                        user});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginClearOldDocuments(string guid, string pin, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ClearOldDocuments", new object[] {
                        guid,
                        pin,
                        user}, callback, asyncState);
        }
        
        public Response EndClearOldDocuments(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/SendEmail", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Response SendEmail(string guid, string pin, string user, string subject, string content) {
            object[] results = this.Invoke("SendEmail", new object[] {
                        guid,
                        pin,
                        user,
                        subject,
                        content});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginSendEmail(string guid, string pin, string user, string subject, string content, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendEmail", new object[] {
                        guid,
                        pin,
                        user,
                        subject,
                        content}, callback, asyncState);
        }
        
        public Response EndSendEmail(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/TestConnectivity", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Response TestConnectivity() {
            object[] results = this.Invoke("TestConnectivity", new object[0]);
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginTestConnectivity(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("TestConnectivity", new object[0], callback, asyncState);
        }
        
        public Response EndTestConnectivity(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/CheckForUpdates", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("CheckForUpdatesResult", IsNullable=true)]
        public Response CheckForUpdates(string guid, string pin, string user, string client_version, string updater_version) {
            object[] results = this.Invoke("CheckForUpdates", new object[] {
                        guid,
                        pin,
                        user,
                        client_version,
                        updater_version});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckForUpdates(string guid, string pin, string user, string client_version, string updater_version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckForUpdates", new object[] {
                        guid,
                        pin,
                        user,
                        client_version,
                        updater_version}, callback, asyncState);
        }
        
        public Response EndCheckForUpdates(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/DownloadUpdate", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadUpdateResult", IsNullable=true)]
        public Response DownloadUpdate(string guid, string pin, string user) {
            object[] results = this.Invoke("DownloadUpdate", new object[] {
                        guid,
                        pin,
                        user});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginDownloadUpdate(string guid, string pin, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DownloadUpdate", new object[] {
                        guid,
                        pin,
                        user}, callback, asyncState);
        }
        
        public Response EndDownloadUpdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/DownloadUpdaterUpdate", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DownloadUpdaterUpdateResult", IsNullable=true)]
        public Response DownloadUpdaterUpdate(string guid, string pin, string user) {
            object[] results = this.Invoke("DownloadUpdaterUpdate", new object[] {
                        guid,
                        pin,
                        user});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginDownloadUpdaterUpdate(string guid, string pin, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("DownloadUpdaterUpdate", new object[] {
                        guid,
                        pin,
                        user}, callback, asyncState);
        }
        
        public Response EndDownloadUpdaterUpdate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/MarkDocumentPrinted", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("MarkDocumentPrintedResult", IsNullable=true)]
        public Response MarkDocumentPrinted(string guid, string pin, string user, string criteria, string doc_info) {
            object[] results = this.Invoke("MarkDocumentPrinted", new object[] {
                        guid,
                        pin,
                        user,
                        criteria,
                        doc_info});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginMarkDocumentPrinted(string guid, string pin, string user, string criteria, string doc_info, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("MarkDocumentPrinted", new object[] {
                        guid,
                        pin,
                        user,
                        criteria,
                        doc_info}, callback, asyncState);
        }
        
        public Response EndMarkDocumentPrinted(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/GetDocument", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("GetDocumentResult", IsNullable=true)]
        public Response GetDocument(string guid, string pin, string user) {
            object[] results = this.Invoke("GetDocument", new object[] {
                        guid,
                        pin,
                        user});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginGetDocument(string guid, string pin, string user, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("GetDocument", new object[] {
                        guid,
                        pin,
                        user}, callback, asyncState);
        }
        
        public Response EndGetDocument(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://provider.zennerel.com/AutoPrintWS/LogEvent", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public Response LogEvent(string guid, string pin, string user, string logtype, string logseverity, string shortmessage, string message) {
            object[] results = this.Invoke("LogEvent", new object[] {
                        guid,
                        pin,
                        user,
                        logtype,
                        logseverity,
                        shortmessage,
                        message});
            return ((Response)(results[0]));
        }
        
        public System.IAsyncResult BeginLogEvent(string guid, string pin, string user, string logtype, string logseverity, string shortmessage, string message, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("LogEvent", new object[] {
                        guid,
                        pin,
                        user,
                        logtype,
                        logseverity,
                        shortmessage,
                        message}, callback, asyncState);
        }
        
        public Response EndLogEvent(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Response)(results[0]));
        }
    }
}

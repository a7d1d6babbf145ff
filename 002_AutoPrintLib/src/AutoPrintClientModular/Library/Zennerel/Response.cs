namespace Zennerel.AutoPrint.Library.Zennerel.AutoPrintWS {
    using System.Xml.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "1.1.4322.573")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://provider.zennerel.com/AutoPrintWS")]
    public class Response {
        
        public int ErrorNumber;
        
        public string ErrorMessage;
        
        public System.Data.DataSet ResponseData;
    }
}

using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Comrade.DLMWebServices {
    /// <remarks/>
    [GeneratedCodeAttribute("System.Xml", "2.0.50727.3082")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace="http://webservices.example/dlm")]
    public enum P2PStates {
        
        /// <remarks/>
        Disabled,
        
        /// <remarks/>
        Required,
        
        /// <remarks/>
        Optional,
        
        /// <remarks/>
        OptionalUpload,
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMGetData {
    
    private string viewNameField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string viewName {
        get {
            return this.viewNameField;
        }
        set {
            this.viewNameField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMGetDataDone {
    
    private xColumn[] columnsField;
    
    private xDR[] DRsField;
    
    private xSpecialColumns specialColumnsField;
    
    private bool stateNullField;

    [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.Xml.Serialization.XmlArrayItemAttribute("column", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
    public xColumn[] columns {
        get {
            return this.columnsField;
        }
        set {
            this.columnsField = value;
        }
    }

    [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.Xml.Serialization.XmlArrayItemAttribute("DR", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
    public xDR[] DRs {
        get {
            return this.DRsField;
        }
        set {
            this.DRsField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xSpecialColumns specialColumns {
        get {
            return this.specialColumnsField;
        }
        set {
            this.specialColumnsField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool stateNull {
        get {
            return this.stateNullField;
        }
        set {
            this.stateNullField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMGetViewList {
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMGetViewListDone {
    
    private string[] viewField;

    [System.Xml.Serialization.XmlElementAttribute("view", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string[] view {
        get {
            return this.viewField;
        }
        set {
            this.viewField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMSendData {
    
    private string nameField;
    
    private xColumn[] columnsField;
    
    private xDR[] DRsField;
    
    private xSpecialColumns specialColumnsField;
    
    private bool stateNullField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }

    [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.Xml.Serialization.XmlArrayItemAttribute("column", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
    public xColumn[] columns {
        get {
            return this.columnsField;
        }
        set {
            this.columnsField = value;
        }
    }

    [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.Xml.Serialization.XmlArrayItemAttribute("DR", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
    public xDR[] DRs {
        get {
            return this.DRsField;
        }
        set {
            this.DRsField = value;
        }
    }

    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xSpecialColumns specialColumns {
        get {
            return this.specialColumnsField;
        }
        set {
            this.specialColumnsField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool stateNull {
        get {
            return this.stateNullField;
        }
        set {
            this.stateNullField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMSendDataDone {
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMSendAttributesDone {
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMApplyAttributesDone {
}

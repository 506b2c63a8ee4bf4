[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class Test1 {
    
    private string subElField;
    
    private string testStringField;
    
    private bool testBoolField;

    private bool testBoolFieldSpecified;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string subEl {
        get {
            return this.subElField;
        }
        set {
            this.subElField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string testString {
        get {
            return this.testStringField;
        }
        set {
            this.testStringField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool testBool {
        get {
            return this.testBoolField;
        }
        set {
            this.testBoolField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool testBoolSpecified {
        get {
            return this.testBoolFieldSpecified;
        }
        set {
            this.testBoolFieldSpecified = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xDR {
    
    private int dummyField;

    private bool dummyFieldSpecified;
    
    private string valueField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int dummy {
        get {
            return this.dummyField;
        }
        set {
            this.dummyField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool dummySpecified {
        get {
            return this.dummyFieldSpecified;
        }
        set {
            this.dummyFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlTextAttribute()]
    public string Value {
        get {
            return this.valueField;
        }
        set {
            this.valueField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xColumn {
    
    private string origonalNameField;
    
    private string aliasNameField;
    
    private string typeField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string origonalName {
        get {
            return this.origonalNameField;
        }
        set {
            this.origonalNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string aliasName {
        get {
            return this.aliasNameField;
        }
        set {
            this.aliasNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string type {
        get {
            return this.typeField;
        }
        set {
            this.typeField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xSpecialColumns {
    
    private string map_eastField;
    
    private string map_northField;
    
    private string map_elevationField;
    
    private string map_projField;
    
    private string map_epsgField;
    
    private string wgs84longitudeField;
    
    private string wgs84latitudeField;
    
    private string dh_groupField;
    
    private string dh_depth_fromField;
    
    private string dh_depth_toField;
    
    private string sn_dipField;
    
    private string sn_azimuthField;
    
    private string sn_structure_typeField;
    
    private string idField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string map_east {
        get {
            return this.map_eastField;
        }
        set {
            this.map_eastField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string map_north {
        get {
            return this.map_northField;
        }
        set {
            this.map_northField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string map_elevation {
        get {
            return this.map_elevationField;
        }
        set {
            this.map_elevationField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string map_proj {
        get {
            return this.map_projField;
        }
        set {
            this.map_projField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string map_epsg {
        get {
            return this.map_epsgField;
        }
        set {
            this.map_epsgField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string wgs84longitude {
        get {
            return this.wgs84longitudeField;
        }
        set {
            this.wgs84longitudeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string wgs84latitude {
        get {
            return this.wgs84latitudeField;
        }
        set {
            this.wgs84latitudeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string dh_group {
        get {
            return this.dh_groupField;
        }
        set {
            this.dh_groupField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string dh_depth_from {
        get {
            return this.dh_depth_fromField;
        }
        set {
            this.dh_depth_fromField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string dh_depth_to {
        get {
            return this.dh_depth_toField;
        }
        set {
            this.dh_depth_toField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string sn_dip {
        get {
            return this.sn_dipField;
        }
        set {
            this.sn_dipField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string sn_azimuth {
        get {
            return this.sn_azimuthField;
        }
        set {
            this.sn_azimuthField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string sn_structure_type {
        get {
            return this.sn_structure_typeField;
        }
        set {
            this.sn_structure_typeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string id {
        get {
            return this.idField;
        }
        set {
            this.idField = value;
        }
    }
}


[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xRow {
    
    private int colourField;
    
    private int shapeField;
    
    private int sizeField;
    
    private int filterField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int colour {
        get {
            return this.colourField;
        }
        set {
            this.colourField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int shape {
        get {
            return this.shapeField;
        }
        set {
            this.shapeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int size {
        get {
            return this.sizeField;
        }
        set {
            this.sizeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public int filter {
        get {
            return this.filterField;
        }
        set {
            this.filterField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xFilterAttribute {
    
    private string nameField;
    
    private bool visibleField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool visible {
        get {
            return this.visibleField;
        }
        set {
            this.visibleField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xFilterAttributes {
    
    private string titleField;
    
    private xFilterAttribute[] filterAttributeField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string title {
        get {
            return this.titleField;
        }
        set {
            this.titleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("filterAttribute", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xFilterAttribute[] filterAttribute {
        get {
            return this.filterAttributeField;
        }
        set {
            this.filterAttributeField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xSizeAttribute {
    
    private string nameField;
    
    private int sizeField;
    
    private bool visibleField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int size {
        get {
            return this.sizeField;
        }
        set {
            this.sizeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool visible {
        get {
            return this.visibleField;
        }
        set {
            this.visibleField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xSizeAttributes {
    
    private string titleField;
    
    private xSizeAttribute[] sizeAttributeField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string title {
        get {
            return this.titleField;
        }
        set {
            this.titleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("sizeAttribute", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xSizeAttribute[] sizeAttribute {
        get {
            return this.sizeAttributeField;
        }
        set {
            this.sizeAttributeField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xShapeAttribute {
    
    private string nameField;
    
    private int shapeField;
    
    private bool visibleField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int shape {
        get {
            return this.shapeField;
        }
        set {
            this.shapeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool visible {
        get {
            return this.visibleField;
        }
        set {
            this.visibleField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xShapeAttributes {
    
    private string titleField;
    
    private xShapeAttribute[] shapeAttributeField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string title {
        get {
            return this.titleField;
        }
        set {
            this.titleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("shapeAttribute", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xShapeAttribute[] shapeAttribute {
        get {
            return this.shapeAttributeField;
        }
        set {
            this.shapeAttributeField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xColourAttribute {
    
    private string nameField;
    
    private int colourField;
    
    private bool visibleField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string name {
        get {
            return this.nameField;
        }
        set {
            this.nameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public int colour {
        get {
            return this.colourField;
        }
        set {
            this.colourField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public bool visible {
        get {
            return this.visibleField;
        }
        set {
            this.visibleField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
public class xColourAttributes {
    
    private string titleField;
    
    private xColourAttribute[] colourAttributeField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string title {
        get {
            return this.titleField;
        }
        set {
            this.titleField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute("colourAttribute", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xColourAttribute[] colourAttribute {
        get {
            return this.colourAttributeField;
        }
        set {
            this.colourAttributeField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class Protocol {
    
    private string versionField;
    
    private string minorVersionField;
    
    public Protocol() {
        this.versionField = "0.2";
        this.minorVersionField = "6";
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string Version {
        get {
            return this.versionField;
        }
        set {
            this.versionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string MinorVersion {
        get {
            return this.minorVersionField;
        }
        set {
            this.minorVersionField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMConnect {
    
    private string clientTypeField;
    
    private string protocolVersionField;
    
    private string protocolMinorVersionField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string clientType {
        get {
            return this.clientTypeField;
        }
        set {
            this.clientTypeField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string protocolVersion {
        get {
            return this.protocolVersionField;
        }
        set {
            this.protocolVersionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string protocolMinorVersion {
        get {
            return this.protocolMinorVersionField;
        }
        set {
            this.protocolMinorVersionField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMConnectDone {
    
    private bool connectionOKField;
    
    private string serverVersionField;
    
    private string serverMinorVersionField;
    
    private string descriptionField;
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool connectionOK {
        get {
            return this.connectionOKField;
        }
        set {
            this.connectionOKField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ServerVersion {
        get {
            return this.serverVersionField;
        }
        set {
            this.serverVersionField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ServerMinorVersion {
        get {
            return this.serverMinorVersionField;
        }
        set {
            this.serverMinorVersionField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string description {
        get {
            return this.descriptionField;
        }
        set {
            this.descriptionField = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMApplyAttributes {
    
    private string rowIDsField;
    
    private bool useGasStateField;
    
    private string newColourNameField;

    private bool clearColoursField;

    private bool clearColoursFieldSpecified;
    
    private string newShapeNameField;

    private bool clearShapesField;

    private bool clearShapesFieldSpecified;
    
    private string newSizeNameField;

    private bool clearSizesField;

    private bool clearSizesFieldSpecified;
    
    private string newFilterNameField;

    private bool clearFiltersField;

    private bool clearFiltersFieldSpecified;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public string rowIDs {
        get {
            return this.rowIDsField;
        }
        set {
            this.rowIDsField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool useGasState {
        get {
            return this.useGasStateField;
        }
        set {
            this.useGasStateField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string newColourName {
        get {
            return this.newColourNameField;
        }
        set {
            this.newColourNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool clearColours {
        get {
            return this.clearColoursField;
        }
        set {
            this.clearColoursField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool clearColoursSpecified {
        get {
            return this.clearColoursFieldSpecified;
        }
        set {
            this.clearColoursFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string newShapeName {
        get {
            return this.newShapeNameField;
        }
        set {
            this.newShapeNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool clearShapes {
        get {
            return this.clearShapesField;
        }
        set {
            this.clearShapesField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool clearShapesSpecified {
        get {
            return this.clearShapesFieldSpecified;
        }
        set {
            this.clearShapesFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string newSizeName {
        get {
            return this.newSizeNameField;
        }
        set {
            this.newSizeNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool clearSizes {
        get {
            return this.clearSizesField;
        }
        set {
            this.clearSizesField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool clearSizesSpecified {
        get {
            return this.clearSizesFieldSpecified;
        }
        set {
            this.clearSizesFieldSpecified = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string newFilterName {
        get {
            return this.newFilterNameField;
        }
        set {
            this.newFilterNameField = value;
        }
    }
    
    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool clearFilters {
        get {
            return this.clearFiltersField;
        }
        set {
            this.clearFiltersField = value;
        }
    }

    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool clearFiltersSpecified {
        get {
            return this.clearFiltersFieldSpecified;
        }
        set {
            this.clearFiltersFieldSpecified = value;
        }
    }
}

[System.Serializable]
[System.CodeDom.Compiler.GeneratedCode("xsd", "4.8.3928.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(AnonymousType = true)]
[System.Xml.Serialization.XmlRoot(Namespace = "", IsNullable = false)]
public class GLMSendAttributes {
    
    private xColourAttributes colourAttributesField;
    
    private xShapeAttributes shapeAttributesField;
    
    private xSizeAttributes sizeAttributesField;
    
    private xFilterAttributes filterAttributesField;
    
    private xRow[] rowsField;
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xColourAttributes colourAttributes {
        get {
            return this.colourAttributesField;
        }
        set {
            this.colourAttributesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xShapeAttributes shapeAttributes {
        get {
            return this.shapeAttributesField;
        }
        set {
            this.shapeAttributesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xSizeAttributes sizeAttributes {
        get {
            return this.sizeAttributesField;
        }
        set {
            this.sizeAttributesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    public xFilterAttributes filterAttributes {
        get {
            return this.filterAttributesField;
        }
        set {
            this.filterAttributesField = value;
        }
    }
    
    [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
    [System.Xml.Serialization.XmlArrayItemAttribute("Row", Form=System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable=false)]
    public xRow[] rows {
        get {
            return this.rowsField;
        }
        set {
            this.rowsField = value;
        }
    }
}

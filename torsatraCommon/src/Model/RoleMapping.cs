using System;
using System.Linq;
using System.Xml.Serialization;

// 
// 此源代碼是由 xsd 自動產生, Version=4.0.30319.33440 版。
// 

namespace torsatra.Common.Model
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class RoleMapping
    {

        private RoleMappingMapping[] itemsField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("mapping", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RoleMappingMapping[] Items
        {
            get
            {
                if ((this.itemsField == null))
                {
                    this.itemsField = new RoleMappingMapping[0];
                }
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RoleMappingMapping
    {
        [System.Xml.Serialization.XmlIgnore]
        public string pureAccount
        {
            get
            {
                string result = string.Empty;
                if (account.Contains(@"\"))
                {
                    string[] source = account.Split(new char[] { '\\' });
                    result = source[1];
                }
                return result;
            }
        }

        private string accountField;

        private RoleMappingMappingRolesRole[] rolesField;

        private string typeField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string account
        {
            get
            {
                return this.accountField;
            }
            set
            {
                this.accountField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [System.Xml.Serialization.XmlArrayItemAttribute("role", typeof(RoleMappingMappingRolesRole), Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public RoleMappingMappingRolesRole[] roles
        {
            get
            {
                return this.rolesField;
            }
            set
            {
                this.rolesField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThrough()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class RoleMappingMappingRolesRole
    {

        private string valueField;

        /// <remarks/>
        [System.Xml.Serialization.XmlTextAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}

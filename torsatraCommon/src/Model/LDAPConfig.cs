/*
 * Carries LDAP connection and search settings between objects and through XML. Nearly every
 * setting lives in one ValueDict under a string key, and the typed properties are XmlIgnore'd
 * views over it. The serialized form therefore holds the dictionary, the UserAuthentication
 * element and, when set, IsCertificateSucceed. Secret values are encoded on write and decoded on
 * read through EncryptUtil.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using torsatra.Common.Util;

namespace torsatra.Common.Model {
  /// <summary>
  /// 用于对象之间传递LDAP的参数
  /// </summary>
  [Serializable]
  [XmlRoot(IsNullable = true)]
  public class LDAPConfig {
    /// <summary>
    /// Runtime-only flag, not serialized.
    /// </summary>
    [XmlIgnore]
    public bool ChangeAuthenticationType { get; set;}
    /// <summary>
    /// Backing store for every dictionary-backed property. It is internal, so XmlSerializer reaches
    /// it only through the public ValueDict property.
    /// </summary>
    internal ValueDict valueDict = new ValueDict();

    /// <summary>
    /// Replacing the dictionary swaps every backed setting at once. It must not be null, since each
    /// backed accessor dereferences it.
    /// </summary>
    public ValueDict ValueDict { get { return valueDict; } set { valueDict = value; } }
    
    /// <summary>
    /// Each dictionary-backed property reads and writes the entry whose key matches its own name,
    /// except CertificateContentEncrypted, IsSSL and IsTLS, whose keys are noted at those
    /// properties.
    /// </summary>
    [XmlIgnore]
    public string URL {
      get { return ValueDict.GetDictVal<string>("URL"); }
      set { ValueDict.SetDictVal("URL", value); }
    }

    /// <summary>
    /// A normal serialized element, unlike the dictionary-backed properties around it.
    /// </summary>
    public ApplicationAuth UserAuthentication { get; set;}

    [XmlIgnore]
    public string UserName {
      get { return ValueDict.GetDictVal<string>("UserName"); }
      set { ValueDict.SetDictVal("UserName", value); }
    }

    [XmlIgnore]
    public LDAPType Type {
      // Only the exact stored string LDAP maps to LDAPType.LDAP. Any other stored value,
      // ActiveDirectory included, maps to ActiveDirectory.
      get { return ValueDict.GetDictVal<string>("Type") == LDAPType.LDAP.ToString() ? LDAPType.LDAP : LDAPType.ActiveDirectory; }
      set { ValueDict.SetDictVal("Type", value); }
    }

    [XmlIgnore]
    public string CertificateExtension {
      get { return ValueDict.GetDictVal<string>("CertificateExtension"); }
      set { ValueDict.SetDictVal("CertificateExtension", value); }
    }

    /// <summary>
    /// Stored under the key CertificateContent, not under this property's name. The setter stores
    /// SafeRSAEncode of the value, and the getter returns SafeRSADecode of the stored text.
    /// </summary>
    [XmlIgnore]
    public string CertificateContentEncrypted {
      get { return EncryptUtil.SafeRSADecode(ValueDict.GetDictVal<string>("CertificateContent")); }
      set { ValueDict.SetDictVal("CertificateContent", EncryptUtil.SafeRSAEncode(value)); }
    }
    
    [XmlIgnore]
    public bool IsSSL {
      // The dictionary key is SSL, not IsSSL.
      get { return ValueDict.GetDictVal<bool>("SSL"); }
      set { ValueDict.SetDictVal("SSL", value); }
    }

    [XmlIgnore]
    public bool IsIWA {
      get { return ValueDict.GetDictVal<bool>("IsIWA"); }
      set { ValueDict.SetDictVal("IsIWA", value); }
    }
    /// <summary>
    /// With ShouldSerializeIsCertificateSucceed below, XmlSerializer writes this element only when
    /// it holds true or false.
    /// </summary>
    private bool? isCertificateSucceed = null;
    public bool? IsCertificateSucceed {
      get {return isCertificateSucceed; }
      set {isCertificateSucceed = value; }
    }
    /// <summary>
    /// Follows XmlSerializer's ShouldSerialize convention: returning false while the value is null
    /// omits the element from the output.
    /// </summary>
    public bool ShouldSerializeIsCertificateSucceed() {
      return IsCertificateSucceed.HasValue;
    }

    [XmlIgnore]
    public string UserSearchFilter {
      get { return ValueDict.GetDictVal<string>("UserSearchFilter"); }
      set { ValueDict.SetDictVal("UserSearchFilter", value); }
    }

    [XmlIgnore]
    public string UserSearchBase {
      get { return ValueDict.GetDictVal<string>("UserSearchBase"); }
      set { ValueDict.SetDictVal("UserSearchBase", value); }
    }

    [XmlIgnore]
    public string UserAttribute {
      get { return ValueDict.GetDictVal<string>("UserAttribute"); }
      set { ValueDict.SetDictVal("UserAttribute", value); }
    }

    [XmlIgnore]
    public string BaseDN {
      get { return ValueDict.GetDictVal<string>("BaseDN"); }
      set { ValueDict.SetDictVal("BaseDN", value); }
    }

    [XmlIgnore]
    public string ManagerDN {
      get { return ValueDict.GetDictVal<string>("ManagerDN"); }
      set { ValueDict.SetDictVal("ManagerDN", value); }
    }

    [XmlIgnore]
    public string Password {
      // Goes through SafeEncode and SafeDecode rather than the RSA pair used for the certificate
      // and Install.ServicePassword, so the Password entry is written by a different helper than
      // those.
      get { return EncryptUtil.SafeDecode(ValueDict.GetDictVal<string>("Password")); }
      set { ValueDict.SetDictVal("Password", EncryptUtil.SafeEncode(value)); }
    }


    [XmlIgnore]
    public string AuthoritiesSearchFilter {
      get { return ValueDict.GetDictVal<string>("AuthoritiesSearchFilter"); }
      set { ValueDict.SetDictVal("AuthoritiesSearchFilter", value); }
    }
    
    [XmlIgnore]
    public string AuthoritiesSearchBase {
      get { return ValueDict.GetDictVal<string>("AuthoritiesSearchBase"); }
      set { ValueDict.SetDictVal("AuthoritiesSearchBase", value); }
    }
    
    [XmlIgnore]
    public string AuthoritiesRoleAtrribute {
      get { return ValueDict.GetDictVal<string>("AuthoritiesRoleAtrribute"); }
      set { ValueDict.SetDictVal("AuthoritiesRoleAtrribute", value); }
    }
    
    [XmlIgnore]
    public string GroupTestUser {
      get { return ValueDict.GetDictVal<string>("GroupTestUser"); }
      set { ValueDict.SetDictVal("GroupTestUser", value); }
    }
    
    [XmlIgnore]
    public string GroupSearchFilter {
      get { return ValueDict.GetDictVal<string>("GroupSearchFilter"); }
      set { ValueDict.SetDictVal("GroupSearchFilter", value); }
    }

    [XmlIgnore]
    public string GroupSearchBase {
      get { return ValueDict.GetDictVal<string>("GroupSearchBase"); }
      set { ValueDict.SetDictVal("GroupSearchBase", value); }
    }

    [XmlIgnore]
    public string GroupRoleAtrribute {
      get { return ValueDict.GetDictVal<string>("GroupRoleAtrribute"); }
      set { ValueDict.SetDictVal("GroupRoleAtrribute", value); }
    }

    [XmlIgnore]
    public string GroupRolePrefix {
      get { return ValueDict.GetDictVal<string>("GroupRolePrefix"); }
      set { ValueDict.SetDictVal("GroupRolePrefix", value); }
    }

    [XmlIgnore]
    public string GroupUserName {
      get { return ValueDict.GetDictVal<string>("GroupUserName"); }
      set { ValueDict.SetDictVal("GroupUserName", value); }
    }

    [XmlIgnore]
    public string GroupUserDN {
      get { return ValueDict.GetDictVal<string>("GroupUserDN"); }
      set { ValueDict.SetDictVal("GroupUserDN", value); }
    }

    [XmlIgnore]
    public bool GroupIsConvertToUpper {
      get { return ValueDict.GetDictVal<bool>("GroupIsConvertToUpper"); }
      set { ValueDict.SetDictVal("GroupIsConvertToUpper", value); }
    }

    [XmlIgnore]
    public bool GroupIsSubtree {
      get { return ValueDict.GetDictVal<bool>("GroupIsSubtree"); }
      set { ValueDict.SetDictVal("GroupIsSubtree", value); }
    }

    [XmlIgnore]
    public bool IsTLS {
      // The dictionary key is TLS, matching SSL above.
      get { return ValueDict.GetDictVal<bool>("TLS"); }
      set { ValueDict.SetDictVal("TLS", value); }
    }

    /// <summary>
    /// A public field marked XmlIgnore, so it lives only in memory. Each entry is a string array.
    /// </summary>
    [XmlIgnore]
    public List<string[]> ChangedGroupRoleMap = new List<string[]>();
  }
}

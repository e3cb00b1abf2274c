/*
 * Defines the shape of a nested configuration: RootObject wraps a MainObject, which names the
 * configuration and holds lists of Fingerprint and Credential entries, each with its own attribute
 * list. No property has JsonProperty, so serialized names follow the property names exactly,
 * including the lower-case name on FingerprintAttribute.
 */
using System;
using System.Collections.Generic;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class FingerprintAttribute
    {
        public string name { get; set; }
        public string Method { get; set; }
        public string Priority { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }

    }

    [Serializable]
    public class Fingerprint
    {
        public string TypeFullName { get; set; }
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        public string TypeCatalog { get; set; }
        /// <summary>
        /// No constructor creates these lists, so they stay null until a deserializer or caller
        /// assigns them.
        /// </summary>
        public List<FingerprintAttribute> Attribute { get; set; }
    }

    [Serializable]
    public class CredentialAttribute
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    [Serializable]
    public class Credential
    {
        public string ID { get; set; }
        public string Type { get; set; }
        public string Host { get; set; }
        public List<CredentialAttribute> Attribute { get; set; }
    }

    [Serializable]
    public class MainObject
    {

        public string Name { get; set; }
        public List<Fingerprint> Fingerprints { get; set; }
        public List<Credential> Credentials { get; set; }
    }

    [Serializable]
    public class RootObject
    {
        public MainObject Configuration { get; set; }
    }
}

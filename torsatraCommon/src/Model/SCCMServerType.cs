/*
 * Enum of server roles, serializable and allowed as a nullable XML root.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    [Serializable]
    [XmlRoot(IsNullable=true)]
    public enum SCCMServerType
    {
        NULL,
        Central,
        Primary,
        Secondary
    }
}

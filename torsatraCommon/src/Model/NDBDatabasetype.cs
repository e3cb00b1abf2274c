/*
 * Enum of database kinds, marked serializable and allowed as a nullable XML root.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public enum NDBDatabasetype
    {
        EXISTING_ORACLE,
        EXISTING_MSSQL,
        SQLEXPRESS,
        Oracle,
        COMMON
    }
}

/*
 * MySQL connection settings: the constructor tags the instance as MySQL, and BIN and Catalog are
 * kept in the shared dictionary as given, without the upper-casing and trimming SQL Server applies
 * to Catalog.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    [Serializable()]
    [XmlRoot(ElementName = "DBConnectionMySQL", IsNullable = true)]
    public class DBConnectionMySQL : DBConnectionBase
    {
        public DBConnectionMySQL()
        {
            this.ConnectionType = ConnectionType.MySQL;
        }
        public string BIN
        {
            get
            {
                return GetDictVal<string>("BIN");
            }
            set
            {
                SetDictVal("BIN", value);
            }
        }

        public string Catalog
        {
            get
            {
                return GetDictVal<string>("Catalog");
            }
            set
            {
                SetDictVal("Catalog", value);
            }
        }
    }
}

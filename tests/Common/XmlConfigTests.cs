/*
 * Round-trips objects stored as XML: dictionaries, task, extractor, loader and validation
 * configurations, schemas, system info and licence data. Most tests write an object, read it back
 * with the matching loader and compare fields, then alter the XML to show which values are hidden,
 * defaulted or refused. Passwords must stay out of the written text yet survive the round trip.
 * Lookups by table type, table name, field or settings key ignore case. Field types and defaults
 * are parsed by the target database or data type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using torsatra.Common.Configuration;
using torsatra.Common.DTO;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Xunit;
using LicenseInfo = torsatra.Common.DTO.License;

namespace SOLDERA.Tests.Common
{
    public class XmlConfigTests
    {
        /// <summary>
        /// Each file gets its own random folder, so tests and runs never share a path.
        /// </summary>
        static string TempFile(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// The dictionaries are public fields so that the XML serializer writes and reads all
        /// three.
        /// </summary>
        public class Settings
        {
            public SerializableDictionary<string, int> Limits = new SerializableDictionary<string, int>();
            public StringDictionary Paths = new StringDictionary();
            public ValueDict Values = new ValueDict();
        }

        [Fact]
        public void SavesAndLoadsDictionariesInAFile()
        {
            var settings = new Settings();
            settings.Limits["rows"] = 500;
            // Backslashes and angle brackets must be escaped when saved and restored when loaded.
            settings.Paths["Home"] = "C:\\data <1>";
            settings.Values.SetDictVal("Port", 8088);
            string file = TempFile("settings.xml");
            SerializeHelper.SerilizeObject(settings, file);

            var loaded = SerializeHelper.DeSerilizeObjectByXMLString<Settings>(File.ReadAllText(file));
            Assert.Equal(500, loaded.Limits["rows"]);
            Assert.Equal("C:\\data <1>", loaded.Paths["Home"]);
            Assert.Equal(8088, loaded.Values.GetDictVal<int>("Port"));
            // A missing key reads as an empty string rather than throwing.
            Assert.Equal("", loaded.Values.GetDictVal<string>("Missing"));

            // Adding a second Port entry must make loading fail, so duplicate keys are refused
            // rather than overwritten.
            var twice = File.ReadAllText(file).Replace("</Values>", "<key><string>Port</string></key><value><string>1</string></value></Values>");
            Assert.ThrowsAny<Exception>(() => SerializeHelper.DeSerilizeObjectByXMLString<Settings>(twice));
        }

        [Fact]
        public void DictionaryUtilRoundTripsProperties()
        {
            var dict = new Dictionary<string, string> { { "a", "1 & 2" }, { "b", "" } };
            // An ampersand and an empty value must both come back as written.
            Assert.Equal(dict, DictionaryUtil.FromXML(DictionaryUtil.ToXML(dict)));
        }

        [Fact]
        public void SavesAndLoadsTheTaskConfiguration()
        {
            var config = new TaskConfig();
            config.UnmatchReport.Add(new UnmatchReportFile { Type = "SW", ReportFileName = "unmatch.csv", ScriptResKey = "K1" });
            config.ExportResult.Add(new ExportResultFile { Type = "HW", ExportLvl = "2" });
            config.ExtractorKeyWordProcess.Add(new KeyWords { Type = "t", Value = "Microsoft" });
            string file = TempFile("Task.config");
            TaskConfig.Save(config, file);
            // ReportFileName is written under the attribute name FileName.
            Assert.Contains("FileName=\"unmatch.csv\"", File.ReadAllText(file));

            TaskConfig loaded = TaskConfig.Load(file);
            Assert.Equal("K1", loaded.UnmatchReport.Single().ScriptResKey);
            // Catalog was never set and loads as an empty string, not null.
            Assert.Equal("", loaded.UnmatchReport.Single().Catalog);
            Assert.Equal("2", loaded.ExportResult.Single().ExportLvl);
            Assert.Equal("Microsoft", loaded.ExtractorKeyWordProcess.Single().Value);
            // Loading the same path again returns the very same object, so every caller of Load
            // for a file shares one instance, and a change made through one is seen by all.
            Assert.Same(loaded, TaskConfig.Load(file));
        }

        static TaskExtractorConfig Extractor()
        {
            // The connection carries both a Windows password and a SQL password in Settings, so
            // the test can check that neither appears in the XML.
            var config = new TaskExtractorConfig { LoaderConfig = "po_loader", DiscoveredSource = "PO", IsExternalEncryptData = "1" };
            config.Connection = new Connection { Type = ConnectionType.MsSqlServer, ConnectAsUser = "dom\\svc", ConnectAsPassword = "win-pass" };
            config.Connection.Settings["Data Source"] = "db1";
            config.Connection.Settings["Password"] = "sql-pass";
            config.BeginScripts.Add("delete from t where a < 1");
            var table = new TaskExtractorConfigTable { TableType = "PurchaseOrder", Name = "po", MaxLine = 10, SQL = "select * from po", TableLabel = "Orders" };
            // FileColumnName is left empty; after loading it reads as the field name.
            table.Fields.Add(new TaskLoaderConfigTableField { Name = "ID", DataType = "INT", Nullable = false, FileColumnName = "", Key_Position = 1 });
            table.Fields[0].ValidationFuns.Add("ChkIsInt(ID,false,false,m)");
            table.Script.Add("select 1");
            config.Tables.Add(table);
            return config;
        }

        [Fact]
        public void TaskExtractorConfigSurvivesToXmlAndBack()
        {
            string xml = TaskExtractorConfig.ToXML(Extractor());
            // Neither password may appear as plain text in the XML, yet both must come back from
            // FromXML.
            Assert.DoesNotContain("sql-pass", xml);
            Assert.DoesNotContain("win-pass", xml);

            TaskExtractorConfig loaded = TaskExtractorConfig.FromXML(xml);
            Assert.True(loaded.IsExternalEncryptDataOn);
            Assert.Equal("PO", loaded.DiscoveredSource);
            Assert.Equal("win-pass", loaded.Connection.ConnectAsPassword);
            // Settings keys match regardless of case: written as Password, read as PASSWORD.
            Assert.Equal("sql-pass", loaded.Connection.Settings["PASSWORD"]);
            Assert.Equal("delete from t where a < 1", loaded.BeginScripts.Single());
            // FindTable matches the table type regardless of case. FindTables returns an empty
            // result for a type with no tables.
            TaskExtractorConfigTable table = loaded.FindTable("purchaseorder");
            Assert.Equal(10, table.MaxLine);
            Assert.Equal("Orders", table.TableLabel);
            Assert.Equal("select 1", table.Script.Single());
            TaskLoaderConfigTableField field = table.Fields.Single();
            Assert.Equal("ID", field.FileColumnName);
            // INT counts as a number type.
            Assert.True(field.IsDataTypeNumber);
            Assert.Equal(1, field.Key_Position);
            Assert.Equal("ChkIsInt(ID,false,false,m)", field.ValidationFuns.Single());
            Assert.Empty(loaded.FindTables("Invoice"));
        }

        /// <summary>
        /// Nullable must be 0 or 1, MaxLine must be numeric, and the connection type must be a
        /// known one. The good text is checked first so that a change in the writer cannot silently
        /// turn the replacement into a no-op.
        /// </summary>
        [Theory]
        [InlineData("Nullable=\"0\"", "Nullable=\"\"")]
        [InlineData("MaxLine=\"10\"", "MaxLine=\"ten\"")]
        [InlineData("Type=\"MsSqlServer\"", "Type=\"Excel\"")]
        public void TaskExtractorConfigRefusesABadValue(string good, string bad)
        {
            string xml = TaskExtractorConfig.ToXML(Extractor());
            Assert.Contains(good, xml);
            Assert.ThrowsAny<Exception>(() => TaskExtractorConfig.FromXML(xml.Replace(good, bad)));
        }

        [Fact]
        public void TaskLoaderConfigKeepsTemplateTablesAsWritten()
        {
            // Template T1 holds its table as CDATA text. The first Table only refers to it by
            // TemplateName, while the second is inline with a postfix, an order and a quoted
            // default containing a doubled quote.
            string xml = "<configuration Type=\"PO\" TASKTYPE=\"load\" LoaderConfig=\"po_loader\"><Templates><Template Name=\"T1\"><![CDATA[<Table Name=\"x\" Type=\"Item\"><Field Name=\"Qty\" DataType=\"NUMBER(10,2)\" Nullable=\"1\" DefaultValue=\"0\"/></Table>]]></Template></Templates>"
                + "<Tables><Table TemplateName=\"T1\"/><Table Type=\"Order\" Postfix=\"_A\" Order=\"2\"><Field Name=\"Note\" DataType=\"VARCHAR(5)\" Nullable=\"0\" DefaultValue=\"'it''s'\"/><script><SQL>select 1</SQL></script></Table></Tables></configuration>";
            // The handler returns null for ordinary tables so the loader reads them itself. For a
            // reference it parses the template text and copies TemplateName onto the resulting
            // element.
            TaskLoaderConfig.XML_TEMPLATE_HANDLER fromTemplate = (config, element) =>
            {
                if (!element.HasAttribute("TemplateName")) return null;
                var doc = new XmlDocument();
                doc.LoadXml(config.TemplateItem.GetValByKey<string>(element.GetAttribute("TemplateName")));
                doc.DocumentElement.SetAttribute("TemplateName", element.GetAttribute("TemplateName"));
                return doc.DocumentElement;
            };
            TaskLoaderConfig loaded = TaskLoaderConfig.FromXML(xml, fromTemplate);
            Assert.Equal("load", loaded.TaskType);
            // Table names join the type and the name or postfix with an underscore, giving Item_x
            // and Order_A.
            TaskLoaderConfigTable item = loaded.FindTableFromName("Item_x");
            // Defaults are parsed by data type: NUMBER(10,2) with 0 gives decimal 0, and the
            // VARCHAR default 'it''s' is unquoted to it's.
            Assert.Equal(0m, item.Fields.Single().DefaultObjVal);
            // A table without an Order attribute gets load order -1.
            Assert.Equal("-1", item.LoadOrder);
            TaskLoaderConfigTable order = loaded.FindTable("ORDER");
            Assert.Equal("Order_A", order.TableName);
            Assert.Equal("it's", order.Fields.Single().DefaultObjVal);

            // A template table is written back as just its reference, and Postfix4GenID is left
            // out. With the second argument true the table is written in full, so reloading it
            // without a handler still gives Item_x.
            string saved = TaskLoaderConfig.ToXML(loaded);
            Assert.Contains("<Table TemplateName=\"T1\" />", saved);
            Assert.DoesNotContain("Postfix4GenID", saved);
            Assert.Equal("Item_x", TaskLoaderConfig.FromXML(TaskLoaderConfig.ToXML(loaded, true)).Tables[0].TableName);
            Assert.Equal("select 1", TaskLoaderConfig.FromXML(saved).FindTable("Order").Script.Single());
        }

        /// <summary>
        /// VARCHAR2(50) becomes NVARCHAR2(50) for Oracle, keeping its length. TEXT and a zero
        /// length become 1024 characters, NUMBER becomes NUMERIC for SQL Server and timestamp
        /// becomes DATE for Oracle. For MySQL the call throws and the type is left unchanged.
        /// </summary>
        [Theory]
        [InlineData("VARCHAR2(50)", ConnectionType.Oracle, "NVARCHAR2(50)")]
        [InlineData("TEXT", ConnectionType.Oracle, "NVARCHAR2(1024)")]
        [InlineData("VARCHAR(0)", ConnectionType.MsSqlServer, "NVARCHAR(1024)")]
        [InlineData("NUMBER(10,2)", ConnectionType.MsSqlServer, "NUMERIC")]
        [InlineData("timestamp", ConnectionType.Oracle, "DATE")]
        [InlineData("TEXT", ConnectionType.MySQL, null)]
        public void MapsAFieldTypeToTheTargetDatabase(string type, ConnectionType target, string expected)
        {
            var field = new TaskLoaderConfigTableField { Name = "f", DataType = type };
            Exception error = Record.Exception(() => field.ResetDataType(target));
            Assert.Equal(expected ?? type, field.DataType);
            Assert.Equal(expected == null, error != null);
        }

        /// <summary>
        /// Setting DefaultValue parses it at once by DataType. SYSDATE gives a DateTime, a literal
        /// date is not supported, text in an INT field fails to parse, and a quoted string gives a
        /// string.
        /// </summary>
        [Theory]
        [InlineData("DATE", "SYSDATE", typeof(DateTime))]
        [InlineData("DATE", "2020-01-01", typeof(NotSupportedException))]
        [InlineData("INT", "x", typeof(FormatException))]
        [InlineData("VARCHAR(5)", "'a'", typeof(string))]
        public void ParsesAFieldDefaultByItsType(string type, string defaultValue, Type expected)
        {
            var field = new TaskLoaderConfigTableField { DataType = type };
            Exception error = Record.Exception(() => field.DefaultValue = defaultValue);
            // Either the parsed value's type or the exception's type is compared, so one column
            // covers both outcomes.
            Assert.Equal(expected, error == null ? field.DefaultObjVal.GetType() : error.GetType());
        }

        [Fact]
        public void SchemaSurvivesToXmlAndBack()
        {
            // CompID is never set and loads as -1. Script text with quotes and angle brackets must
            // survive, and an unknown table type throws ArgumentException.
            var schema = new Schema { SchemaID = 3, Name = "Default", PublicFlag = true };
            schema.Tables.Add(new SchemaTable { TableType = SchemaTableType.TBL_EXE });
            schema.Tables[0].Script.Add("insert into t values ('<a>')");
            Schema loaded = Schema.FromXML(Schema.ToXML(schema));
            Assert.Equal(3, loaded.SchemaID);
            Assert.Equal(-1, loaded.CompID);
            Assert.True(loaded.PublicFlag);
            Assert.Equal(SchemaTableType.TBL_EXE, loaded.Tables.Single().TableType);
            Assert.Equal("insert into t values ('<a>')", loaded.Tables[0].Script.Single());
            Assert.Throws<ArgumentException>(() => Schema.FromXML("<s><Tables><Table Type=\"TBL_NONE\"/></Tables></s>"));
        }

        [Fact]
        public void ValidationConfFindsChecksByTableFieldAndDatabase()
        {
            // The Type attribute on each SQL element names a database and is matched regardless of
            // case, as oracle shows.
            string xml = "<configuration><Tables><Table Type=\"PO\"><Field Name=\"Qty\"><Validations><Fun>ChkIsInt(Qty,false,false,m)</Fun>"
                + "<SQL Type=\"oracle\">select 1 from dual</SQL><SQL Type=\"MsSqlServer\">select 1</SQL></Validations></Field></Table></Tables></configuration>";
            // Loading, saving and loading again checks that ToXML writes back what FromXml reads.
            ValidationConf loaded = ValidationConf.FromXml(ValidationConf.ToXML(ValidationConf.FromXml(xml)));
            // Table and field lookups ignore case, and a field with no entries gives an empty
            // result.
            Assert.Equal("ChkIsInt(Qty,false,false,m)", loaded.FindFieldFuns("po", "QTY").Single());
            Assert.Equal("select 1 from dual", loaded.FindFieldSQLs("PO", "Qty", ConnectionType.Oracle).Single());
            Assert.Empty(loaded.FindFieldSQLs("PO", "Price", ConnectionType.Oracle));
            // Replacing oracle with MySQL must make the load-and-save throw a plain Exception.
            Assert.Throws<Exception>(() => ValidationConf.ToXML(ValidationConf.FromXml(xml.Replace("oracle", "MySQL"))));
        }

        [Fact]
        public void SysInfoSavesAndLoadsAFileWithAnEncodedPassword()
        {
            var info = new SysInfo { InstallMod = 2, SccmServer = "sccm01", SccmServerPort = 443, UserName = "admin", UserPwd = "p@ss", MPServer = "mp01", ISVPGuid = "g1", AgentGuid = "g2" };
            string file = TempFile("SysInfo.xml");
            // The file stores the password in encoded form, so its plain text is absent, and
            // FromFile restores it.
            info.ToXML(file);
            Assert.DoesNotContain("p@ss", File.ReadAllText(file));
            var loaded = new SysInfo();
            loaded.FromFile(file);
            Assert.Equal(new object[] { 2, "sccm01", 443, "admin", "p@ss", "mp01", "g1", "g2" },
                new object[] { loaded.InstallMod, loaded.SccmServer, loaded.SccmServerPort, loaded.UserName, loaded.UserPwd, loaded.MPServer, loaded.ISVPGuid, loaded.AgentGuid });
            // A missing element leaves its property as it was.
            var partial = new SysInfo();
            partial.FromXML("<SysInfo><SccmServer>sccm02</SccmServer><AgentGuid>g3</AgentGuid></SysInfo>");
            // When their elements are absent, SccmServerPort reads as -1 and UserName as an empty
            // string.
            Assert.Equal(new object[] { "sccm02", -1, "", "g3" }, new object[] { partial.SccmServer, partial.SccmServerPort, partial.UserName, partial.AgentGuid });
        }

        [Fact]
        public void LicenseSurvivesToXmlAndBack()
        {
            // EndDate has a time of day, so the round trip must keep more than the date.
            var license = new LicenseInfo { Abbrevation = "SOL", CompanyName = "Soldera", HostNum = 4, StartDate = new DateTime(2024, 1, 2), EndDate = new DateTime(2025, 1, 2, 13, 0, 0),
                DataType = "Full", DataTypeEndDate = new DateTime(2025, 3, 4), Source = "s", DataProtocol = "ftp", CompanyPublish = "Y", AddRemove = "N", Executable = "Y" };
            var loaded = new LicenseInfo();
            loaded.FromXml(license.ToXml());
            Assert.Equal("SOL", loaded.Abbrevation);
            Assert.Equal(4, loaded.HostNum);
            Assert.Equal(license.EndDate, loaded.EndDate);
            Assert.Equal(license.DataTypeEndDate, loaded.DataTypeEndDate);
            Assert.Equal("ftp", loaded.DataProtocol);
            // Asking for an attribute that does not exist gives null.
            Assert.Null(loaded.GetAttributeValue("Missing", "Value"));
            // Renaming the HostNum element makes loading fail with FormatException, so the element
            // must be present.
            Assert.Throws<FormatException>(() => new LicenseInfo().FromXml(license.ToXml().Replace("HostNum", "Hosts")));
        }
    }
}

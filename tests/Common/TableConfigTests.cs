/*
 * Exercises TableCfgMgr, built from a JSON list of table configurations, and SOLDERADiscCfgMgr,
 * built from discovery settings in JSON. The CSV tests first write a fresh norm configuration,
 * because header splitting depends on its delimiters, then turn a CSV header into an extractor
 * table and check its key columns, or zip the CSV with a generated queries.txt. The lookup tests
 * check case-insensitive matching and how labels become source table names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torsatra.Common.Configuration;
using torsatra.Common.DTO;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.Model;
using torsatra.Common.Util;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class TableConfigTests
    {
        /// <summary>
        /// Two configurations: PurchaseOrder/Items on table items with key item Reseller and two
        /// LIMIT_LIST entries, and Mashup with no table name, key items or limits.
        /// </summary>
        const string Tables = "[{\"TABLE_TYPE\":\"PurchaseOrder\",\"OBJECT_NAME\":\"Items\",\"TABLE_NAME\":\"items\","
            + "\"KEY_ITEM\":[{\"Key\":\"Reseller\",\"Value\":\"x\"}],\"LIMIT_LIST\":[\"SKU_No,Reseller\",\"Part\"]},"
            + "{\"TABLE_TYPE\":\"Mashup\",\"OBJECT_NAME\":\"Any\",\"TABLE_NAME\":\"\",\"KEY_ITEM\":[],\"LIMIT_LIST\":[]}]";

        static string Folder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // The CSV header is split on the delimiters of the norm configuration.
            NormConfig.cfgFile = Path.Combine(dir, "Norm.Configuration.config");
            NormConfig.Save(new NormConfig(new Install()));
            return dir;
        }

        static TableCfg Csv(string dir, string type, string obj, string header)
        {
            // The name PO_2013_items.csv is what the table label 2013_items asserted below comes
            // from.
            string csv = Path.Combine(dir, "PO_2013_items.csv");
            // The header line is followed by a single data row of four values.
            File.WriteAllText(csv, header + "\nA1,3,R1,P\n");
            return new TableCfg { TableType = type, ObjectName = obj, CsvName = csv };
        }

        [Fact]
        public void ZipsACsvWithTheQueriesItsHeaderMakes()
        {
            string dir = Folder();
            // The header is split on semicolons, and the key- prefix marks SKU No as a key column.
            string zip = new TableCfgMgr(Tables).CreateZipByCsv(dir, "out.zip", Csv(dir, "PurchaseOrder", "items", "key-SKU No;Qty;Reseller;Part"));

            Assert.Equal(new[] { "PurchaseOrder_items.csv", "queries.txt" }, ZipUtil.ListZipFileEntry(zip).OrderBy(n => n));
            // The CSV stays in the folder, and out.zip is the one file added beside it.
            Assert.Equal(new[] { "out.zip", "PO_2013_items.csv", "Norm.Configuration.config" }.OrderBy(n => n), Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n));
            TaskExtractorConfig queries = TaskExtractorConfig.FromXML(ZipUtil.GetEntry(zip, "queries.txt"));
            Assert.Equal("po_loader_config_20130812", queries.LoaderConfig);
            TaskExtractorConfigTable table = queries.Tables.Single();
            Assert.Equal("2013_items", table.TableLabel);
            Assert.Equal("Items", table.DYNAMIC_SUBTYPE);
            Assert.Equal("select * from items--Created by csv", table.SQL);
            // Traced: key-SKU No becomes SKU_No with key position 1; Qty and Part stay unkeyed;
            // the header's own Reseller comes out as Reseller_3; and the configured key item
            // Reseller is appended with position 1.
            Assert.Equal(new[] { "SKU_No:1", "Qty:0", "Reseller_3:0", "Part:0", "Reseller:1" }, table.Fields.Select(f => f.Name + ":" + f.Key_Position));
            // FileColumnName keeps the header text as written, prefix and space included.
            Assert.Equal("key-SKU No", table.Fields[0].FileColumnName);
        }

        /// <summary>
        /// A null error means the call must succeed, an empty one means it must throw with any
        /// message, and other text must appear in the message. Two key columns differing only in
        /// case and separator are duplicates, a header with no key fails, key-Other fails where
        /// key-Part passes, and Mashup needs no key.
        /// </summary>
        [Theory]
        [InlineData("key-Part,Qty", "PurchaseOrder", "Items", null)]
        [InlineData("key-SKU No,key-Sku-No", "PurchaseOrder", "Items", "duplicate")]
        [InlineData("Qty,Part", "PurchaseOrder", "Items", "")]
        [InlineData("key-Other,Qty", "PurchaseOrder", "Items", "")]
        [InlineData("Qty,Part", "Mashup", "any", null)]
        public void ChecksTheKeyColumnsOfTheCsvHeader(string header, string type, string obj, string error)
        {
            string dir = Folder();
            var mgr = new TableCfgMgr(Tables);
            Exception thrown = Record.Exception(() => mgr.CreateExtratorTableByCsv(Csv(dir, type, obj, header)));
            Assert.Equal(error == null, thrown == null);
            if (!string.IsNullOrEmpty(error)) Assert.Contains(error, thrown.Message);
        }

        [Fact]
        public void FindsTableConfigsByTypeAndObjectIgnoringCase()
        {
            var mgr = new TableCfgMgr(Tables);
            // Type and object names match case-insensitively, and an unknown object gives null
            // instead of throwing.
            Assert.Equal("items", mgr["purchaseorder", "ITEMS"].TableName);
            Assert.Null(mgr["PurchaseOrder", "Other"]);
            Assert.Single(mgr.GetTableCfgByType("MASHUP"));
            // Labels lose characters such as the dash, and a label starting with a digit gets an a
            // prefix with its space removed.
            Assert.Equal("skulist", TableCfgMgr.GetSrcTableNameByLabel("sku-list"));
            Assert.Equal("a1Qty", TableCfgMgr.GetSrcTableNameByLabel("1 Qty"));
        }

        [Fact]
        public void DiscoveryConfigIndexesSourcesAndConfigsAndReadsItsFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "sccm.xml"), "<config/>");
            // ConfigFolder is given as an environment-variable reference, and the manager reports
            // the expanded folder.
            Environment.SetEnvironmentVariable("SOLDERA_TEST_CONF", dir);
            var cfg = new SOLDERADiscCfg { ConfigFolder = "%SOLDERA_TEST_CONF%" };
            cfg.DiscoverySources.Add(new ITDiscoverySource { ShortName = "SCCM", Enable = true });
            // The type sqlserver reads back as MsSqlServer.
            cfg.TorsatraConfigs.Add(new NormalizeConfig { FileName = "sccm.xml", DatabaseType = "sqlserver" });
            string file = Path.Combine(dir, "disc.json");
            SOLDERADiscCfgMgr.SaveCfgToFile(file, cfg);

            var mgr = new SOLDERADiscCfgMgr(File.ReadAllText(file));
            Assert.Equal(dir, mgr.ConfigFolder);
            Assert.True(mgr.GetDiscoverySource("sccm").Enable);
            Assert.Equal("MsSqlServer", mgr.GetNormalizeConfig("SCCM.XML").DatabaseType);
            Assert.Equal("<config/>", mgr.ReadTorsatraConfigFile("sccm.xml"));
            // Reading a configuration file that does not exist throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => mgr.ReadTorsatraConfigFile("none.xml"));

            // Changes made to an object the manager returns are written by SaveCfg, and the folder
            // still reloads as the expanded path.
            mgr.GetDiscoverySource("SCCM").Enable = false;
            mgr.SaveCfg(file);
            var saved = new SOLDERADiscCfgMgr(File.ReadAllText(file));
            Assert.False(saved.GetDiscoverySource("SCCM").Enable);
            Assert.Equal(dir, saved.ConfigFolder);
            Assert.Equal("sccm.xml", saved.GetNormalizeConfigList().Single().FileName);
        }
    }
}

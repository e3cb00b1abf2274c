/*
 * Holds a list of table settings parsed from JSON and uses it to turn a user's CSV file into a
 * loadable zip package. CreateZipByCsv drives the path. First, CreateExtractor builds an extractor
 * specification with one table per CSV through CreateExtratorTableByCsv, which reads the header,
 * turns each column into a field via GetLoadField and ReplaceDBDenyChar, and checks the key
 * columns against the matching setting's LimitList. ZipCsv then writes that specification as
 * queries.txt, copies each CSV under a name derived from its setting, zips the copies with the
 * queries file, and deletes the temporary files. The constructor or Init must fill the setting
 * list before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using torsatra.Common.DTO.Jober.Config;
using torsatra.Common.DTO;
using torsatra.Common.Util;
using System.IO;
using torsatra.Common.Model;
using torsatra.Common.I18N;
using System.Text.RegularExpressions;
using ICSharpCode.SharpZipLib.Zip;
using torsatra.Common.IO;
using SOLDERALog;
using System.Diagnostics;

namespace torsatra.Common.Configuration
{
    /// <summary>
    /// TORSATRA2_TABLE_CFG.CFG_BODY内容对应的对象
    /// </summary>
    public class TableCfgMgr
    {
        #region 属性
        /// <summary>
        /// Filled by Init; every lookup below scans it linearly.
        /// </summary>
        private List<TableCfg> _tableCfgList;
        #endregion

        public TableCfgMgr(string bodyString)
        {
            this.InitByContent(bodyString);
        }

        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <param name="bodyString"></param>
        public void InitByContent(string bodyString)
        {
            TextReader tr = new StringReader(bodyString);
            this.Init(tr);
        }
        /// <summary>
        /// 初始化config参数
        /// </summary>
        /// <param name="tr"></param>
        public void Init(TextReader tr)
        {
            string content = tr.ReadToEnd();
            // Replaces the whole list with the JSON array parsed from the text.
            _tableCfgList = CommonUtil.JsonDeserialize<List<TableCfg>>(content);
        }
        /// <summary>
        /// 通过tabletype获取table配置
        /// </summary>
        /// <param name="tableType"></param>
        /// <returns></returns>
        public List<TableCfg> GetTableCfgByType(string tableType)
        {
            // Matches TableType case-insensitively and returns an empty list when nothing matches.
            List<TableCfg> resultList = new List<TableCfg>();
            foreach (TableCfg item in this._tableCfgList)
            {
                if (string.Equals(item.TableType, tableType, StringComparison.OrdinalIgnoreCase))
                {
                    resultList.Add(item);
                }
            }
            return resultList;
        }

        /// <summary>
        /// Both parts are compared case-insensitively. The loop does not stop at the first hit, so
        /// with duplicate settings the last match is returned, and null is returned when none
        /// match.
        /// </summary>
        public TableCfg this[string tableType, string objectName]
        {
            get {
                TableCfg resultObj = null;
                foreach (TableCfg item in this._tableCfgList)
                {
                    if (string.Equals(item.TableType, tableType, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(item.ObjectName, objectName, StringComparison.OrdinalIgnoreCase))
                    {
                        resultObj = item;
                    }
                }
                return resultObj;
            }
        }

        private bool IsKeyColumn(string columnName)
        {
            // Example: "KEY-Host" and "key-host" are both key columns, while "hostkey-" is not.
            return  columnName.StartsWith("key-", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds one nullable NVARCHAR(1024) field from a header name. Example: header "key-SKU
        /// No.:Target" with keyPosition 1 gives "key-SKU No.", then "SKU No.", then the field name
        /// "SKU_No_". FileColumnName keeps the whole header text.
        /// </summary>
        private TaskLoaderConfigTableField GetLoadField(string strColumnName,int strColumnIndex,int keyPosition, 
            ref DataItem keyUsedDict,
            TableCfg tableCfgInternal)
        {
            string refineFromSrcColumnName = strColumnName;
            //如果配置过映射，则使用映射后的名称
            if (strColumnName.IndexOf(":") != -1)
            {
                // Only the text before the first colon is used for the field name.
                refineFromSrcColumnName = strColumnName.Split(':')[0];
            }

            TaskLoaderConfigTableField field = new TaskLoaderConfigTableField();
            //是否为key字段
            if (keyPosition == 1)
            {
                // Callers pass 1 only for names that IsKeyColumn accepted, so the "key-" prefix is
                // present to strip.
                refineFromSrcColumnName = refineFromSrcColumnName.Substring("key-".Length);
            }
            refineFromSrcColumnName = ReplaceDBDenyChar(refineFromSrcColumnName);

            //字段名超长，截断并加上列序号
            if (refineFromSrcColumnName.Length > 20)
            {
                // A sanitized name longer than 20 characters keeps its first 15 characters plus
                // the 1-based column index. For example, a 25-character name in column 7 becomes
                // 16 characters ending in 7.
                refineFromSrcColumnName = refineFromSrcColumnName.Substring(0, 15) + strColumnIndex;
            }

            //判断是否为key
            //Key字段中不能有重复字段
            if (keyPosition == 1)
            {
                field.Key_Position = 1;
                // Maps each key field name to its original header, so that the Reseller check can
                // tell which key names the CSV already supplies.
                keyUsedDict.SetData(refineFromSrcColumnName, strColumnName);
            }
            else
            {
                // A non-key column whose name equals a key in the setting's KeyItem gets an
                // underscore and its column index appended; for example, Host in column 3 becomes
                // Host_3.
                if (tableCfgInternal.KeyItem.ContainsKey(refineFromSrcColumnName))
                {
                    SOLDERALogger.DEFAULT.DebugFormat("tableCfgInternal.KeyItem.ContainsKey(refineFromSrcColumnName) [{0}]", tableCfgInternal.KeyItem.ContainsKey(refineFromSrcColumnName));
                    SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("Import csv, rename the [{0}] to [{1}]", refineFromSrcColumnName, refineFromSrcColumnName + "_" + strColumnIndex);
                    refineFromSrcColumnName = refineFromSrcColumnName + "_" + strColumnIndex;
                }
                field.Key_Position = 0;
            }
            field.Name = refineFromSrcColumnName;
            field.DataType = "NVARCHAR(1024)";
            field.Nullable = true;
            field.DefaultValue = "";
            field.Comment = "";
            field.FileColumnName = strColumnName;
            field.Expression = "inherit";//默认继承源头为inherit
            return field;
        }

        /// <summary>
        /// Sanitizes the label, then removes every underscore. Example: "My Table-1" becomes
        /// "My_Table_1" and then "MyTable1".
        /// </summary>
        public static string GetSrcTableNameByLabel(string tableLabel)
        {
            string tableName = ReplaceDBDenyChar(tableLabel);
            if(tableName.IndexOf("_") !=-1)
            {
                string[] objList = tableName.Split('_');
                if (objList.Length > 1)
                {
                    tableName = "";
                    for (int i = 0; i < objList.Length; i++)
                    {
                        tableName += objList[i];
                    }
                }
            }
            return tableName;
        }
        /// <summary>
        /// Drops the text up to the first underscore and rejoins the rest. "Mashup_Sales_EU" gives
        /// "Sales_EU", a name without an underscore is returned unchanged, and "abc_" gives an
        /// empty label.
        /// </summary>
        private string GetTableLabelByCsvName(string csvName)
        {
            string tableName = csvName;
            if (tableName.IndexOf("_") != -1)
            {
                string[] objList = tableName.Split('_');
                if (objList.Length > 1)
                {
                    tableName = "";
                    for (int i = 1; i < objList.Length; i++)
                    {
                        if (i > 1)
                        {
                            tableName += "_";
                        }
                        tableName += objList[i];
                    }
                }
            }
            return tableName;
        }
        /// <summary>
        /// 根据csv文件，组装提取项表[ke-xxx]:[源头列名]
        /// </summary>
        /// <param name="srcTableCfg"></param>
        /// <returns></returns>
        public TaskExtractorConfigTable CreateExtratorTableByCsv(TableCfg srcTableCfg)
        {
            // Loads the settings only to get the delimiter list used to split the header.
            Normalize psCfg = NormConfig.Load().Instance.Normalize;
            using (StreamReader sr = new StreamReader(srcTableCfg.CsvName, Encoding.UTF8))
            {
                // Only the header is read here; data rows are left in the file.
                string csvHeader = sr.ReadLine();
                if (csvHeader != null)
                {
                    FTFormatter ftFormatter = new FTFormatter();
                    ftFormatter.DelimiterArr = psCfg.Delimiters.ToArray();
                    ftFormatter.UseTextFieldParser = true;
                    // A quoted header can span physical lines; lines are joined with a space until
                    // the header's qualifiers are closed or the file runs out.
                    if (ftFormatter.UseTextQualifier)
                    {
                        // An even number of pieces means an odd count of qualifier characters, so
                        // a quote is still open. Example: the header Id,"Long splits into 2
                        // pieces, so the next line is appended with a space.
                        while (csvHeader.Split(new[] { ftFormatter.TextQualifier }, StringSplitOptions.None).Length % 2 == 0)
                        {
                            string subString = sr.ReadLine();
                            if (subString == null)
                            {
                                break;
                            }
                            csvHeader = csvHeader + " " + subString;
                        }
                    }

                    // The joined header text is parsed as one row.
                    using (FTReader ftReader = new FTReader(new StringReader(csvHeader), ftFormatter))
                    {
                        TaskExtractorConfigTable taskExtractorConfigTable = new TaskExtractorConfigTable();
                        //只读取表头的文件名
                        taskExtractorConfigTable.TableLabel = GetTableLabelByCsvName(Path.GetFileNameWithoutExtension(srcTableCfg.CsvName));
                        SOLDERALogger.DEFAULT.Debug("Write label:" + taskExtractorConfigTable.TableLabel);

                        //从首行获取列名
                        FTRow csvFirstRow = ftReader.ReadRow();
                        if (csvFirstRow == null)
                        {
                            // A header that yields no row is treated as an error for this CSV.
                            throw new Exception(string.Format("The csv's head row is not found.[{0}]", srcTableCfg.CsvName));
                        }

                        List<string> fieldNameUpperList = new List<string>();
                     
                        //检查数据项是否合法，key项中是否存在，如果不存在则需要补上
                        DataItem csvFirstDict = new DataItem();
                        //对应配置中的索引部分，用于检查唯一性
                        TableCfg tableCfgInternal = this[srcTableCfg.TableType, srcTableCfg.ObjectName];
                        DataItem keyUsedDict = new DataItem();
                        int csvColumnIndex = 0;
                        //先添加KEY项目
                        foreach (string csvColumnName in csvFirstRow)
                        {
                            // The index is 1-based and counts every column, so a column gets the
                            // same number in both passes.
                            csvColumnIndex++;
                            if (IsKeyColumn(csvColumnName))
                            {
                                TaskLoaderConfigTableField keyField = GetLoadField(csvColumnName, csvColumnIndex,1, ref keyUsedDict,tableCfgInternal);
                                taskExtractorConfigTable.Fields.Add(keyField);
                                // Only key fields enter csvFirstDict, so the SKU and LimitList
                                // checks below consider key columns only.
                                csvFirstDict.SetData(keyField.Name, keyField.FileColumnName);
                                //验证列名是否重复
                                if (fieldNameUpperList.Contains(keyField.Name.ToUpper()))
                                {
                                    // Names are compared upper-cased, so Name and NAME count as
                                    // duplicates and the import stops.
                                    throw new Exception(string.Format("The field is duplicate."+keyField.Name));
                                }
                                fieldNameUpperList.Add(keyField.Name.ToUpper());
                            }
                        }
                        //再添加其它项目
                        csvColumnIndex = 0;
                        // The second pass appends the non-key fields after all key fields, keeping
                        // header order within each group.
                        foreach (string csvColumnName in csvFirstRow)
                        {
                            csvColumnIndex++;
                            if (!IsKeyColumn(csvColumnName))
                            {
                                TaskLoaderConfigTableField norKeyField = GetLoadField(csvColumnName, csvColumnIndex,0, ref keyUsedDict,tableCfgInternal);
                                taskExtractorConfigTable.Fields.Add(norKeyField);
                                //验证列名是否重复
                                if (fieldNameUpperList.Contains(norKeyField.Name.ToUpper()))
                                {
                                    throw new Exception(string.Format("The field is duplicate." + norKeyField.Name));
                                }
                                fieldNameUpperList.Add(norKeyField.Name.ToUpper());
                            }
                        }
                        SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("SKU No.={0}",csvFirstDict.ContainsKey("SKU No."));
                        SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("Source/Reseller={0}", csvFirstDict.ContainsKey("Source/Reseller"));
                        //判断有没有SKU，有就检查指定字段中是否有reseller，如没有有则这里创建补制为空的字段
                        if (csvFirstDict.ContainsKey("SKU_No") || csvFirstDict.ContainsKey(ReplaceDBDenyChar("SKU No.")))
                        {
                            if (!csvFirstDict.ContainsKey("Reseller") &&
                                !keyUsedDict.ContainsKey(ReplaceDBDenyChar("Reseller"))
                                )
                            {
                                // The added field is also recorded in csvFirstDict, so it takes
                                // part in the LimitList check below.
                                TaskLoaderConfigTableField keyField = new TaskLoaderConfigTableField();
                                string keyName = "Reseller";
                                keyField.Key_Position = 1;
                                csvFirstDict.SetData(keyName, "");
                                keyName = ReplaceDBDenyChar(keyName);
                                keyField.Name = keyName;

                                keyField.DataType = "NVARCHAR(1024)";
                                keyField.Nullable = true;
                                keyField.Comment = "";
                                keyField.FileColumnName = "";
                                keyField.Expression = "inherit";//默认继承源头为inherit
                                taskExtractorConfigTable.Fields.Add(keyField);
                                fieldNameUpperList.Add(keyName.ToUpper());
                                SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("Create field={0}", keyName);
                            }
                        }
                        //b 验证必须的字段是否存在，必须字段即为指定对象部分
                        bool absoluteMatchKey = false;
                        // Each LimitList entry is a comma-separated set of key names. An entry
                        // matches when every name, after sanitizing, is a key field of the CSV.
                        int matchAtLeastKeyCount = 0;
                        List<string> csvColumnList = tableCfgInternal.LimitList;
                        //遍历单个或多个key查询，统计满足条件的数量
                        foreach (string item in csvColumnList)
                        {
                            bool nowItemIsMatchAll = true;
                            // Example: LimitList ["Host", "Host,Domain"] with CSV keys Host and
                            // Domain. Both entries match, giving a count of 2, and the second
                            // entry sets absoluteMatchKey because its 2 names equal the 2 keys.
                            string[] keyMult = item.Split(',');
                            foreach (string objKey in keyMult)
                            {
                                if (!csvFirstDict.ContainsKey(ReplaceDBDenyChar(objKey)))
                                {
                                    nowItemIsMatchAll = false;
                                    break;
                                }
                            }

                            if (nowItemIsMatchAll)
                            {
                                if (csvFirstDict.Count == keyMult.Length)
                                {
                                    absoluteMatchKey = true;
                                }
                                matchAtLeastKeyCount++;
                            }
                        }
                        SOLDERALog.SOLDERALogger.DEFAULT.DebugFormat("absoluteMatchKey={0}", absoluteMatchKey);
                        // An empty LimitList accepts any header; otherwise at least one entry must
                        // match.
                        if (matchAtLeastKeyCount == 0 && csvColumnList.Count > 0)
                        {//如果一个都不满足，则进行如下提示

                            // The error lists the CSV key names that appear in no entry. When
                            // every key appears somewhere but no single entry is complete, a
                            // different message naming only the object is used.
                            string[] expectedKeyArr = csvColumnList.SelectMany<string, string>(item => item.Split(',')).ToArray();
                            string[] actualKeyArr = csvFirstDict.Select(key => key.Key).ToArray();
                            string[] matchedKeyArr = expectedKeyArr.Intersect(actualKeyArr).ToArray();
                            string[] missedKeyArr = actualKeyArr.Except(matchedKeyArr).ToArray();
                            if (missedKeyArr.Length == 0)
                            {
                                throw new Exception(string.Format(Resource.WrongObjectSelection3, srcTableCfg.ObjectName));
                            }
                            else
                            {
                                throw new Exception(string.Format(Resource.WrongObjectSelection2, srcTableCfg.ObjectName, String.Join(",", missedKeyArr )));
                            }
                        }
                        // Type, name and subtype come from the stored setting, while the SQL text
                        // uses the object name from the caller's setting.
                        taskExtractorConfigTable.TableType = tableCfgInternal.TableType;

                        taskExtractorConfigTable.Name = tableCfgInternal.TableName;
                        //20130917 CFG_OBJECT改为用户录入
                        taskExtractorConfigTable.DYNAMIC_SUBTYPE = tableCfgInternal.ObjectName;
                        taskExtractorConfigTable.SQL = "select * from " + srcTableCfg.ObjectName + "--Created by csv";

                        return taskExtractorConfigTable;
                    }
                }
                else
                {
                    throw new Exception("The csv can't find column info.");
                }
            }
        }



        /// <summary>
        /// Counts UTF-8 bytes one char at a time and cuts before the char that would pass the
        /// limit. Example: limit 4 on "ab中" gives "ab", because 1+1+3 = 5 bytes. Each half of a
        /// surrogate pair is counted on its own.
        /// </summary>
        private string SubstringWithinUtf8Limit(string text, int byteLimit)
        {
            int byteSum = 0;
            char[] charArr = new char[1];
            for (int i = 0; i < text.Length; i++)
            {
                charArr[0] = text[i];
                byteSum += Encoding.UTF8.GetByteCount(charArr);
                if (byteSum > byteLimit)
                {
                    return text.Substring(0, i);
                }
            }
            return text;
        }

        /// <summary>
        /// Sums all bytes first, and shortens only text over the limit when both values exceed 3.
        /// The text is cut to limit-3 bytes and three dots are added. Example: "abcdefgh" with
        /// limit 6 gives "abc...", which is exactly 6 bytes.
        /// </summary>
        private string SubstringWithinUtf8WithDot(string text, int byteLimit)
        {
            int byteSum = 0;
            char[] charArr = new char[1];
            for (int i = 0; i < text.Length; i++)
            {
                charArr[0] = text[i];
                byteSum += Encoding.UTF8.GetByteCount(charArr);
            }
            if (byteLimit > 3 && byteSum > 3 && byteSum > byteLimit)
            {
                return SubstringWithinUtf8Limit(text, byteLimit - 3) + "...";
            }
            return text;
        }


        /// <summary>
        /// Each character that is not an ASCII letter or digit becomes one underscore, and a
        /// leading non-letter gets an "a" prefix. Example: "1st Name" gives "a1st_Name"; an empty
        /// string stays empty.
        /// </summary>
        private static string ReplaceDBDenyChar(string srcName)
        {
            string pattern = "[^0-9a-zA-Z]";
            string replacement = "_";
            Regex objRegex = new Regex(pattern);
            string newName = objRegex.Replace(srcName, replacement);
            if (newName.Length > 0 && !Char.IsLetter(newName[0]))
            {
                newName = "a" + newName;
            }
            return newName;
        }

        /// <summary>
        /// Parses each XML string in order and returns the first one whose LoaderConfig starts with
        /// the prefix, ignoring case. Later strings are not parsed, and the method throws when none
        /// matches.
        /// </summary>
        public TaskLoaderConfig FindMashupLoadConfig(List<string> configXmlList)
        {
            string findLoaderConfig = "mashup_loader_config_";
            TaskLoaderConfig taskLoaderConfig = null;
            foreach (string c in configXmlList)
            {
                TaskLoaderConfig tempTaskLoaderConfig = TaskLoaderConfig.FromXML(c, null);
                if (tempTaskLoaderConfig.LoaderConfig.StartsWith(findLoaderConfig,
                    StringComparison.OrdinalIgnoreCase))
                {
                    taskLoaderConfig = tempTaskLoaderConfig;
                    break;
                }
            }
            if (taskLoaderConfig == null)
            {
                throw new Exception("The mashup load config is not found.Please ImpCfg.");
            }
            return taskLoaderConfig;
        }
        /// <summary>
        /// 使用指定的csv配置创建提取规格
        /// </summary>
        /// <param name="tableCfgList"></param>
        public TaskExtractorConfig CreateExtractor(List<TableCfg> tableCfgList)
        {
            TaskExtractorConfig taskExtractorConfig = new TaskExtractorConfig();
            //1、创建连接
            Connection conn = new Connection();
            // The connection gets only its type; its name and credentials stay empty.
            conn.Name = "";
            conn.Type = ConnectionType.MsSqlServer;
            conn.ConnectAsUser = "";
            conn.ConnectAsPassword = "";
            taskExtractorConfig.Connection = conn;

            //2、创建表
            foreach (TableCfg item in tableCfgList)
            {
                //确定使用什么类型的负荷
                if (string.IsNullOrEmpty(taskExtractorConfig.LoaderConfig))
                {
                    // The loader is chosen from the first setting only. PurchaseOrder selects the
                    // PO loader and any other type selects the mashup loader; later settings keep
                    // that choice.
                    if (string.Equals(item.TableType, "PurchaseOrder", StringComparison.OrdinalIgnoreCase))
                    {
                        taskExtractorConfig.LoaderConfig = "po_loader_config_20130812";
                        taskExtractorConfig.DiscoveredSource = "PurchaseOrder";
                    }
                    else
                    {
                        taskExtractorConfig.LoaderConfig = "mashup_loader_config_20130124";
                        taskExtractorConfig.DiscoveredSource = "Mashup";
                    }
                }

                // Each setting becomes one table built from its CSV header, and any header error
                // aborts the whole specification.
                TaskExtractorConfigTable taskExtractorConfigTable = CreateExtratorTableByCsv(item);
                taskExtractorConfig.Tables.Add(taskExtractorConfigTable);
            }

            return taskExtractorConfig;
        }
        public string CreateQueriesTxt(string csvPath, TaskExtractorConfig taskExtractorConfig)
        {

            // queries.txt is created, or overwritten, in the CSV folder and holds the
            // specification as XML.
            string cfg_file_name = Path.Combine(csvPath, "queries.txt");
            using (StreamWriter queriesSW = new StreamWriter(new FileStream(cfg_file_name, FileMode.Create)))
            {
                string context = TaskExtractorConfig.ToXML(taskExtractorConfig);
                queriesSW.Write(context);
            }
            return cfg_file_name;
        }

        /// <summary>
        /// 循环压缩csv文件，并输出
        /// </summary>
        /// <param name="csvFolderPath"></param>
        /// <param name="zipFileName"></param>
        /// <param name="tableCfgs"></param>
        /// <param name="taskExtractorConfig"></param>
        private string ZipCsv(string csvFolderPath, string zipFileName, List<TableCfg> tableCfgs, TaskExtractorConfig taskExtractorConfig)
        {
            // The specification file is written first so that it can be added to the archive after
            // the CSV copies.
            string queriesPath = CreateQueriesTxt(csvFolderPath, taskExtractorConfig);

            //循环拼装csv压缩包
            string targetFilePath = Path.Combine(csvFolderPath, zipFileName);
            using (ZipUtil zipUtil = new ZipUtil(targetFilePath))
            {
                List<string> tempCsvList = new List<string>();
                foreach (TableCfg c in tableCfgs)
                {
                    //log
                    Stopwatch sw = new Stopwatch();
                    sw.Start();
                    TableCfg srcTableCfg = this[c.TableType, c.ObjectName];
                    // Each copy is named from the stored setting: TableType.csv, or
                    // TableType_TableName.csv when a table name is set. For example, Mashup and
                    // Sales give Mashup_Sales.csv, which GetTableLabelByCsvName maps back to the
                    // label Sales.
                    string csvFullName = string.IsNullOrEmpty(srcTableCfg.TableName) ? srcTableCfg.TableType + ".csv" : srcTableCfg.TableType + "_" + srcTableCfg.TableName + ".csv";
                    string csvDestPath = Path.Combine(csvFolderPath, csvFullName);
                    tempCsvList.Add(csvDestPath);
                    // Overwrites any file of that name in the folder; the copy, not the source, is
                    // what gets zipped.
                    File.Copy(c.CsvName, csvDestPath, true);
                    zipUtil.ZipFiles(csvDestPath);



                    //log
                    sw.Stop();
                    SOLDERALogger.DEFAULT.Info(string.Format(Resource.ZipOperateSucceeded, c.CsvName, sw.Elapsed.Duration().ToString()));
                }
                zipUtil.ZipFiles(queriesPath);

                // The temporary queries file and the CSV copies are removed only after all of them
                // were passed to ZipUtil.
                if (File.Exists(queriesPath))
                {
                    File.Delete(queriesPath);
                }
                foreach (string item in tempCsvList)
                {
                    if (File.Exists(item))
                    {
                        File.Delete(item);
                    }
                }
            }
            SOLDERALogger.DEFAULT.Info(Resource.ExtractProcessCompleted);

            return targetFilePath;
        }
        /// <summary>
        /// 外部接口，根据配置和csv文件夹，将csv文件做成可加载的zip文件包
        /// </summary>
        /// <param name="csvFolderPath"></param>
        /// <param name="zipFileName"></param>
        /// <param name="tableCfg"></param>
        public string CreateZipByCsv(string csvFolderPath, string zipFileName,TableCfg tableCfg)
        {
            //table表批量解析
            List<TableCfg> tableCfgList = new List<TableCfg>();
            // A single setting is wrapped in a list so that the batch helpers can be reused; the
            // zip's full path is returned.
            tableCfgList.Add(tableCfg);
            TaskExtractorConfig taskExtractorConfig = CreateExtractor(tableCfgList);

            //生成zip文件
            string resultZip = ZipCsv(csvFolderPath, zipFileName, tableCfgList, taskExtractorConfig);
            return resultZip;
        }
    }
}

/*
 * Holds a task's settings as a serializable object whose properties carry JSON names, and converts
 * it to and from an XML form with a Task root element. Scalar settings travel as attributes, the
 * extractor and loader configs as CDATA text parsed by their own FromXML methods, and actions as
 * Action children. Extractor2LoaderConfig rebuilds the loader config from the extractor config's
 * tables, using the existing loader config as the template and as the source of the tables and
 * settings it doesn't replace.
 */
using System;
using System.Xml;
using System.Text;
using System.ComponentModel;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
	[Serializable]
	public class Task
	{
		public const string TASK_TYPE_NORMALIZE = "NORMALIZE";
		public const string TASK_TYPE_MASHUP = "MASHUP";
		public const string TASK_TYPE_PO = "PURCHASEORDER";

		/// <summary>
		/// Id fields start at -1 and TaskType at NORMALIZE until set; FromXML overwrites each of
		/// them from attributes.
		/// </summary>
		private int m_TaskID = -1;
		private string m_NamePrefix;
		private string m_TaskName;
		private string m_TaskType = TASK_TYPE_NORMALIZE;
		private int m_UserID = -1;
		private int m_CompID = -1;
		/// <summary>
		/// ParentTaskActionID defaults to 1000, not -1 like the other ids.
		/// </summary>
		private int m_ParentTaskActionID = 1000;
		private decimal m_InventoryID = -1;
		private string m_InventoryName;
        private string m_Disc_Source;
		private string _LastModifiedDate;
        private int _processId;
		private TaskSource m_Source;
		private TaskExtractorConfig m_ExtractorConfig;
		private TaskLoaderConfig m_LoaderConfig;
		/// <summary>
		/// Starts as an empty list so FromXML can add actions without creating one.
		/// </summary>
		private BindingList<TaskAction> m_Actions = new BindingList<TaskAction>();
        private int m_MappingPublish;
		private string m_CompAbbr;

		[Newtonsoft.Json.JsonProperty(PropertyName = "TASK_ID")]
		public int TaskID
		{
			get { return m_TaskID; }
			set { m_TaskID = value; }
		}

		
		[Newtonsoft.Json.JsonProperty(PropertyName = "PARENT_TASK_ACTION_ID")]
		public int ParentTaskActionID
		{
			get { return m_ParentTaskActionID; }
			set { m_ParentTaskActionID = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "NAME_PREFIX")]
		public string NamePrefix
		{
			get { return m_NamePrefix; }
			set { m_NamePrefix = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "TASK_NAME")]
		public string TaskName
		{
			get { return m_TaskName; }
			set { m_TaskName = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "TASK_TYPE")]
		public string TaskType
		{
			get { return m_TaskType; }
			set { m_TaskType = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "USER_ID")]
		public int UserID
		{
			get { return m_UserID; }
			set { m_UserID = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "COMP_ID")]
		public int CompID
		{
			get { return m_CompID; }
			set { m_CompID = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "INVENTORY_ID")]
		public decimal InventoryID
		{
			get { return m_InventoryID; }
			set { m_InventoryID = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "INVENTORY_NAME")]
		public string InventoryName
		{
			get { return m_InventoryName; }
			set { m_InventoryName = value; }
		}

        /// <summary>
        /// DiscSource and LastModefiedDate are carried only through JSON; ToXML and FromXML neither
        /// write nor read them.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "DISC_SOURCE")]
        public string DiscSource
        {
            get { return m_Disc_Source; }
            set { m_Disc_Source = value; }
        }

        [Newtonsoft.Json.JsonProperty(PropertyName = "LAST_MODIFIED_ON")]
        public string LastModefiedDate
		{
			get { return _LastModifiedDate; }
			set { _LastModifiedDate = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "SOURCE")]
		public TaskSource Source
		{
			get { return m_Source; }
			set { m_Source = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "EXTRACTOR_CONFIG")]
		public TaskExtractorConfig ExtractorConfig
		{
			get { return m_ExtractorConfig; }
			set { m_ExtractorConfig = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "LOADER_CONFIG")]
		public TaskLoaderConfig LoaderConfig
		{
			get { return m_LoaderConfig; }
            set { m_LoaderConfig = value; }
		}

		[Newtonsoft.Json.JsonProperty(PropertyName = "ACTIONS")]
		public BindingList<TaskAction> Actions
		{
			get { return m_Actions; }
			set { m_Actions = value; }
		}

        [Newtonsoft.Json.JsonProperty(PropertyName = "MAPPING_PUBLISH")]
        public int MappingPublish
        {
            get { return m_MappingPublish; }
            set { m_MappingPublish = value; }
        }

		[Newtonsoft.Json.JsonProperty(PropertyName = "COMP_ABBR")]
		public string CompAbbr
		{
			get { return m_CompAbbr; }
			set { m_CompAbbr = value; }
		}

        [Newtonsoft.Json.JsonProperty(PropertyName = "PROCESS_ID")]
        public int  ProcessId
        {
            get { return _processId; }
            set { _processId = value; }
        }

		public static Task FromXML(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			XmlElement rootNode = doc.DocumentElement;

			Task task = new Task();
			// XmlElement.GetAttribute returns an empty string for a missing attribute, so this and
			// the other Parse calls throw FormatException unless the attribute is present; text
			// attributes come back as "" rather than null.
			task.TaskID = int.Parse(rootNode.GetAttribute("TaskID"));
			task.NamePrefix = rootNode.GetAttribute("NamePrefix");
			task.TaskName = rootNode.GetAttribute("TaskName");
			task.TaskType = rootNode.GetAttribute("TaskType");
			task.UserID = int.Parse(rootNode.GetAttribute("UserID"));
			task.CompID = int.Parse(rootNode.GetAttribute("CompID"));
			task.ParentTaskActionID = int.Parse(rootNode.GetAttribute("ParentTaskActionID"));
			task.CompAbbr = rootNode.GetAttribute("CompAbbr");
			task.MappingPublish = int.Parse(rootNode.GetAttribute("MappingPublish"));
			// decimal.Parse here and ToString in ToXML both use the current culture, so the value
			// round-trips when both run under the same culture.
			task.InventoryID = decimal.Parse(rootNode.GetAttribute("InventoryID"));
			task.InventoryName = rootNode.GetAttribute("InventoryName");
            task.ProcessId = CommonUtil.GetObjTranNull<int>(rootNode.GetAttribute("ProcessId"));
			// Parsed ignoring case; the text must name a TaskSource member or be a number,
			// otherwise Enum.Parse throws ArgumentException.
			task.Source = (TaskSource)Enum.Parse(typeof(TaskSource), rootNode.GetAttribute("Source"), true);

			XmlElement extNode = rootNode.SelectSingleNode("ExtractorConfig") as XmlElement;
			if (extNode != null)
			{
				// InnerText yields the CDATA content that ToXML wrote, which is the nested
				// config's own XML string.
				string cfg = extNode.InnerText;
				task.ExtractorConfig = TaskExtractorConfig.FromXML(cfg);
			}

			XmlElement loadNode = rootNode.SelectSingleNode("LoaderConfig") as XmlElement;
			if (loadNode != null)
			{
				string cfg = loadNode.InnerText;
				task.LoaderConfig = TaskLoaderConfig.FromXML(cfg, null);
			}

			// Only SchemaID and ActionType are restored for each action, the same two attributes
			// ToXML writes.
			foreach(XmlElement actNode in rootNode.SelectNodes("Actions/Action"))
			{
				TaskAction action = new TaskAction();
				action.SchemaID = int.Parse(actNode.GetAttribute("SchemaID"));
				action.ActionType = actNode.GetAttribute("ActionType");

				task.Actions.Add(action);
			}

			doc = null;

			return task;
		}

		public static string ToXML(Task task)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// With no declaration emitted, the returned string starts directly at the Task
			// element.
			settings.OmitXmlDeclaration = true;
			using (XmlWriter writer = XmlWriter.Create(sb, settings)) {

				writer.WriteStartElement("Task");

				writer.WriteAttributeString("TaskID", task.TaskID.ToString());
				writer.WriteAttributeString("NamePrefix", task.NamePrefix);
				writer.WriteAttributeString("TaskName", task.TaskName);
				writer.WriteAttributeString("TaskType", task.TaskType);
				writer.WriteAttributeString("UserID", task.UserID.ToString());
				writer.WriteAttributeString("CompID", task.CompID.ToString());
				writer.WriteAttributeString("ParentTaskActionID", task.ParentTaskActionID.ToString());
				writer.WriteAttributeString("CompAbbr", task.CompAbbr);
				writer.WriteAttributeString("MappingPublish", task.MappingPublish.ToString());
				writer.WriteAttributeString("InventoryID", task.InventoryID.ToString());
				writer.WriteAttributeString("InventoryName", task.InventoryName);
                writer.WriteAttributeString("ProcessId", task.ProcessId.ToString());
				writer.WriteAttributeString("Source", task.Source.ToString());

				if (task.ExtractorConfig != null)
				{
					writer.WriteStartElement("ExtractorConfig");
					// The nested config is written as CDATA text, matching FromXML, which reads it
					// back through InnerText.
					writer.WriteCData(TaskExtractorConfig.ToXML(task.ExtractorConfig));
					writer.WriteEndElement();
				}

				if (task.LoaderConfig != null)
				{
					writer.WriteStartElement("LoaderConfig");
                    writer.WriteCData(TaskLoaderConfig.ToXML(task.LoaderConfig, false));
					writer.WriteEndElement();
				}

				// Actions is written even when the list is empty; FromXML then simply finds no
				// Action nodes.
				writer.WriteStartElement("Actions");
				foreach (TaskAction act in task.Actions)
				{
					writer.WriteStartElement("Action");
					writer.WriteAttributeString("SchemaID", act.SchemaID.ToString());
					writer.WriteAttributeString("ActionType", act.ActionType);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();

				writer.WriteEndElement(); // Task
				// The return happens inside the using block, before Dispose, so this Flush is what
				// pushes buffered output into sb before ToString.
				writer.Flush();

				return sb.ToString();
			}
		}

        /// <summary>
        /// Rebuilds from the current properties; both ExtractorConfig and LoaderConfig must be set,
        /// since the overload reads their members without null checks.
        /// </summary>
        public void Extractor2LoaderConfig()
        {
            var ext_cfg = ExtractorConfig;
            var old_loader_cfg = LoaderConfig;

            Extractor2LoaderConfig(ext_cfg, old_loader_cfg);

        }
        public void Extractor2LoaderConfig(TaskExtractorConfig ext_cfg, TaskLoaderConfig old_loader_cfg)
        {
            // The fresh config takes Type and the inner LoaderConfig from the old one, whose
            // tables then serve as templates.
            TaskLoaderConfig newCfg = new TaskLoaderConfig();

            newCfg.Type = old_loader_cfg.Type;
            newCfg.LoaderConfig = old_loader_cfg.LoaderConfig;

            // 动态的列定义
            foreach (TaskExtractorConfigTable table in ext_cfg.Tables)
            {
                string tableType = table.TableType;

                // The extractor table's TableType selects the template; when CloneTable returns
                // null the extractor table is skipped.
                var new_table = old_loader_cfg.CloneTable(tableType);
                if (new_table != null)
                {
                    new_table.BaseName = table.Name;
                    new_table.TableLabel = table.TableLabel;
                    new_table.DYNAMIC_SUBTYPE = table.DYNAMIC_SUBTYPE;

                    foreach (var field in table.Fields)
                    {
                        var newfield = (TaskLoaderConfigTableField)field.Clone();

                        // A Type of "SqlSvr" maps to MsSqlServer and "Oracle" to Oracle, compared
                        // ignoring case; any other Type falls back to MsSqlServer. The cloned
                        // field's data type is then reset for that database.
                        torsatra.Common.Model.ConnectionType connType = torsatra.Common.Model.ConnectionType.MsSqlServer;
                        if (old_loader_cfg.Type.Equals("SqlSvr", StringComparison.InvariantCultureIgnoreCase))
                        {
                            connType = torsatra.Common.Model.ConnectionType.MsSqlServer;
                        }
                        else if (old_loader_cfg.Type.Equals("Oracle", StringComparison.InvariantCultureIgnoreCase))
                        {
                            connType = torsatra.Common.Model.ConnectionType.Oracle;
                        }
                        newfield.ResetDataType(connType);

                        newfield.IsCustomColumn = true;
                        // Fields match by name; a match is replaced at the same index so column
                        // order stays as in the template, otherwise the field is appended.
                        TaskLoaderConfigTableField oldField = new_table.FindField(field.Name);
                        if (oldField != null)
                        {
                            int oldIndex = new_table.Fields.IndexOf(oldField);
                            new_table.Fields.RemoveAt(oldIndex);
                            new_table.Fields.Insert(oldIndex, newfield);

                            // An "inherit" expression takes the template field's expression and
                            // both validation lists.
                            if (string.Equals(newfield.Expression, "inherit", StringComparison.OrdinalIgnoreCase))
                            {
                                newfield.Expression = oldField.Expression;
                                newfield.ValidationFuns = oldField.ValidationFuns;
                                newfield.ValidationSQLs = oldField.ValidationSQLs;
                            }
                        }
                        else
                        {
                            new_table.Fields.Add(newfield);
                        }

                        // Still "inherit" here means no template field existed or the template's
                        // own expression was "inherit", and it is cleared. E.g. a new field Price
                        // with "inherit" and no template Price ends with an empty expression.
                        if (string.Equals(newfield.Expression, "inherit", StringComparison.OrdinalIgnoreCase))
                        {
                            newfield.Expression = "";
                        }
                    }

                    newCfg.Tables.Add(new_table);
                }
            }

            // Template tables whose TableType produced no table above are cloned in after the
            // extractor-driven ones, so the result keeps every old table type.
            foreach (TaskLoaderConfigTable taskLoaderCfgTable in old_loader_cfg.Tables)
            {
                TaskLoaderConfigTable table = newCfg.FindTable(taskLoaderCfgTable.TableType);
                if (table == null)
                {
                    newCfg.Tables.Add((TaskLoaderConfigTable)taskLoaderCfgTable.Clone());
                }
            }

            // LoaderConfig is replaced only after the whole rebuild has finished.
            LoaderConfig = newCfg;
        }
	}

}

/*
 * Builds a hierarchy report for one inventory. It reads that inventory's statistics file as JSON
 * and picks the manufacturer, software or hardware table by the type parameter. The table's rows
 * are folded into a tree of AssetNode objects. The tree's first root is serialized, with leaf
 * nodes rewritten to carry a size of 1, and handed to the PROCESS_RPT template with a title.
 * Nothing is set when the file, the type or the table is missing or empty.
 */
namespace SOLDERA.Web.NConsole.Process
{
    using System;
    using System.Collections.Generic;
    using SOLDERA.Web.BLL.BLL;
    using SOLDERA.Web.Templates;
    using SOLDERA.Web.Tool;
    using SOLDERALog;
    using System.Web;
    using torsatra.Common.Util;
    using System.Data;

    public class Rpt : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                Tools.CacheSetNull(this);

                Template templateInfo = null;
                templateInfo = TemplateCenter.Instance["PROCESS_RPT"];
                TemplateManager templateManager = TemplateManager.FromString(templateInfo.FileBody);
                TemplateHelper.InvokeFun(templateManager);

                templateManager.SetValue("curPageObj", this);
                templateManager.SetValue("webaddress", WebAddress.Instance);
                templateManager.SetValue("NormalizeProductName", JobBLL.GetNormalizeProductName());
                templateManager.SetValue("AnalyzeProductName", JobBLL.GetAnalyzeProductName());
                ProcessMain(templateManager);

                string pageHtml = templateManager.Process();
                Response.Write(pageHtml);
            }
            catch (System.Threading.ThreadAbortException)
            {
                // normal. do nothing here
            }
            catch (Exception ex)
            {
                SOLDERALogger.WEB.Error(this.GetType(), ex);
                throw;
            }

        }

        /// <summary>
        /// 主体部分的处理。如果在页面中需要额外传递参数，可在 templateManager中增加相应的信息。
        /// </summary>
        private void ProcessMain(TemplateManager templateManager)
        {
            string Title = "";
            int invId = Tools.GetRequestVal<int>(this.Page, "invId");
            string type = Tools.GetRequestVal<string>(this.Page, "type");

            string file = JobBLL.ReadStatisticsFile(invId);
            torsatra.Common.Model.DataItem obj = CommonUtil.JsonDeserialize<torsatra.Common.Model.DataItem>(file);
            if (obj != null)
            {
                DataTable dt = null;
                // count is how many leading columns form the path from root to leaf: 3 for
                // manufacturer rows, 6 for software and hardware.
                int count = 3;
                // An unrecognized type leaves dt null, so the template gets no RptData or Title.
                switch (type)
                {
                    case "mfg":
                        count = 3;
                        dt = CommonUtil.JsonDeserialize<DataTable>(obj.GetValByKey<string>("MFGRPT"));
                        Title = "Manufacturer";
                        break;
                    case "sw":
                        count = 6;
                        dt = CommonUtil.JsonDeserialize<DataTable>(obj.GetValByKey<string>("SWRPT"));
                        Title = "Software";
                        break;
                    case "hw":
                        count = 6;
                        dt = CommonUtil.JsonDeserialize<DataTable>(obj.GetValByKey<string>("HWRPT"));
                        Title = "Hardware";
                        break;
                }

                if (dt != null && dt.Rows.Count > 0)
                {
                    List<AssetNode> currentLevel = new List<AssetNode>();
                    List<AssetNode> listAssetNodes = new List<AssetNode>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Each row starts again at the top level and walks down one level per
                        // column. It reuses a node when a sibling with the same text exists and
                        // creates one otherwise.
                        currentLevel = listAssetNodes;
                        for (int i = 0; i < count; i++)
                        {
                            AssetNode existingNode = FindNodeByName(currentLevel, dr[i].ToString());
                            if (existingNode == null)
                            {
                                AssetNode newNode = new AssetNode();
                                newNode.name = dr[i].ToString();
                                newNode.children = new List<AssetNode>();
                                currentLevel.Add(newNode);
                                currentLevel = newNode.children;
                            }
                            else
                            {
                                currentLevel = existingNode.children;
                            }
                        }
                    }

                    // For rows A,B,C and A,B,D, the tree is A, then B, then C and D under B. The
                    // empty children lists of the leaves C and D become "size":1 in the JSON. Only
                    // listAssetNodes[0], the root from the first row, is emitted, so rows with a
                    // different first column do not appear.
                    templateManager.SetValue("RptData", CommonUtil.JsonSerializer(listAssetNodes[0]).Replace("\"children\":[]", "\"size\":1"));
                    templateManager.SetValue("Title", Title);
                }
            }
        }

        /// <summary>
        /// Searches one level in order for an exact, case-sensitive name, and returns null for an
        /// empty list or no match. The builder only adds a name when it is not found, so a level
        /// holds at most one node per name.
        /// </summary>
        public AssetNode FindNodeByName(List<AssetNode> nodeList, string name)
        {
            AssetNode result = null;
            if (nodeList.Count > 0)
            {
                foreach (AssetNode node in nodeList)
                {
                    if (node.name == name)
                    {
                        result = node;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Tree node whose lower-case property names become the JSON keys name and children.
        /// </summary>
        public class AssetNode
        {
            public string name { get; set; }

            public List<AssetNode> children { get; set; }
        }
    }
}

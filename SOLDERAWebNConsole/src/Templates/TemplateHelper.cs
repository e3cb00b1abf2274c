using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using torsatra.Common.Const;

namespace SOLDERA.Web.Templates
{
    /// <summary>
    /// The template functions shared by all pages. Every public static method here that takes
    /// object[] is one, under the method's name.
    /// </summary>
    public static class TemplateHelper
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.EscapeHtml
        };

        /// <summary>The edit page of each process type, from the web root.</summary>
        private static readonly Dictionary<string, string> EditPages = new Dictionary<string, string>
        {
            { ConstMgr.JobProcess.JOB_TYPE_NORMALIZE, "Process/Normalize/EditNormalizeProcess.aspx" },
            { ConstMgr.JobProcess.JOB_TYPE_NCM, "Process/NCM/EditNCMProcess.aspx" },
            { ConstMgr.JobProcess.JOB_TYPE_PO, "Process/PurchaseOrder/EditPOProcess.aspx" },
            { ConstMgr.JobProcess.JOB_TYPE_MASHUP, "Process/DataMashup/EditMashupProcess.aspx" },
            { ConstMgr.JobProcess.JOB_TYPE_FP, "Process/FingerPrints/EditFingerPrintsProcess.aspx" }
        };

        /// <summary>
        /// Registers the shared template functions with the manager, replacing any of the same name.
        /// </summary>
        public static void InvokeFun(TemplateManager tm)
        {
            foreach (MethodInfo method in typeof(TemplateHelper).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != 1 || parameters[0].ParameterType != typeof(object[])
                    || method.ReturnType == typeof(void) || method.ReturnType.IsValueType)
                {
                    continue;
                }
                tm.Functions[method.Name] = (TemplateFunction)Delegate.CreateDelegate(typeof(TemplateFunction), method);
            }
        }

        /// <summary>
        /// {{Json value}}: the value as JSON, safe to place inside a page script (the characters
        /// &lt; &gt; &amp; ' " in strings are written as \u escapes).
        /// </summary>
        public static string Json(object[] args)
        {
            object value = args != null && args.Length > 0 ? args[0] : null;
            return JsonConvert.SerializeObject(value, JsonSettings);
        }

        /// <summary>
        /// {{EditPage type}}: the edit page of a process type (JOB_TYPE), from the web root; "" for a
        /// type that has none.
        /// </summary>
        public static string EditPage(object[] args)
        {
            string page;
            return args != null && args.Length > 0 && EditPages.TryGetValue(Convert.ToString(args[0]), out page) ? page : "";
        }
    }
}

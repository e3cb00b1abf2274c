using System;
using System.Reflection;
using Newtonsoft.Json;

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
    }
}

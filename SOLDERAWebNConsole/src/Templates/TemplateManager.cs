using System;
using System.Collections.Generic;
using HandlebarsDotNet;

namespace SOLDERA.Web.Templates
{
    /// <summary>
    /// Renders one template text with Handlebars. The values set by SetValue are the root
    /// context, so {{name}} and {{name.Property}} read them; values are HTML-escaped unless written
    /// with triple braces. Each entry of Functions is a helper: {{Name arg1 arg2}} calls it and
    /// writes its result as it is.
    /// </summary>
    public class TemplateManager
    {
        private readonly string _templateText;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        private readonly Dictionary<string, TemplateFunction> _functions = new Dictionary<string, TemplateFunction>();

        private TemplateManager(string templateText)
        {
            _templateText = templateText ?? "";
        }

        /// <summary>
        /// A manager for the given template text.
        /// </summary>
        public static TemplateManager FromString(string templateText)
        {
            return new TemplateManager(templateText);
        }

        /// <summary>
        /// The functions templates can call, by name.
        /// </summary>
        public Dictionary<string, TemplateFunction> Functions
        {
            get { return _functions; }
        }

        /// <summary>
        /// Sets a value of the root context; a later call with the same name replaces it.
        /// </summary>
        public void SetValue(string name, object value)
        {
            _values[name] = value;
        }

        /// <summary>
        /// Renders the template with the values and functions set so far.
        /// </summary>
        public string Process()
        {
            IHandlebars handlebars = Handlebars.Create();
            foreach (KeyValuePair<string, TemplateFunction> pair in _functions)
            {
                TemplateFunction function = pair.Value;
                handlebars.RegisterHelper(pair.Key, (EncodedTextWriter output, Context context, Arguments arguments) =>
                {
                    object result = function(ToArray(arguments));
                    if (result != null)
                    {
                        output.WriteSafeString(result.ToString());
                    }
                });
            }

            HandlebarsTemplate<object, object> template = handlebars.Compile(_templateText);
            return template(_values);
        }

        /// <summary>
        /// The helper's arguments; a name that resolves to nothing is passed as null.
        /// </summary>
        private static object[] ToArray(Arguments arguments)
        {
            object[] args = new object[arguments.Length];
            for (int i = 0; i < args.Length; i++)
            {
                object value = arguments[i];
                args[i] = value is UndefinedBindingResult ? null : value;
            }
            return args;
        }
    }
}

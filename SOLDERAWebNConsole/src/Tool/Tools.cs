using System;
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace SOLDERA.Web.Tool
{
    /// <summary>
    /// Small helpers shared by the pages.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Tells browsers and proxies not to keep a copy of the page's response
        /// (Cache-Control: no-cache, no-store; Pragma: no-cache; an expiry in the past).
        /// </summary>
        public static void CacheSetNull(Page page)
        {
            HttpResponse response = page.Response;
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Cache.SetNoStore();
            response.Cache.SetExpires(DateTime.UtcNow.AddYears(-1));
        }

        /// <summary>
        /// Reads a request value by name, from the query string first and then from the posted form.
        /// A missing value gives "" for string and default(T) otherwise; so does a value that does
        /// not convert to T.
        /// </summary>
        public static T GetRequestVal<T>(Page page, string name)
        {
            HttpRequest request = page.Request;
            string value = request.QueryString[name];
            if (value == null)
            {
                value = request.Form[name];
            }

            if (typeof(T) == typeof(string))
            {
                return (T)(object)(value ?? "");
            }
            if (string.IsNullOrWhiteSpace(value))
            {
                return default(T);
            }

            Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum)
                {
                    return (T)Enum.Parse(target, value.Trim(), true);
                }
                return (T)Convert.ChangeType(value.Trim(), target, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}

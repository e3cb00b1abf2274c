using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Connect strings built from named parts, and logon names split into domain and user.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// Oracle: HOST, PORT and the SID or SERVICE_NAME entry make the Data Source descriptor;
        /// every other entry (User Id, Password...) is appended as key=value;, the value quoted as the
        /// framework quotes it where it holds ';', quotes or spaces at its ends.
        /// </summary>
        public static string GetOracleConnectString(Dictionary<string, string> parts)
        {
            string host = Get(parts, "HOST");
            string port = Get(parts, "PORT");
            StringBuilder connectData = new StringBuilder();
            StringBuilder rest = new StringBuilder();
            foreach (KeyValuePair<string, string> part in parts)
            {
                string key = part.Key.ToUpperInvariant();
                if (key == "HOST" || key == "PORT" || key == "") continue;
                if (key == "SID" || key == "SERVICE_NAME")
                    connectData.AppendFormat("({0}={1})", key, part.Value);
                else
                    AppendPair(rest, part.Key, part.Value);
            }
            return string.Format("Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST={0})(PORT={1}))(CONNECT_DATA={2}));{3}",
                host, string.IsNullOrEmpty(port) ? "1521" : port, connectData, rest);
        }

        /// <summary>
        /// SQL Server: PORT joins the Data Source as "host,port" unless the source names an
        /// instance (host\instance) or the port is empty or 0; other entries go as key=value;, quoted
        /// as in GetOracleConnectString.
        /// </summary>
        public static string GetMSSqlServerConnectString(Dictionary<string, string> parts)
        {
            string source = Get(parts, "Data Source");
            string port = Get(parts, "PORT");
            if (!string.IsNullOrEmpty(port) && port != "0" && !source.Contains("\\") && !source.Contains(","))
            {
                source += "," + port;
            }
            StringBuilder result = new StringBuilder();
            AppendPair(result, "Data Source", source);
            foreach (KeyValuePair<string, string> part in parts)
            {
                if (part.Key == "Data Source" || part.Key == "PORT") continue;
                AppendPair(result, part.Key, part.Value);
            }
            return result.ToString();
        }

        /// <summary>
        /// Splits "DOMAIN\user" or "user@domain"; a bare name, "." or this machine's name as the
        /// domain marks a local account.
        /// </summary>
        public static void ParseLogonUser(string logon, out string domain, out string shortName, out bool isLocal)
        {
            logon = (logon ?? "").Trim();
            int slash = logon.IndexOf('\\');
            int at = logon.IndexOf('@');
            if (slash >= 0)
            {
                domain = logon.Substring(0, slash);
                shortName = logon.Substring(slash + 1);
            }
            else if (at >= 0)
            {
                shortName = logon.Substring(0, at);
                domain = logon.Substring(at + 1);
            }
            else
            {
                domain = ".";
                shortName = logon;
            }
            isLocal = domain == "." || domain.Length == 0 || string.Equals(domain, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            if (isLocal) domain = Environment.MachineName;
        }

        private static void AppendPair(StringBuilder builder, string key, string value)
        {
            DbConnectionStringBuilder.AppendKeyValuePair(builder, key, value);
            builder.Append(';');
        }

        private static string Get(Dictionary<string, string> parts, string key)
        {
            foreach (KeyValuePair<string, string> part in parts)
            {
                if (string.Equals(part.Key, key, StringComparison.OrdinalIgnoreCase)) return part.Value ?? "";
            }
            return "";
        }
    }
}

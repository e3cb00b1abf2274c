// Stand-in for the Normalize service's settings part (IConfigurationService.Settings): stores the
// registered company and key, merges changes into the console's settings, opens the connections
// that the console asks it to test, and records log-shrink requests (it shrinks nothing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using torsatra.Common.Model;

namespace NormalizeService
{
    /// <summary>DIR/ShrinkLogRequests.json</summary>
    public class ShrinkLogRequest
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string Status { get; set; }
        public DateTime CreateTime { get; set; }
    }

    public partial class ConfigurationService
    {
        public const string ShrinkLogFile = "ShrinkLogRequests.json";

        public void SaveLicense(string compName, string userKey)
        {
            Store.Data.Save(LicenseFile, new LicenseInfo { CompName = compName ?? "", UserKey = userKey ?? "" });
        }

        public DataItem UpdateConsoleNormConfig(DataItem values)
        {
            Store.Data.Update<Dictionary<string, object>>(ConsoleConfigFile, stored =>
            {
                if (values != null)
                {
                    foreach (SandData sd in values.DataList)
                    {
                        stored[sd.Key] = sd.Value;
                    }
                }
                return stored;
            });
            return GetConsoleNormConfig();
        }

        /// <summary>
        /// Sets the console's catalog web site (the stand-in's own, see CatalogSite) where the
        /// settings hold none, or an earlier stand-in's on another port.
        /// </summary>
        public static void EnsureCatalogSettings(int apiPort)
        {
            Store.Data.Update<Dictionary<string, object>>(ConsoleConfigFile, stored =>
            {
                object web;
                if (stored.TryGetValue("TECHNOPEDIA_WEB", out web) && !Convert.ToString(web).Contains("://127.0.0.1:"))
                {
                    return stored;
                }
                stored["TECHNOPEDIA_WEB"] = "{0}://127.0.0.1:{1}" + CatalogSite.BasePath;
                stored["TECHNOPEDIA_TEST"] = "{0}://127.0.0.1:{1}" + CatalogSite.BasePath + "test";
                stored["UNMATCH_WEB"] = "{0}://127.0.0.1:{1}" + CatalogSite.BasePath + "unmatch";
                stored["USE_SSL"] = "HTTP";
                stored["HTTP_PORT"] = apiPort.ToString();
                return stored;
            });
        }

        public string TestConnection(string host, int port, int timeoutMs)
        {
            if (string.IsNullOrWhiteSpace(host)) return "The host name is empty.";
            if (port <= 0 || port > 65535) return string.Format("The port {0} is not valid.", port);
            try
            {
                using (var client = new TcpClient())
                {
                    IAsyncResult ar = client.BeginConnect(host.Trim(), port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(timeoutMs > 0 ? timeoutMs : 5000))
                    {
                        return string.Format("Connecting to {0}:{1} timed out.", host, port);
                    }
                    client.EndConnect(ar);
                    return "";
                }
            }
            catch (Exception ex)
            {
                return string.Format("Could not connect to {0}:{1}: {2}", host, port, ex.Message);
            }
        }

        public string TestHttp(string url, string userName, string password, int timeoutMs)
        {
            Uri uri;
            if (!Uri.TryCreate(url ?? "", UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            {
                return string.Format("The address [{0}] is not an http or https URL.", url);
            }
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "GET";
                request.Timeout = timeoutMs > 0 ? timeoutMs : 10000;
                if (!string.IsNullOrEmpty(userName))
                {
                    request.Credentials = new NetworkCredential(userName, password ?? "");
                    request.PreAuthenticate = true;
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return "";
                }
            }
            catch (WebException ex)
            {
                return string.Format("{0} answered: {1}", uri, ex.Message);
            }
        }

        public int AddShrinkLogRequest(string userName)
        {
            int id = 0;
            Store.Data.Update<List<ShrinkLogRequest>>(ShrinkLogFile, list =>
            {
                id = list.Count == 0 ? 1 : list.Max(r => r.Id) + 1;
                list.Add(new ShrinkLogRequest { Id = id, UserName = userName, Status = "READY", CreateTime = DateTime.Now });
                return list;
            });
            return id;
        }
    }
}

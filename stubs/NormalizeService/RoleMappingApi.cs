// Stand-in for the platform's HTTP API under /soldera-api/api/ux/: the role mappings (user rights)
// that torsatra.Common's UserRightMgr reads and writes through HttpUtil.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using torsatra.Common.DTO.Jober.Security;

namespace NormalizeService
{
    public class RoleMappingApi
    {
        public const string RoleMappingFile = "RoleMapping.json";
        public const string BasePath = "/soldera-api/api/ux/";

        private readonly HttpListener _listener = new HttpListener();

        public RoleMappingApi(int port)
        {
            _listener.Prefixes.Add("http://127.0.0.1:" + port + BasePath);
        }

        public void Start()
        {
            _listener.Start();
            var thread = new Thread(Loop) { IsBackground = true, Name = "api" };
            thread.Start();
        }

        private void Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { if (!_listener.IsListening) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            string answer = "";
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                string route = path.StartsWith(BasePath) ? path.Substring(BasePath.Length).TrimEnd('/') : null;
                string method = ctx.Request.HttpMethod;
                string body = "";
                if (ctx.Request.HasEntityBody)
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                }

                if (route == "role_mapping/all" && method == "GET")
                {
                    answer = JsonConvert.SerializeObject(All());
                }
                else if (route == "role_mapping" && method == "POST")
                {
                    string domain = ctx.Request.QueryString["domain"] ?? "";
                    string userName = ctx.Request.QueryString["userName"] ?? "";
                    var rights = JsonConvert.DeserializeObject<List<UserRights>>(body) ?? new List<UserRights>();
                    int count = Replace(domain, userName, rights);
                    answer = JsonConvert.SerializeObject(new { count = count });
                }
                else if (route == "role_mapping/delete" && method == "POST")
                {
                    var names = JsonConvert.DeserializeObject<List<string>>(body) ?? new List<string>();
                    int removed = Delete(names);
                    answer = JsonConvert.SerializeObject(new { removed = removed });
                }
                else
                {
                    status = 404;
                    answer = "not found";
                }
            }
            catch (JsonException ex)
            {
                status = 400;
                answer = ex.Message;
            }
            catch (Exception ex)
            {
                status = 500;
                answer = ex.Message;
                Console.Error.WriteLine(ex);
            }
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(answer);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = data.Length;
                ctx.Response.OutputStream.Write(data, 0, data.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        public static List<UserRights> All()
        {
            return Store.Data.Load<List<UserRights>>(RoleMappingFile);
        }

        /// <summary>
        /// The user is domain\userName (just userName when the domain is empty), as UserRightMgr
        /// builds it: all that user's mappings are replaced by the given list. An entry in the list
        /// replaces a stored one with the same match name and role.
        /// </summary>
        public static int Replace(string domain, string userName, List<UserRights> rights)
        {
            string matchName = string.IsNullOrEmpty(domain) ? userName : domain + "\\" + userName;
            Store.Data.Update<List<UserRights>>(RoleMappingFile, list =>
            {
                list.RemoveAll(r => SameName(r.MatchName, matchName));
                foreach (UserRights r in rights.Where(x => x != null))
                {
                    list.RemoveAll(o => SameName(o.MatchName, r.MatchName) && SameName(o.RoleId, r.RoleId));
                    list.Add(r);
                }
                return list;
            });
            return rights.Count;
        }

        /// <summary>Removes every mapping of the given match names; returns how many were removed.</summary>
        public static int Delete(List<string> matchNames)
        {
            int removed = 0;
            Store.Data.Update<List<UserRights>>(RoleMappingFile, list =>
            {
                removed = list.RemoveAll(r => matchNames.Any(n => SameName(r.MatchName, n)));
                return list;
            });
            return removed;
        }

        private static bool SameName(string a, string b)
        {
            return string.Equals(a ?? "", b ?? "", StringComparison.OrdinalIgnoreCase);
        }
    }
}

// Stand-in for the vendor's catalog web site (Technopedia), which can't be had: serves a small
// catalog package (and an update set) over HTTP on 127.0.0.1 under /catalog/, block by block as
// the console asks for them, and receives the unmatched data that the console sends back. The
// console's settings point here (ConfigurationService.EnsureCatalogSettings).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using torsatra.Common.Const;
using torsatra.Common.DTO;
using torsatra.Common.Util;

namespace NormalizeService
{
    public class CatalogSite
    {
        public const string BasePath = "/catalog/";
        public const string CatalogVersion = "2024.06";
        public const string UpdateSetVersion = "1.1";
        public const string Folder = "catalog-site";

        private readonly HttpListener _listener = new HttpListener();

        /// <summary>Sets the console's catalog addresses and starts serving on the API port.</summary>
        public static void Start(int port)
        {
            ConfigurationService.EnsureCatalogSettings(port);
            var site = new CatalogSite();
            site._listener.Prefixes.Add("http://127.0.0.1:" + port + BasePath);
            site._listener.Start();
            new Thread(site.Loop) { IsBackground = true, Name = "catalog" }.Start();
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
            byte[] answer;
            string type = "application/json; charset=utf-8";
            try
            {
                string route = ctx.Request.Url.AbsolutePath.Substring(BasePath.Length).TrimEnd('/');
                string body = "";
                if (ctx.Request.HasEntityBody)
                {
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                }
                if (route == "test")
                {
                    answer = Encoding.UTF8.GetBytes(ConstMgr.JobProcess.XACTION_TEST_SUCC);
                    type = "text/plain; charset=utf-8";
                }
                else if (route == "request" && ctx.Request.HttpMethod == "POST")
                {
                    answer = Json(FirstBlock(ReadRequest(body)));
                }
                else if (route == "block" && ctx.Request.HttpMethod == "POST")
                {
                    answer = Json(Block(JsonConvert.DeserializeObject<TransferingFileInfo>(body)));
                }
                else if (route == "unmatch" && ctx.Request.HttpMethod == "POST")
                {
                    answer = Json(ReceiveUnmatch(JsonConvert.DeserializeObject<UnmatchFileInfo>(body)));
                }
                else if (route == "file" && ctx.Request.HttpMethod == "GET")
                {
                    var q = ctx.Request.QueryString;
                    if (string.IsNullOrEmpty(q["company"]) || string.IsNullOrEmpty(q["key"]))
                    {
                        status = 403;
                        answer = Encoding.UTF8.GetBytes("The company and key are not registered.");
                        type = "text/plain; charset=utf-8";
                    }
                    else
                    {
                        var groups = (q["groups"] ?? "").Split(',').Select(g => g.Trim()).Where(g => g != "")
                            .Select(g => (GrouptType)Enum.Parse(typeof(GrouptType), g, true)).ToList();
                        string path = Package(groups);
                        answer = File.ReadAllBytes(path);
                        type = "application/zip";
                        ctx.Response.AddHeader("Content-Disposition", "attachment; filename=" + Path.GetFileName(path));
                    }
                }
                else
                {
                    status = 404;
                    answer = Encoding.UTF8.GetBytes("not found");
                    type = "text/plain; charset=utf-8";
                }
            }
            catch (Exception ex)
            {
                status = ex is JsonException || ex is FormatException || ex is ArgumentException ? 400 : 500;
                answer = Encoding.UTF8.GetBytes(ex.Message);
                type = "text/plain; charset=utf-8";
                if (status == 500) Console.Error.WriteLine(ex);
            }
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = answer.Length;
                ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                ctx.Response.OutputStream.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));
        }

        /// <summary>
        /// The console's request: RequestFileInfo as JSON, or as the GetTechnopedia page sends it
        /// (base64 of the zlib-compressed JSON).
        /// </summary>
        private static RequestFileInfo ReadRequest(string body)
        {
            string json = body.Trim();
            if (!json.StartsWith("{"))
            {
                json = Encoding.Default.GetString(ZipUtil.Decompress(Convert.FromBase64String(json)));
            }
            return JsonConvert.DeserializeObject<RequestFileInfo>(json);
        }

        /// <summary>
        /// The package for the groups asked for, with its first block; Status NONE when the client
        /// already has it, ERROR when no company and key came with the request.
        /// </summary>
        private static TransferFileInfo FirstBlock(RequestFileInfo request)
        {
            if (request == null || string.IsNullOrEmpty(request.CompanyID) || string.IsNullOrEmpty(request.License))
            {
                return new TransferFileInfo { Status = "ERROR", ErrorInfo = "The company and key are not registered." };
            }
            List<GrouptType> groups = request.RequiredGroupTypes ?? new List<GrouptType>();
            string path = Package(groups);
            int id = PackageId(groups);
            string md5 = CommonUtil.GetFileMD5(path);
            bool has = (request.ExistingFiles != null && request.ExistingFiles.Contains(md5))
                || (request.Files != null && request.Files.Any(f => f.Md5Code == md5))
                || request.LastFileID == id.ToString() && request.Version == CatalogVersion;
            if (has)
            {
                return new TransferFileInfo { Status = ConstMgr.JobProcess.SYS_FILE_STATUS_NONE, UpgradeID = id, Version = CatalogVersion, FileName = Path.GetFileName(path) };
            }
            long blockSize = request.BlockSize > 0 ? request.BlockSize : 2048000;
            return Block(path, id, 0, blockSize);
        }

        private static TransferFileInfo Block(TransferingFileInfo request)
        {
            if (request == null || string.IsNullOrEmpty(request.CompanyID) || string.IsNullOrEmpty(request.License))
            {
                return new TransferFileInfo { Status = "ERROR", ErrorInfo = "The company and key are not registered." };
            }
            var groups = new List<GrouptType>();
            if ((request.UpgradeID & 1) != 0) groups.Add(GrouptType.CATALOG);
            if ((request.UpgradeID & 2) != 0) groups.Add(GrouptType.SIGN_FINGERPRINT);
            if (groups.Count == 0) throw new ArgumentException("No package " + request.UpgradeID);
            return Block(Package(groups), request.UpgradeID, request.StartBlock, request.BlockSize > 0 ? request.BlockSize : 2048000);
        }

        private static TransferFileInfo Block(string path, int id, long start, long blockSize)
        {
            byte[] all = File.ReadAllBytes(path);
            if (start < 0 || start > all.Length) throw new ArgumentException(string.Format("The block start {0} is past the file's end.", start));
            int length = (int)Math.Min(blockSize, all.Length - start);
            return new TransferFileInfo
            {
                FileName = Path.GetFileName(path),
                FileSize = all.Length,
                StartBlock = start,
                EndBlock = start + length,
                UpgradeID = id,
                Version = CatalogVersion,
                Status = "SUCC",
                BlockContent = Convert.ToBase64String(all, (int)start, length)
            };
        }

        /// <summary>1: the catalog, 2: the update set, 3: both. No group asked for means the catalog.</summary>
        private static int PackageId(List<GrouptType> groups)
        {
            int id = (groups.Contains(GrouptType.CATALOG) || groups.Contains(GrouptType.Catalog) ? 1 : 0)
                | (groups.Contains(GrouptType.SIGN_FINGERPRINT) || groups.Contains(GrouptType.Software) ? 2 : 0);
            return id == 0 ? 1 : id;
        }

        /// <summary>
        /// The package (a zip made once in DIR/catalog-site): its files and FilesInfoJsonFormateSerializer,
        /// the list of them (File_Info with the MD5 of each).
        /// </summary>
        private static string Package(List<GrouptType> groups)
        {
            int id = PackageId(groups);
            string dir = Store.Data.PathOf(Folder);
            string name = (id & 1) != 0 ? "Catalog_" + CatalogVersion + ((id & 2) != 0 ? "_UpdateSet_" + UpdateSetVersion : "") : "UpdateSet_" + UpdateSetVersion;
            string zip = Path.Combine(dir, name + ".zip");
            lock (typeof(CatalogSite))
            {
                if (File.Exists(zip)) return zip;
                string work = Path.Combine(dir, name);
                Directory.CreateDirectory(work);
                var files = new Dictionary<string, string>();
                var infos = new List<File_Info>();
                if ((id & 1) != 0)
                {
                    files["version.txt"] = CatalogVersion;
                    files["catalog.txt"] = "SOLDERA catalog " + CatalogVersion + "\nManufacturer,Product,Version\nContoso,Contoso Office,12.0\nFabrikam,Fabrikam Viewer,3.2\n";
                }
                if ((id & 2) != 0)
                {
                    files["readme.txt"] = "Update set " + UpdateSetVersion + "\nUpdates the fingerprint signatures of the software catalog.\n";
                }
                int index = 0;
                foreach (var f in files)
                {
                    string path = Path.Combine(work, f.Key);
                    File.WriteAllText(path, f.Value, new UTF8Encoding(false));
                    bool update = f.Key == "readme.txt";
                    infos.Add(new File_Info
                    {
                        FileName = f.Key,
                        FileType = update ? UpgradeFileType.UpdateSet : UpgradeFileType.Catalog,
                        GroupType = update ? GrouptType.SIGN_FINGERPRINT : GrouptType.CATALOG,
                        ExecIndex = ++index,
                        Md5Code = CommonUtil.GetFileMD5(path),
                        Description = update ? "Update set " + UpdateSetVersion : "Catalog " + CatalogVersion
                    });
                }
                string list = Path.Combine(work, ConstMgr.JobProcess.CATALOG_ZIP_FILEINFO);
                File.WriteAllText(list, JsonConvert.SerializeObject(infos), new UTF8Encoding(false));
                var entries = files.Keys.Select(k => Path.Combine(work, k)).ToList();
                entries.Add(list);
                ZipUtil.ZipFiles(entries, zip);
                Directory.Delete(work, true);
                return zip;
            }
        }

        /// <summary>
        /// Appends a block of unmatched data (BlockContent: base64) to DIR/catalog-site/unmatch/COMPANY/FILE;
        /// Status SUCC once the whole file is there (and its MD5 matches when one is given).
        /// </summary>
        private static object ReceiveUnmatch(UnmatchFileInfo info)
        {
            if (info == null || string.IsNullOrEmpty(info.CompanyID) || string.IsNullOrEmpty(info.License))
            {
                return new { Status = "ERROR", ErrorInfo = "The company and key are not registered." };
            }
            string name = Path.GetFileName(info.FileName ?? "");
            if (name == "") return new { Status = "ERROR", ErrorInfo = "The file name is empty." };
            string company = string.Concat(info.CompanyID.Where(c => char.IsLetterOrDigit(c) || c == '-' || c == '_'));
            string dir = Path.Combine(Store.Data.PathOf(Folder), "unmatch", company == "" ? "_" : company);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            lock (typeof(CatalogSite))
            {
                long have = File.Exists(path) ? new FileInfo(path).Length : 0;
                if (info.StartBlock == 0) have = 0;
                if (info.StartBlock != have)
                {
                    return new { Status = "ERROR", ErrorInfo = string.Format("The block starts at {0} but {1} bytes have arrived.", info.StartBlock, have), Received = have };
                }
                byte[] block = Convert.FromBase64String(info.BlockContent ?? "");
                using (var fs = new FileStream(path, info.StartBlock == 0 ? FileMode.Create : FileMode.Append))
                {
                    fs.Write(block, 0, block.Length);
                }
                have += block.Length;
                if (have < info.FileSize) return new { Status = "RECEIVING", Received = have };
                if (!string.IsNullOrEmpty(info.Md5Code) && !string.Equals(info.Md5Code, CommonUtil.GetFileMD5(path), StringComparison.OrdinalIgnoreCase))
                {
                    return new { Status = "ERROR", ErrorInfo = "The file's MD5 does not match.", Received = have };
                }
                return new { Status = "SUCC", Received = have };
            }
        }
    }
}

/*
 * Drives CommonService web methods and a few handler pages over HTTP, each test with its own
 * signed-in Site, and checks both the answers and the files the service writes under
 * Site.ServiceData. Call posts to CommonService and returns the XML answer's root text, Upload
 * sends multipart forms with the site's cookies, and Stored parses one of the service's JSON
 * files. Tests that change shared state put it back: KeepingLicense restores the licence file, and
 * the console switch and the catalog process are reset in finally blocks, so later tests see the
 * same settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using torsatra.Common.Util;
using Xunit;

namespace SOLDERA.Tests.Console
{
    /// <summary>
    /// Preferences, licence, console on and off, uploads, unmatched data, connection tests and the
    /// catalog download from the stand-in's catalog web site.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>A CommonService method's answer (the text of its XML answer).</summary>
        private static string Call(Site site, string method, params string[] nameValues)
        {
            HttpResponseMessage response = site.Post("Services/CommonService.asmx/" + method, nameValues);
            string text = Site.Text(response);
            Assert.True(response.IsSuccessStatusCode, method + ": " + text);
            // An empty body is taken as an empty answer instead of being handed to
            // XDocument.Parse, which would throw on it.
            return text.Length == 0 ? "" : XDocument.Parse(text).Root.Value;
        }

        /// <summary>POSTs multipart content (a file upload) with the site's cookies; the answer's text.</summary>
        internal static string Upload(Site site, string path, MultipartFormDataContent content)
        {
            // The client shares the site's CookieContainer so the upload carries the signed-in
            // session; .Result blocks until the answer arrives, and the client is disposed after
            // the one request.
            using (var client = new HttpClient(new HttpClientHandler { CookieContainer = site.Cookies }))
            {
                return Site.Text(client.PostAsync(Site.Url + path, content).Result);
            }
        }

        private static JObject Stored(string file)
        {
            return JObject.Parse(Site.ServiceFile(file));
        }

        /// <summary>Runs the action and then puts back the stand-in's licence file as it was.</summary>
        private static void KeepingLicense(Action action)
        {
            string path = Path.Combine(Site.ServiceData, "License.json");
            // Null records that no licence file existed before the action.
            string saved = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                action();
            }
            finally
            {
                // Runs even when an assertion throws; with no earlier file, any file the action
                // created is deleted so the earlier state comes back exactly.
                if (saved == null) File.Delete(path); else File.WriteAllText(path, saved);
            }
        }

        [Fact]
        public void SettingsAreSavedAndReadWithPasswordsStoredEncrypted()
        {
            using (Site site = new Site().SignIn())
            {
                // Saving with the active flag 1 and a host set succeeds with an empty answer; the
                // same call without a host is refused in the next test.
                Assert.Equal("", Call(site, "SaveSSRSConfig", "jsonSSRSCfg",
                    "{\"SSRS_CHECKED_ACTIVE_SSRS\":1,\"SSRS_REPORT_SERVER_HOST\":\"reports.test\",\"SSRS_WINDOW_USERNAME\":\"DOM\\\\rs\",\"SSRS_WINDOW_PASSWORD\":\"ssrs-pw\"}"));
                Assert.Equal("", Call(site, "SaveNormalizeBIConfig", "jsonNBICfg",
                    "{\"BI_CONFIG_CHECKED_AUTO_POPU_BI\":0,\"BI_CONFIG_NORMALIZE_BI_SERVER_URL\":\"127.0.0.1\",\"BI_CONFIG_BI_USER\":\"bi\",\"BI_CONFIG_BI_PASSWORD\":\"bi-pw\"}"));
                // A password typed in the page comes encrypted by EncryptPassword.
                string proxyPassword = Call(site, "EncryptPassword", "password", "proxy-pw");
                Assert.Equal("", Call(site, "SaveProxyConfig", "jsonProxyCfg",
                    "{\"IS_PROXY_SERVER\":0,\"SERVER_ADDRESS\":\"proxy.test\",\"PORT\":3128,\"PROXY_CRET\":1,\"PROXY_USER\":\"u\",\"PROXY_PASSWORD\":\"" + proxyPassword + "\"}"));

                // All three passwords are stored encoded in ConsoleNormConfig.json: the report
                // server and proxy passwords decode with SafeDecode, the BI password only with
                // SafeRSADecode.
                JObject stored = Stored("ConsoleNormConfig.json");
                Assert.Equal("ssrs-pw", EncryptUtil.SafeDecode((string)stored["SSRS_WINDOW_PASSWORD"]));
                Assert.Equal("bi-pw", EncryptUtil.SafeRSADecode((string)stored["BI_CONFIG_BI_PASSWORD"]));
                Assert.Equal("proxy-pw", EncryptUtil.SafeDecode((string)stored["PROXY_PASSWORD"]));

                JObject ssrs = JObject.Parse(Call(site, "GetSSRSConfig"));
                Assert.Equal("reports.test", (string)ssrs["SSRS_REPORT_SERVER_HOST"]);
                // GetSSRSConfig hands the password back still encoded, whereas GetProxyConfig
                // below returns the proxy password as plain text.
                Assert.Equal("ssrs-pw", EncryptUtil.SafeDecode((string)ssrs["SSRS_WINDOW_PASSWORD"]));
                Assert.Equal("true", Call(site, "IsActiveSSRS"));
                Assert.Equal("bi", (string)JObject.Parse(Call(site, "GetNormalizeBIConfig"))["BI_CONFIG_BI_USER"]);
                Assert.Equal("proxy-pw", (string)JObject.Parse(Call(site, "GetProxyConfig"))["PROXY_PASSWORD"]);

                // Saving with the active flag 0 needs no host and turns IsActiveSSRS back to
                // "false".
                Assert.Equal("", Call(site, "SaveSSRSConfig", "jsonSSRSCfg", "{\"SSRS_CHECKED_ACTIVE_SSRS\":0}"));
                Assert.Equal("false", Call(site, "IsActiveSSRS"));
            }
        }

        [Fact]
        public void SettingsMissingWhatTheyNeedAreRefused()
        {
            using (Site site = new Site().SignIn())
            {
                // Each required field is only enforced when its switch is on; the proxy JSON has
                // no PORT, which the message reports as port 0.
                Assert.Equal("The report server host is required.", Call(site, "SaveSSRSConfig", "jsonSSRSCfg", "{\"SSRS_CHECKED_ACTIVE_SSRS\":1}"));
                Assert.Equal("The user console server is required.", Call(site, "SaveNormalizeBIConfig", "jsonNBICfg", "{\"BI_CONFIG_CHECKED_AUTO_POPU_BI\":1}"));
                Assert.Equal("The port 0 is not valid.", Call(site, "SaveProxyConfig", "jsonProxyCfg", "{\"IS_PROXY_SERVER\":1,\"SERVER_ADDRESS\":\"proxy.test\"}"));
            }
        }

        [Fact]
        public void RegisteredLicenseIsStoredAndShownAndTheCheckStillRefuses()
        {
            KeepingLicense(() =>
            {
                using (Site site = new Site().SignIn())
                {
                    // A company with a blank key is refused with a message in LicenseCheckMsg, and
                    // License.json is not written with the company name.
                    JObject refused = JObject.Parse(Call(site, "RegisterLicense", "company", "Fabrikam", "activateKey", " "));
                    Assert.Equal("The company name and the activation key are both required.", (string)refused["LicenseCheckMsg"]);
                    Assert.DoesNotContain("Fabrikam", Site.ServiceFile("License.json"));

                    // The company is stored trimmed: "Contoso " with a trailing space is saved
                    // without it.
                    Call(site, "RegisterLicense", "company", "Contoso ", "activateKey", "KEY-0042");
                    Assert.Equal("Contoso", (string)Stored("License.json")["CompName"]);
                    Assert.Equal("KEY-0042", (string)Stored("License.json")["UserKey"]);

                    JObject info = JObject.Parse(Call(site, "GetLicenseInfo"));
                    Assert.Equal("Contoso", (string)info["CompanyName"]);
                    Assert.Equal("KEY-0042", (string)info["ActivationKey"]);
                    // The stored key is not a valid licence, so the check message, IsTrialKey and
                    // CheckLicense all stay negative.
                    Assert.StartsWith("No valid license", (string)info["LicenseCheckMsg"]);
                    Assert.Equal("false", Call(site, "IsTrialKey"));
                    Assert.Equal("false", Call(site, "CheckLicense", "jobProcess", "{\"JOB_ID\":2,\"JOB_TYPE\":\"NORMALIZE\"}"));
                    // Only the key differs between old and new, and that alone counts as a change.
                    Assert.Equal("true", Call(site, "CheckLicenseChanged", "oldCompany", "Contoso", "oldKey", "KEY-0042", "newCompany", "Contoso", "newKey", "KEY-0043"));
                }
            });
        }

        [Fact]
        public void DeactivatedConsoleSendsPagesToTheDeactivatePageUntilActivated()
        {
            using (Site site = new Site().SignIn())
            {
                try
                {
                    Call(site, "DeactivateNormalizeConsole");
                    HttpResponseMessage page = site.Get("Settings/Preferences.aspx");
                    // Once deactivated, a console page answers 302 Found with a Location pointing
                    // at the deactivate page.
                    Assert.Equal(HttpStatusCode.Found, page.StatusCode);
                    Assert.EndsWith("/Deactivate/DeactivateConsole.aspx", page.Headers.Location.ToString());
                    Assert.Contains("deactivated", Site.Text(site.Get("Deactivate/DeactivateConsole.aspx")));
                }
                finally
                {
                    // Reactivating in finally keeps a failed assertion from leaving every later
                    // test redirected.
                    Call(site, "ActivateNormalizeConsole");
                }
                Assert.Equal(HttpStatusCode.OK, site.Get("Settings/Preferences.aspx").StatusCode);
            }
        }

        [Fact]
        public void FilesAreUploadedWholeAndInSlices()
        {
            using (Site site = new Site().SignIn())
            {
                var form = new MultipartFormDataContent();
                form.Add(new ByteArrayContent(new byte[] { 65, 66, 67 }), "file", "whole.txt");
                JObject whole = JObject.Parse(Upload(site, "ashx/UploadFile.ashx", form));
                // The returned filepath may use backslashes; they are turned into slashes before
                // the file is read on this system.
                Assert.Equal("ABC", File.ReadAllText(((string)whole["filepath"]).Replace('\\', '/')));

                // The raw body is named by qqfile; without a name there is no file to write.
                Assert.False((bool)JObject.Parse(Site.Text(site.Post("ashx/UploadFile.ashx")))["success"]);

                string path = null;
                // Slices 0 and 1 go to the same name and are appended in order, so the file ends
                // as "part0;part1;"; path keeps the last answer's filepath.
                foreach (string chunk in new[] { "0", "1" })
                {
                    var slice = new MultipartFormDataContent();
                    slice.Add(new StringContent("part" + chunk + ";"), "file", "blob");
                    path = (string)JObject.Parse(Upload(site, "ashx/SliceUploadFile.ashx?name=sliced.txt&chunk=" + chunk, slice))["filepath"];
                }
                Assert.Equal("part0;part1;", File.ReadAllText(path));
                // The cancel request deletes the assembled file, which the next assertion
                // confirms.
                Assert.Equal("{\"success\":true}", Site.Text(site.Get("ashx/SliceUploadFile.ashx?type=cancel&name=sliced.txt")));
                Assert.False(File.Exists(path));
            }
        }

        [Fact]
        public void UnmatchedDataIsReadBlockByBlockAndSentToTheCatalogSite()
        {
            // The file goes into the UNMATCH folder under the service's data, where
            // GetUnmatchFiles lists it.
            string dir = Path.Combine(Site.ServiceData, "files", "UNMATCH", "97");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "unmatched-97.csv");
            File.WriteAllText(path, "Manufacturer,Product\nAcme,Widget Pro\n");
            KeepingLicense(() =>
            {
                using (Site site = new Site().SignIn())
                {
                    // StartBlock and BlockSize are character offsets: the header line
                    // "Manufacturer,Product\n" is 21 characters, so offset 21 with size 4 is the
                    // first field of the second line.
                    string block = Site.Text(site.Get("GetUnmatchData.aspx?path=" + Uri.EscapeDataString(path) + "&jsonUnmatch=" + Uri.EscapeDataString("{\"StartBlock\":21,\"BlockSize\":4}")));
                    Assert.Equal("Acme", (string)JObject.Parse(block)["BlockContent"]);

                    Call(site, "RegisterLicense", "company", "Contoso", "activateKey", "KEY-0042");
                    // The listing supplies the file's ID, which GetCurrUnmatchState needs below.
                    JObject file = (JObject)JArray.Parse(Call(site, "GetUnmatchFiles", "unmatchType", "UNMATCH")).First(f => (string)f["FILE_NAME"] == "unmatched-97.csv");
                    // A path outside the unmatched folders is answered with Status ERROR.
                    Assert.Equal("ERROR", (string)JObject.Parse(Call(site, "UploadUnmatchFile", "path", "/etc/hostname", "unmatch_web", "", "jsonUnmatch", "{}"))["Status"]);
                    // The file is 37 characters: block 0 to 20 leaves more to send, so the status
                    // is RECEIVING, and block 20 to 40 reaches past the end, so the status is
                    // SUCC.
                    JObject first = JObject.Parse(Call(site, "UploadUnmatchFile", "path", path, "unmatch_web", "", "jsonUnmatch", "{\"StartBlock\":0,\"BlockSize\":20}"));
                    Assert.Equal("RECEIVING", (string)first["Status"]);
                    JObject last = JObject.Parse(Call(site, "UploadUnmatchFile", "path", path, "unmatch_web", "", "jsonUnmatch", "{\"StartBlock\":20,\"BlockSize\":20}"));
                    Assert.Equal("SUCC", (string)last["Status"]);
                    // Marking the file's state makes GetCurrUnmatchState report FINISH for its ID.
                    Call(site, "UpdateUnmatchFileState", "fileName", "unmatched-97.csv");
                    Assert.Equal("FINISH", Call(site, "GetCurrUnmatchState", "id", (string)file["ID"]));
                    Assert.Equal(File.ReadAllText(path), File.ReadAllText(Path.Combine(Site.ServiceData, "catalog-site", "unmatch", "Contoso", "unmatched-97.csv")));

                    // DeleteUnmatchFile takes only the file name and removes the file from its
                    // UNMATCH folder.
                    Call(site, "DeleteUnmatchFile", "fileName", "unmatched-97.csv");
                    Assert.False(File.Exists(path));
                }
            });
        }

        [Fact]
        public void ConnectionTestSucceedsOnAListeningPortAndGivesTheErrorOnAClosedOne()
        {
            // Binding to port 0 lets the system pick a free port; stopping the listener right away
            // leaves that port closed for the failing connection test.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            using (Site site = new Site().SignIn())
            {
                // The PostgreSQL server that test.sh starts (tests/servers.sh) on 15432.
                Assert.Equal("", Call(site, "TestDBConnection", "jsonBaseDataSource", "{\"DATABASE_TYPE\":\"Postgres\",\"SERVER_NAME\":\"127.0.0.1\",\"PORT\":15432}"));
                // The server name carries an instance and a comma-separated port, which reaches
                // the same listener on 15432.
                Assert.Equal("", Call(site, "TestNCMConnection", "jsonMssql", "{\"SERVER_NAME\":\"127.0.0.1\\\\SQLEXPRESS,15432\"}"));
                string closed = "{\"DATABASE_TYPE\":\"MySQL\",\"SERVER_NAME\":\"127.0.0.1\",\"PORT\":" + port + "}";
                Assert.StartsWith("Could not connect to 127.0.0.1:" + port, Call(site, "TestDBConnection", "jsonBaseDataSource", closed));
                // A data source of type API has no database server, and the test gets a message
                // instead of a connection attempt.
                Assert.Equal("Data sources of type API have no database server to connect to.", Call(site, "TestDBConnection", "jsonBaseDataSource", "{\"DATABASE_TYPE\":\"API\"}"));
            }
        }

        [Fact]
        public void FilesOnTheServerAreChecked()
        {
            using (Site site = new Site().SignIn())
            {
                // A folder that exists gets a non-empty answer, and a missing one gets an empty
                // string.
                Assert.NotEqual("", Call(site, "IfExistsFolderAtServer", "folderPath", Path.GetTempPath()));
                Assert.Equal("", Call(site, "IfExistsFolderAtServer", "folderPath", "/no/such/folder"));
                // Only an absolute path is accepted as a place to write a new file; a relative one
                // answers "false".
                Assert.Equal("true", Call(site, "CheckServerPath", "filePath", Path.Combine(Path.GetTempPath(), "new.csv")));
                Assert.Equal("false", Call(site, "CheckServerPath", "filePath", "relative/new.csv"));
            }
        }

        [Fact]
        public void LogShrinkIsRefusedForANonSqlServerDatabaseAndTheConsoleIpIsWritten()
        {
            using (Site site = new Site().SignIn())
            {
                // The configured database type is EXISTING_ORACLE, so the shrink is refused with a
                // message rather than attempted.
                Assert.Equal("The Normalize database is EXISTING_ORACLE: only a SQL Server log file can be shrunk.", Call(site, "ShrinkSqlSvrLogFile"));
                Assert.Equal("Success", Call(site, "WriteUserConsoleIP"));
            }
        }

        [Fact]
        public void CatalogIsDownloadedBlockByBlockFromTheCatalogSite()
        {
            using (Site site = new Site().SignIn())
            {
                // The offline catalog URL points at the catalog site; everything before "file?" is
                // the site's base address used below.
                string web = Call(site, "ReadOfflineCatalogURL");
                web = web.Substring(0, web.IndexOf("file?", StringComparison.Ordinal));
                // The proxy test is pointed at the catalog site's own HTTP port, which is
                // listening.
                Assert.Equal("true", Call(site, "TestProxyConnect", "jsonProcess", "{\"ENABLE_TYPE\":\"HTTP\",\"HTTP_PORT\":" + new Uri(web).Port + "}"));

                string request = "{\"License\":\"KEY-0042\",\"CompanyID\":\"Contoso\",\"BlockSize\":300,\"RequiredGroupTypes\":[3]}";
                // An empty request is refused with Status ERROR; the real request names a licence,
                // a company, a 300-byte block size and group types.
                Assert.Equal("ERROR", (string)JObject.Parse(Call(site, "PubTechnopedia", "technopediaWeb", web, "jsonRequest", "{}", "isFirst", "true"))["Status"]);
                string block = Call(site, "PubTechnopedia", "technopediaWeb", web, "jsonRequest", request, "isFirst", "true");
                JObject info = JObject.Parse(block);
                // Each answer describes one block; it is saved through SaveDownloadFile.aspx, and
                // the loop stops once EndBlock reaches FileSize, for example after blocks 0 to
                // 300, 300 to 600 and 600 to 700 of a 700-byte file.
                while (true)
                {
                    Assert.Equal(HttpStatusCode.OK, site.Post("SaveDownloadFile.aspx", "jsonTransferFileInfo", block).StatusCode);
                    if ((long)info["EndBlock"] >= (long)info["FileSize"]) break;
                    // HandleDownloadFile answers 500 while blocks are still missing, so it is only
                    // called successfully after the loop.
                    Assert.Equal(HttpStatusCode.InternalServerError, site.Post("Services/CommonService.asmx/HandleDownloadFile", "jsonFileInfo", block, "jobId", "1").StatusCode);
                    // Each next request starts at the last EndBlock and names UpgradeID 1 with the
                    // same block size and licence.
                    block = Call(site, "PubTechnopedia", "technopediaWeb", web, "isFirst", "false", "jsonRequest",
                        "{\"UpgradeID\":1,\"StartBlock\":" + info["EndBlock"] + ",\"BlockSize\":300,\"License\":\"KEY-0042\",\"CompanyID\":\"Contoso\"}");
                    info = JObject.Parse(block);
                }
                Call(site, "HandleDownloadFile", "jsonFileInfo", block, "jobId", "1");

                // Once handled, the job's state names the downloaded file, has status CREATED, and
                // holds the block answer's version inside FILE_JSON_DATA.
                JObject state = JObject.Parse(Call(site, "RefreshCataDownState", "jobId", "1"));
                Assert.Equal((string)info["FileName"], (string)state["FILE_NAME"]);
                Assert.Equal("CREATED", (string)state["STATUS"]);
                Assert.Equal((string)info["Version"], (string)JObject.Parse((string)state["FILE_JSON_DATA"])["VERSION"]);
            }
        }

        [Fact]
        public void TheCatalogPagesSwitchesReachTheDownloadPageAndTheOfflineLink()
        {
            using (Site site = new Site().SignIn())
            {
                // The stored JSON text is kept unchanged so the finally block can put it back
                // exactly.
                string stored = Call(site, "GetCatalogProcess");
                JObject catalog = JObject.Parse(stored);
                catalog["IS_UPDATE_CATALOG"] = 1;
                catalog["IS_UPDATE_SOFTWARE_ON"] = 1;
                try
                {
                    Call(site, "UpdateCatalogProcess", "jsonProcess", catalog.ToString());
                    // With both switches on, the download page reports catalog and software
                    // updates as true, and the offline URL asks for both the CATALOG and
                    // SIGN_FINGERPRINT groups.
                    Assert.Contains("catalog updates: true; software updates: true.", Site.Text(site.Get("Catalog/GetTechnopedia.aspx")));
                    Assert.Contains("groups=CATALOG,SIGN_FINGERPRINT&", Call(site, "ReadOfflineCatalogURL"));
                }
                finally
                {
                    Call(site, "UpdateCatalogProcess", "jsonProcess", stored);
                }
            }
        }
    }
}

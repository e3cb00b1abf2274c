/*
 * Drives the console's ASMX services over HTTP through a signed-in Site, checking both their
 * answers and the JSON files the services write. Call posts form name/value pairs, asserts success
 * and unwraps the XML answer to its text, while Failure asserts a refused request and returns the
 * raw body. Add fetches a new process template, names it, lets the test change it and stores it,
 * returning the new id; Get reads a process back or gives null. Each test makes its own processes
 * and works from their ids, and most remove what they made.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SOLDERA.Tests.Console
{
    /// <summary>
    /// Processes through NormalizeService, POService, DataMashUpService, FingerPrintService and
    /// CommonService, stored by the stand-in (JobProcess.json, JobCombine.json).
    /// </summary>
    public class ProcessTests
    {
        static string Call(Site site, string service, string method, params string[] nameValues)
        {
            // nameValues alternate form field names and values, as the tests pass them.
            HttpResponseMessage response = site.Post("Services/" + service + ".asmx/" + method, nameValues);
            string text = Site.Text(response);
            Assert.True(response.IsSuccessStatusCode, method + ": " + text);
            // A method with no result answers with an empty body, which comes back as "". Any
            // other answer is an XML document whose root text is the result, often JSON.
            return text.Length == 0 ? "" : XDocument.Parse(text).Root.Value;
        }

        static string Failure(Site site, string service, string method, params string[] nameValues)
        {
            // The request is sent like Call's, but the test expects an error status. The body is
            // returned undecoded, so its messages keep the site's HTML encoding.
            HttpResponseMessage response = site.Post("Services/" + service + ".asmx/" + method, nameValues);
            Assert.False(response.IsSuccessStatusCode, method + " passed");
            return Site.Text(response);
        }

        /// <summary>Creates a new process through the service and stores it with the changes.</summary>
        static int Add(Site site, string service, string create, string add, Action<JObject> change, params string[] createArgs)
        {
            // The create method returns a JSON template for a new process; createArgs are passed
            // through for services that need a jobType.
            JObject process = JObject.Parse(Call(site, service, create, createArgs));
            // Eight hex characters of a new Guid give each stored process a distinct name.
            process["JOB_NAME"] = "Test " + Guid.NewGuid().ToString("N").Substring(0, 8);
            change(process);
            // The add method answers with the new process id as text.
            return int.Parse(Call(site, service, add, "jsonString", process.ToString()));
        }

        static JObject Get(Site site, string service, string method, int jobId)
        {
            string json = Call(site, service, method, "jobId", jobId.ToString());
            // A missing process comes back as the JSON literal null, which turns into a null
            // JObject so tests can assert absence.
            return json == "null" ? null : JObject.Parse(json);
        }

        [Fact]
        public void NormalizeProcessIsAddedReadListedUpdatedAndDeleted()
        {
            using (Site site = new Site().SignIn())
            {
                // The tool key is set before storing so the test can check that it round-trips.
                int id = Add(site, "NormalizeService", "CreateNewNormalizeProcess", "AddNormalizeProcess",
                    p => p["DISCOVERY_TOOL_KEY"] = "IT Discovery Tool,30");
                JObject stored = Get(site, "NormalizeService", "GetNormalizeProcess", id);
                Assert.Equal("READY", (string)stored["STATUS"]);
                Assert.Equal("IT Discovery Tool,30", (string)stored["DISCOVERY_TOOL_KEY"]);
                // A stored normalize process carries its own id as METERING_ID and appears in its
                // own combine list as the only entry.
                Assert.Equal(id, (int)stored["METERING_ID"]);
                Assert.Equal(id, (int)stored["COMBINE_LIST"].Single()["COMBINE_JOB_ID"]);
                // The stored file is read as raw text, so the match depends on its indented layout
                // with a space after the colon.
                Assert.Contains("\"JOB_ID\": " + id + ",", Site.ServiceFile("JobProcess.json"));

                stored["JOB_NAME"] = "Renamed " + id;
                Call(site, "NormalizeService", "UpdateNormalizeProcess", "jsonString", stored.ToString());
                Assert.Equal("Renamed " + id, (string)Get(site, "NormalizeService", "GetNormalizeProcess", id)["JOB_NAME"]);

                // A delete that succeeds answers with nothing.
                Assert.Equal("", Call(site, "NormalizeService", "DeleteNormalizeProcess", "jsonString", stored.ToString()));
                Assert.Null(Get(site, "NormalizeService", "GetNormalizeProcess", id));
                // A second delete still returns success through Call; the refusal is carried as a
                // message in the answer.
                Assert.Contains("The process [" + id + "] does not exist.",
                    Call(site, "NormalizeService", "DeleteNormalizeProcess", "jsonString", stored.ToString()));
                // Both the create and the delete must have left a record in the user track file.
                string track = Site.ServiceFile("UserTrack.json");
                Assert.Contains("\"OPR_TYPE\": \"CREATE_PROCESS\"", track);
                Assert.Contains("\"OPR_TYPE\": \"DELETE_PROCESS\"", track);
            }
        }

        [Fact]
        public void APurchaseOrderProcessCombinesADataMashupSourceAndDeletesItWithItself()
        {
            using (Site site = new Site().SignIn())
            {
                // "jobType" / "PURCHASE_ORDER" is passed to the create method as a form field.
                int po = Add(site, "POService", "CreateNewPOProcess", "AddPOProcess", p => { }, "jobType", "PURCHASE_ORDER");
                // COMBINE_TO links the mashup to the purchase order. A blank MASHUP_TOOL_KEY is
                // sent so the test can check the value the service stores in its place.
                int mashup = Add(site, "DataMashUpService", "CreateNewMashUpProcess", "AddMashupProcess",
                    p => { p["COMBINE_TO"] = po; p["MASHUP_TOOL_KEY"] = ""; p["DATASOURCE_TYPE"] = "ZIP"; }, "jobType", "DATA_MASHUP");

                JObject top = Get(site, "POService", "GetPOProcess", po);
                // The top process lists itself first, then the combined source.
                Assert.Equal(new[] { po, mashup }, top["COMBINE_LIST"].Select(c => (int)c["COMBINE_JOB_ID"]));
                JObject source = Get(site, "DataMashUpService", "GetDataMashupProcess", mashup);
                Assert.Equal(po, (int)source["COMBINE_TO"]);
                // PROCESS_DATA is JSON text nested in the process, so it is parsed a second time.
                Assert.Equal("Data Mashup,31", (string)JObject.Parse((string)source["PROCESS_DATA"])["MASHUP_TOOL_KEY"]);

                source["JOB_NAME"] = "Machines";
                Call(site, "DataMashUpService", "UpdateDataMashupProcess", "jsonString", source.ToString());
                Assert.Equal("Machines", (string)Get(site, "DataMashUpService", "GetDataMashupProcess", mashup)["JOB_NAME"]);

                // Deleting the top process also removes the sources combined to it. The mashup
                // read now fails, and its combine entry is gone from the stored file.
                Assert.Equal("", Call(site, "POService", "DeletePOProcess", "jsonString", top.ToString()));
                Assert.Contains("does not exist", Failure(site, "DataMashUpService", "GetDataMashupProcess", "jobId", mashup.ToString()));
                Assert.DoesNotContain("\"COMBINE_JOB_ID\": " + mashup + ",", Site.ServiceFile("JobCombine.json"));
            }
        }

        [Fact]
        public void CombiningOrderAndDedupingRoundTrip()
        {
            using (Site site = new Site().SignIn())
            {
                int top = Add(site, "NormalizeService", "CreateNewNormalizeProcess", "AddNormalizeProcess", p => { });
                int source = Add(site, "NormalizeService", "CreateNewNormalizeProcess", "AddNormalizeProcess", p => p["COMBINE_TO"] = top);
                // The new order puts the source before the top process (index 1, then 2).
                string order = "[{\"COMBINE_JOB_ID\":" + source + ",\"COMBINE_INDEX\":1},{\"COMBINE_JOB_ID\":" + top + ",\"COMBINE_INDEX\":2}]";

                Call(site, "CommonService", "UpdateCombineIndexAndDeduping", "jsonCombineList", order, "jobId", top.ToString(),
                    "activateDeduping", "1", "dedupingKey", "HOSTNAME");
                // The deduping settings come back as key/value pairs, and PRIORITY_LIST follows
                // the combine indexes. For example, with source 8 and top 7 it reads "8,7".
                Assert.Equal("[{\"Key\":\"ACTIVATE_DEDUPING\",\"Value\":1},{\"Key\":\"DEDUPING_KEY\",\"Value\":\"HOSTNAME\"},"
                    + "{\"Key\":\"PRIORITY_LIST\",\"Value\":\"" + source + "," + top + "\"}]",
                    Call(site, "CommonService", "FindJsonDeduping", "jobId", top.ToString()));
                Assert.Contains("\"JOB_ID\":" + top + ",\"COMBINE_JOB_ID\":" + source + ",\"COMBINE_INDEX\":1",
                    Call(site, "CommonService", "FindJsonCombineList", "jobId", top.ToString()));
                // Only some column names are accepted as a deduping key; COLOR is refused with an
                // error.
                Assert.Contains("is not a deduping key", Failure(site, "CommonService", "UpdateCombineIndexAndDeduping",
                    "jsonCombineList", order, "jobId", top.ToString(), "activateDeduping", "1", "dedupingKey", "COLOR"));

                // DeleteProcess needs only JOB_ID. Afterwards the top process has no combine
                // entries, so the list is "[]".
                Assert.Equal("", Call(site, "CommonService", "DeleteProcess", "jsonString", "{\"JOB_ID\":" + top + "}"));
                Assert.Equal("[]", Call(site, "CommonService", "FindJsonCombineList", "jobId", top.ToString()));
            }
        }

        [Fact]
        public void AReadOnlyUsersAddIsRefusedAndStoresNothing()
        {
            using (Site admin = new Site().SignIn())
            {
                // The admin grants a second account only the read-only normalize role, with
                // IS_AUTH 1.
                Assert.Equal("", Call(admin, "UserRightService", "AddOrUpdateUserRight", "matchName", "bob", "action", "new",
                    "jsonUserRights", "[{\"MATCH_NAME\":\"bob\",\"USER_TYPE\":\"USER\",\"ROLE_ID\":\"NORMALIZE_READ_ONLY\",\"IS_AUTH\":1}]"));
                try
                {
                    // The second account signs in with its own credentials in a separate Site,
                    // with its own session.
                    using (Site bob = new Site().SignIn("bob", "bob123"))
                    {
                        string name = "ReadOnly " + Guid.NewGuid().ToString("N");
                        // A refused add is a success response whose answer is "-1". Nothing
                        // reaches the process file or the track file.
                        Assert.Equal("-1", Call(bob, "NormalizeService", "AddNormalizeProcess", "jsonString", "{\"JOB_NAME\":\"" + name + "\"}"));
                        Assert.DoesNotContain(name, Site.ServiceFile("JobProcess.json"));
                        Assert.DoesNotContain(name, Site.ServiceFile("UserTrack.json"));
                        // SaveExtractorConfig answers a refusal with this message text rather than
                        // an error status.
                        Assert.Equal("You are not authorized to perform this operation.", Call(bob, "CommonService", "SaveExtractorConfig", "jobId", "0", "filePath", "x.config"));
                    }
                }
                finally
                {
                    // The rights are removed in finally, so the account doesn't keep its role when
                    // an assertion above fails.
                    Call(admin, "UserRightService", "RemoveUserRightByMatchNames", "matchNames", "bob");
                }
            }
        }

        [Fact]
        public void AnUploadedExtractorConfigIsSavedAndOnlyUploadsAreDeleted()
        {
            using (Site site = new Site().SignIn())
            {
                var form = new MultipartFormDataContent();
                // A real extractor config is read from the web project's App_Data, four folders
                // above the test output. It is uploaded under another file name.
                form.Add(new ByteArrayContent(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../SOLDERAWebNConsole/src/App_Data/Config/otherdb.extractor.config"))), "file", "mine.extractor.config");
                // The upload handler answers JSON whose filepath names where the server put the
                // file.
                string uploaded = (string)JObject.Parse(SettingsTests.Upload(site, "ashx/UploadFile.ashx", form))["filepath"];
                Assert.Equal("SUCC", Call(site, "CommonService", "SaveExtractorConfig", "jobId", "0", "filePath", uploaded));
                // The returned path may use backslashes. The test turns them into slashes before
                // checking that saving the config removed the upload.
                Assert.False(File.Exists(uploaded.Replace('\\', '/')));

                string outside = Path.GetTempFileName();
                // A file outside the upload area is not accepted as a config, and it is left in
                // place.
                Assert.NotEqual("SUCC", Call(site, "CommonService", "SaveExtractorConfig", "jobId", "0", "filePath", outside));
                Assert.True(File.Exists(outside));
            }
        }

        [Fact]
        public void AnInvalidProcessIsRefused()
        {
            using (Site site = new Site().SignIn())
            {
                string before = Site.ServiceFile("JobProcess.json");
                // Text that isn't JSON must be refused; only the status is checked here.
                Failure(site, "NormalizeService", "AddNormalizeProcess", "jsonString", "{not json");
                // The refusal body is HTML-encoded, so the apostrophe appears as &#39;.
                Assert.Contains("The process name can&#39;t be empty.", Failure(site, "POService", "AddPOProcess", "jsonString", "{\"JOB_NAME\":\" \"}"));
                // A mashup without COMBINE_TO is refused.
                Assert.Contains("must be combined to a process", Failure(site, "DataMashUpService", "AddMashupProcess", "jsonString", "{\"JOB_NAME\":\"m\"}"));
                // None of the three refused adds changed the stored process file.
                Assert.Equal(before, Site.ServiceFile("JobProcess.json"));
            }
        }

        [Fact]
        public void APurchaseOrderWithAFileSourceIsListedOnTheHomePageWithItsFile()
        {
            using (Site site = new Site().SignIn())
            {
                // The file source is set in the nested DATASOURCE object of the template. The
                // process is deleted in finally, so it doesn't stay on the home page.
                int po = Add(site, "POService", "CreateNewPOProcess", "AddPOProcess",
                    p => p["DATASOURCE"]["NETWORK_PATH"] = @"\\files\po\orders.csv", "jobType", "PURCHASE_ORDER");
                try
                {
                    HttpResponseMessage home = site.Get("Admin.aspx");
                    Assert.Equal(HttpStatusCode.OK, home.StatusCode);
                    Assert.Contains(@"\\files\po\orders.csv", Site.Text(home));
                }
                finally
                {
                    Call(site, "CommonService", "DeleteProcess", "jsonString", "{\"JOB_ID\":" + po + "}");
                }
            }
        }

        [Fact]
        public void TheHomePageLinksEachSourceToItsEditPageWhichLinksTheExtractorConfig()
        {
            using (Site site = new Site().SignIn())
            {
                int top = Add(site, "NormalizeService", "CreateNewNormalizeProcess", "AddNormalizeProcess", p => { });
                int source = Add(site, "NormalizeService", "CreateNewNormalizeProcess", "AddNormalizeProcess", p => p["COMBINE_TO"] = top);
                string home = Site.Text(site.Get("Admin.aspx"));
                // In the page's HTML the ampersand of the link is encoded. The top process links
                // with isparent=1, and the source combined to it with isparent=0.
                Assert.Contains("/Process/Normalize/EditNormalizeProcess.aspx?jobid=" + top + "&amp;isparent=1\"", home);
                Assert.Contains("/Process/Normalize/EditNormalizeProcess.aspx?jobid=" + source + "&amp;isparent=0\"", home);
                string edit = Site.Text(site.Get("Process/Normalize/EditNormalizeProcess.aspx?jobid=" + source + "&isparent=0"));
                // The edit page builds the config link in script from the EXTRACTOR_FILE_NAME of
                // the process JSON held in the element with id "process".
                Assert.Contains("'Process/ViewConfig.aspx?filename=' + encodeURIComponent(JSON.parse(document.getElementById('process').value).EXTRACTOR_FILE_NAME", edit);
                Call(site, "CommonService", "DeleteProcess", "jsonString", "{\"JOB_ID\":" + top + "}");
            }
        }

        [Fact]
        public void ARefusalsOwnMessageReachesThePageScriptsFail()
        {
            using (Site site = new Site().SignIn())
            {
                // Scripts/console.js under node, its XMLHttpRequest handing on to fetch with the session's cookies.
                string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".js");
                // The script defines a window with the site root and a minimal XMLHttpRequest that
                // sends through fetch and then calls onload. It appends the site's console.js and
                // ends with a call that must be refused for its blank name.
                File.WriteAllText(script, "var window = { webRoot: process.env.SITE };\n"
                    + "function XMLHttpRequest() { }\n"
                    + "XMLHttpRequest.prototype.open = function (verb, url) { this.url = url; };\n"
                    + "XMLHttpRequest.prototype.setRequestHeader = function () { };\n"
                    + "XMLHttpRequest.prototype.send = function (body) { var xhr = this;\n"
                    + "  fetch(xhr.url, { method: 'POST', body: body, headers: { 'Content-Type': 'application/x-www-form-urlencoded', Cookie: process.env.COOKIE } })\n"
                    + "    .then(function (r) { xhr.status = r.status; xhr.statusText = r.statusText; return r.text(); })\n"
                    + "    .then(function (text) { xhr.responseText = text; xhr.onload(); }); };\n"
                    + Site.Text(site.Get("Scripts/console.js"))
                    + "\nConsole.call('POService', 'AddPOProcess', { jsonString: '{\"JOB_NAME\":\" \"}' }, null, function (m) { console.log(m); });\n");
                // Standard output is redirected, so the message the failure callback logs can be
                // read.
                var start = new ProcessStartInfo("node", script) { UseShellExecute = false, RedirectStandardOutput = true };
                start.EnvironmentVariables["SITE"] = Site.Url;
                // The session cookie of the signed-in Site is passed on, so node's requests run as
                // the same user.
                start.EnvironmentVariables["COOKIE"] = site.Cookies.GetCookieHeader(new Uri(Site.Url));
                using (Process node = Process.Start(start))
                {
                    // The script prints the method name and the decoded message: the apostrophe
                    // that Failure's raw body shows as &#39; arrives plain. Output is read to the
                    // end before WaitForExit, so a full output pipe can't stall node.
                    Assert.Equal("AddPOProcess: The process name can't be empty.", node.StandardOutput.ReadToEnd().Trim());
                    node.WaitForExit();
                }
                File.Delete(script);
            }
        }

        [Fact]
        public void TheEditPageLoadsAndSavesTheProcessJsonThroughItsService()
        {
            using (Site site = new Site().SignIn())
            {
                int id = Add(site, "NormalizeService", "CreateNewNormalizeProcess", "AddNormalizeProcess", p => { });
                string html = Site.Text(site.Get("Process/Normalize/EditNormalizeProcess.aspx?jobid=" + id + "&isparent=1"));
                // The page must carry the job id, load the process through GetNormalizeProcess,
                // save it through UpdateNormalizeProcess with a jsonString field, and show the
                // metering section and the deduping rules link.
                Assert.Contains("<span id=\"jobId\">" + id + "</span>", html);
                Assert.Contains("\"NormalizeService\", \"GetNormalizeProcess\", { jobId: Edit.jobId }", html);
                Assert.Contains("'UpdateNormalizeProcess', 'jsonString'", html);
                Assert.Contains("<legend>Metering</legend>", html);
                Assert.Contains("DedupingRules.aspx?jobid=" + id, html);
                Call(site, "NormalizeService", "DeleteNormalizeProcess", "jsonString", "{\"JOB_ID\":" + id + "}");
            }
        }

        [Fact]
        public void AFingerprintProcessIsStoredWhileItsConfigMgrServerAnswersWithTheWmiError()
        {
            using (Site site = new Site().SignIn())
            {
                // The server name in the nested FINGERPRINT_CONFIG is one no server answers to.
                int id = Add(site, "FingerPrintService", "CreateNewFingerPrintsProcess", "AddFingerPrintProcess",
                    p => p["FINGERPRINT_CONFIG"]["ServerName"] = "cm.example.invalid");
                JObject stored = Get(site, "FingerPrintService", "GetFingerPrintProcess", id);
                Assert.Equal("FINGER_PRINT", (string)stored["JOB_TYPE"]);

                // A failed connection is not an HTTP error; the answer is JSON with HAS_ERROR 1
                // and a non-empty ERROR_MESSAGE.
                JObject answer = JObject.Parse(Call(site, "FingerPrintService", "ConnectConfigMgrServer", "jsonString", stored.ToString()));
                Assert.Equal(1, (int)answer["HAS_ERROR"]);
                Assert.False(string.IsNullOrEmpty((string)answer["ERROR_MESSAGE"]));

                Assert.Equal("", Call(site, "FingerPrintService", "DeleteFingerPrintProcess", "jsonString", stored.ToString()));
                Assert.Null(Get(site, "FingerPrintService", "GetFingerPrintProcess", id));
            }
        }

        [Fact]
        public void AToolsExtractorConfigsAreListedAndShown()
        {
            using (Site site = new Site().SignIn())
            {
                // The configs are listed for the discovery tool key, and exactly one config is
                // expected.
                JArray configs = JArray.Parse(Call(site, "NormalizeService", "GetTaskExtractorConfigList", "discoveryToolName", "IT Discovery Tool,30"));
                Assert.Equal("otherdb.extractor.config", (string)configs.Single()["FILE_NAME"]);
                Assert.Equal("MsSqlServer", (string)configs.Single()["DATABASE_TYPE"]);
                // The viewer page shows the config's own text, including its query.
                Assert.Contains("select * from Computers", Site.Text(site.Get("Process/ViewConfig.aspx?filename=otherdb.extractor.config")));
            }
        }
    }
}

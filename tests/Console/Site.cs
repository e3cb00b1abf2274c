/*
 * Wraps one HttpClient whose cookie container carries the authentication cookie from request to
 * request, so a test's Get and Post calls share a session. SignIn posts the credentials and
 * follows the first redirect by hand; tests call it before pages that need a signed-in user. Every
 * call blocks on Result instead of awaiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;

namespace SOLDERA.Tests.Console
{
    /// <summary>
    /// A browser session against the site that test.sh started (SOLDERA_URL), redirects not followed.
    /// </summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Falls back to a local port when SOLDERA_URL is unset; relative paths resolve against it,
        /// so it ends in a slash.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("SOLDERA_URL") ?? "http://127.0.0.1:18080/";
        /// <summary>
        /// With an empty value, ServiceFile looks relative to the current directory.
        /// </summary>
        public static readonly string ServiceData = Environment.GetEnvironmentVariable("SOLDERA_SERVICE_DATA") ?? "";

        public readonly CookieContainer Cookies = new CookieContainer();
        private readonly HttpClient _client;

        public Site()
        {
            _client = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Url) };
        }

        public HttpResponseMessage Get(string path)
        {
            return _client.GetAsync(path).Result;
        }

        public HttpResponseMessage Post(string path, params string[] nameValues)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Arguments come as name, value pairs; an odd count throws IndexOutOfRangeException on
            // the last name.
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                form.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            }
            return _client.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        }

        public static string Text(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Signs in through Login.aspx and opens the page it sends to, which starts the user's session.
        /// </summary>
        public Site SignIn(string user = "alice", string password = "alice123")
        {
            HttpResponseMessage response = Post("Login.aspx", "username", user, "password", password);
            if (response.StatusCode != HttpStatusCode.Found)
            {
                throw new InvalidOperationException("sign-in refused: " + Text(response));
            }
            // The leading slash is trimmed so the path resolves relative to BaseAddress, keeping
            // any directory part of Url.
            Get(response.Headers.Location.ToString().TrimStart('/'));
            return this;
        }

        public static string ServiceFile(string name)
        {
            string path = Path.Combine(ServiceData, name);
            // A missing file reads as empty, so assertions fail on content instead of throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}

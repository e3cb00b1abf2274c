using System.IO;
using System.Net;
using System.Text;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Plain HTTP calls with UTF-8 text bodies; a non-success status throws WebException.
    /// </summary>
    public static class HttpUtil
    {
        /// <summary>
        /// The body is read as UTF-8 whatever charset the response declares, so a server sending
        /// another encoding gives garbled text rather than an error.
        /// </summary>
        public static string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            return ReadResponse(request);
        }

        /// <summary>
        /// Posts the body as JSON; returns the response text.
        /// </summary>
        public static string Post(string url, string body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            // A null body is sent as an empty one with ContentLength 0, because GetBytes would
            // throw on null.
            byte[] data = Encoding.UTF8.GetBytes(body ?? "");
            // ContentLength must be set before GetRequestStream and must equal the number of bytes
            // written, or the request fails.
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return ReadResponse(request);
        }

        public static string UrlEncode(string text)
        {
            return WebUtility.UrlEncode(text);
        }

        private static string ReadResponse(HttpWebRequest request)
        {
            // The response and the reader are both disposed, which releases the connection even
            // when reading throws.
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

/*
 * Checks console pages after signing in through Site: Default.aspx redirects to Admin.aspx with
 * the banner off, a request for a page that does not exist leaves its message for error.aspx to
 * show, and About.aspx lists the versions.
 */
using System.Net;
using Xunit;

namespace SOLDERA.Tests.Console
{
    public class PagesTests
    {
        [Fact]
        public void DefaultWithTheBannerOffGoesToTheConsoleHome()
        {
            using (Site site = new Site().SignIn())
            {
                var response = site.Get("Default.aspx");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.EndsWith("Admin.aspx", response.Headers.Location.ToString());
            }
        }

        [Fact]
        public void ErrorPageShowsTheApplicationsErrorMessage()
        {
            using (Site site = new Site().SignIn())
            {
                // The failing request has to come first on the same client, because error.aspx
                // shows the message it left.
                site.Get("NoSuchPage.aspx");
                string html = Site.Text(site.Get("error.aspx"));
                Assert.Contains("Normalize System Error.", html);
                Assert.Contains("NoSuchPage.aspx", html);
            }
        }

        [Fact]
        public void AboutShowsTheVersions()
        {
            using (Site site = new Site().SignIn())
            {
                string html = Site.Text(site.Get("About.aspx"));
                Assert.Contains("SOLDERA Data Platform Version: 1.", html);
                Assert.Contains("Technopedia Version:", html);
            }
        }
    }
}

/*
 * Checks the console's Login.aspx: the form's fields, a directory sign-in that sets the
 * .SOLDERAAUTH cookie and is recorded in UserTrack.json, refused credentials that set no cookie,
 * and Logout.aspx, after which pages redirect back to the login page.
 */
using System.Net;
using Xunit;

namespace SOLDERA.Tests.Console
{
    public class SignInTests
    {
        [Fact]
        public void LoginPageShowsTheForm()
        {
            using (Site site = new Site())
            {
                var response = site.Get("Login.aspx");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                string html = Site.Text(response);
                Assert.Contains("name=\"username\"", html);
                Assert.Contains("name=\"password\"", html);
            }
        }

        [Fact]
        public void DirectoryUserSignsInAndTheLoginIsTracked()
        {
            using (Site site = new Site())
            {
                var response = site.Post("Login.aspx", "username", "bob", "password", "bob123");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Contains("Default.aspx", response.Headers.Location.ToString());
                Assert.NotNull(site.Cookies.GetCookies(new System.Uri(Site.Url))[".SOLDERAAUTH"]);

                // Following the redirect is what starts the session, so the tracking entry is
                // looked for only after it.
                site.Get(response.Headers.Location.ToString().TrimStart('/'));
                // Spaces and line breaks are stripped so the match does not depend on how the JSON
                // file is indented.
                Assert.Contains("\"LOGIN_NAME\":\"bob\",\"OPR_TYPE\":\"LOGIN\"", Site.ServiceFile("UserTrack.json").Replace(" ", "").Replace("\r", "").Replace("\n", ""));
            }
        }

        /// <summary>
        /// A wrong password, an empty password and an empty user all give the same message on a 200
        /// page, not a redirect.
        /// </summary>
        [Theory]
        [InlineData("alice", "wrong")]
        [InlineData("alice", "")]
        [InlineData("", "alice123")]
        public void WrongPasswordOrEmptyFieldShowsTheLoginError(string user, string password)
        {
            using (Site site = new Site())
            {
                var response = site.Post("Login.aspx", "username", user, "password", password);
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains("Invalid user name or password.", Site.Text(response));
                Assert.Null(site.Cookies.GetCookies(new System.Uri(Site.Url))[".SOLDERAAUTH"]);
            }
        }

        [Fact]
        public void LogoutSignsOut()
        {
            using (Site site = new Site().SignIn())
            {
                Assert.Equal(HttpStatusCode.OK, site.Get("About.aspx").StatusCode);
                var response = site.Get("Logout.aspx");
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Contains("Login.aspx", response.Headers.Location.ToString());
                // After logout the page that was allowed before redirects to the login page, so
                // the cookie no longer signs the user in.
                var after = site.Get("About.aspx");
                Assert.Equal(HttpStatusCode.Found, after.StatusCode);
                Assert.Contains("Login.aspx", after.Headers.Location.ToString());
            }
        }
    }
}

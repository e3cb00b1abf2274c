using System.Web;

namespace SOLDERA.Web.Tool
{
    /// <summary>
    /// The site's addresses, for templates. Every address is a path from the site's root, so it
    /// works from pages in any folder.
    /// </summary>
    public sealed class WebAddress
    {
        private static readonly WebAddress _instance = new WebAddress();

        private WebAddress()
        {
        }

        /// <summary>
        /// The single instance.
        /// </summary>
        public static WebAddress Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The application's virtual root, ending with "/" (for example "/" or "/NormalizeConsole/").
        /// </summary>
        public string Root
        {
            get
            {
                string root = HttpRuntime.AppDomainAppVirtualPath;
                if (string.IsNullOrEmpty(root))
                {
                    return "/";
                }
                return root.EndsWith("/") ? root : root + "/";
            }
        }

        /// <summary>
        /// The login page.
        /// </summary>
        public string Login
        {
            get { return Root + "Login.aspx"; }
        }

        /// <summary>
        /// The logout page.
        /// </summary>
        public string Logout
        {
            get { return Root + "Logout.aspx"; }
        }

        /// <summary>
        /// The console's home page.
        /// </summary>
        public string Admin
        {
            get { return Root + "Admin.aspx"; }
        }

        /// <summary>
        /// The user rights page.
        /// </summary>
        public string Security
        {
            get { return Root + "Security/Security.aspx"; }
        }

        /// <summary>
        /// The preferences page.
        /// </summary>
        public string Preferences
        {
            get { return Root + "Settings/Preferences.aspx"; }
        }

        /// <summary>
        /// The about page.
        /// </summary>
        public string About
        {
            get { return Root + "About.aspx"; }
        }

        /// <summary>
        /// The contact page.
        /// </summary>
        public string Contact
        {
            get { return Root + "Contact.aspx"; }
        }

        /// <summary>
        /// The folder of the ASMX services, ending with "/" (for example "/Services/").
        /// </summary>
        public string Services
        {
            get { return Root + "Services/"; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using torsatra.Common.Configuration;
using torsatra.Common.Model;
using torsatra.Common.Util;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// Users, groups and rights: the directory through LDAPUtil (LDAPADUtil for Active Directory)
    /// with the LDAP settings of the norm configuration, the rights through UserRightMgr.
    /// </summary>
    public static partial class UserRightBLL
    {
        private static LDAPConfig GetLDAPConfig()
        {
            return ServiceLocator.Instance.ConfigurationService.GetNormConfig().Instance.LDAP;
        }

        /// <summary>
        /// Puts the directory's certificate, when the LDAP settings use SSL and hold one, into the
        /// trusted root store of the current user.
        /// </summary>
        public static void ImportCertificate()
        {
            LDAPConfig config = GetLDAPConfig();
            string content = config.CertificateContentEncrypted;
            if (!config.IsSSL || string.IsNullOrWhiteSpace(content))
            {
                return;
            }
            X509Certificate2 certificate = new X509Certificate2(Convert.FromBase64String(content));
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            try
            {
                store.Add(certificate);
            }
            finally
            {
                store.Close();
            }
        }

        /// <summary>
        /// Loads the rights from the API on the host of the console's first request.
        /// </summary>
        public static void InitUserRights(string firstRequestUrl)
        {
            Uri uri = new Uri(firstRequestUrl);
            UserRightMgr.InitTnstance(uri.Host, uri.Port, uri.Scheme);
        }

        public static bool IsWindowsAuth()
        {
            return GetLDAPConfig().IsIWA;
        }

        /// <summary>
        /// 0 when the directory accepts the user's password, 1 when it refuses it.
        /// </summary>
        public static int IsExistLDAPUser(string userName, string password)
        {
            LDAPConfig config = GetLDAPConfig();
            return config.Type == LDAPType.ActiveDirectory
                ? LDAPADUtil.IsExistLDAPUser(userName, password, config)
                : LDAPUtil.IsExistLDAPUser(userName, password, config);
        }

        public static List<string> GetLDAPGroupForUser(string userName)
        {
            LDAPConfig config = GetLDAPConfig();
            return config.Type == LDAPType.ActiveDirectory
                ? LDAPADUtil.GetLDAPGroupForUser(config, userName)
                : LDAPUtil.GetLDAPGroupForUser(config, userName);
        }
    }
}

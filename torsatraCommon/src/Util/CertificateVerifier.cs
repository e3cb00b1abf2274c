/*
 * Loads a certificate from LDAP configuration and checks certificates presented by an LDAP/AD
 * server against it. The constructor parses the configured content and keeps its thumbprint, the
 * only state that TestServerCertificate reads, so construction must succeed before any check.
 * TestServerCertificate logs the presented certificate and accepts a self-signed one early if it
 * verifies and its thumbprint matches. Otherwise it builds a chain without revocation checks,
 * looks for the imported thumbprint in the chain and checks the host name. It throws with a reason
 * on any failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.DirectoryServices.Protocols;
using SOLDERALog;
using torsatra.Common.Model;

namespace torsatra.Common.Util
{
    public class CertificateVerifier
    {
        /// <summary>
        /// Set from the imported certificate in the constructor and compared case-insensitively
        /// with every server and chain thumbprint.
        /// </summary>
        public string thumbprint = string.Empty;
        /// <summary>
        /// The empty instance is replaced by the parsed certificate in the constructor.
        /// </summary>
        X509Certificate2 certificate2 = new X509Certificate2();

        /// <summary>
        /// A null or empty content string fails with a plain Exception. Otherwise its UTF-8 bytes
        /// go straight to the X509Certificate2 byte constructor, so the text must be a form that
        /// constructor parses, such as Base64 PEM; otherwise a CryptographicException leaves the
        /// constructor.
        /// </summary>
        public CertificateVerifier(LDAPConfig ldapConfig)
        {
            if (string.IsNullOrEmpty(ldapConfig.CertificateContentEncrypted))
            {
                throw new Exception("Certificate not imported or certificate content is empty in configuration file");
            }

            byte[] certContent = Encoding.UTF8.GetBytes(ldapConfig.CertificateContentEncrypted);

            SOLDERALogger.SETUP.DebugFormat("Certificate bytes length: [{0}]", certContent.Length);

            // https://msdn.microsoft.com/en-us/library/z4y052b4(v=vs.110).aspx
            certificate2 = new X509Certificate2(certContent);
            thumbprint = certificate2.Thumbprint;

            SOLDERALogger.SETUP.InfoFormat("Imported certificate thumbprint: [{0}]", thumbprint);
        }

        /// <summary>
        /// Never returns false: each path either returns true or throws, so callers must catch the
        /// Exception to treat a certificate as rejected.
        /// </summary>
        public bool TestServerCertificate(LdapConnection ldapConnection, X509Certificate certificate)
        {
            SOLDERALogger.SETUP.InfoFormat("Validate LDAP/AD server certificate: [{0}]", ldapConnection.SessionOptions.HostName);

            X509Certificate2 rootCert = new X509Certificate2(certificate);
            SOLDERALogger.SETUP.InfoFormat("Subject: [{0}]", rootCert.Subject);
            SOLDERALogger.SETUP.InfoFormat("Issuer: [{0}]", rootCert.Issuer);
            SOLDERALogger.SETUP.InfoFormat("Thumbprint: [{0}]", rootCert.Thumbprint);
            SOLDERALogger.SETUP.InfoFormat("Expiry Date: [{0}]", rootCert.NotAfter);
            SOLDERALogger.SETUP.InfoFormat("Signature Algorithm: [{0}]", rootCert.SignatureAlgorithm.FriendlyName);

            SOLDERALogger.SETUP.DebugFormat("Certificate content: \n{0}", LDAPADUtil.ExportToPEM(rootCert));

            // This Verify result only drives the self-signed shortcut and a log line. It is
            // replaced by chain.Build below unless an exception is thrown before that call.
            bool isCertificateValid = rootCert.Verify();
            bool isImportCertMatch = false;
            // Issuer equal to Subject is taken as self-signed; a self-signed server certificate
            // that passes Verify and matches the imported thumbprint returns true here.
            bool isSelfSigned = (rootCert.Issuer == rootCert.Subject);

            SOLDERALogger.SETUP.InfoFormat("Initial certificate validation passed? [{0}]", isCertificateValid);

            // A self-signed certificate that fails the shortcut is not rejected yet and goes on to
            // the chain checks.
            if (isSelfSigned)
            {
                SOLDERALogger.SETUP.InfoFormat("Self-signed certificate detected.");
                if (isCertificateValid && string.Equals(rootCert.Thumbprint, thumbprint, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            try
            {
                // https://msdn.microsoft.com/en-us/library/system.security.cryptography.x509certificates.x509chain(v=vs.110).aspx
                X509Chain chain = new X509Chain();
                // NoFlag ignores no chain errors and NoCheck skips revocation lookups, so Build
                // fails on any trust problem other than revocation.
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;

                isCertificateValid = chain.Build(rootCert);

                SOLDERALogger.SETUP.InfoFormat("Certificate validation passed with no flags? [{0}]", isCertificateValid);

                int rootCertIndex = chain.ChainElements.Count - 1;
                // One element means the chain holds only the presented certificate, so it is
                // rejected here even if Build succeeded.
                if (rootCertIndex == 0) //no more chains
                {
                    SOLDERALogger.SETUP.InfoFormat("Chain certificate not found.");
                    SOLDERALogger.SETUP.DebugFormat("Retrieving certificate.");
                    SOLDERALogger.SETUP.DebugFormat(LDAPADUtil.ExportToPEM(chain.ChainElements[0].Certificate));

                    isCertificateValid = false;
                }
                else
                {
                    // Every element is compared, the leaf and root included, so the imported
                    // certificate may be the server's own, an intermediate or the root. For
                    // example, a three-element chain is checked at positions 1/3, 2/3 and 3/3.
                    for (int i = 0; i < chain.ChainElements.Count; i++)
                    {
                        X509Certificate2 cert = chain.ChainElements[i].Certificate;

                        SOLDERALogger.SETUP.InfoFormat("Certificate ID in chain: [{0}/{1}]", i + 1, chain.ChainElements.Count);
                        SOLDERALogger.SETUP.InfoFormat("Subject: [{0}]", cert.Subject);
                        SOLDERALogger.SETUP.InfoFormat("Issuer: [{0}]", cert.Issuer);
                        SOLDERALogger.SETUP.InfoFormat("Thumbprint: [{0}]", cert.Thumbprint);
                        SOLDERALogger.SETUP.InfoFormat("Expiry Date: [{0}]", cert.NotAfter);
                        SOLDERALogger.SETUP.InfoFormat("Signature Algorithm: [{0}]", cert.SignatureAlgorithm.FriendlyName);

                        bool isMatch = string.Equals(cert.Thumbprint, thumbprint, StringComparison.InvariantCultureIgnoreCase);
                        SOLDERALogger.SETUP.InfoFormat("Matched to imported certificate? [{0}]", isMatch);
                        if (isMatch)
                        {
                            isImportCertMatch = true;
                        }
                    }
                }

                //result of the chain building process.
                for (int result = 0; result < chain.ChainStatus.Length; result++)
                {
                    SOLDERALogger.SETUP.InfoFormat("Chain status [{0}/{1}]: [{2}]", result + 1, chain.ChainStatus.Length, chain.ChainStatus[result].StatusInformation);
                }
            }
            catch (System.Security.Cryptography.CryptographicException ex)
            {
                SOLDERALogger.SETUP.ErrorFormat("Cannot load certificate");
                SOLDERALogger.SETUP.Error(ex);
            }
            catch (Exception ex)
            {
                SOLDERALogger.SETUP.Error("Error found in validating certificate.", ex);
            }

            string message = string.Empty;
            // The certificate must also be issued for the server connected to.
            bool isHostMatch = LDAPADUtil.IsCertificateForHost(rootCert, ldapConnection.SessionOptions.HostName);
            if (!isHostMatch)
            {
                message = string.Format("LDAP/AD server certificate is not issued for [{0}]", ldapConnection.SessionOptions.HostName);
            }
            // The messages overwrite each other, so only the last failing check's text is kept.
            if (!isImportCertMatch)
            {
                message = "Import certificate not matched to LDAP/AD server certificate chain";
            }
            if (!isCertificateValid)
            {
                message = "LDAP/AD root certificate is not trusted";
            }
            // Overall result is true only when chain building succeeded, the imported thumbprint
            // appeared in the chain and the certificate names the server; when several fail, the
            // trust message wins because it is assigned last.
            isCertificateValid = (!isCertificateValid) ? false : isImportCertMatch && isHostMatch;

            SOLDERALogger.SETUP.InfoFormat("Certificate validation passed? [{0}]", isCertificateValid);
            if (!isCertificateValid)
            {
                // A plain Exception carries the chosen reason to the caller.
                throw new Exception(message);
            }
            return isCertificateValid;
        }
    }
}

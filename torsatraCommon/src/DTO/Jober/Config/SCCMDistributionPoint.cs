/*
 * Holds a server name, site code and path for one distribution point through plain properties over
 * private fields. It has no JsonProperty attributes, so it serializes under the property names.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config
{
    [Serializable]
    public class SCCMDistributionPoint
    {
        private string pServerName;
        private string pSiteCode;
        private string pNALPath;

        public string ServerName
        {
            get { return pServerName; }
            set { pServerName = value; }
        }

        public string SiteCode
        {
            get { return pSiteCode; }
            set { pSiteCode = value; }
        }
        public string NALPath
        {
            get { return pNALPath; }
            set { pNALPath = value; }
        }

    } //SCCMDistributionPoint
}

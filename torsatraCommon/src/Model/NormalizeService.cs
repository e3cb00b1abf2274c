/*
 * Extends Service with two service-name strings and a flag for full IIS. Scheduler and IISExpress
 * start as empty strings rather than null, and IsNativeIIS defaults to false. All inherited
 * members, including the encoded logon password, serialize alongside these.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.Model
{
    /// <summary>
    /// Normalize service object
    /// </summary>
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class NormalizeService  : torsatra.Common.Model.Service
    {
        private string m_Scheduler = "";
        /// <summary>
        /// Scheduler service name
        /// </summary>
        public string Scheduler
        {
            get
            {
                return this.m_Scheduler;
            }
            set
            {
                this.m_Scheduler = value;
            }
        }

        /// <summary>
        /// Starts empty, so reading it never yields null unless null is assigned.
        /// </summary>
        private string m_IISExpress = "";
        /// <summary>
        /// IIS Express service name
        /// </summary>
        public string IISExpress
        {
            get
            {
                return this.m_IISExpress;
            }
            set
            {
                this.m_IISExpress = value;
            }
        }

        /// <summary>
        /// Full IIS
        /// </summary>
        public bool IsNativeIIS
        {
            get;
            set;
        }
    }
}

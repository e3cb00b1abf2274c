/*
 * Carries license details in plain properties with no JSON attributes, so a serializer uses the
 * property names as they stand.
 */
using System;
using System.Collections.Generic;

namespace torsatra.Common.DTO.Jober.UI
{
    [Serializable]
    public class LicenseInfo
    {
        public string CompanyName { get; set; }
        public string ActivationKey { get; set; }
        public int Type { get; set; }
        public string ProductName { get; set; }
        public string Reporting { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
        /// <summary>
        /// Read-only and recomputed on each read from the local clock, with unpadded month and day
        /// and 24-hour time.
        /// </summary>
        public string CurDate { get { return DateTime.Now.ToString("yyyy/M/d HH:mm:ss"); } }
        public string LicenseCheckMsg { get; set; }
        public List<Features> FeatureList { get; set; }

        /// <summary>
        /// Uses public fields rather than properties, and all four are strings, including
        /// UnitCount.
        /// </summary>
        public class Features
        {
            public string Name;
            public string Components;
            public string UnitType;
            public string UnitCount;
        }

    }
}

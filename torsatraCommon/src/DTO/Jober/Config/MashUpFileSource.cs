/*
 * Holds paths for a file data source and is marked Obsolete, so code that uses it gets a build
 * warning.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO.Jober.Config{
    [Serializable]
    [Obsolete("This class should be removed.")]
    public class MashUpFileSource
    {
        public short UseOneTime { get; set; }

        public string DataFilePath { get; set; }

        public string NetworkPath { get; set; }

        /// <summary>
        /// An Empty Configuration Value
        /// </summary>
        /// <returns></returns>
        public static MashUpFileSource CreateEmpty()
        {
            // Unlike the zero defaults of the other configs, UseOneTime starts at 1 here.
            return new MashUpFileSource { UseOneTime = 1, DataFilePath = "", NetworkPath = "" };
        }
    }
}

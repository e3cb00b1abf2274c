/*
 * Describes node-and-line graphs that summarize normalization runs (NormProcess) and extraction
 * runs (Extraction), serialized through Newtonsoft under the keys shown on each property. Both
 * containers pair a list of Node with a list of Line under the same keys, SourceNodes and Lines,
 * next to their own counters. Node and Line each offer a static factory that fills every property
 * from its arguments.
 */
using torsatra.Common.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace torsatra.Common.DTO.Jober.Process
{
    [Serializable]
    public class NormProcess
    {
        [JsonProperty(PropertyName = "NormalizationTime")]
        public int NormalizationTime { get; set; }
        [JsonProperty(PropertyName = "InputData")]
        public long InputData { get; set; }
        [JsonProperty(PropertyName = "OutputData")]
        public long OutputData { get; set; }
        /// <summary>
        /// Serialized as SourceNodes, not Nodes, which is the same key that Extraction uses for its
        /// node list.
        /// </summary>
        [JsonProperty(PropertyName = "SourceNodes")]
        public List<Node> Nodes { get; set; }
        [JsonProperty(PropertyName = "Lines")]
        public List<Line> Lines { get; set; }
    }

    [Serializable]
    public class Node
    {
        /// <summary>
        /// Excluded from JSON, so it exists only in memory, while serialized lines carry bare
        /// integers in source and target.
        /// </summary>
        [JsonIgnore]
        public int Id { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "color")]
        public string BgColor { get; set; }
        [JsonProperty(PropertyName = "textcolor")]
        public string TextColor { get; set; }
        /// <summary>
        /// Written under the key device even though the property is named Data.
        /// </summary>
        [JsonProperty(PropertyName = "device")]
        public long Data { get; set; }

        public static Node CreateNode(int id, string name, string bgColor, string textColor,long data)
        {
            return new Node()
            {
                Id = id,
                Name = name,
                BgColor = bgColor,
                TextColor = textColor,
                Data = data,
            };
        }
    }

    [Serializable]
    public class Line
    {
        [JsonProperty(PropertyName = "source")]
        public int SourceId { get; set; }
        [JsonProperty(PropertyName = "target")]
        public int TargetId { get; set; }
        /// <summary>
        /// The property name is lower-case, so in CreateLine the initializer's left side binds to
        /// this property and the right side binds to the parameter of the same name.
        /// </summary>
        [JsonProperty(PropertyName = "value")]
        public long value { get; set; }
        [JsonProperty(PropertyName = "stroke")]
        public string BgColor { get; set; }

        public static Line CreateLine(int sourceId,int targetId,long value,string bgColor)
        {
            return new Line()
            {
                SourceId = sourceId,
                TargetId = targetId,
                value=value,
                BgColor=bgColor,
            };
        }
    }


    [Serializable]
    public class Extraction
    {
        [JsonProperty(PropertyName = "ExtractTime")]
        public int ExtractTime { get; set; }
        [JsonProperty(PropertyName = "SourceNumber")]
        public int SourceNumber { get; set; }
        [JsonProperty(PropertyName = "SourceList")]
        public string SourceStr { get; set; }
        /// <summary>
        /// Uses the same SourceNodes and Lines keys as NormProcess, so both serialize their graphs
        /// in one shape.
        /// </summary>
        [JsonProperty(PropertyName = "SourceNodes")]
        public List<Node> Nodes { get; set; }
        [JsonProperty(PropertyName = "Lines")]
        public List<Line> Lines { get; set; }
    }

}

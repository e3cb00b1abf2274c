/*
 * Pairs a company name with a patch file name for XmlSerializer, which may write a null instance
 * as a nil root element.
 */
using System;
using System.Xml.Serialization;

namespace torsatra.Common.DTO
{
    /// <summary>
    /// Removal的Patch檔
    /// </summary>
    [Serializable]
    [XmlRoot(IsNullable = true)]
    public class SpecialPatch
    {
        public string CompanyName { get; set; }
        public string FileName { get; set; }
    }
}

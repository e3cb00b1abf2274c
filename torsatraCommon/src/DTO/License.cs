/*
 * Holds a company license (name, host count, validity period and per-service values with end
 * dates) and converts it to and from XML. ToXml writes a License root with plain child elements
 * and a Service element whose children carry a Value attribute and, for four of them, an EndDate
 * attribute. FromXml loads such text and reads it back through the GetInnerText and
 * GetAttributeValue helpers. The single-argument helpers query the shared m_root, so Init or
 * FromXml must run first; the overloads that take an element work on any tree. Dates go through
 * the current culture on both sides.
 */
using System;
using System.Text;
using System.Xml;


namespace torsatra.Common.DTO
{
    [Serializable]
    public class License
    {
        /// <summary>
        /// Loaded document; Init keeps it, and FromXml clears it once parsing ends.
        /// </summary>
        private XmlDocument m_doc;
        /// <summary>
        /// Root element that the one- and two-argument helpers query; Init and FromXml set it, and
        /// it stays valid after FromXml clears m_doc.
        /// </summary>
        private XmlElement m_root;
        /// <summary>
        /// Backing fields for the public properties: DateTime fields start at DateTime.MinValue and
        /// strings at null until they are set.
        /// </summary>
        private string _abbrevation;
        private string _companyName;
        private int _hostNum;
        private DateTime _dtStartDate;
        private DateTime _dtEndDate;
        private string _dataType;
        private DateTime _dtDatatypeEndDate;
        private string _source;
        private string _dataReceiving;
        private string _dataSending;
        private string _dataProtocol;
        private string _dataProtocolURL;
        private string _dataProtocolUser;
        private string _dataProtocolPassword;
        private string _CompanyPublish;
        private DateTime _dtCompanyPublishEndDate;
        private string _AddRemove;
        private DateTime _dtAddRemoveEndDate;
        private string _Executable;
        private DateTime _dtExecutableEndDate;
        //"公司簡稱"
        public string Abbrevation
        {
            get { return _abbrevation; }
            set { _abbrevation = value; }
        }

        //"公司名稱"
        public string CompanyName
        {
            get { return _companyName; }
            set { _companyName = value; }
        }

        //"執行主機進程數"
        public int HostNum
        {
            get { return _hostNum; }
            set { _hostNum = value; }
        }

        //"使用期限(起)"
        public DateTime StartDate
        {
            get { return _dtStartDate; }
            set { _dtStartDate = value; }
        }

        //"使用期限(迄)"
        public DateTime EndDate
        {
            get { return _dtEndDate; }
            set { _dtEndDate = value; }
        }

        //"服務類型"
        public string DataType
        {
            get { return _dataType; }
            set { _dataType = value; }
        }

        //"服務類型使用期限(迄)"
        public DateTime DataTypeEndDate
        {
            get { return _dtDatatypeEndDate; }
            set { _dtDatatypeEndDate = value; }
        }

        // SOURCE
        public string Source
        {
            get { return _source; }
            set { _source = value; }
        }

        // DataReceiving
        public string DataReceiving
        {
            get { return _dataReceiving; }
            set { _dataReceiving = value; }
        }

        //DataSending
        public string DataSending
        {
            get { return _dataSending; }
            set { _dataSending = value; }
        }

        //DataProtocol
        public string DataProtocol
        {
            get { return _dataProtocol; }
            set { _dataProtocol = value; }
        }

        //DataProtocolURL
        public string DataProtocolURL
        {
            get { return _dataProtocolURL; }
            set { _dataProtocolURL = value; }
        }

        //DataProtocolUser
        public string DataProtocolUser
        {
            get { return _dataProtocolUser; }
            set { _dataProtocolUser = value; }
        }

        //DataProtocolPassword
        public string DataProtocolPassword
        {
            get { return _dataProtocolPassword; }
            set { _dataProtocolPassword = value; }
        }

        //CompanyPublish
        public string CompanyPublish
        {
            get { return _CompanyPublish; }
            set { _CompanyPublish = value; }
        }

        //"CompanyPublish使用期限(迄)"
        public DateTime CompanyPublishEndDate
        {
            get { return _dtCompanyPublishEndDate; }
            set { _dtCompanyPublishEndDate = value; }
        }
        

        /// <summary>      
        /// "Executable服務啟用否?"
        /// </summary>     
        public string Executable
        {
            get { return _Executable; }
            set { _Executable = value; }
        }

        /// <summary>      
        /// "Executable使用期限(迄)"
        /// </summary>     
        public DateTime ExecutableEndDate
        {
            get { return _dtExecutableEndDate; }
            set { _dtExecutableEndDate = value; }
        }

        /// <summary>      
        /// "是否啟用逐步加值服務"
        /// </summary>     
        public string AddRemove
        {
            get { return _AddRemove; }
            set { _AddRemove = value; }
        }
        /// <summary>      
        /// 逐步加値服務 - 授權截止日
        /// </summary>     
        public DateTime AddRemoveEndDate
        {
            get { return _dtAddRemoveEndDate; }
            set { _dtAddRemoveEndDate = value; }
        }

        /// <summary>
        /// Leaves every field at its default; fill the properties or call FromXml afterwards.
        /// </summary>
        public License()
        {
           
        }

        /// <summary>
        /// Serializes the properties as an indented fragment without an XML declaration. StartDate
        /// and EndDate keep both date and time through ToString. The four service end dates are
        /// written with ToLongDateString and so lose the time of day: an ExecutableEndDate at 15:30
        /// reads back through FromXml as 00:00 of the same day.
        /// </summary>
        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                // Root element, closed by the second of the two WriteEndElement calls at the end.
                writer.WriteStartElement("License");
                //簡稱
                writer.WriteStartElement("Abbrevation");
                writer.WriteValue(this.Abbrevation);
                writer.WriteEndElement();
                //公司名稱
                writer.WriteStartElement("CompanyName");
                writer.WriteValue(this.CompanyName);
                writer.WriteEndElement();
                //執行主機進程數
                writer.WriteStartElement("HostNum");
                // WriteValue with an int writes the plain invariant number, which FromXml reads
                // back with Convert.ToInt32.
                writer.WriteValue(this.HostNum);
                writer.WriteEndElement();
                //開始日
                writer.WriteStartElement("StartDate");
                // ToString uses the current culture's general date and time pattern, so FromXml's
                // DateTime.Parse must run under a culture that reads it.
                writer.WriteValue(this.StartDate.ToString());
                writer.WriteEndElement();
                //結束日
                writer.WriteStartElement("EndDate");
                writer.WriteValue(this.EndDate.ToString());
                writer.WriteEndElement();

                //服務type
                writer.WriteStartElement("Service");
                //服務)類型
                writer.WriteStartElement("DataType");
                // EndDate is written before Value, but FromXml reads attributes by name, so their
                // order does not matter.
                writer.WriteAttributeString("EndDate", DataTypeEndDate.ToLongDateString());
                writer.WriteAttributeString("Value", DataType);
                writer.WriteEndElement();
                //SOURCE
                writer.WriteStartElement("Source");
                writer.WriteAttributeString("Value", Source);
                writer.WriteEndElement();
                //DataReceiving 
                writer.WriteStartElement("DataReceiving");
                writer.WriteAttributeString("Value", DataReceiving);
                writer.WriteEndElement();
                //DataSending 
                writer.WriteStartElement("DataSending");
                writer.WriteAttributeString("Value", DataSending);
                writer.WriteEndElement();
                //DataProtocol
                writer.WriteStartElement("DataProtocol");
                writer.WriteAttributeString("Value", DataProtocol);
                writer.WriteEndElement();
                //DataProtocolURL
                writer.WriteStartElement("DataProtocolURL");
                writer.WriteAttributeString("Value", DataProtocolURL);
                writer.WriteEndElement();
                //DataProtocolUser
                writer.WriteStartElement("DataProtocolUser");
                writer.WriteAttributeString("Value", DataProtocolUser);
                writer.WriteEndElement();
                //DataProtocolPassword
                writer.WriteStartElement("DataProtocolPassword");
                writer.WriteAttributeString("Value", DataProtocolPassword);
                writer.WriteEndElement();
                //CompanyPublish 
                writer.WriteStartElement("CompanyPublish");
                writer.WriteAttributeString("EndDate", CompanyPublishEndDate.ToLongDateString());
                writer.WriteAttributeString("Value", CompanyPublish);
                writer.WriteEndElement();
                //AddRemove 
                writer.WriteStartElement("AddRemove");
                writer.WriteAttributeString("EndDate", AddRemoveEndDate.ToLongDateString());
                writer.WriteAttributeString("Value", AddRemove);
                writer.WriteEndElement();
                //Executable
                writer.WriteStartElement("Executable");
                writer.WriteAttributeString("EndDate", ExecutableEndDate.ToLongDateString());
                writer.WriteAttributeString("Value", Executable);
                writer.WriteEndElement();

                // Closes Service; the next call closes License, so every service element sits
                // inside Service, which is where GetAttributeValue looks for it.
                writer.WriteEndElement();
                writer.WriteEndElement();

                // Pushes buffered output into sb before the using block disposes the writer.
                writer.Flush();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses text in the ToXml layout into this instance and overwrites each property it
        /// reads. A missing HostNum or date element, or a missing EndDate attribute, throws
        /// FormatException: CheckNull turns null into "", and neither Convert.ToInt32 nor
        /// DateTime.Parse accepts an empty string. Missing string values become null when the
        /// element is absent and "" when only the attribute is absent.
        /// </summary>
        public void FromXml(string xml)
        {
            // Null or empty input returns at once and leaves every property and m_root as they
            // were.
            if (string.IsNullOrEmpty(xml))
            {
                return;
            }

            m_doc = new XmlDocument();
            // A null resolver stops LoadXml from fetching external DTDs or entities.
            m_doc.XmlResolver = null;
            // Malformed text throws XmlException here, before any property changes.
            m_doc.LoadXml(xml);
            // Sets the shared root that GetInnerText and GetAttributeValue read in the steps
            // below.
            m_root = m_doc.DocumentElement;

            this.Abbrevation = this.GetInnerText("Abbrevation ");
            this.CompanyName = this.GetInnerText("CompanyName");
            // HostNum's text must be a whole number; empty or non-numeric text throws.
            this.HostNum = Convert.ToInt32(CheckNull(this.GetInnerText("HostNum")));
            this.StartDate = DateTime.Parse(CheckNull(this.GetInnerText("StartDate")));
            this.EndDate = DateTime.Parse(CheckNull(this.GetInnerText("EndDate")));
            // Service values are found by element name under Service, so their order in the XML
            // does not matter.
            this.Source = this.GetAttributeValue("Source", "Value");
            this.DataReceiving = this.GetAttributeValue("DataReceiving", "Value");
            this.DataSending = this.GetAttributeValue("DataSending", "Value");
            this.DataProtocol = this.GetAttributeValue("DataProtocol", "Value");
            this.DataProtocolURL = this.GetAttributeValue("DataProtocolURL", "Value");
            this.DataProtocolUser = this.GetAttributeValue("DataProtocolUser", "Value");
            this.DataProtocolPassword = this.GetAttributeValue("DataProtocolPassword", "Value");
            this.DataType = this.GetAttributeValue("DataType", "Value");
            this.DataTypeEndDate = DateTime.Parse(CheckNull(this.GetAttributeValue("DataType", "EndDate")));
            this.CompanyPublish = this.GetAttributeValue("CompanyPublish", "Value");
            this.CompanyPublishEndDate = DateTime.Parse(CheckNull(this.GetAttributeValue("CompanyPublish", "EndDate")));
            this.Executable = this.GetAttributeValue("Executable", "Value");
            this.ExecutableEndDate = DateTime.Parse(CheckNull(this.GetAttributeValue("Executable", "EndDate"))); 
            this.AddRemove = this.GetAttributeValue("AddRemove", "Value");
            this.AddRemoveEndDate = DateTime.Parse(CheckNull(this.GetAttributeValue("AddRemove", "EndDate")));

            // Drops the document reference but keeps m_root, so the single-argument helpers still
            // work on this tree afterwards.
            m_doc = null;
        }
        /// <summary>
        /// Turns null into an empty string and anything else into its ToString text; the parse
        /// calls in FromXml then throw on that empty string instead of getting null.
        /// </summary>
        public string CheckNull(object obj)
        {
            if (obj != null)
            {
                return obj.ToString();
            }
            return "";
        }
        /// <summary>
        /// Loads xml and sets m_doc and m_root without reading any property, so the single-argument
        /// helpers can then be called on arbitrary text. Unlike FromXml it does not check for null
        /// or empty input, so such input fails inside LoadXml.
        /// </summary>
        public void Init(string xml)
        {
            m_doc = new XmlDocument();
            m_doc.XmlResolver = null;
            m_doc.LoadXml(xml);
            m_root = m_doc.DocumentElement;
        }

        /// <summary>
        /// Returns the inner text of the first node that the XPath ElementName selects under
        /// m_root, or null when nothing matches; m_root must already be set by Init or FromXml.
        /// </summary>
        public string GetInnerText(string ElementName)
        {
            string result = null;
            XmlElement ele;
            ele = m_root.SelectSingleNode(ElementName) as XmlElement;

            if (ele != null)
            {
                result = ele.InnerText;
            }
            return result;
        }
        /// <summary>
        /// Looks only under m_root's Service child: GetAttributeValue("Source", "Value") evaluates
        /// Service/Source and returns its Value attribute. It returns null when the element is
        /// absent and "" when the element exists without that attribute.
        /// </summary>
        public string GetAttributeValue(string elementName, string AttributeName)
        {
            string result = null;
            XmlElement column;
            column = m_root.SelectSingleNode("Service/" + elementName) as XmlElement;

            if (column != null)
            {
                result = column.GetAttribute(AttributeName);
            }

            return result;
        }

        /// <summary>
        /// 找指定的 ELEMENT 的 InnerText
        /// </summary>
        /// <param name="root"></param>
        /// <param name="ElementName"></param>
        /// <returns></returns>
        public string GetInnerText(XmlElement root, string ElementName)
        {
            // Does the same lookup as the single-argument overload but against the given element,
            // and a null root yields null instead of throwing.
            string result = null;
            XmlElement ele;
            if (root != null)
            {
                ele = root.SelectSingleNode(ElementName) as XmlElement;
                if (ele != null)
                {
                    result = ele.InnerText;
                }

            }
            return result;

        }


        /// <summary>
        /// 找指定的 element 中的指定的所有 attribute name 與 value 的配對關係
        /// </summary>
        /// <param name="root">單位是 element</param>
        /// <param name="elementName"></param>
        /// <param name="AttributeName"></param>
        /// <returns></returns>
        public string GetAttributeValue(XmlElement root, string elementName, string AttributeName)
        {
            // Adds no Service prefix, so the path is taken relative to root as given. A null root
            // or no match gives null; a matched element without the attribute gives "".
            string result = null;
            XmlElement column;
            if (root != null)
            {
                column = root.SelectSingleNode(elementName) as XmlElement;
                if (column != null)
                {
                    result = column.GetAttribute(AttributeName);
                }

            }

            return result;
        }




    }
}

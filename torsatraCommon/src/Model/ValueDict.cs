/*
 * Keeps string-keyed values and writes them to XML itself as alternating key and value elements,
 * each wrapping a serialized string. WriteXml stores only each value's ToString, so a round trip
 * turns every value into a string; an int 5 comes back as "5". GetDictVal passes the stored object
 * to CommonUtil.GetObjTranNull to get the type asked for.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using torsatra.Common.Util;
using torsatra.Common.Configuration;
using System.Xml.Schema;
namespace torsatra.Common.Model
{
	[Serializable]
	[System.Xml.Serialization.XmlRootAttribute(IsNullable=true)]
	public class ValueDict : IXmlSerializable
	{
		private System.Collections.Generic.IDictionary<string, object> valueDict = new Dictionary<string, object>();
		public XmlSchema GetSchema()
		{
			return null;
		}
		/// <summary>
		/// A missing key passes null to the same conversion, so it gives the same result as a
		/// stored null.
		/// </summary>
		public T GetDictVal<T>(string key)
		{
			if (this.valueDict.ContainsKey(key))
			{
				return CommonUtil.GetObjTranNull<T>(this.valueDict[key]);
			}
			return CommonUtil.GetObjTranNull<T>(null);
		}
		/// <summary>
		/// Overwrites an existing key, whereas Add throws for a duplicate.
		/// </summary>
		public void SetDictVal(string key, object val)
		{
			this.valueDict[key] = val;
		}
		public void WriteXml(XmlWriter write)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(string));
			XmlSerializer xmlSerializer2 = new XmlSerializer(typeof(string));
			foreach (System.Collections.Generic.KeyValuePair<string, object> current in this.valueDict)
			{
				write.WriteStartElement("key");
				xmlSerializer.Serialize(write, current.Key, SerializeHelper.GetNamespaces());
				write.WriteEndElement();
				write.WriteStartElement("value");
				// Each entry is written even when its value is null. Other values are reduced to
				// their ToString text, so their original type is not kept in the XML.
				xmlSerializer2.Serialize(write, (current.Value == null) ? null : current.Value.ToString(), SerializeHelper.GetNamespaces());
				write.WriteEndElement();
			}
		}
		public void ReadXml(XmlReader reader)
		{
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(string));
			XmlSerializer xmlSerializer2 = new XmlSerializer(typeof(string));
			// An empty root element <ValueDict/> has no content or end tag, so it is only
			// stepped over.
			if (reader.IsEmptyElement)
			{
				reader.Read();
			}
			else if (reader.Read())
			{
				// Reads key and value pairs until the root's end tag, and MoveToContent skips
				// whitespace between pairs. Entries go through Add, so a key repeated in the XML,
				// or one already present in this instance, throws.
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					reader.ReadStartElement("key");
					string key = (string)xmlSerializer.Deserialize(reader);
					reader.ReadEndElement();
					reader.ReadStartElement("value");
					string val = (string)xmlSerializer2.Deserialize(reader);
					reader.ReadEndElement();
					this.Add(key, val);
					reader.MoveToContent();
				}
				// Consumes the root end tag, leaving the reader after this element as the calling
				// XmlSerializer expects.
				reader.ReadEndElement();
				this.AddNewNodes();
			}
		}
		private void AddNewNodes()
		{
		}
		public void Add(string key, object val)
		{
			this.valueDict.Add(key, val);
		}
		public int Count
		{
			get
			{
				return this.valueDict.Count;
			}
		}
		public bool Contain(string key)
		{
			return this.valueDict.ContainsKey(key);
		}
	}
}

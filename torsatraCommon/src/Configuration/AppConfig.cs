/*
 * Lets dictionaries be written to and read back from XML by implementing IXmlSerializable, and
 * keeps the constructors used for binary serialization. The generic type writes each pair as a
 * SerializableDictionary element with key and value children, each filled by an XmlSerializer for
 * its type. The string type writes each key as an element name with its value as CDATA. Both
 * readers expect the reader to be on the wrapper element and leave it just past that element's end
 * tag.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml;

namespace torsatra.Common.Configuration {
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable {

        #region Constructors

        public SerializableDictionary()
            : base() {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary) {
        }

        public SerializableDictionary(IEqualityComparer<TKey> comparer)
            : base(comparer) {
        }

        public SerializableDictionary(int capacity)
            : base(capacity) {
        }

        public SerializableDictionary(int capacity, IEqualityComparer<TKey> comparer)
            : base(capacity, comparer) {
        }

        protected SerializableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion Constructors

        #region Implementation of IXmlSerializable
        /// <summary>
        /// No schema is supplied, so the XML shape is defined only by WriteXml and ReadXml.
        /// </summary>
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        public void WriteXml(XmlWriter write) {
            // Both serializers are built once per call and reused for every pair.
            var keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            var valueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue));
            try {
                // An empty dictionary writes nothing inside the wrapper. With TKey int and TValue
                // string, the pair (1, "a") becomes SerializableDictionary > key > int 1 and value
                // > string a, because XmlSerializer names its root after the type.
                foreach (KeyValuePair<TKey, TValue> kvp in this) {
                    write.WriteStartElement("SerializableDictionary");
                    write.WriteStartElement("key");
                    keySerializer.Serialize(write, kvp.Key, SerializeHelper.GetNamespaces());
                    write.WriteEndElement();
                    write.WriteStartElement("value");
                    valueSerializer.Serialize(write, kvp.Value, SerializeHelper.GetNamespaces());
                    write.WriteEndElement();
                    write.WriteEndElement();
                }
            } catch (Exception ex) {
                SOLDERALog.SOLDERALogger.DEFAULT.Debug(ex);
            }
        }
        public void ReadXml(XmlReader reader) {
            var keySerializer = new System.Xml.Serialization.XmlSerializer(typeof(TKey));
            var valueSerializer = new System.Xml.Serialization.XmlSerializer(typeof(TValue));
            // An empty wrapper element is stepped over and end of input means no pairs; otherwise
            // Read steps inside the wrapper to the first pair.
            if (reader.IsEmptyElement) {
                reader.Read();
                return;
            }
            if (!reader.Read()) {
                return;
            }
            // Each pass consumes one whole SerializableDictionary element, so the loop ends on the
            // wrapper's end tag.
            while (reader.NodeType != XmlNodeType.EndElement) {
                reader.ReadStartElement("SerializableDictionary");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // Dictionary.Add throws ArgumentException if the XML repeats a key, so duplicates
                // end the read.
                this.Add(key, value);
                // Skips whitespace so the loop test sees either the next pair or the wrapper's end
                // tag.
                reader.MoveToContent();
            }
            // Consumes the wrapper's end tag so the caller continues at the next sibling.
            reader.ReadEndElement();
        }

        #endregion Implementation of IXmlSerializable

    }

    [Serializable]
    public class StringDictionary : Dictionary<string, string>, System.Xml.Serialization.IXmlSerializable {

        #region Constructors

        public StringDictionary()
            : base() {
        }

        public StringDictionary(IDictionary<string, string> dictionary)
            : base(dictionary) {
        }

        public StringDictionary(IEqualityComparer<string> comparer)
            : base(comparer) {
        }

        public StringDictionary(int capacity)
            : base(capacity) {
        }

        public StringDictionary(int capacity, IEqualityComparer<string> comparer)
            : base(capacity, comparer) {
        }

        protected StringDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context) {
        }

        #endregion Constructors

        #region Implementation of IXmlSerializable
        public System.Xml.Schema.XmlSchema GetSchema() {
            return null;
        }

        /// <summary>
        /// Each key becomes an element name, so keys must be valid XML names. For example, the pair
        /// Mode = fast is written as Mode wrapping a CDATA section holding fast.
        /// </summary>
        public void WriteXml(XmlWriter write) {
            foreach (KeyValuePair<string, string> kvp in this) {
                write.WriteStartElement(kvp.Key);
                write.WriteCData(kvp.Value);
                write.WriteEndElement();
            }
        }
        public void ReadXml(XmlReader reader) {
            if (reader.IsEmptyElement) {
                reader.Read();
                return;
            }
            // Reads only inside this element, then steps past its end tag.
            int depth = reader.Depth;
            while (reader.Read() && reader.Depth > depth) {
                if (reader.NodeType == XmlNodeType.Element) {
                    // The element's name is the key, and Read then moves to its first child.
                    string key = reader.Name;
                    string value = "";
                    reader.Read();
                    // Only CDATA content is taken, so plain text content or no content leaves the
                    // value as "".
                    if (XmlNodeType.CDATA == reader.NodeType) {
                        // ReadContentAsString also advances the reader past the CDATA node.
                        value = reader.ReadContentAsString();
                    }
                    // The indexer is used instead of Add, so a repeated key keeps the last value
                    // read.
                    this[key] = value;
                }
            }
            // The loop stops on the wrapper's end tag, and this Read steps past it.
            reader.Read();
        }
        #endregion Implementation of IXmlSerializable

    }
}

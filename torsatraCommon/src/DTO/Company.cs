/*
 * Holds a company record as plain get/set properties over private fields. It turns the record to
 * and from a string through SerializationUtil, so ObjectToString and StringToObject form a round
 * trip for passing a Company as text.
 */
using System;
using System.Xml.Serialization;
using torsatra.Common.Util;

namespace torsatra.Common.DTO
{
    [Serializable]
    public class Company
    {
        #region Private Member Variables and Constructor
        private int _id;
        private string _name;
        private string _address;
        private string _phone;
        private string _contactperson;
        private string _shorthand;
        #endregion

        #region Public Properties
        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public string CompanyName
        {
            get { return _name; }
            set { _name = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        public string ContactPerson
        {
            get { return _contactperson; }
            set { _contactperson = value; }
        }
        public string Shorthand
        {
            get { return _shorthand; }
            set { _shorthand = value; }
        }
        #endregion

        #region Public Methods
        public string ObjectToString()
        {
            return SerializationUtil.Serialize(this);
        }

        /// <summary>
        /// The cast throws InvalidCastException when the string decodes to an object of another
        /// type, so pass strings produced by ObjectToString.
        /// </summary>
        public static Company StringToObject(string serializeString)
        {
            return (Company)SerializationUtil.Desrialize(serializeString);
        }
        #endregion
    }

}

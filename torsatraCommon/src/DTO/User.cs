/*
 * A serializable user record with a plain field behind every property. It also has a pair of
 * methods that turn a user into a string and back through SerializationUtil.
 */
using System;

namespace torsatra.Common.DTO
{
	[Serializable]
    public class User
    {
        private int _id;

        public int ID
        {
            get { return _id;}
            set { _id = value;}
        }

        private int _compId;

        public int COMP_ID
        {
            get { return _compId; }
            set { _compId = value; }
        }

        private string _loginName;

        public string LoginName
        {
            get { return _loginName;}
            set { _loginName = value;}
        }

        private string _password;

        public string Password
        {
            get { return _password;}
            set { _password = value;}
        }

        private string _name;

        public string Name
        {
            get { return _name;}
            set { _name = value;}
        }

        private string _email;

        public string EMail
        {
            get { return _email; }
            set { _email = value; }
        }

        private bool _isAdmin;

        public bool IsAdmin
        {
            get { return _isAdmin;}
            set { _isAdmin = value;}
        }


        private string _publishSchema;

        public string Publish_Schema
        {
            get { return _publishSchema;}
            set { _publishSchema = value;}
        }

        /// <summary>
        /// Pairs with StringToObject: its output is what that method expects as input.
        /// </summary>
        public string ObjectToString()
        {
            return torsatra.Common.Util.SerializationUtil.Serialize(this);
        }

        public static User StringToObject(string serializeString)
        {
            // The cast throws InvalidCastException if the string deserializes to something other
            // than a User.
            return (User)torsatra.Common.Util.SerializationUtil.Desrialize(serializeString);
        }
    }
}

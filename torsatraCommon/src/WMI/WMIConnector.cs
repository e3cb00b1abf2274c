/*
 * Wraps WMI access to one host through System.Management. The constructor calls Init, which stores
 * the host, the credentials and the auth flag, builds a WMIConnection from them, and then asks it
 * for the path and after that the scope. Every other member goes through that one connection to
 * run WQL queries, to fetch or delete classes and instances, to create instances and to invoke
 * methods. Query strings are built with String.Format, and only compared values pass through
 * EscapeWqlValue; class, property and method names are inserted as given. Dispose clears the
 * connection, so only Init may be called afterwards.
 */
using SOLDERALog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace torsatra.Common.WMI
{
    public class WMIConnector:IDisposable
    {

        private String pHost;
        private String pUsername;
        private String pPassword;
        private bool pIsWindowsAuth;
        /// <summary>
        /// The single connection behind every query and every class or object lookup. Each Init
        /// call replaces it, and Dispose sets it to null.
        /// </summary>
        private WMIConnection pWMIConnection;

        public WMIConnector(String severName, String user,String usrPassword,bool isWindowsAuth,String wmiPath)
        {
            Init(severName,user,usrPassword,isWindowsAuth,wmiPath);
        }

        /// <summary>
        /// Public, so an existing connector can be repointed at another host or path. CreateWMIPath
        /// is called before CreateWMIScope, and every other member relies on this having run.
        /// </summary>
        public void Init(String host, String username,String password, bool isWindowsAuth, String wmiPath)
        {
            pHost = host;
            pUsername = username;
            pPassword = password;
            pIsWindowsAuth = isWindowsAuth;

            pWMIConnection = new WMIConnection(pHost, pUsername,pPassword,pIsWindowsAuth);

            pWMIConnection.CreateWMIPath(wmiPath);
            pWMIConnection.CreateWMIScope();

        }

        /// <summary>
        /// Walks every class that meta_class reports and compares its __Class name with wmiClass,
        /// ignoring case under the current culture, so "abc" matches "ABC". It returns true at the
        /// first match and false after a full pass.
        /// </summary>
        public bool IsClass(String wmiClass)
        {
            ManagementObjectCollection moc = 
                pWMIConnection.CreateWMISearcher("select * from meta_class");
                
            foreach(ManagementClass m in moc)
            {
                String className = Convert.ToString(m["__Class"]);
                if (className.Equals(wmiClass,StringComparison.CurrentCultureIgnoreCase))
                    return true; 
            }
            return false;
        }

        /// <summary>
        /// Deletes the class definition fetched by name, and any exception from Delete reaches the
        /// caller unchanged.
        /// </summary>
        public void RemoveClass(String wmiClass)
        {
            ManagementClass mc = pWMIConnection.CreateWMIClass(wmiClass);
            mc.Delete();

        }

        /// <summary>
        /// Deletes the classes in list order. If one Delete throws, the loop stops and the classes
        /// already deleted stay deleted.
        /// </summary>
        public void RemoveClass(List<String> wmiClassList)
        {
            foreach(String wmiClass in wmiClassList)
            {
                ManagementClass mc = pWMIConnection.CreateWMIClass(wmiClass);
                mc.Delete();
            }
        }

        /// <summary>
        /// Creates an in-memory instance and copies each dictionary entry onto the property of the
        /// same name; nothing is stored until Put runs. The returned string is the path of the
        /// stored instance, which RemoveInstance(String) accepts.
        /// </summary>
        public String CreateInstance(String wmiClass, Dictionary<String,Object> wmiAttributesDict)
        {
            ManagementClass mc = pWMIConnection.CreateWMIClass(wmiClass);
            ManagementObject instance = mc.CreateInstance();//Create a management object

            //Set the property values of the instance.
            foreach (KeyValuePair<String, object> ma in wmiAttributesDict)
            {
                instance[ma.Key] = ma.Value;

            }

            //Save the instance in the specified management path.
            ManagementPath maPath = instance.Put();
            return maPath.Path;
        }

        /// <summary>
        /// Finds matches through GetWMIInstanceObjectList, so condition values act as LIKE
        /// patterns, and then deletes the matches one by one. The lookup runs before the try, so
        /// only failures from Delete are turned into a plain Exception carrying the
        /// ManagementException message. A failure partway through leaves the earlier instances
        /// deleted.
        /// </summary>
        public void RemoveInstance(String wmiClass,Dictionary<String,String> condition)
        {
            List<ManagementObject> moList = GetWMIInstanceObjectList(wmiClass, condition);
            try
            {
                foreach (ManagementObject mo in moList)
                {
                    mo.Delete();

                }
            }
            catch(ManagementException me)
            {
                throw new Exception(me.Message);
            }
          
        }

        /// <summary>
        /// Takes a full object path, such as the one CreateInstance returns, and deletes that
        /// object. A ManagementException from Delete is rethrown as a plain Exception with the same
        /// message.
        /// </summary>
        public void RemoveInstance(String wmiPath)
        {
            ManagementObject mo = pWMIConnection.CreateWMIObject(new ManagementPath(wmiPath));
            try
            {
                mo.Delete();
            }
            catch (ManagementException me)
            {
                throw new Exception(me.Message);
            }

        }

        /// <summary>
        /// Builds an equality query on one property, with the escaped value in single quotes. For
        /// example, key Name and value a'b give SELECT Name FROM cls WHERE Name='a\'b'. Returns
        /// true when the result count is above zero.
        /// </summary>
        public bool IsInstance(String wmiClass, KeyValuePair<String,Object> wmiKeyValuePairt)
        {
            String wmiQuery = String.Format("SELECT {0} FROM {1} WHERE {2}='{3}'",wmiKeyValuePairt.Key, wmiClass ,wmiKeyValuePairt.Key, EscapeWqlValue(Convert.ToString(wmiKeyValuePairt.Value), '\''));
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher(wmiQuery);
            if (moc.Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the __Class name of every class that meta_class reports, in the order the
        /// collection yields them.
        /// </summary>
        public List<String> GetWMIClassList()
        {
            List<String> wmiClassList = new List<string>();
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher("select * from meta_class");
            foreach(ManagementClass m in moc)
            {
                String className = Convert.ToString(m["__Class"]);
                wmiClassList.Add(className);
            }

            return wmiClassList;

        }

        /// <summary>
        /// Selects only the given property from every instance of the class, with no filter, and
        /// returns one value per instance, duplicates included.
        /// </summary>
        public List<Object> GetWMIInstanceList(String wmiClass, String attribute)
        {
            List<Object> instanceList = new List<Object>();
            String wmiQuery = String.Format("SELECT {0} FROM {1}", attribute, wmiClass);
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher(wmiQuery);
            foreach (ManagementObject m in moc)
            {
                instanceList.Add(m[attribute]);
            }

            return instanceList;
        }

        /// <summary>
        /// Builds one Key = "value" term per condition entry, with each value double-quoted and
        /// escaped, and joins the terms with AND. This is exact equality, unlike the LIKE used by
        /// the path and object lists. For example, {Name: x, State: y} gives WHERE Name = "x" AND
        /// State = "y". An empty condition map leaves nothing after WHERE.
        /// </summary>
        public List<Object> GetWMIInstanceAttributeList(String wmiClass,String attribute,Dictionary<String,String> condition)
        {
            List<Object> instanceAttributelList = new List<Object>();
            IList<String> filterStr = new List<String>();
            foreach(KeyValuePair<String,String> pair in condition)
            {
                filterStr.Add(String.Format("{0} = \"{1}\"",pair.Key,EscapeWqlValue(pair.Value, '"')));
            }

            String filterV2 = String.Join(" AND ", filterStr);
            String wmiQuery = String.Format("SELECT {0} FROM {1} WHERE {2}", attribute,wmiClass,filterV2);
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher(wmiQuery);

            foreach (ManagementObject mo in moc)
            {
                instanceAttributelList.Add(mo[attribute]);
            }

            return instanceAttributelList;
        }

        /// <summary>
        /// Builds its filter the same way as GetWMIInstanceAttributeList, but with LIKE, so % and _
        /// in a value act as WQL wildcards that EscapeWqlValue leaves untouched. For example, Name
        /// LIKE "svc%" matches every name starting with svc. Returns the path of each match as a
        /// string.
        /// </summary>
        public List<String> GetWMIInstancePathList(String wmiClass, Dictionary<String, String> condition)
        {
            List<String> instancePathList = new List<string>();
            IList<String> filterStr = new List<String>();
            foreach (KeyValuePair<String, String> pair in condition)
            {
                filterStr.Add(String.Format("{0} LIKE \"{1}\"", pair.Key, EscapeWqlValue(pair.Value, '"')));
            }

            String filterV2 = String.Join(" AND ", filterStr);
            String wmiQuery = String.Format("SELECT * FROM {0} WHERE {1}", wmiClass, filterV2);
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher(wmiQuery);

            foreach (ManagementObject mo in moc)
            {
                instancePathList.Add(mo.Path.ToString());
            }

            return instancePathList;
        }

        /// <summary>
        /// Runs the same LIKE query as GetWMIInstancePathList but returns the ManagementObject
        /// instances themselves, which RemoveInstance then deletes.
        /// </summary>
        public List<ManagementObject> GetWMIInstanceObjectList(String wmiClass, Dictionary<String, String> condition)
        {
            List<ManagementObject> moList = new List<ManagementObject>();
            IList<String> filterStr = new List<String>();
            foreach (KeyValuePair<String, String> pair in condition)
            {
                filterStr.Add(String.Format("{0} LIKE \"{1}\"", pair.Key, EscapeWqlValue(pair.Value, '"')));
            }

            String filterV2 = String.Join(" AND ", filterStr);
            String wmiQuery = String.Format("SELECT * FROM {0} WHERE {1}", wmiClass, filterV2);
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher(wmiQuery);

            foreach (ManagementObject mo in moc)
            {
                moList.Add(mo);
            }

            return moList;
        }

        /// <summary>
        /// Invokes the method on the class object rather than on an instance, passing args in
        /// order, and drops the return value.
        /// </summary>
        public void InvokeMethod(String wmiClass, String methodName, Object[] args)
        {
            ManagementClass managementClass = pWMIConnection.CreateWMIClass(wmiClass);
            managementClass.InvokeMethod(methodName, args);
        }

        /// <summary>
        /// Selects the instances whose attribute equals the escaped value and invokes the method on
        /// each in turn, logging every return value at debug level. When nothing matches, no call
        /// is made and no error is raised.
        /// </summary>
        public void InvokeMethod(String wmiClass, String methodName,String wmiAttrName,String wmiAttrValue, Object[] args)
        {
            String wmiQuery = String.Format("select * from {0} where {1} = \"{2}\"", wmiClass,wmiAttrName,EscapeWqlValue(wmiAttrValue, '"'));
            ManagementObjectCollection moc = pWMIConnection.CreateWMISearcher(wmiQuery);
            foreach(ManagementObject m in moc)
            {
                Object returnValue = m.InvokeMethod(methodName, args);
                SOLDERALogger.DEFAULT.DebugFormat("Call {0},return={1}", methodName, returnValue);
            }
        }

        /// <summary>
        /// Returns whatever CreateWMIObject gives when called without a path.
        /// </summary>
        public ManagementObject GetObject()
        {
            ManagementObject mo = pWMIConnection.CreateWMIObject();
            return mo;
        }

        public ManagementClass GetClass(String wmiClass)
        {
            ManagementClass mc = pWMIConnection.CreateWMIClass(wmiClass);
            return mc;
        }

        /// <summary>
        /// Adds each pair to the Context of the connection's current ConnectionOptions, then
        /// assigns the same options object back through the WMIConnectionOption setter.
        /// </summary>
        public void UpdateOptions(Dictionary<String,Object> param)
        {
            ConnectionOptions options = pWMIConnection.WMIConnectionOption;
            foreach(KeyValuePair<String,Object> pair in param)
            {
                options.Context.Add(pair.Key, pair.Value);
            }
            pWMIConnection.WMIConnectionOption = options;
        }

        /// <summary>
        /// Only drops the reference to the connection. After this, every member that uses
        /// pWMIConnection throws NullReferenceException until Init runs again.
        /// </summary>
        public void Dispose()
        {
            if (pWMIConnection != null)
                pWMIConnection = null;

        }

        /// <summary>
        /// Doubles each backslash first and then puts a backslash before each quote character. The
        /// order matters, because escaping quotes first would let the backslash pass double the
        /// added backslashes. For example, a"b\c with quote " becomes a\"b\\c. Null comes back as
        /// null.
        /// </summary>
        private static String EscapeWqlValue(String value, char quote)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace(quote.ToString(), "\\" + quote);
        }

        /// <summary>
        /// The finalizer calls Dispose, which only clears a managed field.
        /// </summary>
        ~WMIConnector() 
        {
            Dispose();
        }
    }
}

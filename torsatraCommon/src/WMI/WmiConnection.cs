/*
 * Wraps System.Management to reach a WMI namespace on a local or remote host. The constructors
 * store the host and credentials and build ConnectionOptions. Callers then build a path with
 * CreateWMIPath, connect a scope with CreateWMIScope, and read objects, classes or query results
 * against that scope. The last path and scope created are kept in fields, and the shorter
 * overloads reuse them, so the path must exist before the scope, and the scope before any object,
 * class or query. Errors from System.Management are rethrown as Exception with a localized message
 * and the original as inner exception.
 */
using System;
using System.Management;
using torsatra.Common.Util;

namespace torsatra.Common.WMI
{
    public class WMIConnection : IDisposable
    {
        /// <summary>
        /// Set by Init. In CreateWMIScope, pIsWindowsAuth and whether pHost is the local host
        /// decide if the stored options are used at all.
        /// </summary>
        private string pHost;
        private string pUsername;
        private string pPassword;
        private bool pIsWindowsAuth;

        /// <summary>
        /// These hold the last objects created. The shorter overloads and the public properties
        /// read them, and a property setter replaces what later overload calls will use.
        /// </summary>
        private ConnectionOptions pConnectionOptions;
        private ManagementPath pManagementPath;
        private ManagementScope pManagementScope;
        private ManagementObject pManagementObject;
        private ManagementClass pManagementClass;
        private ManagementObjectCollection pManagementObjectCollection;

        public WMIConnection(string host, string username, string password, bool isWindowsAuth)
        {
            Init(host, username, password, isWindowsAuth);
        }

        public WMIConnection(Model.SCCMServer server)
        {
            Init(server.IPAddress, server.UserName, server.UserPassword, server.WindowsAuthentication);
        }

        public WMIConnection(string localhost)
        {
            // A local connection has no credentials and uses Windows authentication, so
            // CreateWMIScope builds its scope without the stored options.
            Init(localhost, "", "", true);
        }

        /// <summary>
        /// 初始化WMI连接属性
        /// </summary>
        /// <param name="host">主机地址，IP,HostName</param>
        /// <param name="username">用户名，如果IP是localhost或本机hostname，WMI自动连接</param>
        /// <param name="password">密码</param>
        public void Init(string host, string username, string password, bool isWindowsAuth)
        {
            pHost = host;
            pUsername = username;
            pPassword = password;
            pIsWindowsAuth = isWindowsAuth;
            // The options are rebuilt on every Init, so calling Init again replaces the earlier
            // credentials. The path and scope fields keep their old values until they are
            // recreated.
            CreateConnectionOptions();
        }

        /// <summary>
        /// 基于组织和选项的WMI连接信息
        /// </summary>
        public ConnectionOptions WMIConnectionOption
        {
            get { return pConnectionOptions; }
            set { pConnectionOptions = value; }
        }

        /// <summary>
        /// WMI连接信息
        /// </summary>
        public ManagementPath WMIPath
        {
            get { return pManagementPath; }
            set { pManagementPath = value; }
        }

        /// <summary>
        /// WMI 连接范围
        /// </summary>
        public ManagementScope WMIScope
        {
            get { return pManagementScope; }
            set { pManagementScope = value; }
        }

        /// <summary>
        /// WMI 对象
        /// </summary>
        public ManagementObject WMIObject
        {
            get { return pManagementObject; }
            set { pManagementObject = value; }
        }

        /// <summary>
        /// WMI 类型
        /// </summary>
        public ManagementClass WMIClass
        {
            get { return pManagementClass; }
            set { pManagementClass = value; }
        }

        /// <summary>
        /// WMI 集合
        /// </summary>
        public ManagementObjectCollection WMIObjectCollection
        {
            get { return pManagementObjectCollection; }
            set { pManagementObjectCollection = value; }
        }

        /// <summary>
        /// 创建WMI连接组织和选项
        /// </summary>
        /// <returns></returns>
        public ConnectionOptions CreateConnectionOptions()
        {
            pConnectionOptions = new ConnectionOptions();
            // Packet-level authentication with impersonation and enabled privileges, and a timeout
            // of 15 minutes.
            pConnectionOptions.Impersonation = ImpersonationLevel.Impersonate;
            pConnectionOptions.Authentication = AuthenticationLevel.Packet;
            pConnectionOptions.Timeout = new System.TimeSpan(0, 15, 0);
            pConnectionOptions.EnablePrivileges = true;

            // The username and password are set only when a username was given. With an empty name
            // the options carry no explicit credentials.
            if (!String.IsNullOrEmpty(pUsername))
            {
                pConnectionOptions.Username = pUsername;
                pConnectionOptions.Password = pPassword;
            }

            return pConnectionOptions;
        }

        /// <summary>
        /// 创建WMI连接信息
        /// </summary>
        /// <param name="wmiNamesapce"></param>
        /// <param name="wmiClassname"></param>
        /// <param name="wmiCondition"></param>
        /// <returns></returns>
        public ManagementPath CreateWMIPath(string wmiNamesapce, string wmiClassname, string wmiCondition)
        {
            try
            {
                // Each call replaces the stored path that the parameterless CreateWMIScope and the
                // short object, class and searcher overloads read.
                pManagementPath = new System.Management.ManagementPath();

                // The host goes into the path's Server, so any scope or object built from this
                // path targets that machine.
                pManagementPath.Server = pHost;
                pManagementPath.NamespacePath = wmiNamesapce;
                pManagementPath.ClassName = wmiClassname;

                // A condition selects one instance: class Win32_Service with condition
                // Name='Spooler' gives the relative path Win32_Service.Name='Spooler'. An empty
                // string leaves the path at namespace or class level.
                if (wmiCondition != "")
                    pManagementPath.RelativePath = wmiClassname + "." + wmiCondition;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format(I18N.Resource.WMIConnectionCreateWMIPathErr, ex.Message), ex);
            }
            return pManagementPath;
        }

        public ManagementPath CreateWMIPath(string wmiNamesapce, string wmiClassname)
        {
            return CreateWMIPath(wmiNamesapce, wmiClassname, "");
        }

        public ManagementPath CreateWMIPath(string wmiNamesapce)
        {
            // Both class name and condition are empty, so the path names only the server and
            // namespace.
            return CreateWMIPath(wmiNamesapce, "");
        }

        /// <summary>
        /// 基于组织和选项和信息创建连接范围
        /// </summary>
        /// <param name="mp"></param>
        /// <returns></returns>
        public ManagementScope CreateWMIScope(ManagementPath mp)
        {
            if (mp == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementPathIsNull);

            try
            {
                // Local hosts and Windows authentication get a scope without pConnectionOptions,
                // so the stored username and password are not sent. Only remote hosts without
                // Windows authentication use them.
                if (pIsWindowsAuth || NetworkUtil.IsLocalHost(pHost))
                {
                    if (NetworkUtil.IsLocalHost(pHost))
                        mp.Server = "127.0.0.1";
                    pManagementScope = new ManagementScope(mp);
                }
                else {
                    pManagementScope = new ManagementScope(mp, pConnectionOptions);
                }

                // Connect runs here, so an unreachable host or refused credentials fail in this
                // method, with the path text appended to the wrapped message.
                pManagementScope.Connect();
                return pManagementScope;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format(I18N.Resource.WMIConnectionCreateWMIScopeErr, ex.Message) + ",Path=" + mp.Path, ex);
            }
        }

        public ManagementScope CreateWMIScope()
        {
            // Uses the path from the last CreateWMIPath call. Before any such call the path is
            // null and the path-is-null exception is thrown.
            return CreateWMIScope(pManagementPath);
        }

        /// <summary>
        /// 根据连接范围和连接信息创建对象
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="mp"></param>
        /// <returns></returns>
        public ManagementObject CreateWMIObject(ManagementScope scope, ManagementPath mp)
        {
            if (scope == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementScopeIsNull);

            if (mp == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementPathIsNull);

            try
            {
                // No context, TimeSpan.MaxValue as the timeout so the fetch has no limit, and
                // amended qualifiers included.
                ObjectGetOptions objectGetOptions = new System.Management.ObjectGetOptions(null, System.TimeSpan.MaxValue, true);
                pManagementObject = new System.Management.ManagementObject(scope, mp, objectGetOptions);
                // Get binds the object now, so a missing instance fails here rather than on first
                // use. The result is also kept in pManagementObject.
                pManagementObject.Get();

                return pManagementObject;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format(I18N.Resource.WMIConnectionManagementObjectErr, ex.Message), ex);
            }
        }

        public ManagementObject CreateWMIObject(ManagementPath mp)
        {
            // Relies on the scope kept by CreateWMIScope. Without a prior successful call it
            // throws the scope-is-null exception.
            return CreateWMIObject(pManagementScope, mp);
        }

        public ManagementObject CreateWMIObject()
        {
            return CreateWMIObject(pManagementPath);
        }

        /// <summary>
        /// 根据连接范围和连接信息创建类型
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="mp"></param>
        /// <param name="wmiClassname"></param>
        /// <returns></returns>
        public ManagementClass CreateWMIClass(ManagementScope scope, ManagementPath mp, string wmiClassname)
        {
            if (scope == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementScopeIsNull);

            if (mp == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementPathIsNull);

            try
            {
                // Sets ClassName on the passed path. For the short overloads that is the shared
                // pManagementPath, so later calls using it see the new class name.
                mp.ClassName = wmiClassname;
                ObjectGetOptions objectGetOptions = new ObjectGetOptions(null, System.TimeSpan.MaxValue, true);
                // No Get is called here, and the class is not stored in pManagementClass.
                ManagementClass mngCls = new ManagementClass(scope, mp, objectGetOptions);
                return mngCls;
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format(I18N.Resource.WMIConnectionCreateWMIClassErr, ex.Message), ex);
            }
        }


        public ManagementClass CreateWMIClass(ManagementPath mp, string wmiClassname)
        {
            return CreateWMIClass(pManagementScope, mp, wmiClassname);
        }

        public ManagementClass CreateWMIClass(string wmiClassname)
        {
            return CreateWMIClass(pManagementPath, wmiClassname);
        }

        /// <summary>
        /// 根据连接范围和连接信息和查询获取WMI查询器
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="mp"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        public ManagementObjectCollection CreateWMISearcher(ManagementScope scope, ManagementPath mp, string query)
        {
            if (scope == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementScopeIsNull);

            if (mp == null)
                throw new Exception(I18N.Resource.WMIConnectionManagementPathIsNull);

            // Only a null query is rejected here; other query errors come from WMI.
            if (query == null)
                throw new Exception(I18N.Resource.WMIConnectionSearcherQueryIsNull);

            try
            {
                ObjectQuery objQuery = new ObjectQuery(query);
                // The search runs against the scope alone. The result is returned, not stored in
                // pManagementObjectCollection.
                ManagementObjectSearcher mngSearcher = new ManagementObjectSearcher(scope, objQuery);
                return mngSearcher.Get();
            }
            catch (System.Exception ex)
            {
                throw new System.Exception(string.Format(I18N.Resource.WMIConnectionCreateWMISearcherErr, ex.Message), ex);
            }
        }

        public ManagementObjectCollection CreateWMISearcher(ManagementPath mp, string query)
        {
            return CreateWMISearcher(pManagementScope, mp, query);
        }

        public ManagementObjectCollection CreateWMISearcher(string query)
        {
            return CreateWMISearcher(pManagementPath, query);
        }

        public void Dispose()
        {
            // Dispose only drops the option and path references. The scope, object, class and
            // collection fields are left as they are. The finalizer calls the same method.
            if (pConnectionOptions != null)
            {
                pConnectionOptions = null;
            }
            if (pManagementPath != null)
            {
                pManagementPath = null;
            }
        }

        ~WMIConnection()
        {
            Dispose();
        }
    }
}

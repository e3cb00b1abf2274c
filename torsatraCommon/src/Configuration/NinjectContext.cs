/*
 * Holds one process-wide Ninject kernel built from an XML binding file and resolves services from
 * it. Instance creates a default context on first use, loading the module's default file name.
 * Init replaces the shared instance with one built from a chosen file. The ignore-type-error flag
 * set by Init is read by whichever kernel build runs next.
 */
using Ninject;

namespace torsatra.Common.Configuration
{
    public class NinjectContext
    {
        private IKernel _kernel;

        private static object _lockInstance = new object();
        private static object _lockInit = new object();

        private void InitByConfig()
        {
            _xmlModule = new NinjectXmlModule();
            _xmlModule.IgnoreTypeErr = _ignoreTypeError;

            _kernel = new StandardKernel(_xmlModule);
        }

        public void InitByConfig(string cfgFile)
        {
            _xmlModule = new NinjectXmlModule(cfgFile);
            _xmlModule.IgnoreTypeErr = _ignoreTypeError;

            _kernel = new StandardKernel(_xmlModule);
        }

        private static NinjectContext _instance = null;
        private NinjectXmlModule _xmlModule;
        private static bool _ignoreTypeError = false;

        private NinjectContext()
        {
            InitByConfig();
        }

        private NinjectContext(string cfgFile)
        {
            InitByConfig(cfgFile);
        }

        public static void Init(string cfgFile)
        {
            Init(cfgFile, false);
        }
        public static void Init(string cfgFile, bool ignoreTypeError)
        {
            // The flag is stored before construction because the constructor's InitByConfig copies
            // it into the new module.
            lock (_lockInit)
            {
                _ignoreTypeError = ignoreTypeError;
                _instance = new NinjectContext(cfgFile);
            }
        }

        public static NinjectContext Instance
        {
            get
            {
                // Double-checked creation: the lock is taken only while no instance exists, and
                // the second check stops two racing threads from each building a kernel.
                if (_instance == null)
                {
                    try
                    {
                        System.Threading.Monitor.Enter(_lockInstance);
                        if (_instance == null)
                        {
                            _instance = new NinjectContext();
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(_lockInstance);
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Get throws when Ninject cannot resolve the type or the named binding, while the TryGet
        /// variants return null instead.
        /// </summary>
        public T Get<T>()
        {
            return _kernel.Get<T>();
        }
        public T Get<T>(string bindName)
        {
            return _kernel.Get<T>(bindName);
        }
        public T TryGet<T>()
        {
            return _kernel.TryGet<T>();
        }
        public T TryGet<T>(string bindName)
        {
            return _kernel.TryGet<T>(bindName);
        }
    }

}

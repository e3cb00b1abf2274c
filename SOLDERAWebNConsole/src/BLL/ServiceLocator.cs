/*
 * A single instance registers one TCP client channel when it is built. Each service property then
 * asks Activator.GetObject for a fresh proxy, at the configured base URL joined to the service's
 * name.
 */
using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using SOLDERA.Web.Tool;
using torsatra.Common.ServiceInterfaces;

namespace SOLDERA.Web.BLL.BLL
{
    /// <summary>
    /// Hands out .NET Remoting proxies to the Normalize service's interfaces, at the URL that
    /// SystemConfig.config names (NormalizeServiceUrl, e.g. tcp://127.0.0.1:8088/).
    /// </summary>
    public class ServiceLocator
    {
        private static readonly ServiceLocator _instance = new ServiceLocator();

        private ServiceLocator()
        {
            // This runs once, from the static instance's constructor; registering a second channel
            // under the same name would throw.
            ChannelServices.RegisterChannel(new TcpClientChannel(), false);
        }

        public static ServiceLocator Instance
        {
            get { return _instance; }
        }

        public IConfigurationService ConfigurationService
        {
            get { return GetService<IConfigurationService>("ConfigurationService"); }
        }

        public ISynchronizeService SynchronizeService
        {
            get { return GetService<ISynchronizeService>("SynchronizeService"); }
        }

        public IJobService JobService
        {
            get { return GetService<IJobService>("JobService"); }
        }

        private static T GetService<T>(string name)
        {
            return (T)Activator.GetObject(typeof(T), SysInit.GetValue("NormalizeServiceUrl") + name);
        }
    }
}

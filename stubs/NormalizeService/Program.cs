// Stand-in for the Normalize service program: registers the service interfaces on a Remoting
// TcpChannel and the role-mapping HTTP API, both on 127.0.0.1, and runs until killed.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyTitle("NormalizeService (stand-in)")]

namespace NormalizeService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8088;
            int apiPort = 8099;
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            string ldap = "127.0.0.1:3890";
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); i++; break;
                    case "--api-port": apiPort = int.Parse(value); i++; break;
                    case "--data": dir = value; i++; break;
                    case "--ldap": ldap = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: NormalizeService.exe [--port 8088] [--api-port 8099] [--data DIR] [--ldap HOST:PORT]");
                        return 2;
                }
            }
            dir = Path.GetFullPath(dir);
            Store.Data = new Store(dir);
            ConfigurationService.EnsureNormConfig(ldap);
            JobService.EnsureCatalogProcess();

            var props = new Hashtable();
            props["name"] = "tcp";
            props["port"] = port;
            props["bindTo"] = "127.0.0.1";
            props["machineName"] = "127.0.0.1";
            var serverSink = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var clientSink = new BinaryClientFormatterSinkProvider();
            ChannelServices.RegisterChannel(new TcpChannel(props, clientSink, serverSink), false);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(ConfigurationService), "ConfigurationService", WellKnownObjectMode.Singleton);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(SynchronizeService), "SynchronizeService", WellKnownObjectMode.Singleton);
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobService), "JobService", WellKnownObjectMode.Singleton);

            new RoleMappingApi(apiPort).Start();
            CatalogSite.Start(apiPort);

            Console.WriteLine("NormalizeService listening tcp 127.0.0.1:{0} api 127.0.0.1:{1} data {2}", port, apiPort, dir);
            Console.Out.Flush();
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}

using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Whether a host is this machine, and whether it answers.
    /// </summary>
    public static class NetworkUtil
    {
        /// <summary>
        /// Names are checked before DNS, so ".", "localhost" and this machine's names need no
        /// lookup. A name that fails to resolve gives false.
        /// </summary>
        public static bool IsLocalHost(string host)
        {
            if (string.IsNullOrEmpty(host)) return false;
            if (host == "." || string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Dns.GetHostName(), StringComparison.OrdinalIgnoreCase)
                || string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            try
            {
                IPAddress[] local = Dns.GetHostAddresses(Dns.GetHostName());
                // A name counts as local when any of its addresses is a loopback address or one
                // that this machine's own name resolves to.
                return Dns.GetHostAddresses(host).Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the host answers an ICMP echo, or when it resolves and ICMP can't be sent
        /// from this process.
        /// </summary>
        public static bool Ping(string host)
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    // A failed echo still counts as an answer when the host is this machine.
                    return ping.Send(host, 3000).Status == IPStatus.Success || IsLocalHost(host);
                }
            }
            catch (PingException)
            {
                // PingException is caught before the general handler, so these failures give false
                // with no DNS check.
                return false;
            }
            catch (Exception)
            {
                try
                {
                    // Any other failure, for example no right to send ICMP, is answered by name
                    // resolution alone.
                    return Dns.GetHostAddresses(host).Length > 0;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}

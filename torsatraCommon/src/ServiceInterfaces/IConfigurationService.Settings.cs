using torsatra.Common.Model;

namespace torsatra.Common.ServiceInterfaces
{
    /// <summary>
    /// The Normalize service's part of the console's settings: the registered licence, changes to
    /// the console's settings, and the connection tests that the service itself opens.
    /// </summary>
    public partial interface IConfigurationService
    {
        /// <summary>
        /// Stores the registered company and key (what GetCompName and GetUserKey then answer).
        /// </summary>
        void SaveLicense(string compName, string userKey);

        /// <summary>
        /// Sets the given keys of the console's settings, keeping the others, and returns the whole
        /// settings after the change.
        /// </summary>
        DataItem UpdateConsoleNormConfig(DataItem values);

        /// <summary>
        /// Opens a TCP connection from the service's host to host:port within timeoutMs: "" when it
        /// opens, else the error text.
        /// </summary>
        string TestConnection(string host, int port, int timeoutMs);

        /// <summary>
        /// An HTTP GET of url from the service's host (basic credentials when userName is given):
        /// "" for a success status, else the error text.
        /// </summary>
        string TestHttp(string url, string userName, string password, int timeoutMs);

        /// <summary>
        /// Records a request to shrink the log file of the SQL Server database behind the service;
        /// returns the request's id.
        /// </summary>
        int AddShrinkLogRequest(string userName);
    }
}

/*
 * Application exception types: a base TorsatraAppException, a file-column subtype, a licence-limit
 * exception, and a database-provider exception that can carry a download URL. Only
 * FileColumnAbsentException derives from TorsatraAppException; the other two derive directly from
 * ApplicationException.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace torsatra.Common.Exceptions
{
    [Serializable, ComVisible(true)]
    public class TorsatraAppException : ApplicationException
    {
        public TorsatraAppException(){}

        public TorsatraAppException(string message) : base(message){}

        protected TorsatraAppException(SerializationInfo info, StreamingContext context) : base(info, context){}

        public TorsatraAppException(string message, Exception innerException) : base(message, innerException){}
    }

    /// <summary>
    /// Derives from TorsatraAppException, so a catch for that base type also catches it.
    /// </summary>
    [Serializable, ComVisible(true)]
    public class FileColumnAbsentException : TorsatraAppException
    {
        public FileColumnAbsentException(){}

        public FileColumnAbsentException(string message) : base(message){}

        protected FileColumnAbsentException(SerializationInfo info, StreamingContext context) : base(info, context){}

        public FileColumnAbsentException(string message, Exception innerException) : base(message, innerException){}
    }

    /// <summary>
    /// Not a TorsatraAppException, so a catch for that base type misses it.
    /// </summary>
    [Serializable, ComVisible(true)]
    public class AssetsOutOfLicenseException : ApplicationException
    {
        public AssetsOutOfLicenseException(){}

        public AssetsOutOfLicenseException(string message) : base(message){}

        public AssetsOutOfLicenseException(string message, int errorCode) : base(message){}

        protected AssetsOutOfLicenseException(SerializationInfo info, StreamingContext context) : base(info, context){}

        public AssetsOutOfLicenseException(string message, Exception innerException) : base(message, innerException){}
    }

    [Serializable, ComVisible(true)]
    public class DbProviderException : ApplicationException
    {
        /// <summary>
        /// Set only by the message-and-URL constructor; every other constructor leaves it null.
        /// </summary>
        public string DownloadUrl { get; set; }

        public DbProviderException(){}

        public DbProviderException(string message) : base(message){}

        public DbProviderException(string message, string url) :
            base(message)
        {
            DownloadUrl = url;
        }

        protected DbProviderException(SerializationInfo info, StreamingContext context) : base(info, context){}

        public DbProviderException(string message, Exception innerException) : base(message, innerException){}
    }
}

/*
 * Exception type thrown for installation errors, with the standard constructor set plus one that
 * also takes an integer error code.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace torsatra.Common.Exceptions
{
    /// <summary>
    /// 安裝錯誤時丟出
    /// </summary>
    [Serializable, ComVisible(true)]
    public class InstallException : ApplicationException
    {
        public InstallException(){}

        public InstallException(string message) : base(message){}

        public InstallException(string message, int errorCode) : base(message){}

        /// <summary>
        /// Lets the runtime serializer rebuild the exception from stored data.
        /// </summary>
        protected InstallException(SerializationInfo info, StreamingContext context) : base(info, context){}

        public InstallException(string message, Exception innerException) : base(message, innerException){}
    }
}

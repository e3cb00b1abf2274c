using System;
using System.Linq;

namespace torsatra.Common.Helper
{
    /// <summary>
    /// All the constants that a valuetype may contain, when read from the registry
    /// </summary>
    public enum ValueType
    {
        BINARY,
        DWORD,
        EXPANDED_STRING,
        MULTI_STRING,
        STRING
    }
}

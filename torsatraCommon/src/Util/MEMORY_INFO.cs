using System;

namespace torsatra.Common.Util
{
    /// <summary>
    /// The MEMORYSTATUSEX structure that GlobalMemoryStatusEx fills: sizes in bytes, 64-bit.
    /// </summary>
    public struct MEMORY_INFO
    {
      public UInt32 dwLength;
      public UInt32 dwMemoryLoad;
      public UInt64 dwTotalPhys;
      public UInt64 dwAvailPhys;
      public UInt64 dwTotalPageFile;
      public UInt64 dwAvailPageFile;
      public UInt64 dwTotalVirtual;
      public UInt64 dwAvailVirtual;
      public UInt64 dwAvailExtendedVirtual;
    }
}

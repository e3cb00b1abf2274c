using System;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Every field is 32-bit, so values above 4,294,967,295 cannot be held.
    /// </summary>
    public struct MEMORY_INFO
    {
      public UInt32 dwLength;
      public UInt32 dwMemoryLoad;
      public UInt32 dwTotalPhys;
      public UInt32 dwAvailPhys;
      public UInt32 dwTotalPageFile;
      public UInt32 dwAvailPageFile;
      public UInt32 dwTotalVirtual;
      public UInt32 dwAvailVirtual;
    }
}

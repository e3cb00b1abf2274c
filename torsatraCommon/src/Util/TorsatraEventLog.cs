using System;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Writes an error entry to the product's log.
    /// </summary>
    public static class TorsatraEventLog
    {
        public static void WriteEntry(string message, Exception ex)
        {
            SOLDERALog.SOLDERALogger.DEFAULT.Error(message, ex);
        }
    }
}

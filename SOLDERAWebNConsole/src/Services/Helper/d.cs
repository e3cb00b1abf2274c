using System;

namespace SOLDERA.Web.Services.Helper
{
    /// <summary>
    /// A pair of values answered as JSON {"Item1": a, "Item2": b} (AdminConsoleService.GetVersionInfo:
    /// the Technopedia version, then the Normalize version).
    /// </summary>
    [Serializable]
    public class d<T1, T2>
    {
        public d(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public T1 Item1 { get; set; }

        public T2 Item2 { get; set; }
    }
}

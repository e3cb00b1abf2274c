namespace torsatra.Common.Util
{
    /// <summary>
    /// One lazily created instance of T per process.
    /// </summary>
    public static class SingletonProvider<T> where T : new()
    {
        private static readonly object _lock = new object();
        private static T _instance;
        private static bool _created;

        public static T Instance
        {
            get
            {
                if (!_created)
                {
                    // The lock ensures that only one T is built when several threads see _created
                    // false at the same time.
                    lock (_lock)
                    {
                        if (!_created)
                        {
                            _instance = new T();
                            // _created is set only after the constructor returns. If the
                            // constructor throws, the flag stays false and the next read tries
                            // again.
                            _created = true;
                        }
                    }
                }
                return _instance;
            }
        }
    }
}

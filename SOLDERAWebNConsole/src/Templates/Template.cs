using System;
using System.IO;
using System.Text;

namespace SOLDERA.Web.Templates
{
    /// <summary>
    /// One template file listed in Template.config. The file is read on first use and read again
    /// when it changes on disk.
    /// </summary>
    public class Template
    {
        private readonly string _filePath;
        private readonly object _lock = new object();
        private string _fileBody;
        private DateTime _readTimeUtc;

        internal Template(string key, string filePath)
        {
            Key = key;
            _filePath = filePath;
        }

        /// <summary>
        /// The key the pages ask for, such as "LOGIN".
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// The template's text.
        /// </summary>
        public string FileBody
        {
            get
            {
                lock (_lock)
                {
                    if (!File.Exists(_filePath))
                    {
                        throw new FileNotFoundException(string.Format("Template file of [{0}] not found: {1}", Key, _filePath), _filePath);
                    }
                    DateTime writeTimeUtc = File.GetLastWriteTimeUtc(_filePath);
                    if (_fileBody == null || writeTimeUtc != _readTimeUtc)
                    {
                        _fileBody = File.ReadAllText(_filePath, Encoding.UTF8);
                        _readTimeUtc = writeTimeUtc;
                    }
                    return _fileBody;
                }
            }
        }
    }
}

// Stand-in for the Normalize service's synchronize service (ISynchronizeService): reads the files
// it keeps, block by block.
using System;
using System.IO;
using System.Text;
using torsatra.Common.ServiceInterfaces;

namespace NormalizeService
{
    public class SynchronizeService : MarshalByRefObject, ISynchronizeService
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public string ReadFile(string path, long start, long end, long blockSize)
        {
            string full = Path.IsPathRooted(path) ? path : Path.Combine(Store.Data.Dir, path);
            if (!File.Exists(full)) throw new FileNotFoundException("No such file: " + path, path);
            using (var fs = new FileStream(full, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                if (start < 0) start = 0;
                long stop = Math.Min(Math.Min(end, start + blockSize), fs.Length);
                if (stop <= start) return "";
                byte[] buf = new byte[stop - start];
                fs.Seek(start, SeekOrigin.Begin);
                int read = 0;
                while (read < buf.Length)
                {
                    int n = fs.Read(buf, read, buf.Length - read);
                    if (n <= 0) break;
                    read += n;
                }
                return Encoding.UTF8.GetString(buf, 0, read);
            }
        }
    }
}

/*
 * Tests ZipUtil's archive and byte helpers end to end. A folder's files are zipped, their entry
 * names and one entry's text are read back, and the archive is unpacked again. An in-memory
 * archive with an entry inside a folder is searched by bare file name, and a repeated text is
 * compressed and restored.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using torsatra.Common.Util;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class ZipUtilTests
    {
        [Fact]
        public void ZipsAndUnzipsAFolder()
        {
            // A random folder under the temp path keeps runs apart. The folder is deleted at the
            // end together with the archive and the unpacked copy.
            string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string source = Directory.CreateDirectory(Path.Combine(root, "src")).FullName;
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "b.csv"), "1,2,3");
            string zip = Path.Combine(root, "out.zip");

            ZipUtil.ZipFiles(Directory.GetFiles(source).ToList(), zip);
            // The entry names are sorted before comparing, so the listing order doesn't matter;
            // they carry no folder part.
            Assert.Equal(new[] { "a.txt", "b.csv" }, ZipUtil.ListZipFileEntry(zip).OrderBy(n => n));
            Assert.Equal("1,2,3", ZipUtil.GetEntry(zip, "b.csv"));

            string target = Path.Combine(root, "dst");
            ZipUtil.FastUnZip(zip, target);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
            Directory.Delete(root, true);
        }

        [Fact]
        public void UnzipsAnEntryInsideAFolderByItsFileName()
        {
            var zip = new MemoryStream();
            // IsStreamOwner false keeps the MemoryStream open when the writer is disposed, which
            // also finishes the archive, so the stream can be rewound and read.
            using (var output = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream(zip) { IsStreamOwner = false })
            {
                output.PutNextEntry(new ICSharpCode.SharpZipLib.Zip.ZipEntry("data/b.csv"));
                output.Write(Encoding.UTF8.GetBytes("1,2,3"), 0, 5);
            }
            zip.Position = 0;
            // The entry is stored as data/b.csv but asked for only by its file name.
            using (Stream entry = ZipUtil.UnzipStream(zip, "b.csv"))
            {
                entry.Position = 0;
                Assert.Equal("1,2,3", new StreamReader(entry).ReadToEnd());
            }
        }

        [Fact]
        public void CompressesAndDecompressesBytes()
        {
            // 10 characters repeated 200 times make 2000 bytes of text, which must shrink when
            // packed.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("normalize ", 200)));
            byte[] packed = ZipUtil.Compress(data);
            Assert.True(packed.Length < data.Length);
            Assert.Equal(0x78, packed[0]);
            Assert.Equal(data, ZipUtil.Decompress(packed));
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using torsatra.Common.I18N;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using zlib;

namespace torsatra.Common.Util
{
    /// <summary>
    /// Two uses: a default instance only for the static helpers, or an instance built with a file
    /// name that owns an open ZipOutputStream. The instance ZipFiles(string) needs the file-name
    /// constructor, because the default one leaves the stream null.
    /// </summary>
    public class ZipUtil : IDisposable
    {
        private ZipOutputStream m_zipOutputStream;

        private string m_zipFile;

        public ZipUtil()
        {
        }

        public ZipUtil(string zipFileName)
        {
            m_zipFile = zipFileName;
            if (m_zipOutputStream == null)
            {
                // File.Create overwrites any existing file of that name.
                m_zipOutputStream = new ZipOutputStream(File.Create(m_zipFile));
                // Dynamic writes Zip64 headers only for entries that need them, so small archives
                // stay readable by older tools.
                m_zipOutputStream.UseZip64 = UseZip64.Dynamic;
            }
        }

        ~ZipUtil()
        {
            Dispose(false);
        }

        /// <summary>
        /// Closing the output stream writes the central directory, and until then the file is not a
        /// readable zip. Setting the field to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && m_zipOutputStream != null)
            {
                m_zipOutputStream.Close();
                m_zipOutputStream = null;
            }

            // After Dispose the finalizer has nothing left to close.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adapts a stream to IStaticDataSource for ZipFile.Add. SetStream rewinds so the whole
        /// stream is read, so the stream must be seekable.
        /// </summary>
        public class CustomStaticDataSource : IStaticDataSource
        {
            private Stream _stream;
            public Stream GetSource()
            {
                return _stream;
            }

            public void SetStream(Stream inputStream)
            {
                _stream = inputStream;
                _stream.Position = 0;
            }
        }
        /// <summary>
        /// 取得指定entry的索引
        /// </summary>
        /// <param name="zip">ZipFile</param>
        /// <param name="entryName">entry name,aa/abc.txt</param>
        /// <returns>-1 if entry not exist</returns>
        public static int GetEntryIndex(ZipFile zip, string entryName)
        {
            int entryIndex = -1;
            try
            {
                // The match ignores case and covers the whole entry name, folder part included,
                // e.g. "aa/abc.txt". Any exception also maps to -1, so callers cannot tell a
                // missing entry from a failed lookup.
                entryIndex = zip.FindEntry(entryName, true);
            }
            catch (Exception)
            {
                entryIndex = -1;
            }
            return entryIndex;
        }
        /// <summary>
        /// Opens and closes the archive on each call, so the index only means something to a
        /// ZipFile opened later on the same unchanged file.
        /// </summary>
        public int GetEntryIndexByZip(string zipfile, string entryName)
        {
            int entryIndex = -1;
            ZipFile zip = null;
            try
            {
                zip = new ZipFile(zipfile);
                entryIndex = GetEntryIndex(zip, entryName);
            }
            catch (Exception)
            {
                entryIndex = -1;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
            }

            return entryIndex;
        }
        /// <summary>
        /// 取得指定entry的索引
        /// </summary>
        /// <param name="zipfile">zip file</param>
        /// <param name="entryName">entry name,aa/abc.txt</param>
        /// <returns>-1 if entry not exist</returns>
        public static int GetEntryIndex(string zipfile, string entryName)
        {
            int entryIndex = -1;
            ZipFile zip = null;
            try
            {
                // A missing, locked or non-zip file also gives -1 here.
                zip = new ZipFile(zipfile);
                entryIndex = GetEntryIndex(zip, entryName);
            }
            catch (Exception)
            {
                entryIndex = -1;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
            }

            return entryIndex;
        }

        /// <summary>
        /// Reads one entry as text with StreamReader's default encoding. A missing entry or
        /// unreadable archive throws, but a failure while reading a found entry returns null.
        /// </summary>
        public static string GetEntry(string zipFile, string entryName)
        {

            ZipFile zip = null;
            int entryIndex = -1;
            try
            {
                zip = new ZipFile(zipFile);

                entryIndex = zip.FindEntry(entryName, true);
                if (entryIndex == -1)
                {
                    // Throwing here sends the miss through the catch below, which logs and closes
                    // the archive.
                    throw new Exception(entryName + " file absent.");
                }
            }
            catch (Exception e)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Error(zipFile);
                SOLDERALog.SOLDERALogger.DEFAULT.Error(e);
                entryIndex = -1;
                // The zip is closed here because the finally of the second try is never reached on
                // this path.
                if (zip != null)
                {
                    zip.Close();
                }
                // The caller gets only this generic message, and the cause is written to the log
                // above.
                throw new Exception(entryName + " file absent.");
            }
            string entry = null;
            try
            {
                using (Stream s = zip.GetInputStream(entryIndex))
                {
                    using (TextReader textReader = new StreamReader(s))
                    {
                        entry = textReader.ReadToEnd();
                    }
                }
            }
            catch (Exception e)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Error(e);
                entry = null;
            }
            finally
            {
                if (zip != null)
                {
                    zip.Close();
                }
            }
            return entry;
        }

        /// <summary>
        /// Extract the whole zip file into the target folder.
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="targetFolder"></param>
        public static void FastUnZip(string zipFile, string targetFolder)
        {
            FastZip fz = new FastZip();
            // A null file filter extracts every entry.
            fz.ExtractZip(zipFile, targetFolder, null);
        }

        /// <summary>  
        /// 解压(解压缩字节数组)。  
        /// </summary>  
        /// <param name="inData">要进行解压的字节数组。</param>  
        /// <returns>解压后返回的字节数组。</returns>  
        public static byte[] Decompress(byte[] inData)
        {
            byte[] outData;
            using (MemoryStream mInStream = new MemoryStream())
            {
                // The constructor without a level inflates, so bytes written in come out
                // decompressed in mInStream. Input must be zlib data, such as Compress produces.
                Stream outStream = new ZOutputStream(mInStream);
                outStream.Write(inData, 0, inData.Length);
                (outStream as ZOutputStream).finish();
                outData = mInStream.ToArray();
                outStream.Dispose();
            }
            return outData;
        }

        /// <summary>  
        /// 压缩(压缩字节数组)。  
        /// </summary>  
        /// <param name="inData">要进行压缩的字节数组。</param>  
        /// <returns>压缩后返回的字节数组。</returns>  
        public static byte[] Compress(byte[] inData)
        {
            byte[] outData;
            using (MemoryStream mInStream = new MemoryStream())
            {
                // Z_DEFAULT_COMPRESSION lets zlib choose its default level. Decompress reverses
                // the result.
                Stream outStream = new ZOutputStream(mInStream, zlibConst.Z_DEFAULT_COMPRESSION);
                outStream.Write(inData, 0, inData.Length);
                (outStream as ZOutputStream).finish();
                outData = mInStream.ToArray();
                outStream.Dispose();
            }
            return outData;
        }

        /// <summary>
        /// unzip entry file from zipped file in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zippedStream">Zipped file input stream, e.g. upload zipped file in memory.</param>
        /// <param name="entryFilename">File Name in Zipped file that you want to unzipped from zippedStream.</param>
        /// <returns>File Stream which contain unzipped result, dispose this after use.</returns>
        /// <exception cref="System.InvalidOperationException">No entry found in the <paramref name="zippedStream"/>.</exception>
        public static Stream UnzipStream(Stream zippedStream, string entryFilename)
        {
            // Only the file name is matched, so any folder part of entryFilename is ignored.
            string fileName = Path.GetFileName(entryFilename);

            ZipFile zf = new ZipFile(zippedStream);
            zf.IsStreamOwner = false;
            // Matched by file name, as the loop below matches, so entries inside folders pass.
            if (!zf.Cast<ZipEntry>().Any(e => string.Equals(Path.GetFileName(e.Name), fileName, StringComparison.CurrentCultureIgnoreCase)))
            {
                throw new InvalidOperationException(string.Format(Resource.ZipUtil_DeleteZipStreamEntry_No_entry_found_in_the_zip____0__, fileName));
            }

            zf.Close();

            //position 0 to read
            zippedStream.Position = 0;

            MemoryStream memoryStream = new MemoryStream();
            ZipInputStream zis = new ZipInputStream(zippedStream);
            ZipEntry entry = zis.GetNextEntry();
            while (entry != null)
            {
                string targetFilename = Path.GetFileName(entry.Name);

                // The first entry whose file name matches wins, ignoring case under the current
                // culture. Later duplicates are skipped.
                if (string.Equals(targetFilename, fileName, StringComparison.CurrentCultureIgnoreCase))
                {
                    //set 2k buffer
                    byte[] buffer = new byte[2048];

                    //do the copy
                    StreamUtils.Copy(zis, memoryStream, buffer);
                    break;
                }

                entry = zis.GetNextEntry();
            }

            // The copy leaves Position at the end of the data, so the caller must set it to 0
            // before reading. The stream is empty if the loop matched nothing.
            return memoryStream;
        }

        /// <summary>
        /// update entry file in zipped file that in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zippedStream">Zipped file input stream, e.g. upload zipped file in memory.</param>
        /// <param name="sourceFileList">Source file list to update, add entry if not exist and create new entry in zipped file</param>
        /// <exception cref="System.InvalidOperationException">No entry found in the <paramref name="zippedStream"/>.</exception>
        public static void UpdateZipStreamEntry(Stream zippedStream, List<string> sourceFileList)
        {
            // The stream must be readable, writable and seekable, because CommitUpdate rewrites it
            // in place.
            ZipFile zf = new ZipFile(zippedStream);

            //allow uncompressed file szie great than 2G
            zf.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.On;

            zf.BeginUpdate();

            //need to add if entry not exist.      
            foreach (string sourceFile in sourceFileList)
            {
                // Each source is checked as the loop reaches it, so a missing file throws after
                // earlier ones were queued and CommitUpdate is never called.
                if (!FileUtil.IsFile(sourceFile))
                {
                    throw new InvalidOperationException(string.Format(Resource.ZipUtil_UpdateZipStreamEntry_Source_file_not_found____0__, sourceFile));
                }

                // Entries are stored under the bare file name at the root, so sources with the
                // same name in different folders target the same entry.
                string fileName = Path.GetFileName(sourceFile);

                //always add new record first, do not need check exist, old record will update
                zf.Add(sourceFile, fileName);
            }

            //commit update
            zf.CommitUpdate();

            //position at 0 to read
            zf.IsStreamOwner = false;
            // IsStreamOwner = false keeps Close from closing the caller's stream.
            zf.Close();

            //position at 0 to read
            zippedStream.Position = 0;

        }

        /// <summary>
        /// update entry file in zipped file that in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zippedStream">Zipped file input stream, e.g. upload zipped file in memory.</param>
        /// <param name="sourceFile">Source file to update, add entry if not exist and create new entry in zipped file</param> 
        /// <exception cref="System.InvalidOperationException">No entry found in the <paramref name="zippedStream"/>.</exception>
        public static void UpdateZipStreamEntry(Stream zippedStream, string sourceFile)
        {
            UpdateZipStreamEntry(zippedStream, new List<string> { sourceFile });
        }

        /// <summary>
        /// Delete entry file in zipped file that in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zippedStream">Zipped file input stream, e.g. upload zipped file in memory.</param>
        /// <param name="sourceFileList">Source file list to Delete</param>
        /// <exception cref="System.InvalidOperationException">No entry found in the <paramref name="zippedStream"/>.</exception>
        public static void DeleteZipStreamEntry(Stream zippedStream, List<string> sourceFileList)
        {
            ZipFile zf = new ZipFile(zippedStream);
            
            //allow uncompressed file szie great than 2G
            zf.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.On;

            zf.BeginUpdate();

            foreach (string sourceFile in sourceFileList)
            {

                string fileName = Path.GetFileName(sourceFile);

                // Names are stripped to the file name, so only root-level entries can be deleted.
                // One missing name throws and skips CommitUpdate.
                if (zf.FindEntry(fileName, true) < 0)
                {
                    throw new InvalidOperationException(string.Format(Resource.ZipUtil_DeleteZipStreamEntry_No_entry_found_in_the_zip____0__, fileName));
                }

                zf.Delete(fileName);
            }

            //commit update
            zf.CommitUpdate();

            //position at 0 to read
            zf.IsStreamOwner = false;
            zf.Close();

            //position at 0 to read
            zippedStream.Position = 0;

        }

        /// <summary>
        /// Delete entry file in zipped file that in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zippedStream">Zipped file input stream, e.g. upload zipped file in memory.</param>
        /// <param name="sourceFile">Source file to Delete.</param> 
        /// <exception cref="System.InvalidOperationException">No entry found in the <paramref name="zippedStream"/>.</exception>
        public static void DeleteZipStreamEntry(Stream zippedStream, string sourceFile)
        {
            DeleteZipStreamEntry(zippedStream, new List<string> { sourceFile });
        }

        /// <summary>
        /// List entry in zipped file that in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zippedStream">Zipped file input stream, e.g. upload zipped file in memory.</param>
        /// <returns>List of Entry in zipped file</returns>
        /// <exception cref="System.InvalidOperationException">No entry found in the <paramref name="zippedStream"/>.</exception>
        public static List<string> ListZipStreamEntry(Stream zippedStream)
        {
            ZipFile zf = new ZipFile(zippedStream);
            zf.IsStreamOwner = false;

            List<string> entryList = new List<string>();

            // Enumerates the central directory, so folder entries and full paths are included.
            foreach (ZipEntry zipEntry in zf)
            {
                entryList.Add(zipEntry.Name);
            }
            zf.Close();

            return entryList;
        }

        /// <summary>
        /// List entry(not folder) in zipped file, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="zipfile">Zipped file.</param>
        /// <returns>List of Entry in zipped file</returns> 
        public static List<string> ListZipFileEntry(string zipfile)
        {
            List<string> entryList = new List<string>();
            // Reads local headers one after another from the start of the file. Folder entries are
            // listed too.
            using (ZipInputStream s = new ZipInputStream(File.OpenRead(zipfile)))
            {
                ZipEntry theEntry;
                while ((theEntry = s.GetNextEntry()) != null)
                {
                    entryList.Add(theEntry.Name);
                }
            }
            return entryList;
        }


        /// <summary>
        /// Zip multiple files and stored in memory, use the ICSharpCode.SharpZipLib.Zip.dll
        /// </summary>
        /// <param name="sourceFileList">List of file to zip</param>
        /// <returns>Output zipped file stream in memory</returns>
        /// <exception cref="System.InvalidOperationException">Source file not found.</exception>
        public static Stream ZipStream(List<string> sourceFileList)
        {
            // The caller owns the returned stream. It comes back rewound to position 0.
            MemoryStream memoryStream = new MemoryStream();

            //use the ZipOutputStream object to write a new zip stream
            ZipOutputStream zipOutputStream = new ZipOutputStream(memoryStream);

            //allow uncompressed file szie great than 2G
            zipOutputStream.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Dynamic;

            foreach (string sourceFile in sourceFileList)
            {
                // A missing file throws partway through, and the partly written stream is
                // abandoned.
                if (!FileUtil.IsFile(sourceFile))
                {
                    throw new InvalidOperationException(string.Format(Resource.ZipUtil_ZipStream_File_not_found____0__, sourceFile));
                }

                using (FileStream fs = File.OpenRead(sourceFile))
                {
                    string fileName = Path.GetFileName(sourceFile);
                    //add new entry to output stream
                    ZipEntry entry = new ZipEntry(fileName);
                    // The entry time is the time of zipping, not the source file's time.
                    entry.DateTime = DateTime.Now;
                    zipOutputStream.PutNextEntry(entry);

                    //copy the input data to the output stream
                    StreamUtils.Copy(fs, zipOutputStream, new byte[4096]);

                    // Close the entry from the output stream
                    zipOutputStream.CloseEntry();

                }
            }

            //position at 0 to read
            zipOutputStream.IsStreamOwner = false;
            // Close writes the central directory. Because IsStreamOwner is false, memoryStream
            // stays open and can be returned.
            zipOutputStream.Close();
            memoryStream.Position = 0;

            return memoryStream;
        }


        /// <summary>
        /// Zip multiple files
        /// </summary>
        /// <param name="sourceFileList">List of file to zip</param>
        /// <param name="zippedFileName">Output zipped file name</param>
        /// <exception cref="System.InvalidOperationException">Source file not found.</exception>
        public static void ZipFiles(List<string> sourceFileList, string zippedFileName)
        {
            // Overwrites zippedFileName. Sources are not checked first, so a missing one throws
            // from File.OpenRead with the archive half written.
            using (ZipOutputStream s = new ZipOutputStream(File.Create(zippedFileName)))
            {

                //allow uncompressed file szie great than 2G
                s.UseZip64 = ICSharpCode.SharpZipLib.Zip.UseZip64.Dynamic;

                foreach (string sourceFile in sourceFileList)
                {
                    using (FileStream fs = File.OpenRead(sourceFile))
                    {

                        //设置文件2M一次读取
                        long bufferSize = 2097152;
                        
                        byte[] buffer = null;

                        //文件包含路径
                        int index = Math.Max(sourceFile.LastIndexOf("\\"), sourceFile.LastIndexOf("/"));

                        //truncate absoulte path
                        string fileName = sourceFile.Substring(index + 1, sourceFile.Length - index - 1);
                        //add new entry to output stream
                        ZipEntry entry = new ZipEntry(fileName);
                        entry.DateTime = DateTime.Now;
                        s.PutNextEntry(entry);

                        //读取文件缓冲区
                        for (long i = 1; i <= fs.Length / bufferSize + 1; i++)
                        {

                            if (bufferSize * i < fs.Length)
                            {
                                buffer = new byte[bufferSize];
                                fs.Seek(bufferSize * (i - 1), SeekOrigin.Begin);
                            }
                            else if (fs.Length < bufferSize)
                            {
                                // Files under 2 MB are read whole from position 0, so no Seek is
                                // needed.
                                buffer = new byte[fs.Length];
                            }
                            else
                            {
                                //dynamic buffer size for last buffer
                                buffer = new byte[fs.Length - bufferSize * (i - 1)];
                                fs.Seek(bufferSize * (i - 1), SeekOrigin.Begin);
                            }

                            fs.Read(buffer, 0, buffer.Length);

                            s.Write(buffer, 0, buffer.Length);

                            s.Flush();

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Zip one file
        /// </summary>
        /// <param name="fileName"></param>
        public void ZipFiles(string fileName)
        {
            byte[] buffer = new byte[4096];
            
            //add new entry to output stream
            ZipEntry entry = new ZipEntry(Path.GetFileName(fileName));
            entry.DateTime = DateTime.Now;
            // This entry stays open until the next PutNextEntry or Dispose closes it.
            m_zipOutputStream.PutNextEntry(entry);

            using (FileStream fs = File.OpenRead(fileName))
            {
                entry.Size= fs.Length;

                int sourceBytes;

                //allow file so large then 2G
                do
                {
                    sourceBytes = fs.Read(buffer, 0, buffer.Length);
                    m_zipOutputStream.Write(buffer, 0, sourceBytes);
                } while (sourceBytes > 0);
            }

            // Flush does not finish the archive. Dispose must run before the file is readable.
            m_zipOutputStream.Flush();
        }
    }
}

using System;
using System.Data;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using torsatra.Common.Util;


namespace torsatra.Common.DataPacketExpress
{
    /// <summary>
    /// Data Packet eXpress(DPX)
    /// </summary>
    /// <packet_struc>
    /// DPX;{version);{contentType);{contentEncoding);{contentOriginalLength}[;{content}]
    /// </packet_struc>
    /// <packet_struc_note>
    /// version:               1.0, if big, in the future
    /// contentType:           DataSet, String, or others
    /// contentEncoding:       Normal, when content is not compress; Compress, when content is compress.
    /// contentOriginalLength: the length of orgnial packet before is compress
    /// content:               here is the packet content. 
    /// </packet_struc_note>
    public sealed class DPX
    {
        #region Private member

        /// <summary>
        /// Guide word
        /// </summary>
        private const string GuideWord = "DPX";

        #endregion

        #region Public const value

        /// <summary>
        /// Version 1.0
        /// </summary>
        public const string Version1_0 = "1.0";

        /// <summary>
        /// Content type: DataSet
        /// </summary>
        public const string ContentTypeDataSet = "DataSet";

        /// <summary>
        /// Content type: String
        /// </summary>
        public const string ContentTypeString = "String";

        /// <summary>
        /// Content encoding: normal
        /// </summary>
        public const string ContentEncodingNormal = "Normal";

        /// <summary>
        /// Content encoding: compress
        /// </summary>
        public const string ContentEncodingCompress = "Compress";

        #endregion


        #region Private const value

        /// <summary>
        /// Separator
        /// </summary>
        private const string Separator = ";";

        /// <summary>
        /// if the length of packet then this length, and will compress it auto.
        /// </summary>
        private const long MinLength4AutoCompress = 102400; // 100K


        #region Compress DLL

        #region C++ Interface
        // int compress      (Bytef *dest,   uLongf *destLen, const Bytef *source, uLong sourceLen);
        // int compress2     (Bytef *dest,   uLongf *destLen, const Bytef *source, uLong sourceLen,
        //                                   int level);
        // int uncompress    (Bytef *dest,   uLongf *destLen, const Bytef *source, uLong sourceLen);
        // uLong is 64 bits on Linux (LP64), hence ulong below; Mono maps zlib1.dll to libz.so.1.
        #endregion

        /// <summary>
        /// compress function
        /// </summary>
        /// <param name="dest">Dest Buffer</param>
        /// <param name="destLen">Dest Buffer Length</param>
        /// <param name="source">Source Buffer</param>
        /// <param name="sourceLen">Source Buffer Length</param>
        /// <returns>execute result</returns>
        [DllImport("zlib1.dll", EntryPoint = "compress", CallingConvention = CallingConvention.Cdecl)]
        private static extern short compress(IntPtr dest, ref ulong destLen, IntPtr source, ulong sourceLen);


        /// <summary>
        /// Uncompress function
        /// </summary>
        /// <param name="dest">Dest Buffer</param>
        /// <param name="destLen">Dest Buffer Length</param>
        /// <param name="source">Source Buffer</param>
        /// <param name="sourceLen">Source Buffer Length</param>
        /// <returns>execute result</returns>
        [DllImport("zlib1.dll", EntryPoint = "uncompress", CallingConvention = CallingConvention.Cdecl)]
        private static extern short uncompress(IntPtr dest, ref ulong destLen, IntPtr source, ulong sourceLen);
        #endregion

        #endregion

        #region Constructor
        /// <summary>
        /// DPX class private constructor, as tool class can not inscance, 
        /// so this constructor is private and modify range is private too.
        /// </summary>
        private DPX()
        {
        }

        #endregion

        #region Pack DataSet

        /// <summary>
        /// convert DataSet to DataPacket
        /// </summary>
        /// <param name="dataSet">DataSet</param>
        /// <returns>Data Packet string</returns>
        public static string Pack(DataSet dataSet)
        {
            // The wrapper only logs the failure to the event log and then rethrows, so callers
            // still see the exception.
            try
            {
                return PackDataSetCore(dataSet);
            }
            catch (Exception ex)
            {
                TorsatraEventLog.WriteEntry("Pack DataSet failed.", ex);

                // Rethrowing with "throw ex" resets the stack trace to this line, so the logged
                // entry is the one that still holds the original trace.
                throw ex;
            }
        }

        /// <summary>
        /// core of pack dataset
        /// </summary>
        /// <param name="dataSet">dataset</param>
        /// <returns>pack string</returns>
        private static string PackDataSetCore(DataSet dataSet)
        {
            // A null DataSet gives a null packet rather than an exception, and Unpack turns a null
            // or empty packet back into null.
            if (dataSet == null)
            {
                return null;
            }

            MemoryStream memStream = new MemoryStream();

            // if the dataset type is runtime type, convert it to employ DataSet
            if (dataSet.GetType() != typeof(System.Data.DataSet))
            {
                // A derived DataSet type is merged into a plain DataSet first, so the XML written
                // holds only the schema and data and can be read back into a plain DataSet on the
                // other side.
                using (System.Data.DataSet ds = new System.Data.DataSet(dataSet.DataSetName))
                {
                    ds.Merge(dataSet);
                    ds.WriteXml(memStream, XmlWriteMode.WriteSchema);
                }
            }
            else
            {
                // RemotingFormat only affects binary serialization; the packet content is always
                // the XML written with its schema.
                dataSet.RemotingFormat = SerializationFormat.Binary;
                dataSet.WriteXml(memStream, XmlWriteMode.WriteSchema);
            }


            memStream.Flush();

            // get the content of dataset
            byte[] contentBuffer = memStream.ToArray();
            memStream.Close();
            memStream = null;

            // The length is taken before any compression because it goes into the header, and
            // Unpack uses it to size the buffer it decompresses into.
            int contentOriginalLength = contentBuffer.Length;


            // if the content length is less then MinLength4AutoCompress, don't compress it.
            if (contentOriginalLength > MinLength4AutoCompress)
            {
                // compress now
                byte[] source = contentBuffer;
                // Only payloads larger than 102400 bytes reach this branch; one of exactly 102400
                // bytes is sent uncompressed.
                uint sourceLen = (uint)source.Length;

                // Calculate destination length.
                ulong destLen = (uint)Math.Ceiling(1.001 * sourceLen) + 12;
                // The buffer is sized as 0.1% over the source plus 12 bytes, the bound zlib states
                // for compress. For example, 200000 source bytes give a 200212-byte buffer.
                byte[] dest = new byte[destLen];

                // Compress...
                Compress(ref dest, ref destLen, source, sourceLen);

                // Only the first destLen bytes are encoded, because compress rewrites destLen to
                // the actual compressed size. The zlib result code returned by Compress is not
                // checked here.
                string dataPacket = Convert.ToBase64String(dest, 0, (int)destLen);

                string contentEncoding = ContentEncodingCompress;

                source = null;
                dest = null;

                contentBuffer = null;

                // make data packet
                return MakeDataPacket(Version1_0, ContentTypeDataSet, contentEncoding, contentOriginalLength, dataPacket);
            }
            else
            {
                // don't compress it, make data packet
                string dataPacket = Convert.ToBase64String(contentBuffer);
                string contentEncoding = ContentEncodingNormal;
                contentBuffer = null;

                // The content is Base64, so it cannot hold the ';' separator, and everything after
                // the fifth separator can be read as content.
                return MakeDataPacket(Version1_0, ContentTypeDataSet, contentEncoding, contentOriginalLength, dataPacket);
            }
        }

        #endregion

        #region Pack Text


        /// <summary>
        /// convert string to DataPacket
        /// </summary>
        /// <param name="text">string</param>
        /// <returns>Data Packet string</returns>
        public static string Pack(string text)
        {
            try
            {
                return PackTextCore(text);
            }
            catch (Exception ex)
            {
                TorsatraEventLog.WriteEntry("Pack string failed.", ex);

                throw ex;
            }
        }



        /// <summary>
        /// core of pack text
        /// </summary>
        /// <param name="text">text</param>
        /// <returns>pack string</returns>
        private static string PackTextCore(string text)
        {
            if (text == null)
            {
                return null;
            }

            // The original length is counted in UTF-8 bytes, not characters, so both the
            // compression threshold and the header value are measured in bytes.
            byte[] contentBuffer = Encoding.UTF8.GetBytes(text);
            int contentOriginalLength = contentBuffer.Length;

            // if the content length is less then MinLength4AutoCompress, don't compress it.
            if (contentOriginalLength > MinLength4AutoCompress)
            {
                // compress now
                byte[] source = contentBuffer;
                uint sourceLen = (uint)source.Length;

                // Calculate destination length.
                ulong destLen = (uint)Math.Ceiling(1.001 * sourceLen) + 12;
                byte[] dest = new byte[destLen];

                // Compress...
                Compress(ref dest, ref destLen, source, sourceLen);

                // Only the first destLen bytes are encoded, because compress rewrites destLen to
                // the actual compressed size.
                string dataPacket = Convert.ToBase64String(dest, 0, (int)destLen);

                string contentEncoding = ContentEncodingCompress;

                source = null;
                dest = null;

                contentBuffer = null;


                // make data packet
                return MakeDataPacket(Version1_0, ContentTypeString, contentEncoding, contentOriginalLength, dataPacket);
            }
            else
            {
                // don't compress it, make data packet
                string dataPacket = Convert.ToBase64String(contentBuffer);
                string contentEncoding = ContentEncodingNormal;
                contentBuffer = null;

                // Packet layout: "DPX;1.0;String;Normal;{byte count};{Base64}". The reader takes
                // the four fields before the content by searching for ';'.
                return MakeDataPacket(Version1_0, ContentTypeString, contentEncoding, contentOriginalLength, dataPacket);
            }
        }

        #endregion

        #region MakeDataPacket

        /// <summary>
        /// Make Data Packet
        /// </summary>
        /// <param name="version"> Data Packet Version</param>
        /// <param name="contentType">Content type</param>
        /// <param name="contentEncoding">Content encoding</param>
        /// <param name="contentOriginalLength">Content length</param>
        /// <param name="content">content</param>
        /// <returns>Data Packet string</returns>
        private static string MakeDataPacket(string version, string contentType, string contentEncoding, int  contentOriginalLength, string content)
        {
            // create packet device
            int capacity = 10; // 5 separator and others ex.
            // The capacity is only a presize hint. Six fixed characters, three for "DPX" and five
            // separators, fit inside the 10 that was reserved.
            capacity += version.Length;
            capacity += contentType.Length;
            capacity += contentEncoding.Length;
            capacity += contentOriginalLength.ToString().Length;
            capacity += content.Length;


            StringBuilder buffer = new StringBuilder(capacity);

            buffer.Append(GuideWord);
            buffer.Append(Separator);
            buffer.Append(version); 
            buffer.Append(Separator);
            buffer.Append(contentType);
            buffer.Append(Separator);
            buffer.Append(contentEncoding);
            buffer.Append(Separator);
            // The length is written with the current culture's integer format, and Unpack reads it
            // back with int.Parse.
            buffer.Append(contentOriginalLength);
            buffer.Append(Separator);
            buffer.Append(content);

            // make a data packet
            return buffer.ToString();
        }

        #endregion

        #region Unpack
        /// <summary>
        /// convert DataPacket to Object( DataSet or string)
        /// </summary>
        /// <param name="dpx">DataPacket</param>
        /// <returns>DataSet or string object</returns>
        public static object Unpack(string dpx)
        {
             try
            {
                return UnpackCore(dpx);
            }
            catch (Exception ex)
            {
                TorsatraEventLog.WriteEntry("Unpack failed.", ex);

                throw ex;
            }
        }


        /// <summary>
        /// core of unpack
        /// </summary>
        /// <param name="dpx">dpx string</param>
        /// <returns>dataset or string</returns>
        private static object UnpackCore(string dpx)
        {
            // A null or empty packet yields null, matching what Pack returns for null input.
            if (string.IsNullOrEmpty(dpx))
            {
                return null;
            }

            // check whether it is DPX packet
            if (! dpx.StartsWith(GuideWord))
            {
                // Only the leading "DPX" is checked. A wrong separator or a missing field shows up
                // later, as an exception from IndexOf or Substring.
                throw new ArgumentException("Bad data packet!");
            }


            // start unpack
            int tepIndex = GuideWord.Length + Separator.Length;

            // get version
            int index = dpx.IndexOf(Separator, tepIndex);
            // The version is read but never checked, so a packet with any version is decoded the
            // same way.
            string version = dpx.Substring(tepIndex, index - tepIndex);
            tepIndex = index + Separator.Length;


            // get content type
            index = dpx.IndexOf(Separator, tepIndex);
            string contentType = dpx.Substring(tepIndex, index - tepIndex);
            tepIndex = index + Separator.Length;


            // get content encoding
            index = dpx.IndexOf(Separator, tepIndex);
            string contentEncoding = dpx.Substring(tepIndex, index - tepIndex);
            tepIndex = index + Separator.Length;


            // get content original length
            index = dpx.IndexOf(Separator, tepIndex);
            string contentOriginalLength = dpx.Substring(tepIndex, index - tepIndex);
            // int.Parse throws on a non-numeric or out-of-range length, and that exception is
            // logged by Unpack.
            int contentOriginalLengthInt = int.Parse(contentOriginalLength);
            tepIndex = index + Separator.Length;


            // get content
            string dataPacket = dpx.Substring(tepIndex);
            byte[] contentBuffer = Convert.FromBase64String(dataPacket);
            int contentLength = contentBuffer.Length;


            // get Content
            if (contentEncoding == ContentEncodingCompress)
            {
                // uncompress first
                byte[] source = contentBuffer;
                uint sourceLen = (uint)source.Length;

                // deflate cannot expand data by more than about 1032:1, so a larger original length is not genuine
                if (contentOriginalLengthInt < 0 || (long)contentOriginalLengthInt > (long)sourceLen * 1032L)
                {
                    throw new ArgumentException("Bad data packet!");
                }

                // The buffer is sized from the header. uncompress fails if the data expands beyond
                // this size, and otherwise writes the real size back into destLen.
                ulong destLen = (uint)contentOriginalLengthInt;
                byte[] dest = new byte[destLen];

                if (Uncompress(ref dest, ref destLen, source, sourceLen) != 0)
                {
                    throw new ArgumentException("Bad data packet!");
                }

                contentBuffer = dest;
                // The content length is taken from destLen as rewritten by uncompress, so a
                // shorter result is not padded with trailing zeros.
                contentLength = (int)destLen;

                source = null;
                dest = null;
            }


            // return content type
            if (contentType == ContentTypeDataSet)
            {
                MemoryStream memStream = new MemoryStream(contentBuffer, 0, contentLength);

                DataSet ds = new DataSet();
                // ReadSchema rebuilds the tables from the schema that Pack embedded; the result is
                // always a plain DataSet, never the caller's derived type.
                ds.ReadXml(memStream, XmlReadMode.ReadSchema);
                memStream.Close();
                memStream = null;

                contentBuffer = null;

                return ds;
            }
            else if (contentType == ContentTypeString)
            {
                return Encoding.UTF8.GetString(contentBuffer, 0, contentLength);
            }
            else
            {
                // Only the two known content types are accepted. Anything else fails after the
                // content has already been decoded.
                throw new InvalidOperationException("Bad Content Type : " + contentType + "!");
            }
        }
        
        #endregion

        #region Compress and Uncompress

        /// <summary>
        /// Compress a buffer, it will call the compress function of ZLib Dynamic Link Library.
        /// </summary>
        /// <param name="dest">Buffer for compressed data.</param>
        /// <param name="destLen">Restrictive byte count for compressed data. Updated when compression is performed.</param>
        /// <param name="source">Buffer containing uncompressed data.</param>
        /// <param name="sourceLen">Size of uncompressed data.</param>
        /// <returns>zlib result code, 0 on success</returns>
        private static short Compress(ref byte[] dest, ref ulong destLen, byte[] source, uint sourceLen)
        {
            GCHandle handleDest;
            GCHandle handleSource;
            // Both arrays are pinned so the garbage collector cannot move them while native zlib
            // holds raw pointers to them.
            handleDest = GCHandle.Alloc(dest, GCHandleType.Pinned);
            handleSource = GCHandle.Alloc(source, GCHandleType.Pinned);
            try
            {
                return compress(handleDest.AddrOfPinnedObject(), ref destLen, handleSource.AddrOfPinnedObject(), sourceLen);
            }
            finally
            {
                // The handles are freed in a finally block so the pins are released even if the
                // native call throws.
                handleSource.Free();
                handleDest.Free();
            }
        }


        /// <summary>
        /// Uncompress a buffer, it will call the uncompress function of ZLib Dynamic Link Library.
        /// </summary>
        /// <param name="dest">Buffer for decompressed data.</param>
        /// <param name="destLen">Restrictive byte count for decompressed data. Updated when decompression is performed.</param>
        /// <param name="source">Buffer containing compressed data.</param>
        /// <param name="sourceLen">Size of compressed data.</param>
        /// <returns>zlib result code, 0 on success</returns>
        private static short Uncompress(ref byte[] dest, ref ulong destLen, byte[] source, uint sourceLen)
        {
            GCHandle handleDest;
            GCHandle handleSource;
            // Both arrays stay pinned during the native call; the finally block below releases
            // them on every path.
            handleDest = GCHandle.Alloc(dest, GCHandleType.Pinned);
            handleSource = GCHandle.Alloc(source, GCHandleType.Pinned);
            try
            {
                return uncompress(handleDest.AddrOfPinnedObject(), ref destLen, handleSource.AddrOfPinnedObject(), sourceLen);
            }
            finally
            {
                handleSource.Free();
                handleDest.Free();
            }
        }

        #endregion
    }
}

/*
 * Round-trip tests for DPX, which turns a DataSet or a string into a text packet and back. The
 * packet starts with a semicolon-separated header ("DPX", "1.0", the kind, Normal or Compress, and
 * for strings a byte count). The tests check when packing switches to compression, that null
 * passes through, and which exception type each malformed packet raises.
 */
using System;
using System.Data;
using System.Text;
using torsatra.Common.DataPacketExpress;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class DataPacketTests
    {
        /// <summary>
        /// The last row of Table(n) has id n-1 and name "host-(n-1)", which is what the round trip
        /// checks. For example, Table(3) ends with 2 and "host-2".
        /// </summary>
        static DataSet Table(int rows)
        {
            var set = new DataSet("inventory");
            DataTable table = set.Tables.Add("machine");
            table.Columns.Add("id", typeof(int));
            table.Columns.Add("name", typeof(string));
            for (int i = 0; i < rows; i++) table.Rows.Add(i, "host-" + i);
            return set;
        }

        [Theory]
        [InlineData(3, "Normal")]
        [InlineData(5000, "Compress")]
        public void PacksAndUnpacksADataSet(int rows, string encoding)
        {
            // Three rows are expected to stay Normal, while 5000 rows are expected to be
            // compressed.
            string packet = DPX.Pack(Table(rows));
            Assert.StartsWith("DPX;1.0;DataSet;" + encoding + ";", packet);

            // Unpack returns object, so the result is cast back to DataSet.
            DataTable table = ((DataSet)DPX.Unpack(packet)).Tables["machine"];
            Assert.Equal(rows, table.Rows.Count);
            Assert.Equal(rows - 1, table.Rows[rows - 1]["id"]);
            Assert.Equal("host-" + (rows - 1), table.Rows[rows - 1]["name"]);
        }

        /// <summary>
        /// Compression starts above 102400 bytes: exactly 102400 stays Normal, and 102401 is
        /// compressed.
        /// </summary>
        [Theory]
        [InlineData(102400, "Normal")]
        [InlineData(102401, "Compress")]
        public void PacksAndUnpacksAStringCompressingAbove100K(int bytes, string encoding)
        {
            // The text starts with é, which is two bytes in UTF-8, so the header's count is in
            // UTF-8 bytes, not chars. For bytes = 102400, the loop stops at 102399 chars: 2 +
            // 102398 = 102400 bytes.
            var text = new StringBuilder("\u00e9");
            for (int i = 0; text.Length < bytes - 1; i++) text.Append((char)('a' + i * 7 % 26));
            string packet = DPX.Pack(text.ToString());
            Assert.StartsWith("DPX;1.0;String;" + encoding + ";" + bytes + ";", packet);
            Assert.Equal(text.ToString(), DPX.Unpack(packet));
        }

        [Fact]
        public void NullPacksToNullAndBack()
        {
            // A cast picks each Pack overload, since a bare null would be ambiguous.
            Assert.Null(DPX.Pack((string)null));
            Assert.Null(DPX.Pack((DataSet)null));
            Assert.Null(DPX.Unpack(""));
        }

        /// <summary>
        /// The cases are a wrong first field (ArgumentException), an unknown kind "Image"
        /// (InvalidOperationException), a count that is not a number (FormatException), and a
        /// compressed packet that declares 999999 bytes (ArgumentException).
        /// </summary>
        [Theory]
        [InlineData("XYZ;1.0;String;Normal;1;YQ==", typeof(ArgumentException))]
        [InlineData("DPX;1.0;Image;Normal;1;YQ==", typeof(InvalidOperationException))]
        [InlineData("DPX;1.0;String;Normal;one;YQ==", typeof(FormatException))]
        [InlineData("DPX;1.0;String;Compress;999999;eJxLBAAAYgBi", typeof(ArgumentException))]
        public void RefusesABadPacket(string packet, Type error)
        {
            // Assert.IsType needs the exact type, so a subclass such as ArgumentNullException
            // would fail. If nothing is thrown, Record.Exception gives null and the assertion
            // fails too.
            Assert.IsType(error, Record.Exception(() => DPX.Unpack(packet)));
        }
    }
}

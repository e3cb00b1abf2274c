/*
 * Exercises the delimited text format. FTFormatter holds the delimiter and text qualifier and
 * decodes a line into cells, FTWriter and FTReader use it to write and read FTRow rows, and the
 * formatter can also choose a delimiter from a sample. Malformed quotes are counted in DecodeWarns
 * instead of failing the decode. Settings where the delimiter and qualifier clash are refused with
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using torsatra.Common.IO;
using Xunit;

namespace SOLDERA.Tests.Common
{
    public class FlatFileTests
    {
        static FTFormatter Format(string delimiter, string qualifier = null)
        {
            return new FTFormatter { Delimiter = delimiter, TextQualifier = qualifier };
        }

        /// <summary>
        /// FTRow is enumerated cell by cell, so copying it into a list lets xUnit compare it with
        /// an array.
        /// </summary>
        static List<string> Cells(FTRow row)
        {
            var cells = new List<string>();
            foreach (string cell in row) cells.Add(cell);
            return cells;
        }

        [Fact]
        public void WritesAndReadsRowsOfAFile()
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            var format = Format(";", "\"");
            using (var writer = new FTWriter(file, format))
            {
                writer.WriteRow(new[] { "id", "name" });
                writer.WriteRow(new FTRow());
                writer.WriteRow(new[] { "1", "say \"hi\"; bye" });
            }
            // Every cell is quoted and an embedded quote is doubled, which keeps the semicolon
            // inside the cell. The empty row wrote no line. Line endings are normalised because
            // the writer may use CRLF.
            Assert.Equal("\"id\";\"name\"\n\"1\";\"say \"\"hi\"\"; bye\"\n", File.ReadAllText(file).Replace("\r\n", "\n"));

            var rows = new List<List<string>>();
            using (var reader = new FTReader(file, format))
            {
                for (FTRow row = reader.ReadRow(); row != null; row = reader.ReadRow()) rows.Add(Cells(row));
            }
            Assert.Equal(new[] { "id", "name" }, rows[0]);
            Assert.Equal(new[] { "1", "say \"hi\"; bye" }, rows[1]);
            // Exactly two rows means the empty row left nothing behind to read.
            Assert.Equal(2, rows.Count);
            File.Delete(file);
        }

        /// <summary>
        /// With the two-character delimiter ::, a::::b:c gives a, an empty cell and b:c, and a
        /// single : is plain text. A doubled '' inside quotes is one quote. Text after a closing
        /// quote is kept but counts one warning, as does an unclosed quote. A quote inside an
        /// unquoted cell is plain text. With no delimiter the whole line is one cell.
        /// </summary>
        [Theory]
        [InlineData("::", null, "a::::b:c", "a||b:c", 0)]
        [InlineData(",", "'", "'a''b',c", "a'b|c", 0)]
        [InlineData(",", "'", "'ab'x,c", "abx|c", 1)]
        [InlineData(",", "'", "'ab'x", "abx", 1)]
        [InlineData(",", "'", "'open", "open", 1)]
        [InlineData(",", "'", "a'b,'c'", "a'b|c", 0)]
        [InlineData(null, "'", "a,b", "a,b", 0)]
        public void DecodesCellsAndCountsMalformedQuotes(string delimiter, string qualifier, string line, string cells, int warns)
        {
            var format = Format(delimiter, qualifier);
            Assert.Equal(cells.Split('|'), Cells(format.Decode(line)));
            Assert.Equal(warns, format.DecodeWarns);
        }

        [Fact]
        public void RefusesADelimiterEqualToTheQualifierAndALongQualifier()
        {
            // A qualifier equal to the delimiter is refused whichever of the two is set second. A
            // qualifier longer than one character is refused too.
            Assert.Throws<ArgumentException>(() => new FTFormatter { Delimiter = "," }.TextQualifier = ",");
            Assert.Throws<ArgumentException>(() => new FTFormatter { TextQualifier = "," }.Delimiter = ",");
            Assert.Throws<ArgumentException>(() => new FTFormatter { TextQualifier = "ab" });
        }

        [Fact]
        public void ReaderJoinsAQuotedCellOverLinesAndSkipsEmptyRows()
        {
            // The first line holds two empty quoted cells and is skipped as an empty row. The
            // quoted a and b span two lines and are joined with a space. Quoting is optional per
            // cell.
            var reader = new FTReader(new StringReader("\"\",\"\"\n\"a\nb\",\"c\"\n\"d\",e\nf,g\n"), Format(",", "\""));
            Assert.Equal(new[] { "a b", "c" }, Cells(reader.ReadRow()));
            Assert.Equal(new[] { "d", "e" }, Cells(reader.ReadRow()));
            Assert.Equal(new[] { "f", "g" }, Cells(reader.ReadRow()));
            Assert.Null(reader.ReadRow());
        }

        [Fact]
        public void TextFieldParserPathTrimsAndSplitsOnAnyDelimiter()
        {
            // On this path every listed delimiter splits, unquoted cells are trimmed and quoted
            // commas stay inside their cell. The line made only of delimiters is skipped as empty.
            var format = new FTFormatter { DelimiterArr = new[] { ",", ";" }, UseTextFieldParser = true };
            var reader = new FTReader(new StringReader(" a ;\"b,c\", d\n;,\n"), format);
            Assert.Equal(new[] { "a", "b,c", "d" }, Cells(reader.ReadRow()));
            Assert.Null(reader.ReadRow());
        }

        /// <summary>
        /// ReduceDelimiter keeps the candidate that splits every sampled row into the same count,
        /// preferring more columns, stores it in Delimiter and empties DelimiterArr. In a;b;c, ;
        /// gives 3 columns and , gives 1. In a,b,c;d, , gives 3 and ; gives 2. In a;b,c, , gives 2
        /// then 1, which is unequal, so ; wins.
        /// </summary>
        [Theory]
        [InlineData("a;b;c\n1;2;3\n", ";")]
        [InlineData("a,b,c;d\n1,2,3;4\n", ",")]
        [InlineData("a;b,c\n1;2\n", ";")]
        public void PicksTheDelimiterEveryRowAgreesOnWithTheMostColumns(string text, string expected)
        {
            var format = new FTFormatter { DelimiterArr = new[] { ",", ";" } };
            format.ReduceDelimiter(new MemoryStream(Encoding.UTF8.GetBytes(text)), Encoding.UTF8);
            Assert.Equal(expected, format.Delimiter);
            Assert.Empty(format.DelimiterArr);
        }

        [Fact]
        public void RefusesWhenNoDelimiterGivesEqualRows()
        {
            // Rows of two and three cells agree on no delimiter, which gives ArgumentException. A
            // formatter with no candidates throws a plain Exception.
            var format = new FTFormatter { DelimiterArr = new[] { "," } };
            var sample = new MemoryStream(Encoding.UTF8.GetBytes("a,b\n1,2,3\n"));
            Assert.Throws<ArgumentException>(() => format.AssertDelimiter(sample, Encoding.UTF8));
            Assert.Throws<Exception>(() => new FTFormatter().AssertDelimiter(sample, Encoding.UTF8));
        }
    }
}

/*
 * Splits text lines into FTRow cells and joins cells back into lines, using an optional delimiter
 * and an optional one-character text qualifier. Decode picks one of three paths. With no delimiter
 * the whole line becomes one cell; with no qualifier the line is split plainly; with a qualifier a
 * cursor-driven scanner runs, and its position lives in instance fields shared by the D_ helpers.
 * Encode is the inverse: it wraps every cell in the qualifier and doubles any qualifier inside a
 * cell. AssertDelimiter samples the start of a stream, decodes up to five rows with each candidate
 * delimiter and keeps one whose rows all split into the same column count. ReduceDelimiter then
 * fixes that choice on this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;

namespace torsatra.Common.IO
{
    public class FTFormatter
    {
        /// <summary>
        /// Candidate delimiters tried by AssertDelimiter alongside Delimiter; ReduceDelimiter
        /// empties it once one is chosen.
        /// </summary>
        private string[] m_DelimiterArr = new string[0];

        private string m_delimiter;
        /// <summary>
        /// Empty input is stored as null, which makes Decode return the whole line as one cell and
        /// Encode join cells with nothing between them. A value equal to the current qualifier is
        /// rejected, so the qualifier character can never also end a cell.
        /// </summary>
        public string Delimiter
        {
            get
            {
                return m_delimiter;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    m_delimiter = null;
                }
                else if (string.Equals(value, TextQualifier))
                {
                    throw new ArgumentException("Bad format, delimiter equals text qualifier");
                }
                else
                {
                    m_delimiter = value;
                }
            }
        }

        public string[] DelimiterArr
        {
            get
            {
                return m_DelimiterArr;
            }
            set
            {
                m_DelimiterArr = value;
            }
        }

        /// <summary>
        /// Qualifier character; it only counts while m_useTextQualifier is true, because clearing
        /// TextQualifier resets the flag but leaves the old character here.
        /// </summary>
        private char m_textQualifier;
        private bool m_useTextQualifier;
        public bool UseTextQualifier
        {
            get
            {
                return m_useTextQualifier;
            }
        }

        /// <summary>
        /// Only stored here and copied to the probe formatter in AssertDelimiter.
        /// </summary>
        private bool m_useTextFieldParser;
        public bool UseTextFieldParser
        {
            get
            {
                return m_useTextFieldParser;
            }
            set
            {
                m_useTextFieldParser = value;
            }
        }

        /// <summary>
        /// Accepts null or empty to turn qualifying off, or exactly one character such as a double
        /// quote. Longer strings throw, and a character equal to Delimiter throws before any field
        /// changes, so a failed set leaves the old qualifier in force.
        /// </summary>
        public string TextQualifier
        {
            get
            {
                if (m_useTextQualifier)
                {
                    return char.ToString(m_textQualifier);
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    m_useTextQualifier = false;
                }
                else if (value.Length == 1)
                {
                    if (string.Equals(value, Delimiter))
                    {
                        throw new ArgumentException("Bad format, delimiter equals text qualifier");
                    }
                    m_textQualifier = value[0];
                    m_useTextQualifier = true;
                }
                else
                {
                    throw new ArgumentException("Bad text qualifier, text qualifier too long");
                }
            }
        }

        /// <summary>
        /// Sentinel that D_CharAt returns outside the line; as an int it cannot collide with any
        /// char value, which ranges from 0 to 65535.
        /// </summary>
        private static readonly int EOL = -1;

        /// <summary>
        /// Counts malformed quoted cells seen by Decode: an unclosed qualifier, or text between a
        /// closing qualifier and the next delimiter. It keeps growing across calls until
        /// ResetDecodeWarns.
        /// </summary>
        private int m_decodeWarns;
        public bool DecodeWarning
        {
            get
            {
                return m_decodeWarns > 0;
            }
        }
        public int DecodeWarns
        {
            get
            {
                return m_decodeWarns;
            }
        }
        public void ResetDecodeWarns()
        {
            m_decodeWarns = 0;
        }

        /// <summary>
        /// A null line yields a row with zero cells, while an empty line yields one empty cell on
        /// every path.
        /// </summary>
        public FTRow Decode(string line)
        {
            FTRow r0 = new FTRow();
            if (line != null)
            {
                if (string.IsNullOrEmpty(Delimiter))
                {
                    r0.Add(line);
                }
                else if (m_useTextQualifier)
                {
                    D_UseTextQualifier(line, r0);
                }
                else
                {
                    D_NonUseTextQualifier(line, Delimiter, r0);
                }
            }
            return r0;
        }

        /*非有文本修饰符的字符串分解*/
        private static void D_NonUseTextQualifier(string line, string delimiter, FTRow ftRow)
        {
            // Cuts the line at each occurrence of the delimiter, searching from just past the
            // previous match. Adjacent delimiters give empty cells and a trailing delimiter gives
            // a final empty cell: "a,,b," with "," yields a, "", b, "". The delimiter must be
            // non-empty, which Decode ensures, because IndexOf with an empty string would match at
            // index_st every time.
            int delimiterLength = delimiter.Length;
            int index_st = 0;
            while (true)
            {
                int index_en = line.IndexOf(delimiter, index_st);
                if (index_en == -1)
                {
                    string cellValue = line.Substring(index_st);
                    ftRow.Add(cellValue);
                    break;
                }
                else
                {
                    string cellValue = line.Substring(index_st, index_en - index_st);
                    ftRow.Add(cellValue);
                    index_st = index_en + delimiterLength;
                }
            }
        }
        /// <summary>
        /// Scanner state for D_UseTextQualifier and its helpers: the line, its length and the index
        /// of the next unread character. Because it lives on the instance, one Decode must finish
        /// before another starts on the same formatter.
        /// </summary>
        private string m_line;
        private int m_length;
        private int m_curIndex;
        /// <summary>
        /// Reads the line as cell, then (delimiter cell) repeated. Each cell routine leaves
        /// m_curIndex on the delimiter that ends the cell, or at the line's end, and D_DE steps
        /// over that delimiter. For "a," the first cell is a; after the comma is skipped the cursor
        /// equals the length, yet D_CELL runs once more and adds an empty cell.
        /// </summary>
        private void D_UseTextQualifier(string line, FTRow ftRow)
        {
            m_line = line;
            m_length = line.Length;
            m_curIndex = 0;
            D_CELL(ftRow);
            while (!D_IsEOL())
            {
                D_DE();
                D_CELL(ftRow);
            }
        }
        /// <summary>
        /// Returns the character as an int, or EOL when index is outside the line, so callers can
        /// look one past the end without range checks.
        /// </summary>
        private static int D_CharAt(string line, int index)
        {
            if (index >= 0 && index < line.Length)
            {
                return line[index];
            }
            else
            {
                return EOL;
            }
        }
        private bool D_IsEOL()
        {
            return m_curIndex >= m_length;
        }
        private void D_DE()
        {
            //Delimiter
            int delimiterSize = Delimiter.Length;
            m_curIndex += delimiterSize;
        }
        /// <summary>
        /// Chooses the scanner by the first character of the cell: only a cell that starts with the
        /// qualifier is read as quoted, and a qualifier later in a cell stays ordinary text. At the
        /// end of the line D_CharAt gives EOL, which never equals a char, so the unquoted path adds
        /// an empty cell.
        /// </summary>
        private void D_CELL(FTRow ftRow)
        {
            int c = D_CharAt(m_line, m_curIndex);
            if (c == m_textQualifier)
            {
                D_CELL_TQ(ftRow);
            }
            else
            {
                D_CELL_NTQ(ftRow);
            }
        }
        /// <summary>
        /// Takes everything up to the next delimiter, or to the end, and leaves the cursor on that
        /// delimiter rather than past it, since the caller's D_DE does the skip.
        /// </summary>
        private void D_CELL_NTQ(FTRow ftRow)
        {
            int delimiterIndex = m_line.IndexOf(Delimiter, m_curIndex);
            if (delimiterIndex == -1)
            {
                string line = m_line.Substring(m_curIndex);
                ftRow.Add(line);
                m_curIndex = m_length;
            }
            else
            {
                string line = m_line.Substring(m_curIndex, delimiterIndex - m_curIndex);
                ftRow.Add(line);
                m_curIndex = delimiterIndex;
            }
        }
        /// <summary>
        /// Reads a quoted cell, starting at its opening qualifier. Inside, a doubled qualifier
        /// stands for one qualifier character. A single qualifier closes the cell when the end of
        /// the line or the delimiter follows it directly. With '"' and ',', the input "a""b",x
        /// gives the cell a"b and leaves the cursor on the comma.
        /// </summary>
        private void D_CELL_TQ(FTRow ftRow)
        {
            int c = D_CharAt(m_line, m_curIndex);
            StringBuilder stringBuilder = new StringBuilder();
            // Steps past the opening qualifier; it is never part of the value.
            m_curIndex++;
            while (true)
            {
                c = D_CharAt(m_line, m_curIndex);
                // The line ended before a closing qualifier: what was collected is kept and a
                // warning is counted, so an opening quote followed by abc yields abc.
                if (c == EOL)
                {
                    m_decodeWarns++;
                    string cellValue = stringBuilder.ToString();
                    ftRow.Add(cellValue);
                    break;
                }
                else if (c == m_textQualifier)
                {
                    int textQualifierIndex = m_curIndex;
                    int nextIndex = textQualifierIndex + 1;
                    int nextC = D_CharAt(m_line, nextIndex);
                    // The closing qualifier is the last character; moving past it puts the cursor
                    // at the length, so the outer loop stops.
                    if (nextC == EOL)
                    {
                        string cellValue = stringBuilder.ToString();
                        ftRow.Add(cellValue);
                        m_curIndex++;
                        break;
                    }
                    else if (nextC == m_textQualifier)
                    {
                        // Two qualifiers in a row are an escaped qualifier: emit one and skip
                        // both.
                        stringBuilder.Append(m_textQualifier);
                        m_curIndex += 2;
                    }
                    else
                    {
                        //new index for delimiter
                        int delimiterIndex = m_line.IndexOf(Delimiter, nextIndex);
                        // The delimiter follows the closing qualifier directly, which is a normal
                        // end. Stepping one past the qualifier lands the cursor on the delimiter
                        // for D_DE to skip.
                        if (delimiterIndex == nextIndex)
                        {
                            //原始串正常结尾
                            //字段结束
                            string cellValue = stringBuilder.ToString();
                            ftRow.Add(cellValue);
                            m_curIndex++;
                            break;
                        }
                        else if (delimiterIndex == -1)
                        {
                            //原始串脏尾
                            m_decodeWarns++;
                            // No delimiter follows the closing qualifier. The trailing text is
                            // appended raw to the value and the line is consumed, so "ab"cd gives
                            // abcd with one warning.
                            string remaining = m_line.Substring(nextIndex);
                            stringBuilder.Append(remaining);
                            string cellValue = stringBuilder.ToString();
                            ftRow.Add(cellValue);
                            m_curIndex = m_length;
                            break;
                        }
                        else
                        {
                            //原始串有脏数据，但是也有字段结束符
                            //其视为字段结束符
                            m_decodeWarns++;
                            // Text between the closing qualifier and a later delimiter is appended
                            // to the value, and the cursor is left on that delimiter. So "ab"x,c
                            // gives abx and c, with one warning.
                            string currentStr = m_line.Substring(nextIndex, delimiterIndex - nextIndex);
                            stringBuilder.Append(currentStr);
                            string cellValue = stringBuilder.ToString();
                            ftRow.Add(cellValue);
                            m_curIndex = delimiterIndex;
                            break;
                        }
                    }
                }
                else
                {
                    // Any other character, the delimiter included, belongs to the quoted value;
                    // this is how quoting lets a cell contain the delimiter.
                    stringBuilder.Append((char)c);
                    m_curIndex++;
                }
            }
        }

        /// <summary>
        /// Writes the delimiter before every cell but the first, and only when Delimiter is set.
        /// With a qualifier every cell is quoted and a null cell becomes two qualifiers; without
        /// one, cells are copied as is and null cells add nothing. A null row gives an empty
        /// string. Cells a and b"c with ',' and '"' give "a","b""c", which Decode turns back into
        /// the same two cells.
        /// </summary>
        public string Encode(FTRow ftRow)
        {
            if (ftRow != null)
            {
                StringBuilder stringBuilder = new StringBuilder();
                int c = 0;
                foreach (
                string cellValue in ftRow)
                {
                    if (c > 0 && Delimiter != null)
                    {
                        stringBuilder.Append(Delimiter);
                    }
                    if (m_useTextQualifier)
                    {
                        Encode(cellValue, m_textQualifier, stringBuilder);
                    }
                    else if (cellValue != null)
                    {
                        stringBuilder.Append(cellValue);
                    }
                    ++c;
                }
                return stringBuilder.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// base on the head ${AssertNumber} lines to identify the roundest delimiter.
        /// </summary>
        public string AssertDelimiter(string file, Encoding encoding)
        {
            // The file is open only for the detection and is closed before this returns.
            using (var fs = System.IO.File.OpenRead(file))
            {
                return AssertDelimiter(fs, encoding);
            }
        }
        /// <summary>
        /// base on the head ${AssertNumber} lines to identify the roundest delimiter.
        /// </summary>
        public string AssertDelimiter(Stream stream, Encoding encoding)
        {
            var entryFlags = new Dictionary<string, bool>();
            // Candidates are DelimiterArr plus the current Delimiter when one is set, with
            // duplicates removed; every flag starts false and is decided per candidate below.
            entryFlags = (string.IsNullOrEmpty(Delimiter) ? this.DelimiterArr : this.DelimiterArr.Concat(new[] { Delimiter })).Distinct().ToDictionary(delimiter => delimiter, delimiter => false);
            // Holds each candidate's column count from the first counted row, used to rank
            // candidates when more than one passes.
            var entryColumns = entryFlags.ToDictionary(i => i.Key, i => { return 0; });

            if (entryFlags.Count == 0)
            {
                throw new Exception("no delimiter specified.");
            }

            // Probe formatter that carries this instance's qualifier, so quoted fields containing
            // a candidate are not split by it. A candidate equal to the qualifier makes the later
            // Delimiter assignment throw out of this method.
            FTFormatter ftp;
            ftp = new FTFormatter();
            ftp.UseTextFieldParser = UseTextFieldParser;
            ftp.TextQualifier = TextQualifier;

            // At most five rows, taken from at most 500000 characters, are examined.
            var maxLines = 5;
            var maxChars = 500000;
            var bufferStrings = new char[maxChars];
            string content;
            var streamReader = new StreamReader(stream, encoding);
            // One Read call fills the buffer, and the string is built from the whole array, so it
            // is always maxChars long; any part of the array not filled by Read stays '\0'.
            streamReader.Read(bufferStrings, 0, maxChars);
            content = new string(bufferStrings);
            try
            {
                // Rewinds so the caller can read the stream again; a stream that cannot seek
                // throws here, and that is only logged.
                stream.Position = 0;
            }
            catch (Exception e)
            {
                SOLDERALog.SOLDERALogger.DEFAULT.Debug("reset the base content stream failed, the reset is not necessary by now with callers.", e);
            }

            var map = new Dictionary<string, Dictionary<int, int>>();

            foreach (var entryFlagsItem in entryFlags.Keys.ToArray())
            {
                ftp.Delimiter = entryFlagsItem;
                var validateEntryIndex = 0;//entry array iterator
                // ms maps sample rows 0 to 4 to their column counts, pre-filled with zero so
                // unfilled slots read as 0; map keeps every candidate's slots for the no-rows
                // check at the end.
                var ms = new Dictionary<Int32, int>(); map.Add(entryFlagsItem, ms);
                foreach (var k in Enumerable.Repeat(0, maxLines).Select(e => validateEntryIndex++))
                    ms[k] = 0;
                var i = 0;
                using (var memoryStream = new MemoryStream())
                {
                    // The sample is re-encoded with StreamWriter's default encoding and read back
                    // through a fresh reader for each candidate, so every candidate starts again
                    // from the first row.
                    using (var streamWriter = new StreamWriter(memoryStream))
                    {
                        streamWriter.Write(content);
                        streamWriter.Flush();
                        memoryStream.Position = 0;
                        using (var tr = new StreamReader(memoryStream))
                        {
                            using (var ftr = new FTReader(tr, ftp))
                            {
                                while (true)
                                {
                                    FTRow ftrow = null;
                                    try
                                    {
                                        ftrow = ftr.ReadRow();
                                    }
                                    catch (Exception e)
                                    {
                                        // A read failure ends the test for this candidate; the
                                        // rows counted so far still stand.
                                        SOLDERALog.SOLDERALogger.DEFAULT.Warn(string.Format("this delimiter test failed: \"{0}\" . entry: \"{1}\" .", entryFlagsItem, (ftrow == null ? "" : ftrow.ToString())), e);
                                        break;
                                    }

                                    try
                                    {

                                        if (ftrow == null)
                                        {
                                            break;
                                        }
                                        // Stops once five rows have been counted.
                                        if (i == maxLines)
                                        {
                                            break;
                                        }

                                        // A single-cell row containing '\0', such as the padding
                                        // after the sample, is skipped before i is incremented, so
                                        // it takes no slot.
                                        if (1 == ftrow.Count && ftrow[0].ToString().Contains("\0"))
                                        {
                                            SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("this line is recognized as an empty entry, is skipped.");
                                            continue;//对于空行(单列，并且该列内容为：\0)则跳过前面规则检验.
                                        }

                                        // Records the column count in this row's slot; if this
                                        // block throws, the error is logged and the row still uses
                                        // up a slot.
                                        ms[i] = ftrow.Count;
                                    }
                                    catch (Exception e)
                                    {
                                        SOLDERALog.SOLDERALogger.DEFAULT.Debug(string.Format("this delimiter test failed: \"{0}\" . entry: \"{1}\" .", entryFlagsItem, (ftrow == null ? "" : ftrow.ToString())), e);
                                    }
                                    i++;
                                }
                            }
                        }
                    }
                }
                //检验每行分割出来的实体项数，是否有为零的，如果有则说明此分割符不正确，至少一行内只存在一个实体项
                entryColumns[entryFlagsItem] = ms.ElementAt(0).Value;

                // A zero in the first slot means no row was recorded for this candidate, and the
                // candidate fails.
                if (entryColumns[entryFlagsItem] == 0)
                {
                    entryFlags[entryFlagsItem] = false;
                }
                else
                {
                    //小于检查总行数的分割为空的全匹配.
                    var arrAll = ms.Take(i).ToArray();
                    var arr = arrAll.Where(item => item.Value != 0).ToArray();
                    var len2 = arrAll.Count() - arrAll.Where(item => item.Value == 0).Count();
                    if (len2 < 1)
                        throw new ArgumentException(string.Format("no delimiter identified. tested:{0} with checked row count:{1} .", string.Join(", ", entryFlags.Keys.ToArray().Select(key => "\"" + key + "\"")), len2));

                    var sampleColumnCount = entryColumns[entryFlagsItem];
                    // Passes only when every counted row with a non-zero count has the same column
                    // count as the first. Rows of 3, 3, 3 pass for ',' while 3, 4, 3 fail. A
                    // one-column split such as 1, 1, 1 also passes, which is why ties are broken
                    // by column count below.
                    entryFlags[entryFlagsItem] = arr.Count(item => item.Value == sampleColumnCount) == arr.Length;//必须所有行符合分割符规定.
                }
                if (!entryFlags[entryFlagsItem])
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.WarnFormat("this delimiter test failed: \"{0}\" . check sum: {1} .", entryFlagsItem, string.Join(", ", ms.Take(i).Select(item => string.Format("{0}:{1}", item.Key, item.Value))));
                }
            }

            var delimiters = Enumerable.Where(entryFlags, item => item.Value).Select(item => item.Key).ToArray();
            if (delimiters.Length == 0)
            {
                // If no candidate counted any row, the first candidate key is returned with a
                // warning. Otherwise rows existed but none split evenly under any candidate, and
                // this throws.
                if (map.All(i => i.Value.Values.Sum() == 0))
                {
                    SOLDERALog.SOLDERALogger.DEFAULT.Warn(string.Format("no any row(s) are read, default \"{1}\" returned . tested:{0} .", string.Join(", ", entryFlags.Keys.ToArray().Select(i => "\"" + i + "\"")), entryFlags.Keys.First()));
                    return entryFlags.Keys.First();
                }
                throw new ArgumentException(string.Format("no delimiter identified. tested:{0} .", string.Join(", ", entryFlags.Keys.ToArray().Select(i => "\"" + i + "\""))));
            }
            if (1 < delimiters.Length)
            {
                // Ranks the passing candidates by first-row column count, highest first. Reversing
                // before the stable OrderBy and reversing again keeps tied candidates in
                // entryColumns order, so the earlier one wins a tie. If ',' gives 3 and ';' gives
                // 1 and both pass, ',' is returned.
                var ordersArray = entryColumns.Reverse().Where(i => delimiters.Contains(i.Key)).OrderBy(i => i.Value).Reverse().ToArray();
                var delimiter = ordersArray.First().Key;
                SOLDERALog.SOLDERALogger.DEFAULT.Warn(string.Format("first delimiter returned \"{0}\" . tested:{1} . orders:{2} .", delimiter, string.Join(", ", entryFlags.Keys.ToArray().Select(i => "\"" + i + "\"")), string.Join(", ", ordersArray.Select(i => "\"" + i.Key + "\":" + i.Value))));
                delimiters = new[] { delimiter };
            }

            var retDelimiter = delimiters.Single();
            // A one-column result is kept but logged, since a candidate that never occurs in the
            // text also splits every row into one column.
            if (entryColumns[retDelimiter] == 1)
                SOLDERALog.SOLDERALogger.DEFAULT.Warn(string.Format("try ONE_COL_PER_LINE with delimiter \"{0}\" .", retDelimiter));

            return retDelimiter;
        }

        /// <summary>
        /// Runs detection over this instance's candidates, then clears DelimiterArr and makes the
        /// result the Delimiter. Later Decode and Encode calls then use it, and a later detection
        /// tests only that delimiter.
        /// </summary>
        public void ReduceDelimiter(Stream stream, Encoding encoding)
        {
            var repositoryDelimiter = AssertDelimiter(stream, encoding);
            SOLDERALog.SOLDERALogger.DEFAULT.InfoFormat("Current Delimiter is \"{0}\" .", repositoryDelimiter);
            DelimiterArr = new string[0];
            Delimiter = repositoryDelimiter;
        }
        /// <summary>
        /// base on the head ${AssertNumber} lines to identify the roundest delimiter.
        /// </summary>
        public void ReduceDelimiter(string file, Encoding encoding)
        {
            // Same as the stream overload, with the file opened read-only and closed afterwards.
            using (var fs = System.IO.File.OpenRead(file))
            {
                ReduceDelimiter(fs, encoding);
            }
        }
        /// <summary>
        /// Quotes one cell: the opening qualifier, then each character with every qualifier written
        /// twice, then the closing qualifier. A null value gives just the two qualifiers, the same
        /// as an empty string, so Decode returns both as empty strings.
        /// </summary>
        private static void Encode(string cellValue, char tq, StringBuilder output)
        {
            output.Append(tq);
            if (cellValue != null)
            {
                char c;
                for (int i = 0; i < cellValue.Length; i++)
                {
                    c = cellValue[i];
                    output.Append(c);
                    if (c == tq)
                    {
                        output.Append(c);
                    }
                }
            }
            output.Append(tq);
        }
    }
}

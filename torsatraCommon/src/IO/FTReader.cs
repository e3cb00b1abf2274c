using System;
using System.Collections.Generic;
using System.IO;

namespace torsatra.Common.IO
{
#pragma warning disable 0618
    /*注意修改依赖：Microsoft.VisualBasic*/
    public class FTReader : IDisposable
    {
        private TextReader m_textReader;
        private Microsoft.VisualBasic.FileIO.TextFieldParser m_textFieldReader;

        private FTFormatter m_ftFormatter;
        private bool m_ignoreEmptyRow = true;

        public FTReader(string fileName, FTFormatter ftFormatter)
        {

            if (ftFormatter.UseTextFieldParser)
            {
                m_textFieldReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(fileName);
                m_textFieldReader.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                // This path trims field whitespace and accepts quoted fields, and it ignores the
                // formatter's TextQualifier.
                m_textFieldReader.TrimWhiteSpace = true;
                m_textFieldReader.HasFieldsEnclosedInQuotes = true;
                if (ftFormatter.DelimiterArr.Length > 0)
                {
                    m_textFieldReader.Delimiters = ftFormatter.DelimiterArr;
                }
                else
                {
                    m_textFieldReader.Delimiters = new[] { ftFormatter.Delimiter };
                }
            }
            else
            {
                m_textReader = new StreamReader(fileName);
            }
            // The formatter is kept by reference, so changing UseTextFieldParser afterwards sends
            // ReadRow to the wrong reader.
            m_ftFormatter = ftFormatter;
        }

        public FTReader(TextReader textReader, FTFormatter ftFormatter)
        {

            if (ftFormatter.UseTextFieldParser)
            {
                m_textFieldReader = new Microsoft.VisualBasic.FileIO.TextFieldParser(textReader);
                m_textFieldReader.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                m_textFieldReader.TrimWhiteSpace = true;
                m_textFieldReader.HasFieldsEnclosedInQuotes = true;
                if (ftFormatter.DelimiterArr.Length > 0)
                {
                    m_textFieldReader.Delimiters = ftFormatter.DelimiterArr;
                }
                else
                {
                    m_textFieldReader.Delimiters = new[] { ftFormatter.Delimiter };
                }
            }
            else
            {
                m_textReader = textReader;
            }

            m_ftFormatter = ftFormatter;
        }

        /// <summary>
        /// Indicates if the parser should ignore empty row or not (default true).
        /// Empty row is a rows that every column is empty.
        /// </summary>
        public bool IgnoreEmptyRow
        {
            get { return m_ignoreEmptyRow; }
            set { m_ignoreEmptyRow = value; }
        }
        public FTRow ReadRow()
        {
            if (m_ftFormatter.UseTextFieldParser)
            {
                FTRow ftRow;
                do
                {
                    var row = m_textFieldReader.ReadFields();
                    // At end of input null is returned.
                    if (row == null)
                        return null;

                    ftRow = new FTRow();
                    ftRow.AddRange(row);
                } while (IgnoreEmptyRow && FTRow.IsNullOrEmpty(ftRow));
                return ftRow;
            }
            else
            {
                FTRow ftRow;
                do
                {
                    var line = m_textReader.ReadLine();
                    if (line == null)
                    {
                        return null;
                    }
                    if (m_ftFormatter.UseTextQualifier)
                    {
                        // A line with an unclosed qualifier is joined with the next line, with a
                        // space in place of the line break, until the qualifier is closed or input
                        // ends.
                        while (line.Split(new[] { m_ftFormatter.TextQualifier }, StringSplitOptions.None).Length % 2 == 0)
                        {
                            var tmp = m_textReader.ReadLine();
                            if (tmp == null) break;//文件结束则直接退出
                            line = line + " " + tmp;
                        }
                    }

                    ftRow = m_ftFormatter.Decode(line);

                    /*修改忽略空格行算法，源码会直接返回一个非空行,而非继续走读*/
                } while (IgnoreEmptyRow && FTRow.IsNullOrEmpty(ftRow));

                return ftRow;
            }
        }
        public void Dispose()
        {
            if (m_textReader != null)
            {
                m_textReader.Dispose();
                m_textReader = null;
            }
            if (m_textFieldReader != null)
            {
                m_textFieldReader.Dispose();
                m_textFieldReader = null;
            }
            // Both readers may be disposed; a TextReader passed in by the caller is disposed with
            // this object.
            m_ftFormatter = null;
        }
    }
}

#region Using directive
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Text;
#endregion

namespace torsatra.Common.IO
{
	#region Class FTWriter
	/// <summary>
	/// The FTWriter class provides the ability to write and flexible flat file.
	/// </summary>
	/// <seealso cref="System.IO.TextWriter"/>
	public class FTWriter : IDisposable 
	{
		#region Methods Disposable

		/// <summary>
		/// Releases the resources associated with the FTWriter.
		/// </summary>
		public void Dispose()
		{
			// Disposing also disposes a TextWriter passed in by the caller, and a second Dispose
			// does nothing.
			if(m_textWriter != null)
			{
				m_textWriter.Dispose();
				m_textWriter = null;
			}
			m_ftFormatter = null;
		}
		#endregion
		#region Methods Constructors
		/// <summary>
		/// Initializes a new instance of the FTWriter class to the specified file using the specified FTFormatter.
		/// </summary>
		/// <param name="fileName">The complete file path to write to.</param>
		/// <param name="ftFormatter">The FTFormatter to use for writing FTFiles.</param>
		public FTWriter(string fileName, FTFormatter ftFormatter)
		{
			m_textWriter = new StreamWriter(fileName);
			m_ftFormatter = ftFormatter;
		}
		/// <summary>
		/// Initializes a new instance of the FTWriter class to the specified text writer using the specified FTFormatter.
		/// </summary>
		/// <param name="textWriter">Where the FTFiles will be written to.</param>
		/// <param name="ftFormatter">The FTFormatter to use for writing FTFiles.</param>
		public FTWriter(TextWriter textWriter, FTFormatter ftFormatter)
		{
			m_textWriter = textWriter;
			m_ftFormatter = ftFormatter;
		}
		#endregion

		#region Properties
		
		/// <summary>
		/// Determines whether empty rows will be written.  True means empty rows will be omitted.
		/// </summary>
		public bool IgnoreEmptyRow
		{
			get {return m_ignoreEmptyRow;}
			set {m_ignoreEmptyRow = value;}
		}
		
		#endregion 
		#region Methods.
		
		/// <summary>
		/// Writes the specified rows to the current stream.
		/// </summary>
		/// <param name="ftRows">The list of rows to write to the stream.</param>

		public void WriteRow(IList<FTRow> ftRows)
		{

			// When IgnoreEmptyRow is false, a null list falls through to the Count check and
			// throws NullReferenceException.
			if(IgnoreEmptyRow && ftRows == null)
				return;

			if (ftRows.Count<=0)
				return;

			StringBuilder printStr = new StringBuilder();
			// Null or empty rows are always skipped here, whatever IgnoreEmptyRow says, unlike the
			// single-row overload.
			foreach (FTRow ftRow in ftRows)
			{
				if (!FTRow.IsNullOrEmpty(ftRow))
					printStr.AppendLine(m_ftFormatter.Encode(ftRow));
			}
			// The whole batch goes out in one Write call, with a line ending after each encoded
			// row.
			m_textWriter.Write(printStr.ToString());
			// Every batch call blocks the calling thread for 300 ms after writing.
			Thread.Sleep(300);
		}

		/// <summary>
		/// Writes the specified row to the current stream.
		/// </summary>
		/// <param name="ftRow">The row to write to the stream.</param>
		public void WriteRow(FTRow ftRow)
		{
			// With IgnoreEmptyRow false, a null or empty row is still passed to the formatter and
			// written as a line.
			if(IgnoreEmptyRow && FTRow.IsNullOrEmpty(ftRow))
				return;
			string printStr = m_ftFormatter.Encode(ftRow);
			m_textWriter.WriteLine(printStr);
		}

		
		
		/// <summary>
		/// Writes the string array to the current stream.
		/// </summary>
		/// <param name="row">The string array to write to the stream.</param>
		public void WriteRow(string[] row)
		{
			// The array is wrapped in a new row, so the empty-row rule of the single-row overload
			// applies to it too.
			FTRow ftRow = new FTRow();
			ftRow.AddRange(row);
			WriteRow(ftRow);
		}

		/// <summary>
		/// Clears all buffers for the current writer and causes any buffered data to be written
		/// to the underlying stream.
		/// </summary>
		public virtual void Flush()
		{
			if(m_textWriter != null)
				m_textWriter.Flush();	
		}
		
		#endregion

		#region Members

		TextWriter m_textWriter;
		FTFormatter m_ftFormatter;
		bool m_ignoreEmptyRow=true;
		
		#endregion

		
	}	

	#endregion
}

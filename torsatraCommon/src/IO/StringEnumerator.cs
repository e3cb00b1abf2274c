using System.Collections;

namespace torsatra.Common.IO
{
	/// <summary>
	/// Enumerates the strings values in a FTRow.
	/// </summary>
	public class StringEnumerator
	{
		/// <summary>
		/// Initializes a new instance of StringEnumerator class.
		/// </summary>
		/// <param name="ftRow">The FTRow to enumerate.</param>
		internal StringEnumerator(FTRow ftRow)
		{
			// The cast goes through the non-generic IEnumerable, so the items come back as object
			// and Current casts each one to string.
			m_enumerator = ((IEnumerable)ftRow).GetEnumerator();
		}

		/// <summary>
		/// Advances the enumerator to the next element of the FTRow.
		/// </summary>
		/// <returns>true if the enumerator was successfully advanced to the next 
		/// element; false if the enumerator has passed the end of the FTRow.</returns>
		public bool MoveNext()
		{
			return m_enumerator.MoveNext();
		}

		/// <summary>
		/// Sets the enumerator to its initial position, which is before the first 
		/// element in the FTRow.
		/// </summary>
		public void  Reset()
		{
			m_enumerator.Reset();
		}

		/// <summary>
		/// Gets the current element in the FTRow.
		/// </summary>
		public string Current
		{
			// Throws InvalidCastException if the row holds a value that is not a string.
			get {return (string)m_enumerator.Current;}
		}

		#region Members

		private IEnumerator m_enumerator;
		#endregion
	}
}

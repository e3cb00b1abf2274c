/*
 * Pairs a SchemaTableType with the SQL statements for that table; Script starts as an empty list,
 * so statements can be added at once.
 */
using System.Collections.Generic;

namespace torsatra.Common.DTO
{
    public class SchemaTable
    {
        private SchemaTableType m_tableType;
    	public SchemaTableType TableType
    	{
    		get { return m_tableType;}
    		set { m_tableType = value;}
    	}
        private List<string> m_script = new List<string>();
    	public List<string> Script
    	{
    		get { return m_script;}
    		set { m_script = value;}
    	}

    }
}

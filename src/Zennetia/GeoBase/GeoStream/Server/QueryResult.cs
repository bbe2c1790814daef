/*
 * Carries one query's results together with what describes them: the result objects, their column
 * schema, the column to display, and the value and condition that were queried. Count, FirstResult
 * and TotalResults are plain stored numbers; nothing here keeps them consistent with the length of
 * the result array. Every property is marked for serialization, so the whole object travels as
 * JSON between the parts that share it.
 */
using System;
using Zennetia.GeoBase.GeoStream.Common;
using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// Needs to be in a seperate assembly so it can be shared by the 
    /// server and the client.
    /// </summary>
    [JSONSerializable(UseAssembly="CustomData")]
    public class QueryResult 
    {
        private Int32 m_Count;
        private Int32 m_FirstResult;
        private Int32 m_TotalResults;
        private CustomDataColumn[] m_Columns;
        private string m_DisplayColumn;
        /// <summary>
        /// Typed as Object, so whatever is assigned is serialized as is.
        /// </summary>
        private Object m_value;
        private QueryType m_condition;

        /// <summary>
        /// The returned objects, read and written directly through the result property.
        /// </summary>
        private GISObject[] m_result;

        public QueryResult()
        {
        }

        [Serialize]
        public Int32 Count
        {
            get { return m_Count; }
            set { m_Count = value;}
        }

        [Serialize]
        public Int32 FirstResult
        {
            get { return m_FirstResult; }
            set { m_FirstResult = value; }
        }

        [Serialize]
        public Int32 TotalResults
        {
            get { return m_TotalResults; }
            set { m_TotalResults = value; }
        }

        [Serialize]
        public CustomDataColumn[] Columns
        {
            get { return m_Columns; }
            set { m_Columns = value; }
        }

        [Serialize]
        public string DisplayColumn
        {
            get { return m_DisplayColumn; }
            set { m_DisplayColumn = value; }
        }

        [Serialize]
        public Object value 
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [Serialize]
        public QueryType condition 
        {
            get { return m_condition; }
            set { m_condition = value; }
        }

        [Serialize]
        public GISObject[] result 
        {
            get { return m_result; }
            set { m_result = value; }
        }        
     } 
}

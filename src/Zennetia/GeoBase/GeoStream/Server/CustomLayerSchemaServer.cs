/*
 * Defines the JSON-serializable schema of a custom data layer: its tables, columns, indexes, the
 * layer itself and the shape of a query result column list. CustomLayer holds these parts together
 * with display, hash, bounds and update fields, all stored as given with no checking between them.
 * Its one piece of logic, FormatGISObjectToString, fills a text template by replacing each
 * {column} placeholder in FormatString with that column's value from a GISObject. UseReverseGC is
 * derived from ReverseGeocodeTableName and carries no Serialize attribute.
 */
using System;
using System.Collections.Generic;
using Zennetia.GeoBase.Internal;
using Zennetia.GeoBase.GeoStream.Common;
using Zennetia.GeoBase.Repositories;
using Zennetia.GeoBase.GeoStream.Server;

namespace Zennetia.GeoBase.GeoStream.Server
{
   /// <summary>
   /// A named table in a layer, with its geometry type given as a string and its own column list.
   /// </summary>
   [JSONSerializable(UseAssembly = "CustomData")]
    public class CustomDataTable
    {
        public CustomDataTable()
        {
        }

        [Serialize]
        public string Name { get; set; }

        [Serialize]
        public string TableName { get; set; }

        [Serialize]
        public string GeometryType { get; set; }

        [Serialize]
        public CustomDataColumn[] Columns { get; set; }
    }

    /// <summary>
    /// A column's stored name, its ColumnType and the label shown to users.
    /// </summary>
    [JSONSerializable(UseAssembly = "CustomData")]
    public class CustomDataColumn
    {    
        private string m_Name;
        private ColumnType m_DataType;
        private string m_DisplayName;

        public CustomDataColumn()
        {            
        }

        [Serialize]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        [Serialize]
        public ColumnType DataType
        {
            get { return m_DataType; }
            set { m_DataType = value; }
        }

        [Serialize]
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        } 
    }

    /// <summary>
    /// A named index over one column with a Lo and Hi bound; nothing here checks that Lo is at most
    /// Hi.
    /// </summary>
    [JSONSerializable(UseAssembly = "CustomData")]
    public class Index
    {
        private string m_Name;
        private double m_Lo;
        private double m_Hi;
        private CustomDataColumn m_Column;

        public Index()
        {            
        }

        [Serialize]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        [Serialize]
        public double Lo
        {
            get { return m_Lo; }
            set { m_Lo = value; }
        }

        [Serialize]
        public double Hi
        {
            get { return m_Hi; }
            set { m_Hi = value; }
        }

        [Serialize]
        public CustomDataColumn Column
        {
            get { return m_Column; }
            set { m_Column = value; }
        }       
    }

    /// <summary>
    /// Describes one custom layer; Columns, Indices and Tables are independent arrays and may be
    /// null.
    /// </summary>
    [JSONSerializable(UseAssembly = "CustomData")]
    public class CustomLayer
    {
        private string m_Name;
        private string m_DisplayName;
        private Index m_DefaultIndex;
        private CustomDataColumn[] m_Columns;
        private Index[] m_Indices;
        private CustomDataTable[] m_Tables;
        private string m_reverseGeoCodeTableName;
        private string m_DatasetHash;
        private BoundingBox m_BoundingRegion;
        private string m_LastUpdate;

        public CustomLayer()
        {
        }

        [Serialize]
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        [Serialize, OptionalMember]
        public string DisplayName
        {
            get { return m_DisplayName; }
            set { m_DisplayName = value; }
        }

        [Serialize]
        public Index DefaultIndex
        {
            get { return m_DefaultIndex; }
            set { m_DefaultIndex = value; }
        }

        [Serialize]
        public CustomDataColumn[] Columns
        {
            get { return m_Columns; }
            set { m_Columns = value; }
        } 

        [Serialize]        
        public Index[] Indices
        {
            get { return m_Indices; }
            set { m_Indices = value; }
        }

        [OptionalMember]
        [Serialize]
        public CustomDataTable[] Tables
        {
            get { return m_Tables; }
            set { m_Tables = value; }
        }

        /// <summary>
        /// True exactly when ReverseGeocodeTableName is neither null nor empty.
        /// </summary>
        public bool UseReverseGC
        {
            get
            {
                return !string.IsNullOrEmpty(ReverseGeocodeTableName);
            }
        }

        [Serialize, OptionalMember]
        public string ReverseGeocodeTableName
        {
            get { return m_reverseGeoCodeTableName; }
            set { m_reverseGeoCodeTableName = value; }
        }

        [Serialize]
        public string DatasetHash
        {
            get { return m_DatasetHash; }
            set { m_DatasetHash = value; }
        }

        [OptionalMember]
        [Serialize]
        public BoundingBox BoundingRegion
        {
            get{ return m_BoundingRegion; }
            set { m_BoundingRegion = value; }
        }

        [Serialize]
        public string LastUpdate
        {
            get{ return m_LastUpdate;}
            set{ m_LastUpdate = value;}
        }

        [OptionalMember]
        [Serialize]
        public string FormatString
        {
            get; set;
        }

        /// <summary>
        /// Scans the template from left to right, each time taking the first '{' and the first '}'
        /// in the text still unscanned, and maps each placeholder to the column's value or an empty
        /// string when the indexer gives null. Example: "{Street}, {City}" with Street "Main" and
        /// City null yields "Main, ". A null FormatString throws.
        /// </summary>
        public string FormatGISObjectToString(GISObject data)
        {
            string formatString = this.FormatString;
            string tempString = this.FormatString;
            Dictionary<string, string> replaceStrings = new Dictionary<string, string>();

            int startIndex = formatString.IndexOf('{', 0);
            int endIndex = formatString.IndexOf('}', 0);

            // Stops as soon as either brace is absent from the remaining text, so a lone "{" with
            // no closing brace is left as literal text.
            while (startIndex != -1 && endIndex != -1)
            {
                string foundElement = formatString.Substring(startIndex, endIndex - startIndex + 1);
                string columnName = foundElement.Trim(new char[] { '{', '}' });

                if (data[columnName] != null)
                {
                    string value = data[columnName].ToString();
                    // A placeholder used twice keeps one dictionary entry, and every occurrence is
                    // replaced by the same value.
                    replaceStrings[foundElement] = value;
                }
                else
                {
                    replaceStrings[foundElement] = string.Empty;
                }

                // Drops everything up to and including the closing brace so the next search starts
                // after this placeholder.
                formatString = formatString.Substring(endIndex + 1);

                startIndex = formatString.IndexOf('{', 0);
                endIndex = formatString.IndexOf('}', 0);
            }

            // Substitution runs on an untouched copy of the template, so the scan above is not
            // disturbed by values of different length.
            foreach (string element in replaceStrings.Keys)
            {
                tempString = tempString.Replace(element, replaceStrings[element]);
            }

            return tempString;
        }
    }
}

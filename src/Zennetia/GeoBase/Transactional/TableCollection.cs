using System;
using System.Collections.Generic;

namespace Zennetia.GeoBase.Transactional
{
    /// <summary>
    /// Collection of the Transactional Tables in a Transactional Database.
    /// </summary>
    public class TableCollection 
    {
        private Dictionary<string, Table> _tables;

        internal TableCollection(Dictionary<string, Table> tables)
        {
            _tables = tables;
        }

        /// <summary>
        /// Gets the names of all the tables in the transaction database
        /// </summary>
        public List<String> Names
        {
            get 
            {
                List<String> names = new List<string>();
                foreach (string name in _tables.Keys){
                    // Keys carry a five-character "gbtx_" prefix; Substring(5) strips it, so a key
                    // shorter than five characters would throw here.
                    names.Add(name.Substring(5)); // remove the gbtx_ part
                }
                return names;
            }
        }

        /// <summary>
        /// Gets the table in the Collection by name.
        /// </summary>
        public Table this[string name]
        {
            // The name is lowercased and prefixed, so lookup ignores case on the caller's side
            // only; an unknown name throws KeyNotFoundException.
            get { return _tables["gbtx_" + name.ToLower()]; }
        }

        /// <summary>
        /// Tests to see if a table by the name exists in the collection.
        /// </summary>
        public bool TryGetTable(string name, out Table result)
        {
            // Same key rule as the indexer, but a missing table returns false instead of throwing.
            return _tables.TryGetValue("gbtx_" + name.ToLower(), out result);
        }


    }

}

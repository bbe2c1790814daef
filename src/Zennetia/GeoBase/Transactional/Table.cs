namespace Zennetia.GeoBase.Transactional
{
    /// <summary>
    /// A table of a transactional store; its name in the store carries the gbtx_ prefix.
    /// </summary>
    public class Table
    {
        internal Table(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

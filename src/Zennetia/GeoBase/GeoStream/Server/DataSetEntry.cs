namespace Zennetia.GeoBase.GeoStream.Server
{
    /// <summary>
    /// A member of a DataFolder in repository.config: a dataset declared in the folder (Local) or
    /// one named by a DataSetReference (Reference). Equal when name and kind are.
    /// </summary>
    internal class DataSetEntry
    {
        internal enum DataSetEntryKind
        {
            Local,
            Reference,
        }

        public DataSetEntry(string name, DataSetEntryKind type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; private set; }
        public DataSetEntryKind Type { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as DataSetEntry;
            return other != null && other.Name == Name && other.Type == Type;
        }

        public override int GetHashCode()
        {
            return (Name == null ? 0 : Name.GetHashCode()) * 2 + (int)Type;
        }
    }
}

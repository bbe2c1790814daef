using Zennetia.GeoBase.Database;

namespace App.Geocoding
{
    /// <summary>
    /// A region read from the current row of a region query: columns id, level, name, parent id.
    /// The parent and the fake zips are fetched from the owning index on first use.
    /// </summary>
    internal sealed class StatementRegion : IRegion
    {
        private readonly CountryIndex owner;
        private IRegion parent;
        private bool parentRead;
        private uint[] fakeZips;
        private uint[] neighbouringFakeZips;

        public StatementRegion(CountryIndex owner, PreparedStatement statement)
        {
            this.owner = owner;
            Id = statement.ReadInt(0);
            Level = statement.ReadInt(1);
            Name = statement.ReadText(2);
            ParentId = statement.NumColumns > 3 ? statement.ReadInt(3) : -1;
        }

        public int Id { get; private set; }

        public int Level { get; private set; }

        public string Name { get; private set; }

        public CountryIndex Owner
        {
            get { return owner; }
        }

        public int ParentId { get; private set; }

        public IRegion Parent
        {
            get
            {
                if (!parentRead)
                {
                    parent = owner.GetParentRegion(this);
                    parentRead = true;
                }
                return parent;
            }
        }

        public uint[] FakeZips
        {
            get { return fakeZips ?? (fakeZips = owner.GetFakeZipIds(this)); }
        }

        public uint[] NeighbouringFakeZips
        {
            get { return neighbouringFakeZips ?? (neighbouringFakeZips = owner.GetNeighbouringFakeZipIds(this)); }
        }

        public bool IsChildOf(IRegion region)
        {
            if (region == null)
                return true;
            for (IRegion current = this; current != null; current = current.Parent)
            {
                if (current.Id == region.Id && current.Level == region.Level)
                    return true;
                if (current.Level >= region.Level && current != this)
                    return false;
            }
            return false;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

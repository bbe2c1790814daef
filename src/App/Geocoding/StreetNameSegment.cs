/*
 * Keeps a street name segment's entries and index bounds; Merge folds a NameRange in by combining
 * entries, widening MinIndex and MaxIndex, then passing the range to Child.
 */
using System;

namespace App.Geocoding
{
	internal class StreetNameSegment
	{
		public StreetNameSegment()
		{
		}

		public void Merge(NameRange range, int level = 0)
		{
			this.Items = ComponentMapper.MergeEntries(range.Entries, this.Items);
			// Both operands are ushort, so the int result always fits back into ushort.
			this.MinIndex = (ushort)Math.Min((int)range.MinIndex, (int)this.MinIndex);
			this.MaxIndex = (ushort)Math.Max((int)range.MaxIndex, (int)this.MaxIndex);
			// Child must be assigned before Merge is called.
			this.Child.Merge(range, level);
		}

		public string Name;

		public ComponentMapper Child;

		public SegmentEntry[] Items;

		public ushort MinIndex;

		public ushort MaxIndex;

		public Zennetia.GeoBase.Internal.StreetNameInformation.NameComponent Component;

		public uint Offset;

		public uint Length;

		public const uint ByteMask = 255u;
	}
}

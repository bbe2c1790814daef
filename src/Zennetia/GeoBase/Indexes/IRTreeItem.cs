namespace Zennetia.GeoBase.Indexes
{
    /// <summary>
    /// An entry of an RTree, stored under its bounding rectangle.
    /// </summary>
    internal interface IRTreeItem
    {
        RTreeRect BoundingBox { get; }
    }
}

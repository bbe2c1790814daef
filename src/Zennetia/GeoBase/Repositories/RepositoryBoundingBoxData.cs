using Zennetia.GeoBase.Internal;

namespace Zennetia.GeoBase.Repositories
{
    /// <summary>
    /// The areas that one data file of a repository covers. The areas travel as native
    /// rectangles, plain structs that need no serializer of their own.
    /// </summary>
    [JSONSerializable]
    public class RepositoryBoundingBoxData
    {
        [Serialize]
        private string name;
        [Serialize]
        private Rectangle[] areas;

        private RepositoryBoundingBoxData()
        {
        }

        internal RepositoryBoundingBoxData(string name, BoundingBox[] boundingBoxes)
        {
            this.name = name;
            areas = ArrayUtils.ConvertAll<BoundingBox, Rectangle>(boundingBoxes, box => box.Rectangle);
        }

        public string Name
        {
            get { return name; }
        }

        public BoundingBox[] BoundingBoxes
        {
            get { return ArrayUtils.ConvertAll<Rectangle, BoundingBox>(areas, area => new BoundingBox(area)); }
        }
    }
}

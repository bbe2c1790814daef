namespace Zennetia.GeoBase
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using Zennetia.GeoBase.Internal;

    /// <summary>
    /// A map feature from a table of the map data: its name, its geometry (the subclass) and its
    /// other columns by name.
    /// </summary>
    [JSONSerializable]
    public abstract class GISObject
    {
        private Dictionary<string, object> attributes = new Dictionary<string, object>();

        [Serialize]
        public string Name { get; set; }

        /// <summary>The columns of the feature other than name and geometry.</summary>
        [Serialize]
        public Dictionary<string, object> Attributes
        {
            get { return attributes; }
            set { attributes = value ?? new Dictionary<string, object>(); }
        }

        /// <summary>The value of a column, or null when the feature has none.</summary>
        public object this[string column]
        {
            get
            {
                object value;
                return attributes.TryGetValue(column, out value) ? value : null;
            }
            set { attributes[column] = value; }
        }

        internal abstract FeatureType FeatureType { get; }

        /// <summary>The geometry as one run of points: a polygon's ring, a line, or one point.</summary>
        internal abstract LatLon[] NativePoints { get; }

        /// <summary>
        /// Copies the feature into memory of the engine's allocator, for a user repository query.
        /// </summary>
        internal unsafe GBMarshalHelper.NativeFeature* ToNative(IntPtr alloc)
        {
            var native = (GBMarshalHelper.NativeFeature*)GBMarshalHelper.Alloc(alloc, sizeof(GBMarshalHelper.NativeFeature));
            LatLon[] points = NativePoints;
            native->type = FeatureType;
            native->numPoints = points.Length;
            native->points = (LatLon*)GBMarshalHelper.Alloc(alloc, sizeof(LatLon) * points.Length);
            for (int i = 0; i < points.Length; i++)
                native->points[i] = points[i];
            if (Name != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(Name + "\0");
                native->name = (IntPtr)GBMarshalHelper.Alloc(alloc, bytes.Length);
                Marshal.Copy(bytes, 0, native->name, bytes.Length);
            }
            return native;
        }

        /// <summary>
        /// Reads a feature the engine returned: a Polygon, a Line or a PointFeature by its type.
        /// </summary>
        internal static unsafe GISObject FromNative(GBMarshalHelper.NativeFeature* native)
        {
            var points = new LatLon[native->numPoints];
            for (int i = 0; i < points.Length; i++)
                points[i] = native->points[i];
            GISObject result;
            if ((native->type & FeatureType.Polygon) != 0)
                result = new Polygon(points);
            else if ((native->type & FeatureType.Line) != 0)
                result = new Line(points);
            else
                result = new PointFeature(points.Length > 0 ? points[0] : LatLon.Empty);
            result.Name = StringUtil.PtrToString(native->name);
            return result;
        }
    }
}
